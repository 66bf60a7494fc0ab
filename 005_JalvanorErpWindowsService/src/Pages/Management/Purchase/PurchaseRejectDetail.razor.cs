/*
 * Code-behind for a Blazor page that shows one purchase reject order, with its header and its
 * filtered, paged item lines. On initialization it sets a default date range and, if an order
 * number was passed in, loads the header and then the lines, each through the data layer on a
 * thread-pool task. A search sends the user back to the first page and reloads only the lines, so
 * the header is fetched once. The load methods, the summary cards and the pager all share the
 * fields for the order, its lines and the paging. Load errors are shown through the message
 * service instead of being thrown.
 */
namespace Jalvanor.Erp.Windows.Service.Pages.Management.Purchase
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Jalvanor.Erp.Models;
    using Jalvanor.Erp.Models.Dtos;
    using Jalvanor.Erp.Models.Params;
    using Jalvanor.Erp.Models.Params.Common;
    using Jalvanor.Erp.Windows.Service.Services;
    using Jalvanor.Erp.Windows.Service.Shared;
    using Jalvanor.Erp.Windows.Service.Shared.Components;
    using Jalvanor.Erp.Dals;
    using Microsoft.AspNetCore.Components;

    /// <summary>拒收单详情页面</summary>
    public partial class PurchaseRejectDetail
    {
        [Parameter]
        public string OrderNo { get; set; }

        [Inject]
        private DateInitService DateInit { get; set; }
        [Inject]
        private ModelCreatorService ModelCreator { get; set; }
        [Inject]
        private TradeRejectDal TradeRejectDal { get; set; }
        [Inject]
        private AppMessageService MessageService { get; set; }
        [Inject]
        private NavigationManager NavigationManager { get; set; }

        private RejectMainDto OrdMain = new();
        private List<RejectListDto> OrdList = new();
        private string? vKeyword = "";

        private bool Loading = false;
        private DateTime? vStartTime;
        private DateTime? vEndTime;

        private AppPagination vPagerInfo = new()
        {
            PageIndex = 1,
            PageSize = PagerInfo.DefaultListPageSize,
            Total = 0
        };

        /// <summary>
        /// Built again on each read from the lines now loaded, so it covers only the current page.
        /// For example, rows with unqualified quantities 2, 5 and 0 give the values "3" and "7".
        /// </summary>
        private List<OrderSummaryCard.KpiItem> SummaryKpis => new()
        {
            new() { Label = "商品种类", Value = OrdList.Count.ToString() },
            new() { Label = "不合格总量", Value = OrdList.Sum(d => d.UnQualifiedQuantity).ToString() },
        };

        protected override async Task OnInitializedAsync()
        {
            vStartTime = DateInit.GetDefaultStart();
            vEndTime = DateInit.GetDefaultEnd();

            // With no order number nothing is loaded, and the order header stays the empty default
            // instance.
            if (!string.IsNullOrEmpty(OrderNo))
            {
                await LoadMain();
                await LoadDetails();
            }
        }

        private async Task LoadMain()
        {
            try
            {
                var param = ModelCreator.Create<GetRejectMainParam>();
                param.OrderNo = OrderNo;
                // Only the first matching header row is used below.
                param.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 10 };
            
                var result = await Task.Run(() => TradeRejectDal.GetRejectMainList(param));
            
                // Falls back to a new, empty header so the page always has an object to bind to.
                OrdMain = result?.Values?.FirstOrDefault() ?? ModelCreator.Create<RejectMainDto>();
            }
            catch (Exception ex)
            {
                await MessageService.Error($"加载主单失败: {ex.Message}");
            }
        }

        private async Task LoadDetails()
        {
            try
            {
                Loading = true;

                var detailParam = ModelCreator.Create<BaseGetOrderDetailParam>();
                detailParam.OrderNo = OrderNo;
                detailParam.StartTime = vStartTime;
                // Cuts the end to its date and adds one day. An end of 15:30 on day D becomes
                // 00:00 on day D+1, so the whole of day D is included.
                detailParam.EndTime = vEndTime.HasValue 
                    ? vEndTime.Value.Date.AddDays(1) 
                    : null;
                detailParam.Keyword = vKeyword;
                detailParam.PagerInfo = new PagerInfo
                {
                    PageIndex = vPagerInfo.PageIndex,
                    PageSize = vPagerInfo.PageSize
                };

                var result = await Task.Run(() => TradeRejectDal.GetRejectDetailList(detailParam));
                
                OrdList = result?.Values ?? new List<RejectListDto>();
                // The pager uses this total to work out the page count.
                vPagerInfo.Total = (int)(result?.TotalCount ?? 0);
            }
            catch (Exception ex)
            {
                // On failure the lines and the total keep their earlier values.
                await MessageService.Error($"加载明细失败: {ex.Message}");
            }
            finally
            {
                // Runs in finally so the loading state is cleared even when the load fails.
                Loading = false;
            }
        }

        private async Task OnSearchClick()
        {
            // Goes back to the first page because the new filter may return fewer pages than the
            // current index.
            vPagerInfo.PageIndex = 1;
            await LoadDetails();
        }

        private void OnBackClick()
            => NavigationManager.NavigateTo("/management/purchase-reject");
    }
}
