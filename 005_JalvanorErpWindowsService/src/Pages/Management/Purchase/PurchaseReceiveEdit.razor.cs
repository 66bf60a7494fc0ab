using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using System;
using Jalvanor.Erp.CommonUtils;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Purchase
{
    [Route("/management/purchase-receive/edit")]
    [Route("/management/purchase-receive/edit/{OrderNo}")]
    public partial class PurchaseReceiveEdit : ComponentBase
    {
        /// <summary>
        /// 是否只读（已完成状态）
        /// </summary>
        private bool IsReadonly = false;

        /// <summary>
        /// 保存中标记
        /// </summary>
        private bool Saving = false;

        /// <summary>
        /// 备注行可见性（点击"备注"按钮展开）
        /// </summary>
        private bool ShowRemark = false;

        /// <summary>
        /// 送货日期
        /// </summary>
        private DateTime? vOrderTime;

        /// <summary>
        /// 商品选择弹出层引用
        /// </summary>
        private GoodsDrawerSelect UcGoodsDrawerSelect;



        /// <summary>
        /// 追溯码导入弹出层引用
        /// </summary>
        private TraceCodeImportDrawer UcTraceImportDrawer;

        /// <summary>
        /// 追溯码重复二次确认弹窗引用
        /// </summary>
        private TraceCodeDuplicateConfirmModal UcTraceDuplicateModal;

        /// <summary>
        /// 审核区保存二次确认弹窗引用
        /// </summary>
        private AuditConfirmModal UcAuditConfirmModal;

        /// <summary>
        /// 追溯码查看详情弹出层引用
        /// </summary>
        private TraceCodeDetailDrawer UcTraceCodeDetailDrawer;

        #region 冷链配送
        /// <summary>
        /// 冷链配送弹出层显示标记
        /// </summary>
        private bool ColdChainDrawerVisible = false;
        #endregion

        #region 提取采购单
        /// <summary>
        /// 提取采购单弹出层显示标记
        /// </summary>
        private bool ExtractModalVisible = false;

        /// <summary>
        /// 提取采购单加载中标记
        /// </summary>
        private bool ExtractLoading = false;

        /// <summary>
        /// 提取采购单查询开始日期
        /// </summary>
        private DateTime? vExtractStartTime;

        /// <summary>
        /// 提取采购单查询结束日期
        /// </summary>
        private DateTime? vExtractEndTime;

        /// <summary>
        /// 过渡采购单号（提取自采购单）
        /// </summary>
        private string vFromPurchaseOrderNo;
        #endregion
    }
}
