/*
 * Loads an existing return order into the edit page's shared fields: first the header, then its
 * detail lines, then, if the header names a purchase-in order, that order as the selected source
 * together with its candidate details. Each query is awaited before the next starts, so the steps
 * run strictly in order. Detail lines linked to a source line are then refreshed with that line's
 * quantities, and the codes are backfilled last.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Dtos.Base;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Enums;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using OneOf;
using System;
using System.Collections.Generic;
using System.Formats.Asn1;
using System.Linq;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Purchase
{
    public partial class PurchaseReturnEdit : ComponentBase
    {
        int CurrentStep = 1;
        /// <summary>
        /// Replaced by LoadOrder, which falls back to a freshly created object, so it is not left
        /// null after loading.
        /// </summary>
        RtnoutMainDto OrdMain = new RtnoutMainDto();
        DateTime? vOrderTime = DateTime.Now;

        // ================================================================
        // 第二步：从进货单明细货波 + 右侧初始化专用字段
        // ================================================================
        HashSet<string> SourceListIdsWithTrace = new();
        List<BuyinReturnableMainDto> SrcBuyinList = new();       // 候选进货单列表
        List<BuyinReturnableMainDto> SelectedBuyinRows = new();  // 已关联的进货单
        PagerInfo SrcPagerInfo = new PagerInfo { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize };

        // 货波可选候选池（候选进货单的明细）
        List<BuyinReturnableDetailDto> AvailableDetails = new();
        List<BuyinReturnableDetailDto> LeftSelected = new();  // 货波可选 checkbox 已勾项

        // 右侧已选（退还单明细）
        List<RtnoutListDto> SelectedDetails = new();
        List<RtnoutListDto> RightSelected = new();             // 右侧 checkbox 已勾项

        List<DatalibEntity> DictRtnRsn = new();

        // ================================================================
        // 加载退货单
        // ================================================================
        private async Task LoadOrder()
        {
            var mainParam = ModelCreator.Create<BaseGetOrderMainParam>();
            mainParam.OrderNo = OrderNo;
            mainParam.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 10 };

            // The task is awaited on the next line, so the header query finishes before the detail
            // query starts and nothing runs in parallel.
            var mainTask = Task.Run(() => TradeRtnoutDal.GetRtnoutMainList(mainParam));

            var mainResult = await mainTask;
            // When nothing is found, OrdMain becomes a new empty DTO and vOrderTime takes that
            // DTO's OrderTime.
            OrdMain = mainResult?.Values?.FirstOrDefault() ?? ModelCreator.Create<RtnoutMainDto>();
            vOrderTime = OrdMain.OrderTime;

            var detailParam = ModelCreator.Create<BaseGetOrderDetailParam>();
            detailParam.OrderNo = OrderNo;
            // Page size 9999 fetches the detail lines as a single page.
            detailParam.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 9999 };
            var detailTask = Task.Run(() => TradeRtnoutDal.GetRtnoutDetailList(detailParam));

            var detailResult = await detailTask;
            SelectedDetails = detailResult?.Values ?? new List<RtnoutListDto>();

            // Without a purchase-in order number, SelectedBuyinRows and AvailableDetails keep
            // their current contents.
            if (!string.IsNullOrEmpty(OrdMain.BuyinOrderNo))
            {
                var param = ModelCreator.Create<GetReturnableBuyinParam>();
                param.OrderNo = OrdMain.BuyinOrderNo;
                // One row is enough because only the first match is used.
                param.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 1 };

                var buyinResult = await Task.Run(() => TradeBuyinDal.GetReturnableBuyinList(param));
                var b = buyinResult?.Values?.FirstOrDefault();
                if (b != null)
                {
                    SelectedBuyinRows = new List<BuyinReturnableMainDto> { b };
                    // Runs after SelectedBuyinRows is set and before the loop below reads
                    // AvailableDetails.
                    await LoadAvailableDetails();
                    foreach (var d in SelectedDetails)
                    {
                        if (string.IsNullOrEmpty(d.SourceBuyinListId))
                            continue;
                        // Matching compares the candidate Id as a string, so Id 42 matches "42";
                        // lines with no match keep the quantities they were loaded with.
                        var src = AvailableDetails.FirstOrDefault(a => a.Id.ToString() == d.SourceBuyinListId);
                        if (src != null)
                        {
                            d.QualifiedQuantity = src.QualifiedQuantity;
                            d.ReturnedByOthers = src.ReturnedQuantity;
                        }
                    }
                }
            }

            // 回填已有 MonCodeList
            await BackfillMoncodesAsync();
        }
    }
}
