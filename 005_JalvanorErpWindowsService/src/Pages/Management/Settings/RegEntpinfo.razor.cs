/*
 * Backs a Blazor settings page for viewing and editing an enterprise's registration details and
 * business scope. On initialization it loads the stored record through the injected DAL into Model
 * and sets whether a phone is already bound. It also unpacks the comma-separated business scope
 * into three top-level flags and three lists of sub-item checkboxes. Save checks the required
 * fields, packs those checkboxes back into one string with GetBusinessScope, and writes Model
 * through the DAL. The phone and lookup handlers only check input and show messages.
 */
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using System.Text.RegularExpressions;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Settings
{
    [Route("/management/settings/reg-enterprise")]
    public partial class RegEntpinfo
    {
        #region 注入服务

        /// <summary>
        /// Reads the enterprise record in LoadData and persists it in OnSave.
        /// </summary>
        [Inject] private SysEntpInfoDal SysEntpInfoDal { get; set; }
        /// <summary>
        /// All feedback to the user goes through this service, errors included.
        /// </summary>
        [Inject] private AppMessageService Message { get; set; }
        #endregion

        #region 数据模型

        // 企业信息模型（使用已有的RegEntpInfoDto）
        private RegEntpInfoDto Model = new();

        // 手机验证码
        private string vVerifyCode = "";

        // 手机号是否已绑定
        private bool PhoneRegistered = false;

        // 发送验证码倒计时
        private int SendCodeCountdown = 0;
        private System.Threading.Timer? CountdownTimer;

        // 当前选中的步骤
        private int CurrentStep = 1; // 1:企业信息, 2:经营范围

        // 经营范围选项
        private bool CbYaoPin = false;
        /// <summary>
        /// Each top-level flag is stored apart from its sub-items. The change handlers push a flag
        /// down to its children, but nothing in this class sets a flag from its children, so a
        /// category and its sub-items can be saved out of step.
        /// </summary>
        private bool CbQiXie = false;
        private bool CbFeiYaoPin = false;

        // 药品子项
        private List<ScopeItem> YaoPinItems = new()
        {
            new() { Name = "化学药制剂" },
            new() { Name = "中成药" },
            new() { Name = "中药饮片" },
            new() { Name = "中药材" },
            new() { Name = "抗生素制剂" },
            new() { Name = "生化药品" },
            new() { Name = "生物制品" },
            new() { Name = "疫苗" },
            new() { Name = "诊断药品" },
            new() { Name = "放射性药品" },
            new() { Name = "血液制品" },
            new() { Name = "血清" },
            new() { Name = "化学原料药" },
            new() { Name = "治疗诊断性生物制品" }
        };

        // 医疗器械子项
        private List<ScopeItem> QiXieItems = new()
        {
            new() { Name = "医疗器械I类" },
            new() { Name = "医疗器械II类" },
            new() { Name = "医疗器械III类" }
        };

        // 非药品子项
        private List<ScopeItem> FeiYaoPinItems = new()
        {
            new() { Name = "食品" },
            new() { Name = "化妆品" },
            new() { Name = "保健品" },
            new() { Name = "其它" }
        };

        #endregion

        #region 生命周期与数据加载

        protected override async Task OnInitializedAsync()
        {
            await LoadData();
        }

        private async Task LoadData()
        {
            try
            {
                // 加载企业信息
                var infoReg = await Task.Run(() => SysEntpInfoDal.GetRegEntpInfo());
                // A null result leaves Model as the empty DTO and every scope checkbox unchecked.
                if (infoReg != null)
                {
                    Model = infoReg;
                    // The phone counts as bound whenever the stored Mobile is non-blank.
                    PhoneRegistered = !string.IsNullOrWhiteSpace(Model.Mobile);
                    SetBusinessScope(Model.BusinessScope);
                }
            }
            catch (Exception ex)
            {
                // A load failure is shown as a message and not rethrown, so the page still renders
                // with whatever Model held.
                await Message.Error($"加载数据失败: {ex.Message}");
            }
        }
        #endregion

        #region 方法

        // 发送验证码
        private async Task OnSendVerifyCode()
        {
            if (string.IsNullOrWhiteSpace(Model.Mobile))
            {
                await Message.Warning("手机号码不能为空");
                return;
            }

            // Requires 11 digits, with 1 first and a second digit from 3 to 9. "13812345678"
            // passes; "12812345678" and "1381234567" fail. The blank check above keeps a null
            // Mobile out of Regex.IsMatch.
            if (!Regex.IsMatch(Model.Mobile, @"^1[3-9]\d{9}$"))
            {
                await Message.Warning("请输入正确的手机号码格式");
                return;
            }
            await Message.Info($"发送验证码功能请到客户端执行");
        }
        // 绑定手机
        private async Task OnBindPhone()
        {
            if (string.IsNullOrWhiteSpace(Model.Mobile))
            {
                await Message.Warning("请填写手机号码，并点击发送验证码");
                return;
            }

            // Only blankness is checked here; the phone format is not tested again.
            if (string.IsNullOrWhiteSpace(vVerifyCode))
            {
                await Message.Warning("请填写手机接收到的验证码");
                return;
            }
            await Message.Info($"绑定手机功能请到客户端执行");
        }

        private async Task OnChangePhone()
        {
            await Message.Info($"当前版本暂不支持自行修改绑定手机号码，如需修改，请联系售后工作人员。");
        }

        private async Task OnGetCorpInfoFromHxfw()
        {
            await Message.Info($"查询绑定企业信息功能请到客户端执行");
        }

        private async Task OnSave()
        {
            // Checks run in this order and stop at the first blank field, so each attempt shows at
            // most one warning.
            if (string.IsNullOrWhiteSpace(Model.Mobile))
            {
                await Message.Warning("管理员电话号码不能为空");
                return;
            }

            if (string.IsNullOrWhiteSpace(Model.EntpName))
            {
                await Message.Warning("企业名称不能为空");
                return;
            }

            if (string.IsNullOrWhiteSpace(Model.License))
            {
                await Message.Warning("经营许可证不能为空");
                return;
            }

            // 保存经营范围
            Model.BusinessScope = GetBusinessScope();

            // The scope is written into Model before the try, so Model keeps the new scope string
            // even if Update throws.
            try
            {
                await Task.Run(() => SysEntpInfoDal.Update(Model));

                // Shown only when Update returns without throwing.
                await Message.Success("保存成功");
            }
            catch (Exception ex)
            {
                await Message.Error($"保存失败: {ex.Message}");
            }
        }

        private void OnCancel()
        {

        }
        #endregion

        #region 业务范围相关方法

        /// <summary>
        /// Output order is fixed: checked top-level names first, then the checked drug, device and
        /// non-drug sub-items in list order, whatever order they were clicked in.
        /// </summary>
        private string GetBusinessScope()
        {
            var selected = new List<string>();

            // 一级类目
            if (CbYaoPin) selected.Add("药品");
            if (CbQiXie) selected.Add("医疗器械");
            if (CbFeiYaoPin) selected.Add("非药品");

            // 药品下的二级子项
            foreach (var item in YaoPinItems)
            {
                if (item.Checked) selected.Add(item.Name);
            }

            // 医疗器械下的二级子项
            foreach (var item in QiXieItems)
            {
                if (item.Checked) selected.Add(item.Name);
            }

            // 非药品下的二级子项
            foreach (var item in FeiYaoPinItems)
            {
                if (item.Checked) selected.Add(item.Name);
            }

            // Every entry is followed by a comma, the last one included. 药品 plus 中成药 gives
            // "药品,中成药,", and nothing selected gives "". SetBusinessScope drops the empty piece
            // after the trailing comma.
            return string.Join(",", selected) + (selected.Count > 0 ? "," : "");
        }

        private void SetBusinessScope(string? value)
        {
            // Blank or null input returns at once, leaving every checkbox as it was.
            if (string.IsNullOrWhiteSpace(value)) return;

            // Entries are trimmed and duplicates collapse, so "药品, 中成药,," reads the same as
            // "药品,中成药,". Each entry must match exactly, so "非药品" does not turn on 药品.
            var selectedValues = value.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToHashSet();

            // 设置一级类目
            CbYaoPin = selectedValues.Contains("药品");
            CbQiXie = selectedValues.Contains("医疗器械");
            CbFeiYaoPin = selectedValues.Contains("非药品");

            // 设置药品下的二级子项
            foreach (var item in YaoPinItems)
            {
                item.Checked = selectedValues.Contains(item.Name);
            }

            // 设置医疗器械下的二级子项
            foreach (var item in QiXieItems)
            {
                item.Checked = selectedValues.Contains(item.Name);
            }

            // 设置非药品下的二级子项
            foreach (var item in FeiYaoPinItems)
            {
                item.Checked = selectedValues.Contains(item.Name);
            }
        }

        /// <summary>
        /// Sets every sub-item in the drug list to the new value of its category checkbox.
        /// </summary>
        private void OnYaoPinChanged(bool val)
        {
            foreach (var item in YaoPinItems)
            {
                item.Checked = val;
            }
        }

        private void OnQiXieChanged(bool val)
        {
            foreach (var item in QiXieItems)
            {
                item.Checked = val;
            }
        }

        private void OnFeiYaoPinChanged(bool val)
        {
            foreach (var item in FeiYaoPinItems)
            {
                item.Checked = val;
            }
        }

        /// <summary>
        /// Sets the flags directly, then reuses the per-category handlers so the sub-items follow.
        /// </summary>
        private void OnCheckAll()
        {
            CbYaoPin = true;
            CbQiXie = true;
            CbFeiYaoPin = true;
            OnYaoPinChanged(true);
            OnQiXieChanged(true);
            OnFeiYaoPinChanged(true);
        }

        private void OnUnCheckAll()
        {
            CbYaoPin = false;
            CbQiXie = false;
            CbFeiYaoPin = false;
            OnYaoPinChanged(false);
            OnQiXieChanged(false);
            OnFeiYaoPinChanged(false);
        }
        #endregion

        // 经营范围选项项
        private class ScopeItem
        {
            /// <summary>
            /// Set by the category handlers and by SetBusinessScope; read by GetBusinessScope.
            /// </summary>
            public bool Checked { get; set; }
            /// <summary>
            /// Matched exactly against saved entries, so renaming an item stops older saved scopes
            /// from checking it.
            /// </summary>
            public string Name { get; set; } = "";
        }
    }
}
