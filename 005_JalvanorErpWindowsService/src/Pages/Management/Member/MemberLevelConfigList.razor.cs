/*
 * Blazor page for editing membership level settings, which always presents exactly the four level
 * codes 0 to 3 in tabs. OnInitializedAsync calls LoadData, which reads stored configs from
 * MemberDal and fills any missing code with a built-in default. The user edits the entries in
 * Configs directly. OnSaveClick validates every entry, writes the whole list back, then reloads
 * it. Loading and Saving are reset in finally blocks, so they clear even when the data call
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Entites;
using Microsoft.AspNetCore.Components;
using Jalvanor.Erp.Windows.Service.Services;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Member;

/// <summary>
/// 会员等级设置页面
/// </summary>
[Route("/management/member/level-config")]
public partial class MemberLevelConfigList
{
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private MemberDal MemberDal { get; set; } = null!;
    [Inject] private AppMessageService Message { get; set; } = null!;

    /// <summary>
    /// After a successful load this holds one entry per code 0 to 3 in code order; it stays empty
    /// if the first load fails.
    /// </summary>
    private List<MemberLevelConfigEntity> Configs = new();
    private bool Loading = true;
    private bool Saving;

    /// <summary>
    /// Starts at 0, so the base level's tab is selected first.
    /// </summary>
    private int ActiveLevelCode; // 当前激活的 Tab（用 LevelCode）
    private const string FieldStyle = "width: 280px;";

    /// <summary>
    /// 预置颜色（点击色块直接赋值，避开原生 input[type=color]）
    /// </summary>
    private static readonly string[] PresetColors =
    {
        "#8c8c8c", "#a0b4c5", "#d4a843", "#7b61ff",
        "#1677ff", "#52c41a", "#fa8c16", "#ff4d4f",
        "#13c2c2", "#eb2f96", "#722ed1", "#262626"
    };

    protected override async Task OnInitializedAsync()
    {
        await LoadData();
    }

    private async Task LoadData()
    {
        Loading = true;
        try
        {
            // Task.Run moves the synchronous data call off the calling thread.
            var list = await Task.Run(() => MemberDal.GetAllLevelConfigs());
            // 确保 0/1/2/3 一定存在（界面布局按 4 等级展示）
            Configs = new List<MemberLevelConfigEntity>();
            // Stored rows with codes outside 0 to 3 are dropped. For example, if only codes 0 and
            // 2 are stored, codes 1 and 3 come from CreateDefault.
            for (var code = 0; code <= 3; code++)
            {
                // If a code is stored twice, the first match wins.
                var item = list?.FirstOrDefault(x => x.LevelCode == code);
                Configs.Add(item ?? CreateDefault(code));
            }
        }
        catch (Exception ex)
        {
            // On failure Configs keeps its previous contents.
            await Message.Error("加载失败: " + ex.Message);
        }
        finally
        {
            Loading = false;
        }
    }

    /// <summary>
    /// DiscountRate is the fraction of the price paid, so 0.95 matches the 9.5 折 description. The
    /// fallback arm is not reached from LoadData, which only asks for codes 0 to 3.
    /// </summary>
    private MemberLevelConfigEntity CreateDefault(int code)
    {
        return code switch
        {
            0 => new MemberLevelConfigEntity
            {
                LevelCode = 0, LevelName = "普通会员", LevelDesc = "基础权益",
                UpgradeConsumeAmt = 0, UpgradeRechargeAmt = 0,
                DiscountRate = 1.00m, PointsMultiplier = 1.0m,
                LevelColor = "#8c8c8c", SortOrder = 0, IsEnabled = true
            },
            1 => new MemberLevelConfigEntity
            {
                LevelCode = 1, LevelName = "银卡会员", LevelDesc = "9.5 折优惠",
                UpgradeConsumeAmt = 500, UpgradeRechargeAmt = 200,
                DiscountRate = 0.95m, PointsMultiplier = 1.2m,
                LevelColor = "#a0b4c5", SortOrder = 1, IsEnabled = true
            },
            2 => new MemberLevelConfigEntity
            {
                LevelCode = 2, LevelName = "金卡会员", LevelDesc = "9.0 折优惠",
                UpgradeConsumeAmt = 2000, UpgradeRechargeAmt = 1000,
                DiscountRate = 0.90m, PointsMultiplier = 1.5m,
                LevelColor = "#d4a843", SortOrder = 2, IsEnabled = true
            },
            3 => new MemberLevelConfigEntity
            {
                LevelCode = 3, LevelName = "铂金会员", LevelDesc = "8.5 折优惠",
                UpgradeConsumeAmt = 5000, UpgradeRechargeAmt = 3000,
                DiscountRate = 0.85m, PointsMultiplier = 2.0m,
                LevelColor = "#7b61ff", SortOrder = 3, IsEnabled = true
            },
            _ => new MemberLevelConfigEntity
            {
                LevelCode = code, LevelName = $"等级{code}",
                DiscountRate = 1.0m, PointsMultiplier = 1.0m,
                LevelColor = "#8c8c8c", IsEnabled = true
            }
        };
    }

    private async Task OnSaveClick()
    {
        // 校验
        foreach (var cfg in Configs)
        {
            // Bounds are inclusive: 0 and 1.0 both pass.
            if (cfg.DiscountRate < 0 || cfg.DiscountRate > 1.0m)
            {
                await Message.Warning($"{GetDefaultLevelName(cfg.LevelCode)} 折扣率必须在 0~1 之间");
                // Validation stops at the first invalid entry and switches to its tab so the user
                // sees the field.
                ActiveLevelCode = cfg.LevelCode;
                return;
            }
            if (cfg.PointsMultiplier < 0)
            {
                await Message.Warning($"{GetDefaultLevelName(cfg.LevelCode)} 积分倍率不能为负数");
                ActiveLevelCode = cfg.LevelCode;
                return;
            }
            if (cfg.UpgradeConsumeAmt < 0 || cfg.UpgradeRechargeAmt < 0)
            {
                await Message.Warning($"{GetDefaultLevelName(cfg.LevelCode)} 升级金额不能为负数");
                ActiveLevelCode = cfg.LevelCode;
                return;
            }
            // Blank names are replaced on the edited entity itself. Entries checked before a later
            // failure keep the filled-in name.
            if (string.IsNullOrWhiteSpace(cfg.LevelName))
            {
                cfg.LevelName = GetDefaultLevelName(cfg.LevelCode);
            }
        }

        Saving = true;
        try
        {
            // Saves all four entries, including defaults that were never stored before.
            await Task.Run(() => MemberDal.SaveLevelConfigs(Configs));
            await Message.Success("等级配置已保存，已同步刷新所有会员的折扣率");
            // Reloads so the page shows what was actually stored.
            await LoadData();
        }
        catch (Exception ex)
        {
            await Message.Error("保存失败: " + ex.Message);
        }
        finally
        {
            Saving = false;
        }
    }

    /// <summary>
    /// Validation messages use these default names, not the names the user typed.
    /// </summary>
    private string GetDefaultLevelName(int code)
    {
        return code switch
        {
            0 => "普通会员",
            1 => "银卡会员",
            2 => "金卡会员",
            3 => "铂金会员",
            _ => $"等级{code}"
        };
    }

    /// <summary>
    /// Code 0 and any unknown code share the normal style.
    /// </summary>
    private string GetLevelClass(int code)
    {
        return code switch
        {
            1 => "level-silver",
            2 => "level-gold",
            3 => "level-platinum",
            _ => "level-normal"
        };
    }

    private string TabCls(int code) => ActiveLevelCode == code ? "sp-tab-btn active" : "sp-tab-btn";

    /// <summary>
    /// 切换 Switch 时显式更新对应实体（解决 Blazor class 字段 ValueChanged 同步问题）
    /// </summary>
    private void OnEnabledChanged(MemberLevelConfigEntity current, bool value)
    {
        // Looks the entry up again by LevelCode. Since Configs holds one entry per code, this is
        // normally the same object; a missing code makes the call a no-op.
        var item = Configs.FirstOrDefault(x => x.LevelCode == current.LevelCode);
        if (item != null) item.IsEnabled = value;
    }
}
