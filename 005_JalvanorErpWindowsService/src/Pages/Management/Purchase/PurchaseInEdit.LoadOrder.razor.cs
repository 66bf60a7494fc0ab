/*
 * Loads a purchase-in order by its number and fills the page state from it. It fetches the header
 * first, falling back to a fresh DTO when nothing is found, and makes audited orders read-only. It
 * then fetches the detail lines, collects their non-empty goods codes, and finally loads
 * batch-shelf relations. The queries run through Task.Run, and any failure is shown as an error
 * message.
 */
using AntDesign;
using Microsoft.AspNetCore.Components;
using Jalvanor.Erp.Blls;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Purchase;

/// <summary>
/// 采购入库编辑页面
/// </summary>
public partial class PurchaseInEdit
{
    [Inject] private TradeBuyinBll BuyinBll { get; set; }

    /// <summary>
    /// 加载入库单主表和明细,
    /// 随后加载批次库位关系
    /// </summary>
    private async Task LoadOrder()
    {
        // A single catch covers both queries and LoadBatchShelfRelations, so a failure partway
        // leaves the fields assigned before it in place.
        try
        {
            // 加载入库单主表数据
            GetBuyinMainListParam param = ModelCreator.Create<GetBuyinMainListParam>();
            param.OrderNo = OrderNo;
            ((BaseGetParam)param).PagerInfo = new PagerInfo
            {
                PageIndex = 1,
                PageSize = 10
            };
            // If the result or its values are null or empty, a new DTO is used, so the OrderTime
            // and AuditStatus reads below still work.
            OrdMain = (await Task.Run(() => BuyinBll.GetBuyinMainList(param)))?.Values?.FirstOrDefault() ?? ModelCreator.Create<BuyinMainDto>();

            // 加载入库单录入日期
            vOrderTime = OrdMain.OrderTime;

            // 已确认的单据设为只读
            if (OrdMain.AuditStatus == AuditStatus.Audited)
                IsReadonly = true;

            // 加载入库单明细数据
            GetBuyinDetailListParam param2 = ModelCreator.Create<GetBuyinDetailListParam>();
            param2.OrderNo = OrderNo;
            ((BaseGetParam)param2).PagerInfo = new PagerInfo
            {
                PageIndex = 1,
                PageSize = 9999
            };
            // A page size of 9999 fetches the lines in one page. A null result becomes an empty
            // list, so AddedGoodCodes is then empty.
            OrdList = (await Task.Run(() => BuyinBll.GetBuyinDetailList(param2)))?.Values ?? new List<BuyinListDto>();

            // 从明细中提取货品编码集合
            AddedGoodCodes = new HashSet<string>(
                from d in OrdList
                select d.GoodCode into c
                where !string.IsNullOrEmpty(c)
                select c);

            // 加载批次库位关系
            await LoadBatchShelfRelations();
        }
        catch (Exception ex)
        {
            // 加载失败时显示错误提示
            await MessageService.Error("加载入库单失败: " + ex.Message);
        }
    }
}
