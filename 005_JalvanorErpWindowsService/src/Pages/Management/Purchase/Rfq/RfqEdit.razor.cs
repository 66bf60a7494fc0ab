/*
 * Runs the page for creating or editing a request for quotation: goods lines down the side,
 * supplier columns across the top, and a grid of quotes in between. On load it either fetches an
 * existing order by OrderNo and rebuilds the supplier columns from its saved quotes, or creates a
 * new order with default dates and five empty columns. QuoteMatrix, keyed by detail id and then
 * slot id, is shared state that the add, remove, supplier-switch and price handlers keep in step
 * with RfqList and SupplierSlots. On each price change the lowest positive price in that row is
 * marked as the best offer. Saving flattens the grid back into a quote list, and generating
 * purchase orders saves first, then submits each line's accepted quote, then asks the data layer
 * to create the orders.
 */
using AntDesign;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Dtos.Base;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.WebUtilities;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Purchase.Rfq;

[Route("/management/purchase/rfq/edit")]
[Route("/management/purchase/rfq/edit/{OrderNo}")]
public partial class RfqEdit : ComponentBase
{
    [Inject] private ICurrentUser CurrentUser { get; set; }
    [Inject] private ModelCreatorService ModelCreator { get; set; }
    [Inject] private ModalService ModalService { get; set; }
    [Inject] private Jalvanor.Erp.Dals.SupplierDal SupplierDal { get; set; }
    /// <summary>
    /// Every call this page makes on this data object goes through Task.Run and is awaited.
    /// </summary>
    [Inject] private Jalvanor.Erp.Dals.TradeRfqDal Rfq { get; set; }
    [Inject] private AppMessageService Message { get; set; }
    [Inject] private NavigationManager NavigationManager { get; set; }

    /// <summary>
    /// Route value; when it is null or empty the page creates a new order instead of loading one.
    /// </summary>
    [Parameter] public string OrderNo { get; set; }

    private bool IsEdit => !string.IsNullOrEmpty(OrderNo);
    /// <summary>
    /// Set only from the query string in ParseQueryParams; nothing in this class clears it again.
    /// </summary>
    private bool IsReadonly;
    /// <summary>
    /// True while a save or purchase-order generation is running; the finally blocks of those
    /// handlers always reset it.
    /// </summary>
    private bool Saving;

    /// <summary>
    /// Values 0, 1 and 2 run from low through standard to urgent.
    /// </summary>
    private List<UrgencyOption> UrgencyOptions = new()
    {
        new UrgencyOption { Label = "低", Value = 0 },
        new UrgencyOption { Label = "标准", Value = 1 },
        new UrgencyOption { Label = "紧急", Value = 2 },
    };

    private RfqMainDto RfqMain = new();
    private List<RfqListDto> RfqList = new();
    private List<RfqQuoteDto> RfqQuotes = new();

    /// <summary>录入矩阵初始的空供货商列数。</summary>
    private const int InitialEmptySlotCount = 5;

    /// <summary>
    /// Column order of the quote grid. A slot with no SupplierId is a placeholder column that still
    /// owns a cell in every row.
    /// </summary>
    private List<SupplierSlot> SupplierSlots = new();

    /// <summary>
    /// Component reference that stays null until the drawer has rendered, so callers check it
    /// first.
    /// </summary>
    private GoodsDrawerSelect UcGoodsDrawerSelect;

    /// <summary>
    /// 矩阵：detailId -> supplierSlotId -> quote。
    /// </summary>
    private Dictionary<string, Dictionary<string, RfqQuoteDto>> QuoteMatrix = new();

    /// <summary>当前单号范围内已加入商品编码（含本会话新增），驱动抽屉内灯灭。</summary>
    private HashSet<string> AddedGoodCodes = new();

    /// <summary>
    /// Picker-bound copies of the two main dates; they are written back to RfqMain only in
    /// BuildSaveParam, and only when not null.
    /// </summary>
    private DateTime? vSubmissionDeadline;
    private DateTime? vExpectedDelivery;

    private string SupplierModalTitle =>
        vEditingSlot == null || string.IsNullOrEmpty(vEditingSlot.SupplierId)
            ? "选择供货商"
            : "切换供货商";

    /// <summary>
    /// Counts lines that have an accepted quote, whatever the price of that quote.
    /// </summary>
    private int SelectedCount => RfqList.Count(d => !string.IsNullOrEmpty(d.SelectedQuoteId));

