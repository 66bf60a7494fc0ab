/*
 * Lets the user pick two goods records from keyword searches and compares them field by field. A
 * search fills TableData through GoodsBaseinfoDal, and picking a row stores it as OldInfo or
 * NewInfo and empties the results and keyword. IsDifferent and DifferenceCount read both
 * selections through GetFieldValue, which turns each field listed in CompareFields into a
 * comparable string.
 */
#nullable disable

using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.Services;
using Mapster;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Goods
{
    /// <summary>
    /// 商品信息对比页面
    /// </summary>
    [Route("/management/goods/compare")]
    public partial class GoodsCompare
    {
        private List<Jalvanor.Erp.Windows.Service.Shared.FrameContainer.TabItem> Tabs = new()
        {
            new() { Key = "goods", Name = "商品列表", Path = "/management/goods" },
            new() { Key = "goods-category", Name = "商品分类", Path = "/management/goods" },
            new() { Key = "first-approval", Name = "首营审批", Path = "/management/goods/first-approval" },
            new() { Key = "edit-qixie", Name = "器械商品", Path = "/management/goods/edit-qixie" },
            new() { Key = "compare", Name = "信息对比", Path = "/management/goods/compare" }
        };

        [Inject] private GoodsBaseinfoDal GoodsBaseinfoDal { get; set; } = default!;
        [Inject] private AppMessageService Message { get; set; } = default!;
        [Inject] private NavigationManager Navigation { get; set; } = default!;

        /// <summary>
        /// Counts fields whose string forms differ and stays 0 until both sides are chosen; two
        /// records differing only in Spec and Unit give 2.
        /// </summary>
        int DifferenceCount => OldInfo == null || NewInfo == null ? 0 : CompareFields.Count(f => IsDifferent(f.Key));

        string vKeyword = "";
        List<GoodsBaseinfoDto> TableData = new();
        GoodsBaseinfoDto? OldInfo = null;
        GoodsBaseinfoDto? NewInfo = null;
        bool Loading = false;

        /// <summary>
        /// Each Key must match a case in GetFieldValue; an unmatched key yields an empty string for
        /// both records and so never counts as different.
        /// </summary>
        List<CompareField> CompareFields = new()
        {
            new() { Key = "GoodCode", Label = "商品编码" },
            new() { Key = "GoodName", Label = "商品名称" },
            new() { Key = "ProductName", Label = "通用名" },
            new() { Key = "Spec", Label = "规格" },
            new() { Key = "Unit", Label = "单位" },
            new() { Key = "Factory", Label = "厂家" },
            new() { Key = "Aprvno", Label = "批准文号" },
            new() { Key = "SalePrice", Label = "售价" },
            new() { Key = "GoodBarCode", Label = "条码" },
            new() { Key = "Dosform", Label = "剂型" }
        };

        class CompareField
        {
            public string Key { get; set; } = "";
            public string Label { get; set; } = "";
        }

        protected override async Task OnInitializedAsync()
        {
            await Task.CompletedTask;
        }

        protected virtual Task OnInit()
        {
            return Task.CompletedTask;
        }

        protected async Task OnSaveClick()
        {
        }

        protected void OnCancelClick()
        {
            OnClearClick();
        }

        protected void OnBackClick()
        {
            Navigation.NavigateTo("/management/goods", forceLoad: false);
        }

        async Task OnSearchGoodsClick()
        {
            // A blank or whitespace keyword returns without touching the results or the loading
            // flag.
            if (string.IsNullOrWhiteSpace(vKeyword))
            {
                return;
            }

            Loading = true;
            // Renders the loading state before the search starts, so it shows while the awaited
            // work below runs.
            await InvokeAsync(StateHasChanged);

            try
            {
                // The DAL call is synchronous, so it runs on the thread pool; a null result
                // becomes an empty list.
                var list = await Task.Run(() =>
                    GoodsBaseinfoDal.SearchGoodsBaseinfo(vKeyword));
                TableData = list?.Adapt<List<GoodsBaseinfoDto>>() ?? new List<GoodsBaseinfoDto>();
            }
            catch (Exception ex)
            {
                // On failure TableData keeps its previous rows and only the error text is shown.
                await Message.Error("搜索失败: " + ex.Message);
            }
            finally
            {
                Loading = false;
            }
        }

        void SelectOld(GoodsBaseinfoDto item)
        {
            OldInfo = item;
            // The one result list serves both sides, so it is emptied after each pick and the
            // other side needs a new search.
            TableData = new List<GoodsBaseinfoDto>();
            vKeyword = "";
        }

        void SelectNew(GoodsBaseinfoDto item)
        {
            NewInfo = item;
            TableData = new List<GoodsBaseinfoDto>();
            vKeyword = "";
        }

        /// <summary>
        /// Resets both selections and the search state; OnCancelClick relies on this.
        /// </summary>
        void OnClearClick()
        {
            OldInfo = null;
            NewInfo = null;
            TableData = new List<GoodsBaseinfoDto>();
            vKeyword = "";
        }

        bool IsDifferent(string key)
        {
            if (OldInfo == null || NewInfo == null) return false;
            return GetFieldValue(OldInfo, key) != GetFieldValue(NewInfo, key);
        }

        /// <summary>
        /// Nulls become empty strings, so null and empty compare equal. SalePrice is formatted with
        /// two decimals, so 12.5 and 12.50 both give "12.50" and prices that round to the same cent
        /// count as equal.
        /// </summary>
        string GetFieldValue(GoodsBaseinfoDto info, string key)
        {
            return key switch
            {
                "GoodCode" => info.GoodCode ?? "",
                "GoodName" => info.GoodName ?? "",
                "ProductName" => info.ProductName ?? "",
                "Spec" => info.Spec ?? "",
                "Unit" => info.Unit ?? "",
                "Factory" => info.Factory ?? "",
                "Aprvno" => info.Aprvno ?? "",
                "SalePrice" => info.SalePrice.ToString("F2"),
                "GoodBarCode" => info.GoodBarCode ?? "",
                "Dosform" => info.Dosform ?? "",
                _ => ""
            };
        }
    }
}
