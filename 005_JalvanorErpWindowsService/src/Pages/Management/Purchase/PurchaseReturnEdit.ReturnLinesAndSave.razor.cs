/*
 * Manages the list of purchase-return lines on the right and the save flow of the purchase return
 * edit page. AddToRight turns returnable receipt rows into return lines, and each line may carry
 * trace codes. When a line has codes, its return quantity follows the code count, both when the
 * line is added and when the picker result is applied. A per-row picker is opened with a cap from
 * GetMaxReturnable, and its confirmed result rewrites that row's codes and totals. Both save paths
 * run PreSaveValidationAsync and then PrepareSaveData before calling the DAL, and the audit path
 * also stamps audit fields and calls AuditRtnout after saving. The shared Saving flag ignores a
 * second save click while one is running.
 */
using AntDesign;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Mapster;
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Purchase
{
    /// <summary>
    /// 采购退货单录入/编辑页，从可退入库单开始退货，并可追溯码精确退货。
    /// </summary>
    public partial class PurchaseReturnEdit : ComponentBase
    {
        // ==================== 依赖注入 ====================
        [Inject] private ISystemContext SystemContext { get; set; }
        [Inject] private ICurrentUser CurrentUser { get; set; }

        /// <summary>
        /// The DAL objects below are called through Task.Run in this file, so their work runs on
        /// the thread pool rather than on the component's render context.
        /// </summary>
        [Inject] private ModelCreatorService ModelCreator { get; set; }
        [Inject] private Dals.DatalibDal DatalibDal { get; set; }
        [Inject] private Dals.TradeMoncodeDal TradeMoncodeDal { get; set; }
        [Inject] private Dals.TradeBuyinDal TradeBuyinDal { get; set; }
        [Inject] private Dals.TradeRtnoutDal TradeRtnoutDal { get; set; }
        [Inject] private ModalService ModalService { get; set; }
        [Inject] private AppMessageService Message { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }

        // ==================== 状态变量 ====================
        /// <summary>
        /// Kept separate from IsReadonly, so a view-only order and an in-progress save are tracked as
        /// two independent states.
        /// </summary>
        private bool Saving = false;

        // 审核确认弹窗组件引用
        private AuditConfirmModal UcAuditConfirmModal;

        // ==================== 追溯码选择 ====================
        private PurchaseReturnMoncodePicker UcMoncodePicker = null!;

        // ==================== 选择入库单 ====================
        private void AddToRight(BuyinReturnableDetailDto src, Dictionary<string, List<TradeMoncodeEntity>>? availableCodesByList = null)
        {
            // A null source or a fully returned source is skipped silently, as is any row that
            // IsAlreadyAdded reports, so these cases add nothing and show no message.
            if (src == null) return;
            if (src.IsFullyReturned) return;

            if (IsAlreadyAdded(src)) return;

            // The mapped DTO gets a fresh Guid, and that Id becomes the ListId of its trace codes
            // and the DetailRowId the picker reports back, so rows stay distinct even when goods
            // and batch repeat.
            var detail = src.Adapt<RtnoutListDto>();
            detail.Id = Guid.NewGuid();
            detail.OrderNo = OrdMain.OrderNo;
            // The source line id is kept as a string because it is the key for
            // availableCodesByList, for SourceListIdsWithTrace and for the same-source sum in
            // GetMaxReturnable.
            detail.SourceBuyinListId = src.Id.ToString();
            detail.GoodCode = src.GoodCode;
            detail.BatchNo = src.BatchNo;
            detail.MftDate = src.MftDate;
            detail.UsefulDate = src.UsefulDate;
            detail.Price = src.Price;
            detail.SupplierId = OrdMain.SupplierId;
            detail.QualifiedQuantity = src.QualifiedQuantity;
            // The quantity already returned by other orders is captured when the row is added and
            // is not refreshed later, and GetMaxReturnable subtracts it.
            detail.ReturnedByOthers = src.ReturnedQuantity;

            // 关联可用追溯码（用于 MoncodeModal 展示）
            var availableCodes = availableCodesByList != null &&
                                  availableCodesByList.TryGetValue(detail.SourceBuyinListId, out var codes)
                ? codes
                : new List<TradeMoncodeEntity>();

            // New entities are built instead of reusing the source ones: nulls become empty
            // strings, IsVerify starts false and ListId points to this row, so
            // BackfillMoncodesAsync can match them by row Id after saving.
            detail.MonCodeList = availableCodes.Select(c => new TradeMoncodeEntity
            {
                MonCode = c.MonCode ?? string.Empty,
                GoodCode = c.GoodCode ?? string.Empty,
                BatchNo = c.BatchNo ?? string.Empty,
                PackageSpec = c.PackageSpec ?? string.Empty,
                Code = c.Code ?? string.Empty,
                CodeLevel = c.CodeLevel ?? string.Empty,
                IsChaiLing = c.IsChaiLing,
                Quantity = c.Quantity,
                IsVerify = false,
                ListId = detail.Id.ToString(),
            }).ToList();

            // Codes decide the quantity when present. For example, 3 codes give 3, while no codes
            // and RemainingQuantity 10 give 10.
            detail.RtnoutQuantity = detail.MonCodeList.Count > 0
                ? detail.MonCodeList.Count
                : src.RemainingQuantity;
            detail.Quantity = detail.RtnoutQuantity;
            // The line total is quantity times source price, for example 3 × 12.5 = 37.5.
            detail.TotalAmt = detail.RtnoutQuantity * src.Price;
            SelectedDetails.Add(detail);
        }

        // ==================== 追溯码选择 ====================
        private async Task OnOpenMoncodePickerClickAsync(RtnoutListDto row)
        {
            await RunSafe(async () =>
            {
                if (row == null) return;

                if (IsReadonly)
                {
                    await Message.Info("只读模式下无法编辑追溯码。");
                    return;
                }

                // Both the row's source line id and the order's BuyinOrderNo must be set, because
                // the picker args pass them with the null-forgiving operator.
                if (string.IsNullOrEmpty(row.SourceBuyinListId) || string.IsNullOrEmpty(OrdMain.BuyinOrderNo))
                {
                    await Message.Warning("该明细缺少源进货单信息，无法选择追溯码。");
                    return;
                }

                if (UcMoncodePicker == null) return;

                // The cap never drops below what the row already holds. For example, 2 remaining
                // with 4 selected allows 4, and 0 remaining with 0 selected is raised to 1 so the
                // picker gets a positive limit.
                var maxQty = GetMaxReturnable(row);
                if (maxQty < row.RtnoutQuantity)
                {
                    maxQty = row.RtnoutQuantity; // 已选数量允许保持
                }
                if (maxQty <= 0) maxQty = 1;

                // The row's current codes are passed as the initial selection, so reopening the
                // picker starts from the earlier choice.
                await UcMoncodePicker.OpenAsync(new PurchaseReturnMoncodePicker.MoncodePickerOpenArgs
                {
                    GoodCode = row.GoodCode,
                    BatchNo = row.BatchNo,
                    GoodName = row.GoodName ?? row.GoodCode,
                    Spec = row.Spec ?? string.Empty,
                    Unit = row.Unit ?? string.Empty,
                    SourceBuyinOrderNo = OrdMain.BuyinOrderNo!,
                    SourceListId = row.SourceBuyinListId!,
                    RtnoutOrderNo = OrdMain.OrderNo ?? string.Empty,
                    DetailRowId = row.Id.ToString(),
                    MaxQuantity = maxQty,
                    InitialSelectedCodes = row.MonCodeList ?? new List<TradeMoncodeEntity>()
                });
            }, "打开追溯码选择失败");
        }

        private async Task OnMoncodePickerConfirmedAsync(PurchaseReturnMoncodePicker.MoncodePickerResult result)
        {
            await RunSafe(async () =>
            {
                // The result is matched back to its row by the Id string sent as DetailRowId, and
                // a row removed while the picker was open is ignored.
                var row = SelectedDetails.FirstOrDefault(d => d.Id.ToString() == result.DetailRowId);
                if (row == null) return;

                row.MonCodeList = result.SelectedCodes ?? new List<TradeMoncodeEntity>();
                // An empty selection clears the codes but leaves quantity and total unchanged, so
                // the row falls back to a quantity-only return.
                if (row.MonCodeList.Count > 0)
                {
                    row.RtnoutQuantity = row.MonCodeList.Count;
                    row.Quantity = row.RtnoutQuantity;
                    row.TotalAmt = row.RtnoutQuantity * row.Price;
                }
                // Nothing here is awaited, so this completed task gives the async lambda an await.
                await Task.CompletedTask;
            }, "应用追溯码失败");
        }

        // ==================== 左右移动 ====================
        private Task OnMoveSelectedToLeftClick()
        {
            return RunSafe(async () =>
            {
                if (RightSelected.Count == 0)
                {
                    await Message.Warning("请先点击选中右侧要移除的商品。");
                    return;
                }
                // Only the first selected row is removed, and then the whole selection is cleared.
                var item = RightSelected.FirstOrDefault();
                if (item != null) RemoveFromRight(item);
                RightSelected.Clear();
                await Task.CompletedTask;
            }, "移除退货商品失败");
        }

        private Task OnMoveAllToLeftClick()
        {
            return RunSafe(async () =>
            {
                if (SelectedDetails.Count == 0) return;
                // A confirmation is shown before clearing, and it is skipped when the list is
                // already empty.
                var confirmed = await ModalService.ConfirmAsync(new ConfirmOptions
                {
                    Title = "清空退货商品",
                    Content = $"将清空已选的 {SelectedDetails.Count} 项退货商品，是否继续？",
                    OkText = "确定",
                    CancelText = "取消",
                    Centered = true
                });
                if (!confirmed) return;
                // The loop runs over a snapshot because RemoveFromRight changes SelectedDetails
                // while it iterates.
                foreach (var item in SelectedDetails.ToList()) RemoveFromRight(item);
                RightSelected.Clear();
            }, "清空退货商品失败");
        }

        private void RemoveFromRight(RtnoutListDto row)
        {
            if (row == null) return;
            // Removal is by reference, and the row's trace codes go with it because they live only
            // in its MonCodeList.
            SelectedDetails.Remove(row);
        }

        private Task OnRemoveRightRow(RtnoutListDto row)
        {
            return RunSafe(async () =>
            {
                RemoveFromRight(row);
                await Task.CompletedTask;
            }, "删除明细失败");
        }

        /// <summary>
        /// 计算指定退货行的最大可退数量 = 源行合格数 - 其他订单已退 - 本单其他行同源已退
        /// </summary>
        private int GetMaxReturnable(RtnoutListDto row)
        {
            // The cap is qualified minus returned by others minus other same-source rows in this
            // order. For example, 10 − 3 − 4 gives 3, and the result is floored at 0.
            try
            {
                if (row == null) return 0;
                // A row without a source has no other-order history, so its cap is the qualified
                // quantity with a floor of 1.
                if (string.IsNullOrEmpty(row.SourceBuyinListId))
                {
                    // 手工行（无源单）——上限取合格数
                    return Math.Max(1, row.QualifiedQuantity);
                }

                // 本次单中同源其他行已选数
                var otherSelected = SelectedDetails
                    .Where(d => d.SourceBuyinListId == row.SourceBuyinListId && d != row)
                    .Sum(d => d.RtnoutQuantity);

                // 其余可退 = 源合格数 - 外部订单已退
                var qualified = row.QualifiedQuantity > 0 ? row.QualifiedQuantity : 0;
                // A non-positive qualified quantity counts as 0 here, so such a source line gives
                // a cap of 0.
                var returned = row.ReturnedByOthers;
                var remaining = Math.Max(0, qualified - returned - otherSelected);
                return remaining;
            }
            catch
            {
                // Any failure gives 0, and PreSaveValidationAsync then rejects every positive
                // quantity on that row.
                return 0;
            }
        }

        private void OnRightQtyChanged(RtnoutListDto row)
        {
            try
            {
                if (row == null) return;
                // Quantities below 1 are raised to 1. No upper limit is applied here, because the
                // cap is only checked at save time.
                if (row.RtnoutQuantity < 1) row.RtnoutQuantity = 1;
                row.Quantity = row.RtnoutQuantity;
                row.TotalAmt = row.RtnoutQuantity * row.Price;
                // The component re-renders so the changed row total and the order total show at
                // once.
                StateHasChanged();
            }
            catch (Exception ex)
            {
                // Logging and the user message each have their own try, so a failure while
                // reporting never leaves this event handler.
                try { Console.Error.WriteLine($"[PurchaseReturnEdit] OnRightQtyChanged: {ex}"); } catch { }
                try { Message.Error($"更新数量失败：{ex.Message}"); } catch { }
            }
        }

        /// <summary>
        /// 编辑模式：从 t_trade_moncode 回填每行关联的追溯码
        /// </summary>
        private async Task BackfillMoncodesAsync()
        {
            try
            {
                // A new order, or an order with no loaded rows, has nothing to backfill, so this
                // has to run after SelectedDetails is filled.
                if (string.IsNullOrEmpty(OrderNo) || SelectedDetails == null || SelectedDetails.Count == 0) return;
                var tenantId = CurrentUser.TenantId;
                var codes = await Task.Run(() => TradeMoncodeDal.GetMonCodesByOrderNo(tenantId, OrderNo!));
                if (codes == null || codes.Count == 0) return;

                // 按 ListId（退货明细行ID）分组
                // 退货明细行ID唯一，商品+批号可能重复，使用 ListId 精确匹配
                var rtnoutCodes = codes.Where(c => c != null && c.OrderType == OrderType.GoodsReturn && !string.IsNullOrEmpty(c.MonCode))
                    .GroupBy(c => c.ListId ?? string.Empty)
                    .ToDictionary(g => g.Key, g => g.ToList());

                // Each row's Id is compared with the saved codes' ListId. Rows without a match
                // keep their current list, and a null list becomes empty so later Count checks
                // work.
                foreach (var detail in SelectedDetails)
                {
                    var key = detail.Id.ToString();
                    if (rtnoutCodes.TryGetValue(key, out var list))
                    {
                        detail.MonCodeList = list;
                    }
                    else if (detail.MonCodeList == null)
                    {
                        detail.MonCodeList = new List<TradeMoncodeEntity>();
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, and the page goes on without the stored codes.
                try { Console.Error.WriteLine($"[PurchaseReturnEdit] BackfillMoncodesAsync: {ex}"); } catch { }
            }
        }

        // ==================== 保存预校验 ====================
        /// <summary>
        /// 保存前校验：
        /// - 未选入库单（退货源为空）
        /// - 无商品明细
        /// - 单价为0（可选确认）
        /// - 追溯码校验 → 需确认仅按数量退货
        /// </summary>
        private async Task<bool> PreSaveValidationAsync()
        {
            // The checks run in order and the first failure stops the save. A missing source
            // receipt also sends the user back to step 1.
            if (string.IsNullOrEmpty(OrdMain.BuyinOrderNo))
            {
                await Message.Warning("必须选择一张入库单作为退货源。");
                CurrentStep = 1; // 跳转到选单页
                return false;
            }

            if (SelectedDetails.Count == 0)
            {
                await Message.Warning("请至少加入一项退货商品。");
                return false;
            }

            // Each row needs 1 or more units and no more than its cap. For example, a cap of 3
            // with a return of 5 is rejected with the remaining amount shown.
            foreach (var d in SelectedDetails)
            {
                if (d.RtnoutQuantity <= 0)
                {
                    await Message.Warning($"商品【{d.GoodName ?? d.GoodCode}】的退货数量必须大于0。");
                    return false;
                }
                var max = GetMaxReturnable(d);
                if (d.RtnoutQuantity > max)
                {
                    await Message.Warning($"商品【{d.GoodName ?? d.GoodCode}】批号【{d.BatchNo}】可退余量 {max}，本次退货 {d.RtnoutQuantity} 超过限额。");
                    return false;
                }
            }

            // 价格校验
            var isVerifyPrice = GetIsVerifyPrice();
            // Only the first zero-price row is named, and one confirmation covers all zero-price
            // rows.
            if (isVerifyPrice)
            {
                var zeroRow = SelectedDetails.FirstOrDefault(d => d.Price == 0m);
                if (zeroRow != null)
                {
                    var confirmed = await ModalService.ConfirmAsync(new ConfirmOptions
                    {
                        Title = "价格确认",
                        Content = $"商品【{zeroRow.GoodName ?? zeroRow.GoodCode}】的单价为0，是否确定保存？",
                        OkText = "确定",
                        CancelText = "取消",
                        Centered = true
                    });
                    if (!confirmed) return false;
                }
            }

            // 追溯码校验：仅提示，允许用户确认仅按数量退货
            var rowsWithTrace = SelectedDetails
                .Where(d => !string.IsNullOrEmpty(d.SourceBuyinListId) &&
                            SourceListIdsWithTrace.Contains(d.SourceBuyinListId) &&
                            (d.MonCodeList == null || d.MonCodeList.Count == 0))
                .ToList();
            // These rows come from source lines that have trace codes but have none selected here.
            // The message lists at most five, so 7 such rows show 5 bullets and a total of 7.
            if (rowsWithTrace.Count > 0)
            {
                var lines = string.Join("\n", rowsWithTrace.Take(5)
                    .Select(d => $"• {d.GoodName ?? d.GoodCode} / 批号 {d.BatchNo}"));
                if (rowsWithTrace.Count > 5) lines += $"\n等 {rowsWithTrace.Count} 项";
                var confirmed = await ModalService.ConfirmAsync(new ConfirmOptions
                {
                    Title = "未选择追溯码",
                    Content = $"以下商品在源进货单已录入追溯码，但本次退货未选择具体码：\n\n{lines}\n\n是否仅按数量退货继续保存？",
                    OkText = "继续保存",
                    CancelText = "返回选码",
                    Centered = true
                });
                if (!confirmed) return false;
            }

            // MonCode 数量校验：已选码数必须 == 退货数量
            foreach (var d in SelectedDetails)
            {
                // A row with codes must have exactly as many codes as units. For example, 3 codes
                // with quantity 4 fails, while rows without codes pass this check.
                var codeCount = d.MonCodeList?.Count ?? 0;
                if (codeCount > 0 && codeCount != d.RtnoutQuantity)
                {
                    await Message.Warning($"商品【{d.GoodName ?? d.GoodCode}】已选 {codeCount} 个追溯码，但退货数量为 {d.RtnoutQuantity}，请重新选码或调整数量。");
                    return false;
                }
            }

            return true;
        }

        private bool GetIsVerifyPrice()
        {
            try
            {
                // Missing settings count as true, so the zero-price prompt is on by default.
                return SystemContext?.Settings?.IsVerifyPrice ?? true;
            }
            catch
            {
                return true;
            }
        }

        // ==================== 保存 ====================
        private Task OnSaveClick()
        {
            return RunSafe(async () =>
            {
                // A click that arrives while a save is running returns at once, which stops double
                // submits.
                if (Saving)
                {
                    return;
                }

                Saving = true;
                // The page re-renders before the first await, so the UI shows the saving state
                // during validation and the DAL call.
                StateHasChanged();

                try
                {
                    // A failed validation returns through finally, which resets Saving so the user
                    // can try again.
                    if (!await PreSaveValidationAsync()) return;

                    // Order-level and row-level fields are finalized before OrdMain and
                    // SelectedDetails go into the save parameter.
                    PrepareSaveData();

                    var param = ModelCreator.Create<CreateRtnoutParam>();
                    var info = ModelCreator.Create<RtnoutInfoDto>();
                    info.Main = OrdMain;
                    info.Details = SelectedDetails;
                    param.Info = info;

                    await Task.Run(() => TradeRtnoutDal.SaveRtnoutOrder(param));

                    await Message.Success("保存成功");
                    // The page only goes back to the list after the save succeeds. If the save
                    // throws, the exception leaves this lambda and the page stays open.
                    NavigationManager.NavigateTo("/management/purchase-return", false, false);
                }
                finally
                {
                    Saving = false;
                }
            }, "保存失败");
        }

        private Task OnSaveAndAuditClick(AuditStatus status)
        {
            return RunSafe(async () =>
            {
                if (Saving) return;
                Saving = true;
                StateHasChanged();

                try
                {
                    if (!await PreSaveValidationAsync()) return;

                    // An auditor is required, and this is checked only after the general
                    // validation has passed.
                    if (string.IsNullOrWhiteSpace(OrdMain.AuditorId))
                    {
                        await Message.Warning("请先选择审核员。");
                        return;
                    }

                    var statusText = status == AuditStatus.Pass ? "审核通过" : "审核拒绝";

                    // Without the modal reference the action stops silently.
                    if (UcAuditConfirmModal == null) return;
                    var (confirmed, auditRemark) = await UcAuditConfirmModal.ShowAsync("审核确认", $"确定要对退货单【{OrdMain.OrderNo}】执行【{statusText}】操作吗？");
                    if (!confirmed) return;

                    // Audit remark, time and status are set on OrdMain before saving, so the saved
                    // order already carries them.
                    OrdMain.AuditRemark = auditRemark;
                    OrdMain.AuditTime = DateTime.Now;
                    OrdMain.AuditStatus = status;

                    PrepareSaveData();
                    var param = ModelCreator.Create<CreateRtnoutParam>();
                    var info = ModelCreator.Create<RtnoutInfoDto>();
                    info.Main = OrdMain;
                    info.Details = SelectedDetails;
                    param.Info = info;

                    // The save and the audit are two separate DAL calls. If AuditRtnout throws,
                    // the save has already been made.
                    await Task.Run(() => TradeRtnoutDal.SaveRtnoutOrder(param));

                    var auditParam = ModelCreator.Create<BaseAuditParam<RtnoutMainDto>>();
                    auditParam.Order = OrdMain;
                    auditParam.AuditStatus = status;
                    await Task.Run(() => TradeRtnoutDal.AuditRtnout(auditParam));

                    await Message.Success(statusText);
                    NavigationManager.NavigateTo("/management/purchase-return", false, false);
                }
                finally
                {
                    Saving = false;
                }
            }, "审核操作失败");
        }

        private void PrepareSaveData()
        {
            // The page's order time is copied only when it is set, otherwise OrdMain keeps its
            // current value.
            if (vOrderTime != null)
            {
                OrdMain.OrderTime = vOrderTime.Value;
            }

            // The order total comes from TotalAmount, which is not computed in this file.
            OrdMain.TotalAmt = TotalAmount;

            // Every row is stamped with the current order number, tenant and supplier, and its
            // quantity and total are recomputed from RtnoutQuantity, so rows added earlier match
            // the order at save time.
            foreach (var d in SelectedDetails)
            {
                d.OrderNo = OrdMain.OrderNo;
                d.TenantId = CurrentUser.TenantId;
                d.SupplierId = OrdMain.SupplierId;
                d.Quantity = d.RtnoutQuantity;
                d.TotalAmt = d.RtnoutQuantity * d.Price;
            }
        }

        // ==================== 导航 ====================
        private void OnBackClick()
        {
            try
            {
                // Going back asks for no confirmation, unlike OnCancelClick.
                NavigationManager.NavigateTo("/management/purchase-return", false, false);
            }
            catch (Exception ex)
            {
                try { Console.Error.WriteLine($"[PurchaseReturnEdit] OnBackClick: {ex}"); } catch { }
                try { Message.Error($"返回列表失败：{ex.Message}"); } catch { }
            }
        }

        private Task OnCancelClick()
        {
            return RunSafe(async () =>
            {
                // Confirmation is asked when rows exist, or when a new order has a receipt
                // selected. An edit with no rows goes back right away.
                var hasData = SelectedDetails.Count > 0 || (!IsEdit && SelectedBuyin != null);
                if (hasData)
                {
                    var confirmed = await ModalService.ConfirmAsync(new ConfirmOptions
                    {
                        Title = "放弃编辑",
                        Content = "已录入的内容将不会保存，是否确定返回？",
                        OkText = "确定",
                        CancelText = "取消",
                        Centered = true
                    });
                    if (!confirmed) return;
                }
                NavigationManager.NavigateTo("/management/purchase-return", false, false);
            }, "取消失败");
        }
    }
}
