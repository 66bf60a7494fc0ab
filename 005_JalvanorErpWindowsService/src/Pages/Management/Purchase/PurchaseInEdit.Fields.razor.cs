/*
 * Holds the state of the purchase-in edit component: injected data-access services for data
 * libraries, suppliers, takeovers, purchases and buy-ins, plus messaging, modal and navigation
 * services. It also keeps the values the page holds between renders: a main record with its detail
 * list, dictionary lists, shelf choices, and two keyword-and-result pairs for picking purchase or
 * takeover orders.
 */
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Enums;
using Jalvanor.Erp.Models.InputParams;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using System.Linq;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Purchase
{
    public partial class PurchaseInEdit : ComponentBase
    {
        [Inject] private DatalibDal DatalibDal { get; set; }
        [Inject] private ModelCreatorService ModelCreator { get; set; }
        [Inject] private ModalService ModalService { get; set; }
        [Inject] private SupplierDal SupplierDal { get; set; }
        [Inject] private TradeTakeoverDal TradeTakeoverDal { get; set; }
        [Inject] private TradePurchaseDal TradePurchaseDal { get; set; }
        [Inject] private TradeBuyinDal TradeBuyinDal { get; set; }
        [Inject] private AppMessageService MessageService { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }

        private BuyinMainDto OrdMain = new();
        private List<BuyinListDto> OrdList = new();
        /// <summary>
        /// As a set, it keeps each good code once; Add returns false instead of adding a duplicate.
        /// </summary>
        private HashSet<string> AddedGoodCodes = new();
        private List<UserAccountDto> UserListForReverse = new();
        /// <summary>
        /// Formats with exactly two decimal places, so 12.5m gives "12.50".
        /// </summary>
        private Func<decimal, string> FormatPrice = val => val.ToString("F2");

        private List<DatalibEntity> DictPackCase = new();
        private List<DatalibEntity> DictFaceCase = new();
        private List<DatalibEntity> DictQltyCase = new();
        private List<DatalibEntity> DictVerifyRst = new();

        private List<WarehouseShelfDto> AvailableShelves = new();
        /// <summary>
        /// Keyed by Guid, so each key maps to one shelf string; Add throws on a repeated key, while
        /// the indexer replaces the old value.
        /// </summary>
        private Dictionary<Guid, string> DetailShelfMapping = new();

        #region 提取采购订单

        /// <summary>
        /// Starts as an empty string rather than null, so string calls on it need no null check.
        /// </summary>
        private string vExtractKeyword = "";
        private List<PurchaseSearchInfoDto> ExtractOrderList = new();

        #endregion

        #region 提取退货订单

        private string vExtractTakeoverKeyword = "";
        private List<TakeoverMainDto> ExtractTakeoverList = new();

        #endregion
    }
}
