/*
 * Loads one purchase receive order by OrderNo. The header (first row of a page of 10) and the
 * detail lines are fetched on background threads, then stored in OrdMain, vOrderTime, OrdList and
 * AddedGoodCodes. Any exception shows an error message, and fields already set before the failure
 * keep their new values.
 */
using AntDesign;
using Jalvanor.Erp.Blls;
using Jalvanor.Erp.CommonUtils;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Dtos.Base;
using Jalvanor.Erp.Models.Enums;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Purchase;

public partial class PurchaseReceiveEdit
{
    private async Task LoadOrder()
    {
        try
        {
            var param = ModelCreator.Create<GetTakeoverMainParam>();
            param.OrderNo = OrderNo;
            param.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 10 };

            var mainResult = await Task.Run(() => TradeTakeoverDal.GetTakeoverMainList(param));
            // With no header row, a new TakeoverMainDto is used, so OrdMain is never null.
            OrdMain = mainResult?.Values?.FirstOrDefault() ?? ModelCreator.Create<TakeoverMainDto>();
            vOrderTime = OrdMain.OrderTime;

            // 加载明细
            var detailParam = ModelCreator.Create<GetTakeoverDetailListParam>();
            detailParam.OrderNo = OrderNo;
            // Detail lines past the first 9999 are not loaded.
            detailParam.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 9999 };
            var detailResult = await Task.Run(() => TradeTakeoverDal.GetTakeoverDetailList(detailParam));
            // A null result gives an empty list, so the code set built next is empty. Blank codes
            // are skipped there, and repeated codes collapse into one entry.
            OrdList = detailResult?.Values ?? new System.Collections.Generic.List<TakeoverListDto>();
            // 初始化已添加的商品编码集合（用于去重）
            AddedGoodCodes = new System.Collections.Generic.HashSet<string>(
                OrdList.Select(d => d.GoodCode).Where(c => !string.IsNullOrEmpty(c)));
        }
        catch (System.Exception ex)
        {
            await MessageService.Error($"加载收货单失败: {ex.Message}");
        }
    }
}