    /// <summary>
    /// Sums best price times requested quantity over the rows. For example, a row whose best quote
    /// is 12.5 with quantity 4 adds 50. Rows with no cell, or with no best offer above zero, add
    /// nothing, and on a tie only the first best quote is used.
    /// </summary>
    private decimal EstimatedMinTotal
    {
        get
        {
            decimal total = 0m;
            foreach (var d in RfqList)
            {
                var detailIdStr = d.Id.ToString();
                if (QuoteMatrix.TryGetValue(detailIdStr, out var row))
                {
                    var bestQuote = row.Values.Where(q => q.IsBestOffer && q.UnitPrice > 0).FirstOrDefault();
                    if (bestQuote != null)
                        total += bestQuote.UnitPrice * d.RequestQuantity;
                }
            }
            return total;
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // The readonly flag is read before loading, so it is already set when the first render
        // after loading happens.
        ParseQueryParams();
        await BindingDataSource();
    }

    private void ParseQueryParams()
    {
        var uri = NavigationManager.ToAbsoluteUri(NavigationManager.Uri);
        var query = QueryHelpers.ParseQuery(uri.Query);

        // Only the exact value "1" turns read-only on; any other value leaves it off.
        if (query.TryGetValue("readonly", out var readonlyVal) && readonlyVal == "1")
        {
            IsReadonly = true;
        }
    }

    private async Task BindingDataSource()
    {
        try
        {
            if (IsEdit)
            {
                await LoadRfq();
            }
            else
            {
                // A new order gets its number and defaults from the model creator. The applicant
                // is the current user, the deadline is seven days out and expected delivery
                // fourteen days out.
                RfqMain = await ModelCreator.CreateOrderMainAsync<RfqMainDto>(OrderType.RFQ);
                RfqMain.ApplicantId = CurrentUser.Id.ToString();
                RfqMain.SubmissionDeadline = DateTime.Now.AddDays(7);
                RfqMain.ExpectedDeliveryDate = DateTime.Now.AddDays(14);
                vSubmissionDeadline = RfqMain.SubmissionDeadline;
                vExpectedDelivery = RfqMain.ExpectedDeliveryDate;

                // A new order has no lines yet, so only the empty columns are created; QuoteMatrix
                // stays empty until goods are added.
                SupplierSlots = new List<SupplierSlot>();
                for (int i = 0; i < InitialEmptySlotCount; i++)
                {
                    SupplierSlots.Add(new SupplierSlot());
                }
            }
        }
        catch (Exception ex)
        {
            // Any load failure is only reported, and the page stays with whatever state it had
            // reached.
            await Message.Error("加载失败: " + ex.Message);
        }
    }

    private async Task LoadRfq()
    {
        var param = ModelCreator.Create<BaseParam>();
        var info = await Task.Run(() => Rfq.GetRfqInfo(param, OrderNo));

        // An unknown order number shows an error and sends the user back to the list without
        // touching the page state.
        if (info == null)
        {
            await Message.Error($"询价单 {OrderNo} 不存在");
            NavigationManager.NavigateTo("/management/purchase/rfq", forceLoad: false);
            return;
        }

        RfqMain = info.Main;
        // Null detail or quote lists from the data layer become empty lists, so later loops need
        // no null checks.
        RfqList = info.Details ?? new List<RfqListDto>();
        RfqQuotes = info.Quotes ?? new List<RfqQuoteDto>();

        vSubmissionDeadline = RfqMain.SubmissionDeadline;
        vExpectedDelivery = RfqMain.ExpectedDeliveryDate;

        // 从 Quotes 反推供货商列（保持出现顺序）
        var supplierIds = RfqQuotes.Select(q => q.SupplierId).Where(s => !string.IsNullOrEmpty(s)).Distinct().ToList();
        SupplierSlots = new List<SupplierSlot>();
        foreach (var sid in supplierIds)
        {
            // Supplier ids that are not GUIDs get no column, and RebuildQuoteMatrix therefore
            // places none of their quotes in the grid.
            if (!Guid.TryParse(sid, out var gid)) continue;
            // One lookup per distinct supplier. A supplier that cannot be found still gets a
            // column, labelled as unknown.
            var supplier = await Task.Run(() => SupplierDal.GetSupplierById(gid));
            SupplierSlots.Add(new SupplierSlot
            {
                SupplierId = sid,
                SupplierName = supplier?.SupplierName ?? "(未知)",
            });
        }

        // 补足空槽位
        while (SupplierSlots.Count < InitialEmptySlotCount)
        {
            // For example, two saved suppliers give two filled columns plus three empty ones;
            // seven suppliers get no padding.
            SupplierSlots.Add(new SupplierSlot());
        }

        // Must run after SupplierSlots is final, because every cell is keyed by a slot id.
        RebuildQuoteMatrix();

        // Rebuilt from the loaded lines so the drawer knows which goods are already on this order.
        AddedGoodCodes = new HashSet<string>(
            RfqList.Select(d => d.GoodCode).Where(c => !string.IsNullOrEmpty(c)));
    }

    /// <summary>
    /// Fills every row-by-column cell. A column with a supplier takes the first saved quote that
    /// matches both the detail and the supplier; any other cell gets a fresh empty quote, so the
    /// grid never holds a missing cell.
    /// </summary>
    private void RebuildQuoteMatrix()
    {
        QuoteMatrix = new Dictionary<string, Dictionary<string, RfqQuoteDto>>();
        foreach (var d in RfqList)
        {
            var detailId = d.Id.ToString();
            QuoteMatrix[detailId] = new Dictionary<string, RfqQuoteDto>();
            foreach (var slot in SupplierSlots)
            {
                RfqQuoteDto quote = null;
                if (!string.IsNullOrEmpty(slot.SupplierId))
                {
                    quote = RfqQuotes.FirstOrDefault(q => q.DetailId == detailId && q.SupplierId == slot.SupplierId);
                }
                QuoteMatrix[detailId][slot.SlotId] = quote ?? CreateEmptyQuote(detailId, slot);
            }
        }
    }

    private RfqQuoteDto CreateEmptyQuote(string detailId, SupplierSlot slot)
    {
        var q = ModelCreator.Create<RfqQuoteDto>();
        // Each placeholder gets its own id, so accepting a quote by id still works for cells that
        // were never saved.
        q.Id = Guid.NewGuid();
        q.OrderNo = RfqMain.OrderNo;
        q.DetailId = detailId;
        // An unassigned column yields an empty supplier id rather than null.
        q.SupplierId = slot.SupplierId ?? string.Empty;
        q.UnitPrice = 0;
        // New quotes default to a validity of 30 days from now and a price of zero, and zero
        // prices are ignored when choosing the best offer.
        q.ValidityDate = DateTime.Now.AddDays(30);
        q.QuoteStatus = QuoteStatus.Initial;
        q.QuoteTime = DateTime.Now;
        return q;
    }

    /// <summary>
    /// Returns the cell for a row and column, creating the row dictionary and an empty quote on
    /// demand. It also copies the column's current supplier into the quote when the two differ.
    /// </summary>
    private RfqQuoteDto GetOrCreateQuote(string detailId, SupplierSlot slot)
    {
        if (!QuoteMatrix.TryGetValue(detailId, out var row))
        {
            row = new Dictionary<string, RfqQuoteDto>();
            QuoteMatrix[detailId] = row;
        }
        if (!row.TryGetValue(slot.SlotId, out var existing))
        {
            existing = CreateEmptyQuote(detailId, slot);
            row[slot.SlotId] = existing;
        }
        // 同步 SupplierId：如果槽位已选了供货商但 quote 没同步，更新。
        if (!string.IsNullOrEmpty(slot.SupplierId) && existing.SupplierId != slot.SupplierId)
        {
            existing.SupplierId = slot.SupplierId;
        }
        return existing;
    }

    private async Task OnOpenGoodsDrawerClick()
    {
        if (UcGoodsDrawerSelect is not null)
        {
            // Opens the goods drawer with no preset argument.
            await UcGoodsDrawerSelect.OpenAsync(null);
        }
    }

    /// <summary>
    /// 抽屉内单个商品被加入后的回调：新建明细行并为各供货商列建立空报价。
    /// 商品已在列表中则忽略。
    /// </summary>
    private Task OnSingleGoodsAdded(GoodsBaseinfoDto g)
    {
        // A good already present by code is ignored, so each code appears on at most one line.
        if (RfqList.Any(d => d.GoodCode == g.GoodCode))
        {
            return Task.CompletedTask;
        }

        var detail = ModelCreator.Create<RfqListDto>();
        // A new id is generated here, so the line has a unique matrix key before it is ever saved.
        detail.Id = Guid.NewGuid();
        detail.OrderNo = RfqMain.OrderNo;
        detail.GoodCode = g.GoodCode;
        detail.GoodName = g.GoodName;
        detail.Spec = g.Spec;
        detail.PackageSpec = g.PackageSpec;
        detail.Factory = g.Factory;
        detail.Unit = g.Unit;
        detail.GoodType = g.GoodType;
        detail.DrugType = g.DrugType;
        // The trading unit starts out equal to the goods unit, and the quantity starts at 1.
        detail.TradingUnit = g.Unit;
        detail.RequestQuantity = 1;

        RfqList.Add(detail);
        AddedGoodCodes.Add(g.GoodCode);

        var detailId = detail.Id.ToString();
        // The new row gets an empty quote for each existing column, including placeholder columns.
        QuoteMatrix[detailId] = new Dictionary<string, RfqQuoteDto>();
        foreach (var slot in SupplierSlots)
        {
            QuoteMatrix[detailId][slot.SlotId] = CreateEmptyQuote(detailId, slot);
        }

        // Called from the drawer component, so the page asks for its own re-render.
        StateHasChanged();
        return Task.CompletedTask;
    }

    private async Task OnRemoveGoodClick(RfqListDto d)
    {
        // Nothing changes unless the user confirms.
        var ok = await Message.ConfirmDeleteAsync(
            $"确定删除「{d.GoodName ?? d.GoodCode}」？",
            "确认删除");
        if (!ok)
        {
            return;
        }
        // The line, its good code and its whole grid row are removed together to keep the three
        // structures consistent.
        RfqList.Remove(d);
        AddedGoodCodes.Remove(d.GoodCode);
        QuoteMatrix.Remove(d.Id.ToString());
        StateHasChanged();
    }

    /// <summary>
    /// Adds a placeholder column and gives every current row an empty cell for it, creating a
    /// missing row dictionary if needed.
    /// </summary>
    private void OnAddSlotClick()
    {
        var slot = new SupplierSlot();
        SupplierSlots.Add(slot);
        foreach (var d in RfqList)
        {
            var detailId = d.Id.ToString();
            if (!QuoteMatrix.ContainsKey(detailId))
                QuoteMatrix[detailId] = new Dictionary<string, RfqQuoteDto>();
            QuoteMatrix[detailId][slot.SlotId] = CreateEmptyQuote(detailId, slot);
        }
        StateHasChanged();
    }

    // ------------------------------------------------------------------
    // 列头供货商点击编辑
    // ------------------------------------------------------------------
    private bool SupplierModalVisible;
    private string vPickSupplierId;
    private SupplierSlot vEditingSlot;

    /// <summary>
    /// Remembers which column is being edited and preselects its current supplier in the modal.
    /// </summary>
    private void OnSlotHeaderClick(SupplierSlot slot)
    {
        vEditingSlot = slot;
        vPickSupplierId = slot.SupplierId;
        SupplierModalVisible = true;
    }

    private async Task OnConfirmSupplierModalClick(Microsoft.AspNetCore.Components.Web.MouseEventArgs _)
    {
        var slot = vEditingSlot;
        // With no column under edit, the modal just closes.
        if (slot is null) { SupplierModalVisible = false; return; }

        // 新值为空 → 清空该列
        if (string.IsNullOrWhiteSpace(vPickSupplierId))
        {
            ClearSlotSupplier(slot);
            SupplierModalVisible = false;
            StateHasChanged();
            return;
        }

        // 未变更 → 关闭
        if (slot.SupplierId == vPickSupplierId)
        {
            SupplierModalVisible = false;
            return;
        }

        // 校验：该供货商未被其他列选中
        if (SupplierSlots.Any(s => s.SlotId != slot.SlotId && s.SupplierId == vPickSupplierId))
        {
            await Message.Warning("该供货商已在其他列");
            return;
        }

        // Invalid ids and unknown suppliers both keep the modal open and leave the column
        // unchanged.
        if (!Guid.TryParse(vPickSupplierId, out var pickGid))
        {
            await Message.Error("供货商Id无效");
            return;
        }
        var supplier = await Task.Run(() => SupplierDal.GetSupplierById(pickGid));
        if (supplier is null)
        {
            await Message.Error("供货商不存在");
            return;
        }

        // The old id tells a first assignment apart from a switch between suppliers.
        var oldSupplierId = slot.SupplierId;
        slot.SupplierId = vPickSupplierId;
        slot.SupplierName = supplier.SupplierName;

        // 重绑该列所有 quote（保留价格）
        foreach (var d in RfqList)
        {
            var detailId = d.Id.ToString();
            if (QuoteMatrix.TryGetValue(detailId, out var row) && row.TryGetValue(slot.SlotId, out var q))
            {
                q.SupplierId = vPickSupplierId;
                // On a switch, a line that had accepted this column's quote loses its acceptance,
                // because that price was agreed with a different supplier. On a first assignment
                // the acceptance is kept. Prices stay as they were, so the best-offer flags do not
                // need recalculating.
                if (!string.IsNullOrEmpty(oldSupplierId) && d.SelectedQuoteId == q.Id.ToString())
                {
                    d.SelectedQuoteId = null;
                }
            }
        }
        SupplierModalVisible = false;
        StateHasChanged();
    }

    /// <summary>
    /// Empties a column in place: it drops the supplier and zeroes every price in the column.
    /// Acceptances of those cells are cleared, and then each row's best offer is recalculated,
    /// because a row's minimum may have been in this column.
    /// </summary>
    private void ClearSlotSupplier(SupplierSlot slot)
    {
        slot.SupplierId = null;
        slot.SupplierName = null;
        foreach (var d in RfqList)
        {
            var detailId = d.Id.ToString();
            if (QuoteMatrix.TryGetValue(detailId, out var row) && row.TryGetValue(slot.SlotId, out var q))
            {
                q.SupplierId = string.Empty;
                q.UnitPrice = 0;
                q.IsBestOffer = false;
                if (d.SelectedQuoteId == q.Id.ToString()) d.SelectedQuoteId = null;
            }
        }
        foreach (var d in RfqList) RecalcBestOfferForRow(d.Id.ToString());
    }

    /// <summary>
    /// Removes the column and its cell from every row. It clears any acceptance of a removed cell,
    /// then recalculates that row's best offer.
    /// </summary>
    private void OnRemoveSlotClick(SupplierSlot slot)
    {
        SupplierSlots.Remove(slot);
        foreach (var d in RfqList)
        {
            var detailId = d.Id.ToString();
            if (QuoteMatrix.TryGetValue(detailId, out var row))
            {
                if (row.TryGetValue(slot.SlotId, out var q)
                    && d.SelectedQuoteId == q.Id.ToString())
                {
                    d.SelectedQuoteId = null;
                }
                row.Remove(slot.SlotId);
                RecalcBestOfferForRow(detailId);
            }
        }
        StateHasChanged();
    }

    /// <summary>
    /// The best offer is recalculated on every edit, so the flags always match the prices currently
    /// shown.
    /// </summary>
    private void OnQuotePriceChanged(RfqQuoteDto q, decimal newPrice, string detailId)
    {
        q.UnitPrice = newPrice;
        RecalcBestOfferForRow(detailId);
        StateHasChanged();
    }

    /// <summary>
    /// Clears every flag in the row, then marks all cells that share the lowest price above zero.
    /// For example, prices 0, 8, 5 and 5 mark both cells at 5 and ignore the 0. A row with no
    /// positive price is left with no best offer.
    /// </summary>
    private void RecalcBestOfferForRow(string detailId)
    {
        if (!QuoteMatrix.TryGetValue(detailId, out var row)) return;
        foreach (var q in row.Values) q.IsBestOffer = false;
        var best = row.Values
            .Where(q => q.UnitPrice > 0)
            .ToList();
        if (best.Count == 0) return;
        var minPrice = best.Min(q => q.UnitPrice);
        foreach (var q in best.Where(q => q.UnitPrice == minPrice))
            q.IsBestOffer = true;

        // 同步 RfqList[item].BestOfferSupplierId（主档冗余）
        var item = RfqList.FirstOrDefault(d => d.Id.ToString() == detailId);
        if (item is not null)
        {
            // On a tie, the supplier of the first cell in row order is stored on the line.
            var supplierId = best.OrderBy(q => q.UnitPrice).FirstOrDefault()?.SupplierId;
            item.BestOfferSupplierId = supplierId;
        }
    }

    private async Task OnAcceptQuoteClick(RfqListDto d, RfqQuoteDto q)
    {
        // Acceptance is stored as the quote id; it changes only RfqList and no quote data.
        d.SelectedQuoteId = q.Id.ToString();
        await InvokeAsync(StateHasChanged);
    }

    private async Task OnNegotiateClick(RfqQuoteDto q)
    {
        await Message.Info("请线下联系供货商进行协商，协商完成后更新报价");
    }

    private async Task OnPrintPdfClick()
    {
        await Message.Info("打印PDF功能即将上线");
    }

    private async Task OnReIssueClick()
    {
        try
        {
            // Issuing needs an order number, so an unsaved order is rejected first.
            if (string.IsNullOrEmpty(RfqMain.OrderNo))
            {
                await Message.Warning("请先保存询价单");
                return;
            }
            var param = ModelCreator.Create<BaseParam>();
            await Task.Run(() => Rfq.IssueRfqAsync(param, RfqMain.OrderNo));
            // The status is updated locally only after the issue call has completed without
            // throwing.
            RfqMain.RfqStatus = RfqStatus.Issued;
            await Message.Success("已重新分发询价请求");
        }
        catch (Exception ex)
        {
            await Message.Error("分发失败: " + ex.Message);
        }
    }

    private void OnBackClick()
    {
        NavigationManager.NavigateTo("/management/purchase/rfq", forceLoad: false);
    }

    /// <summary>
    /// 构造保存用的完整参数：把 QuoteMatrix 格子和 RfqList 拍平。
    /// 跳过空槽位或 SupplierId 为空的格子。
    /// </summary>
    private Jalvanor.Erp.Models.Params.CreateRfqParam BuildSaveParam()
    {
        // A cleared picker keeps the date already on RfqMain instead of nulling it.
        RfqMain.SubmissionDeadline = vSubmissionDeadline ?? RfqMain.SubmissionDeadline;
        RfqMain.ExpectedDeliveryDate = vExpectedDelivery ?? RfqMain.ExpectedDeliveryDate;
        // The stored estimated total is the sum of best prices at save time.
        RfqMain.TotalEstimatedAmt = EstimatedMinTotal;

        foreach (var d in RfqList)
        {
            // Every line is stamped with the current order number and tenant before it is sent.
            d.OrderNo = RfqMain.OrderNo;
            d.TenantId = CurrentUser.TenantId;
        }

        // 把矩阵展平成 quote 列表
        var flatQuotes = new List<RfqQuoteDto>();
        foreach (var d in RfqList)
        {
            var detailId = d.Id.ToString();
            if (!QuoteMatrix.TryGetValue(detailId, out var row)) continue;
            foreach (var slot in SupplierSlots)
            {
                // Columns without a supplier contribute no quotes, so prices typed under
                // placeholder columns are not saved.
                if (string.IsNullOrEmpty(slot.SupplierId)) continue;
                if (!row.TryGetValue(slot.SlotId, out var q)) continue;
                q.OrderNo = RfqMain.OrderNo;
                // The supplier id is re-copied from the column so that every saved quote matches
                // its column header.
                q.SupplierId = slot.SupplierId;
                q.TenantId = CurrentUser.TenantId;
                flatQuotes.Add(q);
            }
        }

        var info = ModelCreator.Create<RfqInfoDto>();
        info.Main = RfqMain;
        info.Details = RfqList;
        info.Quotes = flatQuotes;

        var saveParam = ModelCreator.Create<CreateRfqParam>();
        saveParam.Info = info;
        return saveParam;
    }

    /// <summary>
    /// Shows the saving state, saves, and returns to the list on success. On failure it shows the
    /// error and stays on the page; either way the finally block clears the flag.
    /// </summary>
    private async Task OnSaveDraftClick()
    {
        try
        {
            Saving = true;
            StateHasChanged();

            var param = BuildSaveParam();
            await Task.Run(() => Rfq.SaveRfq(param));
            await Message.Success("草稿已保存");
            NavigationManager.NavigateTo("/management/purchase/rfq", forceLoad: false);
        }
        catch (Exception ex)
        {
            await Message.Error("保存失败: " + ex.Message);
        }
        finally
        {
            Saving = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Runs its steps in a fixed order: it checks that lines exist and that each has an accepted
    /// quote, asks for confirmation, saves with status Selected, submits the selections, then
    /// generates the orders. The early returns still pass through the finally block.
    /// </summary>
    private async Task OnGeneratePoClick()
    {
        try
        {
            Saving = true;
            StateHasChanged();

            if (RfqList.Count == 0)
            {
                await Message.Warning("询价单无明细，无法生成PO");
                return;
            }

            // 校验：所有明细是否都已选定供货商
            var unselected = RfqList.Where(d => string.IsNullOrEmpty(d.SelectedQuoteId)).ToList();
            if (unselected.Count > 0)
            {
                await Message.Warning($"还有 {unselected.Count} 条明细未选择供货商报价，请先点击【接受报价】完成选择");
                return;
            }

            var confirmed = await ModalService.ConfirmAsync(new ConfirmOptions
            {
                Title = "生成采购订单",
                Content = "即将根据已选定的供应商报价生成采购订单（按供货商分组），确定继续？",
                OkText = "确定",
                CancelText = "取消",
                Centered = true,
            });
            if (!confirmed) return;

            // 先保存当前 UI 数据（最近一次修改）
            RfqMain.RfqStatus = RfqStatus.Selected;
            // The status is set before BuildSaveParam so that the save already carries the
            // Selected state.
            var param = BuildSaveParam();
            await Task.Run(() => Rfq.SaveRfq(param));

            // 提交各明细选定的报价
            var selectParam = ModelCreator.Create<Jalvanor.Erp.Models.Params.SelectSupplierParam>();
            selectParam.OrderNo = RfqMain.OrderNo;
            selectParam.Selections = new List<Jalvanor.Erp.Models.Params.RfqSupplierSelection>();
            // One selection is sent per line, pairing its detail id with its accepted quote id.
            foreach (var d in RfqList)
            {
                selectParam.Selections.Add(new Jalvanor.Erp.Models.Params.RfqSupplierSelection
                {
                    DetailId = d.Id.ToString(),
                    QuoteId = d.SelectedQuoteId,
                });
            }
            await Task.Run(() => Rfq.SelectSupplierAsync(selectParam));

            var poParam = ModelCreator.Create<GeneratePoFromRfqParam>();
            poParam.OrderNo = RfqMain.OrderNo;

            // The returned number opens that purchase order; an empty result goes back to the RFQ
            // list.
            var firstPoNo = await Task.Run(() => Rfq.GeneratePoFromRfqAsync(poParam));
            await Message.Success($"采购订单已生成：{firstPoNo}");

            if (!string.IsNullOrEmpty(firstPoNo))
            {
                NavigationManager.NavigateTo($"/management/purchase/edit/{firstPoNo}", forceLoad: false);
            }
            else
            {
                NavigationManager.NavigateTo("/management/purchase/rfq", forceLoad: false);
            }
        }
        catch (Exception ex)
        {
            await Message.Error("生成PO失败: " + ex.Message);
        }
        finally
        {
            Saving = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Any status not listed falls back to its enum name.
    /// </summary>
    private static string RfqStatusText(RfqStatus s) => s switch
    {
        RfqStatus.Draft => "草稿",
        RfqStatus.Issued => "已发出",
        RfqStatus.Quoting => "报价中",
        RfqStatus.Selected => "已选定供货商",
        RfqStatus.Converted => "已生成PO",
        RfqStatus.Cancelled => "已取消",
        _ => s.ToString(),
    };

    private static string RfqStatusColor(RfqStatus s) => s switch
    {
        RfqStatus.Draft => "default",
        RfqStatus.Issued => "blue",
        RfqStatus.Quoting => "cyan",
        RfqStatus.Selected => "gold",
        RfqStatus.Converted => "green",
        RfqStatus.Cancelled => "red",
        _ => "default",
    };

    public class UrgencyOption
    {
        public int Value { get; set; }
        public string Label { get; set; } = "";
    }

    public class SupplierSlot
    {
        /// <summary>
        /// Each slot gets a new GUID when created, so a column keeps the same identity and grid key
        /// while its supplier changes.
        /// </summary>
        public string SlotId { get; set; } = Guid.NewGuid().ToString();
        public string SupplierId { get; set; }
        public string SupplierName { get; set; }
    }
}
