/*
 * Backs a page that creates or edits one member record. On start it loads the level
 * configurations, ignoring any failure. It then either loads the member named by the route Id, or
 * asks the data layer for a new member code and sets defaults. Tag clicks and custom input update
 * a set of tags, which is joined back into the comma-separated form.Tags after every change.
 * Saving checks the code and name, fills an empty card number from the code, sends the whole form
 * to the data layer and returns to the member list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Mapster;
using Microsoft.AspNetCore.Components;
using AntDesign;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Member;

[Route("/management/member/edit")]
[Route("/management/member/edit/{Id:guid}")]
public partial class MemberEdit
{
    [Inject]
    private ModelCreatorService ModelCreator { get; set; }

    [Inject]
    private MemberDal MemberDal { get; set; }

    [Inject]
    private AppMessageService Message { get; set; }

    [Inject]
    private NavigationManager Navigation { get; set; }

    [Parameter]
    public Guid? Id { get; set; }

    private bool loading;
    private MemberDto form;
    private HashSet<string> SelectedTags = new();
    private string CustomTag = "";
    private List<MemberLevelConfigEntity> LevelConfigs = new();

    // 预设标签
    private static readonly string[] PresetTags = ["VIP客户", "老客户", "员工", "供应商推荐", "活动引入", "企业客户"];

    private bool RechargeVisible;
    private bool IntegralAdjustVisible;
    private bool BalanceAdjustVisible;

    /// <summary>
    /// A null Id or Guid.Empty means create mode; any other Id makes the page load that member.
    /// </summary>
    private bool IsEdit => Id != null && Id != Guid.Empty;

    // 日期控件需要可空 DateTime，MemberDto.Birthday 是 DateTime 不可空
    private DateTime? vBirthday
    {
        // DateTime.MinValue stands for "no birthday", so it shows as an empty picker, and clearing
        // the picker writes MinValue back. A null form reads as null and ignores writes.
        get => form?.Birthday == DateTime.MinValue ? (DateTime?)null : form?.Birthday;
        set
        {
            if (form != null)
                form.Birthday = value ?? DateTime.MinValue;
        }
    }

    /// <summary>根据会员等级配置生成等级卡片选项</summary>
    private List<LevelOption> EffectiveLevels
    {
        get
        {
            var result = new List<LevelOption>();
            // Always yields exactly four options, codes 0 to 3 in order; configs with any other
            // code are never shown here.
            for (int code = 0; code <= 3; code++)
            {
                // If several configs share a code, the first one wins. With no match, the fallback
                // discounts are 1.00, 0.95, 0.90 and 0.85 for codes 0 to 3, with a points
                // multiplier of 1.0; for example, code 2 without a config gives 0.90.
                var cfg = LevelConfigs.FirstOrDefault(x => x.LevelCode == code);
                if (cfg != null)
                {
                    // Name and description fall back separately, so a config that has only a
                    // discount still gets the default name and description text.
                    result.Add(new LevelOption(
                        cfg.LevelCode,
                        string.IsNullOrEmpty(cfg.LevelName) ? GetDefaultLevelName(code) : cfg.LevelName,
                        string.IsNullOrEmpty(cfg.LevelDesc) ? GetDefaultLevelDesc(code) : cfg.LevelDesc,
                        cfg.DiscountRate,
                        cfg.PointsMultiplier));
                }
                else
                {
                    // 硬编码兜底
                    result.Add(new LevelOption(code, GetDefaultLevelName(code), GetDefaultLevelDesc(code),
                        code == 0 ? 1.00m : code == 1 ? 0.95m : code == 2 ? 0.90m : 0.85m,
                        1.0m));
                }
            }
            return result;
        }
    }

    /// <summary>获取等级 CSS 类名</summary>
    private string GetLevelCss(int code) => code switch
    {
        1 => "level-silver",
        2 => "level-gold",
        3 => "level-platinum",
        _ => "level-normal"
    };

    /// <summary>
    /// Any code outside 1 to 3 gets the same text as code 0.
    /// </summary>
    private static string GetDefaultLevelDesc(int code) => code switch
    {
        1 => "9.5 折优惠",
        2 => "9.0 折优惠",
        3 => "8.5 折优惠",
        _ => "基础权益"
    };

    protected override async Task OnInitializedAsync()
    {
        // The blank DTO is set before the first await, so form is not null while loading runs; in
        // edit mode LoadDetail replaces it later.
        form = ModelCreator.Create<MemberDto>();
        // 加载会员等级配置
        try
        {
            // Any exception is swallowed and a null result becomes an empty list, which leaves
            // every level lookup on its built-in defaults.
            var configs = await Task.Run(() => MemberDal.GetLevelConfigs());
            LevelConfigs = configs ?? new List<MemberLevelConfigEntity>();
        }
        catch { }
        await BindingDataSource();
    }

    protected async Task BindingDataSource()
    {
        try
        {
            if (IsEdit)
            {
                await LoadDetail();
            }
            else
            {
                // Create mode only: the data layer generates the code, and the discount rate 1.0
                // and Sex 1 are set as starting values.
                var param = ModelCreator.Create<CreateMemberCodeParam>();
                var code = await Task.Run(() => MemberDal.CreateMemberCode(param));
                form.MemberCode = code;
                form.DiscountRate = 1.0m;
                form.Sex = 1;
            }
        }
        catch (Exception ex)
        {
            await Message.Error("加载数据失败: " + ex.Message);
        }
    }

    private async Task LoadDetail()
    {
        try
        {
            // Id.Value is only reached when IsEdit is true, because both callers check it first.
            var entity = await Task.Run(() => MemberDal.GetMemberEntityById(Id.Value));
            // If no member is found, the blank DTO stays in place and no error is shown.
            if (entity != null)
            {
                // The whole form is replaced. SelectedTags is not cleared, so on a reload the
                // stored tags are merged into the set, and the set drops duplicates.
                form = entity.Adapt<MemberDto>();
                // 解析已有标签
                if (!string.IsNullOrWhiteSpace(form.Tags))
                {
                    // For example, "VIP, a,,b" gives the set {"VIP","a","b"}.
                    foreach (var t in form.Tags.Split(',', StringSplitOptions.RemoveEmptyEntries))
                        SelectedTags.Add(t.Trim());
                }
            }
        }
        catch (Exception ex)
        {
            await Message.Error("加载会员信息失败: " + ex.Message);
            // A load failure leaves the page and goes back to the list.
            Navigation.NavigateTo("/management/member");
        }
    }

    // ─── 标签操作 ─────────────────────────────────

    private void ToggleTag(string tag)
    {
        if (SelectedTags.Contains(tag))
            SelectedTags.Remove(tag);
        else
            SelectedTags.Add(tag);
        // Every change goes through SyncTags, so form.Tags always matches the set.
        SyncTags();
    }

    private void RemoveTag(string tag)
    {
        SelectedTags.Remove(tag);
        SyncTags();
    }

    private void AddCustomTag()
    {
        // Handles a null input. The box is cleared even when the tag is blank or already selected.
        var t = CustomTag?.Trim();
        if (!string.IsNullOrWhiteSpace(t) && !SelectedTags.Contains(t))
        {
            SelectedTags.Add(t);
            SyncTags();
        }
        CustomTag = "";
    }

    private void SyncTags()
    {
        // An empty set gives an empty string.
        form.Tags = string.Join(",", SelectedTags);
    }

    // ─── 保存 ─────────────────────────────────────

    private async Task OnSaveClick()
    {
        if (string.IsNullOrWhiteSpace(form.MemberCode))
        {
            await Message.Warning("会员编码不能为空");
            return;
        }
        if (string.IsNullOrWhiteSpace(form.MemberName))
        {
            await Message.Warning("请输入会员姓名");
            return;
        }

        // Runs only after both checks pass. Because of this fallback, a member saved from here
        // never has an empty card number.
        if (string.IsNullOrWhiteSpace(form.CardNo))
            form.CardNo = form.MemberCode;

        // The finally block resets the flag whether the save succeeds or fails.
        loading = true;
        try
        {
            var param = ModelCreator.Create<CreateMemberParam>();
            param.Member = form;
            await Task.Run(() => MemberDal.SaveMember(param));
            await Message.Success("保存成功");
            // Only reached on success; on failure the page and the form stay as they are.
            Navigation.NavigateTo("/management/member");
        }
        catch (Exception ex)
        {
            await Message.Error("保存失败: " + ex.Message);
        }
        finally
        {
            loading = false;
        }
    }

    private void OnBackClick()
    {
        Navigation.NavigateTo("/management/member");
    }

    // ─── 抽屉 ─────────────────────────────────────

    private void OnRechargeClick() => RechargeVisible = true;
    private void OnIntegralAdjustClick() => IntegralAdjustVisible = true;
    private void OnBalanceAdjustClick() => BalanceAdjustVisible = true;

    /// <summary>
    /// Closes all three drawers together. In edit mode it then reloads the member from the data
    /// layer; in create mode the form is left unchanged.
    /// </summary>
    private async Task OnDrawerComplete()
    {
        RechargeVisible = false;
        IntegralAdjustVisible = false;
        BalanceAdjustVisible = false;
        if (IsEdit)
            await LoadDetail();
    }

    // ─── 辅助 ─────────────────────────────────────

    /// <summary>从 DB 查等级名稱，兜底硬编码</summary>
    private string GetLevelName(int level)
    {
        // Uses the same first-match-then-default rule as EffectiveLevels, but falls back on the
        // name alone.
        var cfg = LevelConfigs.FirstOrDefault(x => x.LevelCode == level);
        if (cfg != null && !string.IsNullOrEmpty(cfg.LevelName))
            return cfg.LevelName;
        return GetDefaultLevelName(level);
    }

    private static string GetDefaultLevelName(int level) => level switch
    {
        1 => "银卡会员",
        2 => "金卡会员",
        3 => "铂金会员",
        _ => "普通会员"
    };

    /// <summary>
    /// Same mapping as GetLevelCss.
    /// </summary>
    private string GetLevelClass(int level) => level switch
    {
        1 => "level-silver",
        2 => "level-gold",
        3 => "level-platinum",
        _ => "level-normal"
    };

    private record LevelOption(int Code, string Name, string Desc, decimal DiscountRate, decimal PointsMultiplier);
}
