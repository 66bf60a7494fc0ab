/*
 * Fills the receive editor from a purchase order number given in the query string: one lookup by
 * number, a warning when nothing matches, otherwise the row goes to OnExtractOrderClick.
 */
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.InputParams;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Purchase;

public partial class PurchaseReceiveEdit
{
    /// <summary>
    /// 从采购订单跳转（?from=单号）时自动提取该单明细
    /// </summary>
    private async Task AutoExtractFromPurchase(string purchaseOrderNo)
    {
        var param = ModelCreator.Create<GetPurchaseMainParam>();
        param.OrderNo = purchaseOrderNo;
        // Only the first match is used, so one row per page suffices; a null result at any step
        // counts as not found.
        param.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 1 };
        var purchase = (await Task.Run(() => TradePurchaseDal.GetPurchaseMainList(param)))?.Values?.FirstOrDefault();
        if (purchase == null)
        {
            await MessageService.Warning($"采购单【{purchaseOrderNo}】不存在");
            return;
        }
        await OnExtractOrderClick(purchase);
    }
}
