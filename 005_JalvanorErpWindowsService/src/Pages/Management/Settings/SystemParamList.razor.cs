/*
 * A Blazor page, built by hand in BuildRenderTree, for editing system parameters and for
 * batch-setting goods by ABC class. LoadData reads every parameter row once into AllData and
 * indexes the same objects by code in the case-insensitive ParamDict. The tab renderers bind
 * switches, inputs and pill groups to those rows through GetBool/SetBool/GetStr/SetStr, and each
 * setter flags its row as changed. OnSaveClick sends only the flagged rows, then clears the flags.
 * The goods tab does not touch ParamDict: its vAbc* fields feed OnApplyAbcSettingsClick, which
 * counts, confirms and updates goods of the chosen class through GoodsBaseinfoDal.
 */
#pragma warning disable CS0612, CS0618, CS1998, CS8600, CS8602, CS8603, CS8604, CS8618, CS0169, CS0414, CS1591

using System.Linq.Expressions;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Primitives;
using AntDesign;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Settings
{
    /// <summary>
    /// 系统参数设置页面
    /// </summary>
    [Route("/management/settings/system-param")]
    public class SystemParamList : ComponentBase
    {
        /// <summary>
        /// Read only after a successful save, to recompute the global default list page size.
        /// </summary>
        [Inject] private ISystemContext SystemContext { get; set; }
        /// <summary>
        /// Its cache is invalidated after each save, and its static Options list feeds the default
        /// date range pills on the system tab.
        /// </summary>
        [Inject] private DateInitService DateInit { get; set; }
        /// <summary>
        /// Creates the BaseGetParam that LoadData pages with.
        /// </summary>
        [Inject] private ModelCreatorService ModelCreator { get; set; }
        /// <summary>
        /// Used only by the goods tab, to count goods per ABC class and to apply the batch
        /// settings.
        /// </summary>
        [Inject] private GoodsBaseinfoDal GoodsBaseinfoDal { get; set; }
        /// <summary>
        /// Source and sink for the parameter rows: one bulk read in LoadData and one bulk write of
        /// changed rows in OnSaveClick.
        /// </summary>
        [Inject] private DataParamDal DataParamDal { get; set; }
        /// <summary>
        /// Shows all toasts and the batch confirm dialog; ConfirmAsync is awaited as a yes/no
        /// answer.
        /// </summary>
        [Inject] private Jalvanor.Erp.Windows.Service.Services.AppMessageService Message { get; set; }


        /// <summary>
        /// While true, RenderBody draws only a spinner, so no tab can read ParamDict before it is
        /// filled.
        /// </summary>
        private bool Loading;
        /// <summary>
        /// Bound to the save button's Loading state; set and cleared only by OnSaveClick.
        /// </summary>
        private bool Saving;
        /// <summary>
        /// Compared with the K.T_* keys in RenderBody and TabCls to choose which tab body and which
        /// highlighted button to render.
        /// </summary>
        private string ActiveTab = "basic";

        /// <summary>
        /// The full parameter list; OnSaveClick scans it for rows whose IsValueChanged flag is set.
        /// </summary>
        private List<DataParamDto> AllData = new();
        /// <summary>
        /// Holds the same row objects as AllData, so a write through this dictionary shows up in
        /// AllData's changed scan. Lookups ignore case, so "pagesize" finds the PageSize row.
        /// </summary>
        private Dictionary<string, DataParamDto> ParamDict = new(StringComparer.OrdinalIgnoreCase);

        // 统一编辑框宽度（保持原页面风格）
        private const string BasicW = "width:280px";
        /// <summary>
        /// Input width for the sale tab. The member, purchase and system widths below carry the
        /// same value.
        /// </summary>
        private const string SaleW = "width:200px";
        private const string MemberW = "width:200px";
        private const string PurchaseW = "width:200px";
        private const string SystemW = "width:200px";

        // ---------- Key 常量 ----------
        private static class K
        {
            /// <summary>
            /// Tab keys; each must equal a value that ActiveTab is set to, or no body renders for
            /// that tab.
            /// </summary>
            public const string T_basic = "basic";
            public const string T_sale = "sale";
            public const string T_member = "member";
            public const string T_purchase = "purchase";
            public const string T_goods = "goods";
            public const string T_system = "system";

            /// <summary>
            /// Each parameter code is built with nameof, so its value is its own name. It must
            /// match a row's Code in ParamDict, otherwise the control reads empty or off and
            /// ignores edits.
            /// </summary>
            public const string DrgCloseUsefulTime = nameof(DrgCloseUsefulTime);
            public const string CloseUsefulDate = nameof(CloseUsefulDate);
            public const string DrgKeyCTime = nameof(DrgKeyCTime);
            public const string DrgInsptCTime = nameof(DrgInsptCTime);
            public const string IsSaleExpiredDrug = nameof(IsSaleExpiredDrug);
            public const string CanSaleRcpDrg = nameof(CanSaleRcpDrg);
            public const string CanRegSaleRcpDrg = nameof(CanRegSaleRcpDrg);
            public const string IsEnablePrompt = nameof(IsEnablePrompt);
            public const string IsCompatibilityGood = nameof(IsCompatibilityGood);
            public const string SaleCanNgtvStk = nameof(SaleCanNgtvStk);
            public const string IsAutoSum = nameof(IsAutoSum);
            public const string SaleFavorableBuyIn = nameof(SaleFavorableBuyIn);
            public const string IsRatioSale = nameof(IsRatioSale);
            public const string IsSpecialDrugType = nameof(IsSpecialDrugType);
            public const string SpecialDrugMustRegId = nameof(SpecialDrugMustRegId);
            public const string SpecialDrugMustRegRcp = nameof(SpecialDrugMustRegRcp);
            public const string IsEditSettlementWay = nameof(IsEditSettlementWay);
            public const string IsSellor = nameof(IsSellor);
            public const string MaxPayMode = nameof(MaxPayMode);
            public const string IsPriceWarn = nameof(IsPriceWarn);
            public const string MinPrice = nameof(MinPrice);
            public const string MaxPrice = nameof(MaxPrice);
            public const string MalingType = nameof(MalingType);
            public const string MalingMethod = nameof(MalingMethod);
            public const string MalingMax = nameof(MalingMax);
            public const string IsPtpIntegral = nameof(IsPtpIntegral);
            public const string IntegraiWay = nameof(IntegraiWay);
            public const string GradeRate = nameof(GradeRate);
            public const string GradeRateYuan = nameof(GradeRateYuan);
            public const string GradeRateFen = nameof(GradeRateFen);
            public const string IsMemberPrice = nameof(IsMemberPrice);
            public const string IsCheckVip = nameof(IsCheckVip);
            public const string IsBirthDay = nameof(IsBirthDay);
            public const string BirthDayBefor = nameof(BirthDayBefor);
            public const string BirthDayAfter = nameof(BirthDayAfter);
            public const string IsCtrlApv = nameof(IsCtrlApv);
            public const string NoPurNoBuyIn = nameof(NoPurNoBuyIn);
            public const string IsControlScope = nameof(IsControlScope);
            public const string ControlSupplier = nameof(ControlSupplier);
            public const string IsAllowChaiLingBuyin = nameof(IsAllowChaiLingBuyin);
            public const string IsAutoRetailPrice = nameof(IsAutoRetailPrice);
            public const string PriceRate = nameof(PriceRate);
            public const string IsVerifyPrice = nameof(IsVerifyPrice);
            public const string IsAutoUpdateNew = nameof(IsAutoUpdateNew);
            public const string IsRemember = nameof(IsRemember);
            public const string PageSize = nameof(PageSize);
            public const string IsMonthBalance = nameof(IsMonthBalance);
            public const string LongTimeQ = nameof(LongTimeQ);
            public const string IsNotAllowPromotionUseYaoPin = nameof(IsNotAllowPromotionUseYaoPin);
            public const string Hospital = nameof(Hospital);
            public const string Doct = nameof(Doct);
            public const string ChkDays = nameof(ChkDays);
            public const string DefaultQueryDateRange = nameof(DefaultQueryDateRange);
        }

        // ---------- 页面布局 ----------

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // EditPageLayout supplies the page frame; the header buttons and the body are passed
            // in as render fragments, so they re-run on every render of this component.
            builder.OpenComponent<EditPageLayout>(0);
            builder.AddAttribute(1, "Title", "系统参数设置");
            builder.AddAttribute(2, "Subtitle", "配置系统运行参数与功能开关，修改后点击保存生效");
            builder.AddAttribute(3, "HeaderActions", (RenderFragment)RenderHeaderActions);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)RenderBody);
            builder.CloseComponent();
        }

        /// <summary>
        /// The save button sits inside PermView with Action "Edit". Its spinner follows Saving, and
        /// clicks go through an EventCallback, so the component re-renders when OnSaveClick
        /// finishes.
        /// </summary>
        private void RenderHeaderActions(RenderTreeBuilder b)
        {
            b.OpenComponent<PermView>(0);
            b.AddAttribute(1, "Action", "Edit");
            b.AddAttribute(2, "ChildContent", (RenderFragment)(b2 =>
            {
                b2.OpenComponent<AntDesign.SpaceItem>(0);
                b2.AddAttribute(1, "ChildContent", (RenderFragment)(b3 =>
                {
                    b3.OpenComponent<AntDesign.Button>(0);
                    b3.AddAttribute(1, "Type", "primary");
                    b3.AddAttribute(2, "Loading", Saving);
                    b3.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveClick));
                    b3.AddAttribute(4, "ChildContent", (RenderFragment)(b4 => b4.AddContent(0, "保存设置")));
                    b3.CloseComponent();
                }));
                b2.CloseComponent();
            }));
            b.CloseComponent();
        }

        /// <summary>
        /// During loading, only the spinner is emitted and the method returns early. Otherwise it
        /// emits the tab bar, then exactly one tab body whose key matches ActiveTab.
        /// </summary>
        private void RenderBody(RenderTreeBuilder b)
        {
            if (Loading)
            {
                b.OpenElement(0, "div");
                b.AddAttribute(1, "style", "display:flex;align-items:center;justify-content:center;height:300px;");
                b.OpenComponent<AntDesign.Spin>(2);
                b.AddAttribute(3, "Size", "large");
                b.AddAttribute(4, "Tip", "加载中...");
                b.CloseComponent();
                b.CloseElement();
                return;
            }

            b.OpenElement(5, "div");
            b.AddAttribute(6, "class", "sp-tab-nav");
            RenderTabButton(b, 7, K.T_basic, "基础信息", SelectTab(K.T_basic));
            RenderTabButton(b, 8, K.T_sale, "销售设置", SelectTab(K.T_sale));
            RenderTabButton(b, 9, K.T_member, "会员积分", SelectTab(K.T_member));
            RenderTabButton(b, 10, K.T_purchase, "进货采购", SelectTab(K.T_purchase));
            // The goods tab uses its own callback instead of SelectTab, so that opening it also
            // loads the ABC counts.
            RenderTabButton(b, 11, K.T_goods, "商品设置", EventCallback.Factory.Create<MouseEventArgs>(this, OnGoodsTabClick));
            RenderTabButton(b, 12, K.T_system, "系统设置", SelectTab(K.T_system));
            b.CloseElement();

            // Each body gets its own sequence number and region, so switching tabs swaps one
            // region for another without mixing their inner sequence numbers.
            if (ActiveTab == K.T_basic) RenderTabContent(b, 13, RenderBasicTab);
            if (ActiveTab == K.T_sale) RenderTabContent(b, 14, RenderSaleTab);
            if (ActiveTab == K.T_member) RenderTabContent(b, 15, RenderMemberTab);
            if (ActiveTab == K.T_purchase) RenderTabContent(b, 16, RenderPurchaseTab);
            if (ActiveTab == K.T_goods) RenderTabContent(b, 17, RenderGoodsTab);
            if (ActiveTab == K.T_system) RenderTabContent(b, 18, RenderSystemTab);
        }

        /// <summary>
        /// Basic tab: maintenance periods, the promotion switch and the default hospital and doctor
        /// for external prescriptions. Every control reads and writes ParamDict by its K code.
        /// </summary>
        private void RenderBasicTab(RenderTreeBuilder b)
        {
            RenderSection(b, 0, "商品养护", body =>
            {
                // Unit inputs are number-typed text fields; the value is still kept as a string in
                // the row.
                RenderUnitInputItem(body, 0, "近效期催销时间", "药品有效期距今小于该天数时提醒催销", K.DrgCloseUsefulTime, BasicW, "天");
                RenderSwitchItem(body, 1, "启用近效期提醒", "是否在销售时提示近效期药品", K.CloseUsefulDate);
                RenderUnitInputItem(body, 2, "药品重点养护时间", "重点养护的周期时长", K.DrgKeyCTime, BasicW, "小时");
                RenderUnitInputItem(body, 3, "药品巡查养护时间", "巡查养护的周期时长", K.DrgInsptCTime, BasicW, "月");
                RenderSwitchItem(body, 4, "锁定过期药品", "过期药品禁止销售出库", K.IsSaleExpiredDrug);
                RenderUnitInputItem(body, 5, "长时间摆放时间", "商品长时间摆放未销售的预警阈值", K.LongTimeQ, BasicW, "月");
            });
            RenderSection(b, 1, "业务开关", body =>
            {
                RenderSwitchItem(body, 0, "禁止促销使用药品", "促销活动中不允许使用药品类商品", K.IsNotAllowPromotionUseYaoPin);
            });
            RenderSection(b, 2, "外部处方设置", body =>
            {
                // Free-text fields; whatever is typed is stored unchanged, and null is stored as
                // an empty string.
                RenderTextItem(body, 0, "默认医院", "外部处方的默认医院名称", K.Hospital, BasicW);
                RenderTextItem(body, 1, "默认医生", "外部处方的默认医生名称", K.Doct, BasicW);
            });
        }

        /// <summary>
        /// Sale tab: prescription and special-drug switches, sale rules, price warning bounds and
        /// rounding options.
        /// </summary>
        private void RenderSaleTab(RenderTreeBuilder b)
        {
            RenderSection(b, 0, "处方药管理", body =>
            {
                RenderSwitchItem(body, 0, "不允许销售处方药", "启用后禁止在前台直接销售处方药", K.CanSaleRcpDrg);
                RenderSwitchItem(body, 1, "处方药必须登记后销售", "处方药必须通过登记处方单才能出售", K.CanRegSaleRcpDrg);
                RenderSwitchItem(body, 2, "特殊药品弹框提示", "销售特殊药品或处方药时弹出操作提示", K.IsEnablePrompt);
                RenderSwitchItem(body, 3, "启用配伍药品检查", "销售时检查药品配伍禁忌", K.IsCompatibilityGood);
            });
            RenderSection(b, 1, "特殊药品管理", body =>
            {
                RenderSwitchItem(body, 0, "启用特殊药品管理", "识别含麻黄碱/可待因/曲马多等特殊管理药品，加购时弹出实名登记提示", K.IsSpecialDrugType);
                RenderSwitchItem(body, 1, "特殊药品必须登记身份证", "结算前强制要求特殊药品已完成实名登记（购买人姓名+身份证），未登记不予结算", K.SpecialDrugMustRegId);
                RenderSwitchItem(body, 2, "特殊药品必须登记处方", "购物车含特殊药品时，结算前强制要求登记处方信息，未登记不予结算", K.SpecialDrugMustRegRcp);
            });
            RenderSection(b, 2, "销售规则", body =>
            {
                RenderSwitchItem(body, 0, "允许负库存销售", "库存不足时仍允许销售出库", K.SaleCanNgtvStk);
                RenderSwitchItem(body, 1, "结账自动填写金额", "结账时自动将应付金额填入收款栏", K.IsAutoSum);
                RenderSwitchItem(body, 2, "优惠价不低于进价", "销售折扣后的价格不能低于商品进货价", K.SaleFavorableBuyIn);
                RenderSwitchItem(body, 3, "中药按副数倍数销售", "购物车含中药饮片/草药时，结算预览页可按方剂副数倍数批量计算各味中药数量", K.IsRatioSale);
                RenderSwitchItem(body, 4, "可修改折扣与实收金额", "结账时允许手动修改折扣比例和实收总金额", K.IsEditSettlementWay);
                RenderSwitchItem(body, 5, "收银员默认为销售员", "结账时默认将收银员设为销售员", K.IsSellor);
                RenderUnitInputItem(body, 6, "最多允许支付类型数", "一笔销售订单最多允许的支付方式数量", K.MaxPayMode, SaleW, "种");
            });
            RenderSection(b, 3, "价格预警", body =>
            {
                RenderSwitchItem(body, 0, "启用不合理价格提醒", "商品价格超出设定范围时给出警告提示", K.IsPriceWarn);
                // The price bounds use plain text inputs, so the stored value is not limited to
                // numbers here.
                RenderTextItem(body, 1, "最小合理价格", "商品价格低于此值时触发预警", K.MinPrice, SaleW);
                RenderTextItem(body, 2, "最大合理价格", "商品价格高于此值时触发预警", K.MaxPrice, SaleW);
            });
            RenderSection(b, 4, "抹零设置", body =>
            {
                // Pill groups store the chosen option code, for example "2" for the second
                // rounding type, through SetStr.
                RenderPillItem(body, 0, "抹零类型", "对实付金额进行抹零的单位", OptsMalingType,
                    () => GetStr(K.MalingType), v => SetStr(K.MalingType, v));
                RenderPillItem(body, 1, "抹零方式", "选择抹零的计算规则", OptsMalingMethod,
                    () => GetStr(K.MalingMethod), v => SetStr(K.MalingMethod, v));
                RenderTextItem(body, 2, "抹零最大值", "单笔抹零的最大金额限制，0 表示不限", K.MalingMax, SaleW);
            });
        }

        /// <summary>
        /// Member tab: points rules and member benefits, all bound to ParamDict.
        /// </summary>
        private void RenderMemberTab(RenderTreeBuilder b)
        {
            RenderSection(b, 0, "积分规则", body =>
            {
                RenderSwitchItem(body, 0, "特价商品参与积分", "特价商品销售时是否正常计算积分", K.IsPtpIntegral);
                RenderPillItem(body, 1, "积分方式", "按消费金额或按商品数量来计算积分", OptsIntegraiWay,
                    () => GetStr(K.IntegraiWay), v => SetStr(K.IntegraiWay, v));
                // The last argument is false, so this field is not number-typed and accepts any
                // text.
                RenderUnitInputItem(body, 2, "积分系数", "按金额积分时，每消费 1 元可获得的积分数", K.GradeRate, MemberW, "分/元", false);
                RenderTextItem(body, 3, "满额积分门槛", "消费满该金额才开始计算积分", K.GradeRateYuan, MemberW);
                RenderUnitInputItem(body, 4, "达标积分值", "消费达到门槛后可积累的分值", K.GradeRateFen, MemberW, "分");
            });
            RenderSection(b, 1, "会员权益", body =>
            {
                RenderSwitchItem(body, 0, "启用会员价", "会员消费时使用专属的会员优惠价格", K.IsMemberPrice);
                RenderSwitchItem(body, 1, "验证会员密码", "积分兑换或会员消费时需要输入密码", K.IsCheckVip);
                RenderSwitchItem(body, 2, "生日特权提醒", "会员生日期间销售时给予友情提示", K.IsBirthDay);
                RenderUnitInputItem(body, 3, "生日前提醒天数", "会员生日前提前几天开始显示提醒", K.BirthDayBefor, MemberW, "天");
                RenderUnitInputItem(body, 4, "生日后提醒天数", "会员生日后延续几天还保持提醒", K.BirthDayAfter, MemberW, "天");
            });
        }

        /// <summary>
        /// Purchase tab: supplier and approval switches and the automatic price adjustment
        /// settings.
        /// </summary>
        private void RenderPurchaseTab(RenderTreeBuilder b)
        {
            RenderSection(b, 0, "采购管控", body =>
            {
                RenderSwitchItem(body, 0, "严格控制首营审批", "新供应商或新商品必须完成首营审批才能采购", K.IsCtrlApv);
                RenderSwitchItem(body, 1, "未做采购订单不可收货", "必须先创建采购订单，才允许做收货入库操作", K.NoPurNoBuyIn);
                RenderSwitchItem(body, 2, "严格控制供应商经营范围", "供应商只能供应其资质范围内的商品品类", K.IsControlScope);
                RenderSwitchItem(body, 3, "严格控制供应商资质", "供应商资质证件过期后，系统将禁止向其采购", K.ControlSupplier);
                RenderSwitchItem(body, 4, "允许拆零购进", "允许进货时按拆零单位（非整箱）采购", K.IsAllowChaiLingBuyin);
            });
            RenderSection(b, 1, "价格调整", body =>
            {
                RenderSwitchItem(body, 0, "根据进价自动调整销售价", "收货后自动按进价乘以价格比例更新零售价", K.IsAutoRetailPrice);
                // The page stores only the percentage; the formula in the description is applied
                // by other code.
                RenderUnitInputItem(body, 1, "价格比例", "销售价 = 进货价 × 价格比例 ÷ 100", K.PriceRate, PurchaseW, "%");
                RenderSwitchItem(body, 2, "验证添加商品价格为零", "添加商品时若价格为 0 则弹出警告提醒", K.IsVerifyPrice);
            });
        }

        /// <summary>
        /// Goods tab: its controls write the vAbc* fields, not ParamDict, so the header save button
        /// does not save them. They take effect only through the apply button at the bottom.
        /// </summary>
        private void RenderGoodsTab(RenderTreeBuilder b)
        {
            RenderSection(b, 0, "按 ABC 分类批量设置商品", body =>
            {
                RenderItem(body, 0, "目标 ABC 分类", AbcTargetDesc, b2 =>
                {
                    b2.OpenElement(0, "div");
                    b2.AddAttribute(1, "class", "member-pill-group");
                    // One pill per class letter. A click updates vAbcTarget and reloads that
                    // class's count.
                    foreach (var abc in AbcOptions)
                    {
                        // Copied per button, so each button's click passes its own letter.
                        var target = abc;
                        b2.OpenElement(2, "button");
                        b2.AddAttribute(3, "type", "button");
                        b2.AddAttribute(4, "class", vAbcTarget == target ? "member-pill-btn active" : "member-pill-btn");
                        b2.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnAbcTargetClick(target)));
                        b2.AddContent(6, target);
                        b2.AddContent(7, " 类");
                        b2.CloseElement();
                    }
                    b2.CloseElement();
                });
                // Each toggle pairs a "change this item" checkbox with a value switch. The getters
                // and setters are lambdas over the vAbc* fields, because RenderAbcToggleItem
                // receives plain bool values.
                RenderAbcToggleItem(body, 1, "允许收银改价", "是否允许销售时调整售价；先勾选「更改此项」再选择值，不勾选则不改动商品现有配置",
                    vAbcSetPosEditSalePrice, v => vAbcSetPosEditSalePrice = v, () => vAbcSetPosEditSalePrice,
                    vAbcPosEditSalePriceValue, v => vAbcPosEditSalePriceValue = v, "允许", "禁止");
                RenderAbcToggleItem(body, 2, "允许收银折扣", "是否允许销售时调整打折比例；先勾选「更改此项」再选择值",
                    vAbcSetPosEditDiscount, v => vAbcSetPosEditDiscount = v, () => vAbcSetPosEditDiscount,
                    vAbcPosEditDiscountValue, v => vAbcPosEditDiscountValue = v, "允许", "禁止");
                RenderAbcToggleItem(body, 3, "启用提成", "是否启用销售提成；先勾选「更改此项」再选择值",
                    vAbcSetCommission, v => vAbcSetCommission = v, () => vAbcSetCommission,
                    vAbcCommissionEnabled, v => vAbcCommissionEnabled = v, "启用", "停用");
                // The commission type and rate are shown only when commission is both selected for
                // change and switched on, matching when OnApplyAbcSettingsClick writes them.
                if (vAbcSetCommission && vAbcCommissionEnabled)
                {
                    RenderPillItem(body, 4, "提成方式", "按销售金额比例或按销售利润比例计算提成", OptsAbcCommissionType,
                        () => vAbcCommissionType, v => vAbcCommissionType = v);
                    // Type "2" labels the rate as a profit rate; any other type labels it as a
                    // sales amount rate.
                    RenderItem(body, 5, vAbcCommissionType == "2" ? "销售利润提成比例" : "销售金额提成比例", "按所选提成方式写入对应比例字段", b2 =>
                    {
                        // The rate is limited to 0–100 in steps of 0.1. Its ValueExpression points
                        // at vAbcCommissionRate so the input can bind to that field.
                        b2.OpenComponent<AntDesign.InputNumber<decimal>>(0);
                        b2.AddAttribute(1, "Min", 0m);
                        b2.AddAttribute(2, "Max", 100m);
                        b2.AddAttribute(3, "Step", 0.1m);
                        b2.AddAttribute(4, "Style", "width:200px");
                        b2.AddAttribute(5, "Value", vAbcCommissionRate);
                        b2.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<decimal>(this, v => { vAbcCommissionRate = v; }));
                        b2.AddAttribute(7, "ValueExpression", (Expression<Func<decimal>>)(() => vAbcCommissionRate));
                        b2.CloseComponent();
                    });
                }
                // These sequence numbers continue after the items above inside the same section
                // body.
                body.OpenElement(6, "div");
                body.AddAttribute(7, "style", "display:flex; justify-content:flex-end; padding:12px 0 4px;");
                body.OpenComponent<PermView>(8);
                body.AddAttribute(9, "Action", "Edit");
                body.AddAttribute(10, "ChildContent", (RenderFragment)(b2 =>
                {
                    b2.OpenComponent<AntDesign.Button>(0);
                    b2.AddAttribute(1, "Type", "primary");
                    // AbcApplying keeps the button in its loading state until
                    // OnApplyAbcSettingsClick finishes.
                    b2.AddAttribute(2, "Loading", AbcApplying);
                    b2.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnApplyAbcSettingsClick));
                    b2.AddAttribute(4, "ChildContent", (RenderFragment)(b3 => b3.AddContent(0, "应用到该分类")));
                    b2.CloseComponent();
                }));
                body.CloseComponent();
                body.CloseElement();
            });
        }

        /// <summary>
        /// System tab: update, login and paging switches, plus the month-end prompt and the default
        /// query date range.
        /// </summary>
        private void RenderSystemTab(RenderTreeBuilder b)
        {
            RenderSection(b, 0, "系统功能", body =>
            {
                RenderSwitchItem(body, 0, "自动更新", "检测到新版本时后台自动下载并提示更新", K.IsAutoUpdateNew);
                RenderSwitchItem(body, 1, "登录时记住密码", "下次打开系统时自动填写上次登录的账号密码", K.IsRemember);
                RenderUnitInputItem(body, 2, "每页默认显示条数", "列表页面默认的分页大小", K.PageSize, SystemW, "条");
            });
            RenderSection(b, 1, "库存管理", body =>
            {
                RenderSwitchItem(body, 0, "月末提示月结", "每月最后一天是否弹出月结操作提示", K.IsMonthBalance);
                // The options come from DateInitService, and the choice is stored as the parameter
                // row's string value.
                RenderPillItem(body, 1, "列表页默认时间区间", "所有列表页查询的默认开始时间", DateInitService.Options,
                    () => GetStr(K.DefaultQueryDateRange), v => SetStr(K.DefaultQueryDateRange, v));
            });
        }

        // ---------- 布局 Helpers ----------

        private EventCallback<MouseEventArgs> SelectTab(string tab) =>
            EventCallback.Factory.Create<MouseEventArgs>(this, () => { ActiveTab = tab; });

        /// <summary>
        /// Wrapped in a region so the inner sequence numbers can restart at 0 for every button.
        /// </summary>
        private void RenderTabButton(RenderTreeBuilder b, int seq, string tab, string text, EventCallback<MouseEventArgs> onClick)
        {
            b.OpenRegion(seq);
            b.OpenElement(0, "button");
            b.AddAttribute(1, "class", TabCls(tab));
            b.AddAttribute(2, "onclick", onClick);
            b.AddContent(3, text);
            b.CloseElement();
            b.CloseRegion();
        }

        /// <summary>
        /// Wraps a tab body in the content div, inside a region keyed by the caller's sequence
        /// number.
        /// </summary>
        private void RenderTabContent(RenderTreeBuilder b, int seq, RenderFragment content)
        {
            b.OpenRegion(seq);
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "sp-tab-content");
            b.AddContent(2, content);
            b.CloseElement();
            b.CloseRegion();
        }

        /// <summary>
        /// A titled block. The body fragment's own items use sequence numbers starting at 0, which
        /// is safe because of the region.
        /// </summary>
        private void RenderSection(RenderTreeBuilder b, int seq, string title, RenderFragment body)
        {
            b.OpenRegion(seq);
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "sp-section");
            b.OpenElement(2, "div");
            b.AddAttribute(3, "class", "sp-section-title");
            b.AddContent(4, title);
            b.CloseElement();
            b.OpenElement(5, "div");
            b.AddAttribute(6, "class", "sp-section-body");
            b.AddContent(7, body);
            b.CloseElement();
            b.CloseElement();
            b.CloseRegion();
        }

        /// <summary>
        /// Every row control is rendered through SpItem with a label and a description; the control
        /// itself is the child content.
        /// </summary>
        private void RenderItem(RenderTreeBuilder b, int seq, string label, string desc, RenderFragment content)
        {
            b.OpenRegion(seq);
            b.OpenComponent<SpItem>(0);
            b.AddAttribute(1, "Label", label);
            b.AddAttribute(2, "Desc", desc);
            b.AddAttribute(3, "ChildContent", content);
            b.CloseComponent();
            b.CloseRegion();
        }

        /// <summary>
        /// The switch is not two-way bound. It shows GetBool(code) at render time, and OnChange
        /// writes "1" or "0" through SetBool. If the code has no row, the switch shows off and
        /// changes are dropped.
        /// </summary>
        private void RenderSwitchItem(RenderTreeBuilder b, int seq, string label, string desc, string code)
        {
            RenderItem(b, seq, label, desc, b2 =>
            {
                b2.OpenComponent<AntDesign.Switch>(0);
                b2.AddAttribute(1, "Checked", GetBool(code));
                b2.AddAttribute(2, "OnChange", EventCallback.Factory.Create<bool>(this, v => SetBool(code, v)));
                b2.CloseComponent();
            });
        }

        /// <summary>
        /// Shows GetStr(code). Each ValueChanged call writes back through SetStr and marks the row
        /// changed.
        /// </summary>
        private void RenderTextItem(RenderTreeBuilder b, int seq, string label, string desc, string code, string style)
        {
            RenderItem(b, seq, label, desc, b2 =>
            {
                b2.OpenComponent<AntDesign.Input<string>>(0);
                b2.AddAttribute(1, "Value", GetStr(code));
                b2.AddAttribute(2, "ValueChanged", EventCallback.Factory.Create<string>(this, v => SetStr(code, v)));
                b2.AddAttribute(3, "Style", style);
                b2.CloseComponent();
            });
        }

        /// <summary>
        /// Like RenderTextItem, but it adds the unit as an after-addon and an outer wrapper width.
        /// </summary>
        private void RenderUnitInputItem(RenderTreeBuilder b, int seq, string label, string desc, string code, string wrapperStyle, string unit, bool isNumber = true)
        {
            RenderItem(b, seq, label, desc, b2 =>
            {
                b2.OpenComponent<AntDesign.Input<string>>(0);
                // Sets the input type to number only when isNumber is true.
                if (isNumber)
                    b2.AddAttribute(1, "Type", "number");
                b2.AddAttribute(2, "Value", GetStr(code));
                b2.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<string>(this, v => SetStr(code, v)));
                b2.AddAttribute(4, "Style", "width:100%");
                b2.AddAttribute(5, "WrapperStyle", wrapperStyle);
                b2.AddAttribute(6, "AddOnAfter", (RenderFragment)(b3 => b3.AddContent(0, unit)));
                b2.CloseComponent();
            });
        }

        /// <summary>
        /// current() is evaluated for each button at render time to choose the active class. select
        /// runs on click, and the re-render after the callback moves the highlight.
        /// </summary>
        private void RenderPillItem(RenderTreeBuilder b, int seq, string label, string desc,
            IEnumerable<(string Value, string Label)> options, Func<string> current, Action<string> select)
        {
            RenderItem(b, seq, label, desc, b2 =>
            {
                b2.OpenElement(0, "div");
                b2.AddAttribute(1, "class", "member-pill-group");
                foreach (var opt in options)
                {
                    var value = opt.Value;
                    b2.OpenElement(2, "button");
                    b2.AddAttribute(3, "type", "button");
                    b2.AddAttribute(4, "class", current() == value ? "member-pill-btn active" : "member-pill-btn");
                    b2.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => select(value)));
                    b2.AddContent(6, opt.Label);
                    b2.CloseElement();
                }
                b2.CloseElement();
            });
        }

        /// <summary>
        /// apply and value are captured at render time, and changes go out through setApply and
        /// setValue. The value switch is disabled until the checkbox is ticked; only the checkbox
        /// also gets an expression.
        /// </summary>
        private void RenderAbcToggleItem(RenderTreeBuilder b, int seq, string label, string desc,
            bool apply, Action<bool> setApply, Expression<Func<bool>> applyExpression,
            bool value, Action<bool> setValue, string onText, string offText)
        {
            RenderItem(b, seq, label, desc, b2 =>
            {
                b2.OpenComponent<AntDesign.Space>(0);
                b2.AddAttribute(1, "ChildContent", (RenderFragment)(b3 =>
                {
                    b3.OpenComponent<AntDesign.SpaceItem>(0);
                    b3.AddAttribute(1, "ChildContent", (RenderFragment)(b4 =>
                    {
                        b4.OpenComponent<AntDesign.Checkbox>(0);
                        b4.AddAttribute(1, "Checked", apply);
                        b4.AddAttribute(2, "CheckedChanged", EventCallback.Factory.Create<bool>(this, setApply));
                        b4.AddAttribute(3, "CheckedExpression", applyExpression);
                        b4.AddAttribute(4, "ChildContent", (RenderFragment)(b5 => b5.AddContent(0, "更改此项")));
                        b4.CloseComponent();
                    }));
                    b3.CloseComponent();
                    b3.OpenComponent<AntDesign.SpaceItem>(2);
                    b3.AddAttribute(3, "ChildContent", (RenderFragment)(b4 =>
                    {
                        b4.OpenComponent<AntDesign.Switch>(0);
                        b4.AddAttribute(1, "Disabled", !apply);
                        b4.AddAttribute(2, "CheckedChildren", onText);
                        b4.AddAttribute(3, "UnCheckedChildren", offText);
                        b4.AddAttribute(4, "Checked", value);
                        b4.AddAttribute(5, "CheckedChanged", EventCallback.Factory.Create<bool>(this, setValue));
                        b4.CloseComponent();
                    }));
                    b3.CloseComponent();
                }));
                b2.CloseComponent();
            });
        }

        // ---------- 生命周期 ----------

        protected override async Task OnInitializedAsync()
        {
            // Blazor renders the page while this await is pending, and Loading is already true, so
            // the spinner shows until the data arrives.
            await LoadData();
        }

        /// <summary>
        /// On success, AllData and ParamDict are both replaced. Any failure becomes an error toast,
        /// and Loading is always reset in finally.
        /// </summary>
        private async Task LoadData()
        {
            this.Loading = true;
            try
            {
                var param = this.ModelCreator.Create<BaseGetParam>();
                // A page size of 9999 fetches all parameters in a single page.
                param.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 9999 };
                // The DAL call is synchronous, so it runs on the thread pool to avoid blocking the
                // render thread.
                var list = await Task.Run(() => this.DataParamDal.GetAllDataParamList(param));
                // A null result becomes an empty list, which leaves every control at its empty or
                // off default.
                this.AllData = list ?? new List<DataParamDto>();
                // ToDictionary throws if two codes differ only by case. In that case AllData
                // already holds the new list, ParamDict keeps its earlier contents, and the catch
                // shows the error.
                this.ParamDict = this.AllData.ToDictionary(x => x.Code, x => x, StringComparer.OrdinalIgnoreCase);
            }
            catch (Exception ex)
            {
                // Shows the exception message after a fixed prefix.
                await this.Message.Error("加载失败：" + ex.Message);
            }
            finally
            {
                this.Loading = false;
            }
        }

        /// <summary>
        /// Saves only the rows edited since the last successful save. The done-reset and the cache
        /// refresh happen only after the DAL write returns.
        /// </summary>
        private async Task OnSaveClick()
        {
            this.Saving = true;
            try
            {
                // Rows are flagged by SetBool and SetStr. Picking the same value again still flags
                // the row.
                var changed = this.AllData.Where(x => x.IsValueChanged).ToList();
                if (changed.Count == 0)
                {
                    await this.Message.Info("没有需要保存的修改");
                    // This return still runs the finally block, so Saving is reset.
                    return;
                }
                await Task.Run(() => this.DataParamDal.SaveDataParamList(changed));
                // Flags are cleared only after a successful save. If the save throws, they stay
                // set, and the next click resends the same rows.
                foreach (var item in changed)
                    item.IsValueChanged = false;
                // Asks the date service to drop its cache after the saved parameters change.
                this.DateInit.InvalidateCache();
                try
                {
                    // The page size comes from SystemContext.Settings, not ParamDict. For example,
                    // 0 or a missing value gives 20, 3 is raised to 5, and 1000 is capped at 500.
                    var ps = SystemContext?.Settings?.PageSize ?? 0;
                    PagerInfo.DefaultListPageSize = Math.Clamp(ps <= 0 ? 20 : ps, 5, 500);
                }
                catch { }
                // Reports how many rows were sent, for example 3 when three parameters were
                // edited.
                await this.Message.Success($"保存成功，共更新 {changed.Count} 项参数");
            }
            catch (Exception ex)
            {
                await this.Message.Error("保存失败：" + ex.Message);
            }
            finally
            {
                this.Saving = false;
            }
        }

        // ---------- 商品设置页：按 ABC 分类批量设置 ----------
        private string vAbcTarget = "A";
        /// <summary>
        /// The -1 sentinel keeps AbcTargetDesc from printing a count before one has been loaded.
        /// </summary>
        private int AbcTargetCount = -1;       // -1 表示未加载
        /// <summary>
        /// Printed only when greater than 0; -1 and 0 both leave that part out.
        /// </summary>
        private int AbcUnclassifiedCount = -1; // -1 表示未加载

        /// <summary>
        /// Builds the goods-class description. With 12 goods in class A and 3 unclassified, it
        /// joins both parts with "；". With no count loaded yet, it returns the prompt text.
        /// </summary>
        private string AbcTargetDesc
        {
            get
            {
                var parts = new List<string>();
                if (AbcTargetCount >= 0)
                    parts.Add($"当前 {vAbcTarget} 类共 {AbcTargetCount} 个商品");
                if (AbcUnclassifiedCount > 0)
                    parts.Add($"另有 {AbcUnclassifiedCount} 个商品尚未设置 ABC 分类（不受本工具影响）");
                return parts.Count > 0 ? string.Join("；", parts) : "选择要批量设置的商品 ABC 分类";
            }
        }

        /// <summary>
        /// Sets ActiveTab to the same value as K.T_goods, then loads both counts.
        /// </summary>
        private async Task OnGoodsTabClick()
        {
            ActiveTab = "goods";
            await LoadAbcCountsAsync();
        }

        /// <summary>
        /// On failure, the count keeps its previous value.
        /// </summary>
        private async Task OnAbcTargetClick(string abc)
        {
            vAbcTarget = abc;
            try { AbcTargetCount = await GoodsBaseinfoDal.CountGoodsByAbcAsync(abc); } catch { }
        }

        /// <summary>
        /// Read when applying: "2" selects profit-based commission, and any other value selects
        /// amount-based.
        /// </summary>
        private string vAbcCommissionType = "1"; // "1"=按金额 "2"=按利润

        /// <summary>
        /// Loads the class count first, then the unclassified count. StateHasChanged runs only if
        /// both calls succeed. An exception keeps whatever was assigned before it.
        /// </summary>
        private async Task LoadAbcCountsAsync()
        {
            try
            {
                AbcTargetCount = await GoodsBaseinfoDal.CountGoodsByAbcAsync(vAbcTarget);
                AbcUnclassifiedCount = await GoodsBaseinfoDal.CountGoodsWithoutAbcAsync();
                StateHasChanged();
            }
            catch { }
        }

        // "更改此项"开关：为 true 时才把下方对应参数算进批量更新
        private bool AbcApplying;
        /// <summary>
        /// Each vAbcSet* flag decides whether its paired value is sent. An unticked item leaves
        /// that goods setting unchanged.
        /// </summary>
        private bool vAbcSetPosEditSalePrice;
        private bool vAbcPosEditSalePriceValue;
        private bool vAbcSetPosEditDiscount;
        private bool vAbcPosEditDiscountValue;
        private bool vAbcSetCommission;
        private bool vAbcCommissionEnabled;
        /// <summary>
        /// Checked against zero only when commission is being changed and enabled.
        /// </summary>
        private decimal vAbcCommissionRate;

        /// <summary>
        /// Checks run before any DAL call: at least one item must be ticked, and an enabled
        /// commission needs a positive rate. It then recounts, asks for confirmation and sends one
        /// update for the class.
        /// </summary>
        private async Task OnApplyAbcSettingsClick()
        {
            if (!vAbcSetPosEditSalePrice && !vAbcSetPosEditDiscount && !vAbcSetCommission)
            {
                await this.Message.Warning("请至少勾选一项「更改此项」的设置项");
                return;
            }
            // A 0 rate is allowed when commission is being switched off, because the rate is not
            // sent in that case.
            if (vAbcSetCommission && vAbcCommissionEnabled && vAbcCommissionRate <= 0)
            {
                await this.Message.Warning("启用提成时请填写大于 0 的提成比例");
                return;
            }
            AbcApplying = true;
            try
            {
                // Recounted at apply time rather than reusing the shown count, so the confirm text
                // uses a current number.
                var total = await GoodsBaseinfoDal.CountGoodsByAbcAsync(vAbcTarget);
                AbcTargetCount = total;
                if (total <= 0)
                {
                    await this.Message.Info(vAbcTarget + " 类暂无商品，无需设置");
                    // Returns before the confirm dialog; finally still clears AbcApplying.
                    return;
                }
                var ok = await this.Message.ConfirmAsync(
                    $"将更新 {vAbcTarget} 类 {total} 个商品的所选设置，覆盖其现有个性化配置，确认？",
                    "批量设置确认", "确定", "取消", "primary");
                // Cancelling returns without any update; finally still resets the button.
                if (!ok) return;

                // Only ticked items get values; the fields for unticked items are left unset on
                // the parameter.
                var p = new UpdateGoodsSettingsByAbcParam { Abc = vAbcTarget };
                if (vAbcSetPosEditSalePrice) p.IsAllowPosEditSalePrice = vAbcPosEditSalePriceValue;
                if (vAbcSetPosEditDiscount) p.IsAllowPosEditDiscount = vAbcPosEditDiscountValue;
                if (vAbcSetCommission)
                {
                    p.IsUseCommission = vAbcCommissionEnabled;
                    if (vAbcCommissionEnabled)
                    {
                        // Only one rate field is set, chosen by type: profit writes
                        // CommissionProfitRate, and amount writes CommissionSalesPriceRate.
                        if (vAbcCommissionType == "2")
                        {
                            p.CommissionType = CommissionType.Profit;
                            p.CommissionProfitRate = vAbcCommissionRate;
                        }
                        else
                        {
                            p.CommissionType = CommissionType.Amount;
                            p.CommissionSalesPriceRate = vAbcCommissionRate;
                        }
                    }
                }
                // Reports the number the DAL returns, which can differ from the count shown in the
                // confirm text.
                var n = await GoodsBaseinfoDal.UpdateGoodsSettingsByAbcAsync(p);
                await this.Message.Success($"已更新 {n} 个商品");
            }
            catch (Exception ex)
            {
                await this.Message.Error("批量设置失败：" + ex.Message);
            }
            finally
            {
                AbcApplying = false;
            }
        }

        // ---------- 参数取值 Helpers ----------

        private bool GetBool(string code)
        {
            // Trims and lowercases before comparing, so " TRUE " and "1" read as true. Null, "yes"
            // or a missing code read as false.
            if (!ParamDict.TryGetValue(code, out var d)) return false;
            var v = d.Value?.Trim().ToLower();
            return v == "1" || v == "true";
        }

        private void SetBool(string code, bool value)
        {
            // Writes "1" or "0", which GetBool reads back, and flags the row for saving. Codes
            // without a row are ignored.
            if (!ParamDict.TryGetValue(code, out var d)) return;
            d.Value = value ? "1" : "0";
            d.IsValueChanged = true;
        }

        private string GetStr(string code)
        {
            // A missing code or a null value both return an empty string.
            if (!ParamDict.TryGetValue(code, out var d)) return "";
            return d.Value ?? "";
        }

        private void SetStr(string code, string value)
        {
            if (!ParamDict.TryGetValue(code, out var d)) return;
            // A null value is stored as an empty string, and the row is flagged for saving.
            d.Value = value ?? "";
            d.IsValueChanged = true;
        }

        private int GetInt(string code)
        {
            // Returns 0 for a missing code or non-numeric text such as "abc".
            if (!ParamDict.TryGetValue(code, out var d)) return 0;
            return int.TryParse(d.Value, out var v) ? v : 0;
        }

        /// <summary>
        /// Adds the active class only to the button whose key equals ActiveTab.
        /// </summary>
        private string TabCls(string tab) => ActiveTab == tab ? "sp-tab-btn active" : "sp-tab-btn";

        // 下拉选项
        private static readonly (string Value, string Label)[] OptsMalingType = new[]
        {
            ("0", "不抹零"), ("1", "抹分"), ("2", "抹角"), ("3", "抹元")
        };

        /// <summary>
        /// The first item of each tuple is the code stored in the parameter row, and the second is
        /// the pill label.
        /// </summary>
        private static readonly (string Value, string Label)[] OptsMalingMethod = new[]
        {
            ("1", "四舍五入"), ("2", "全部舍去"), ("3", "全部进位")
        };

        /// <summary>
        /// Points method codes; MemberTab stores the chosen one under IntegraiWay.
        /// </summary>
        private static readonly (string Value, string Label)[] OptsIntegraiWay = new[]
        {
            ("1", "按金额积分"), ("2", "按数量积分")
        };

        /// <summary>
        /// Class letters offered as pills; the same letter is sent as the Abc value of the update
        /// parameter.
        /// </summary>
        private static readonly string[] AbcOptions = new[] { "A", "B", "C" };

        /// <summary>
        /// Codes here must match the "2" check in OnApplyAbcSettingsClick and in the rate label.
        /// </summary>
        private static readonly (string Value, string Label)[] OptsAbcCommissionType = new[]
        {
            ("1", "按销售金额"), ("2", "按销售利润")
        };
    }
}
