/*
 * Runs an AI-proposed action only after the user who started it confirms it, or cancels it on
 * request. ConfirmAsync gets the action from the store and runs Precheck, which checks that the
 * action exists and belongs to this user. It then checks the tenant and the permission, and asks
 * the store to move the action to Confirmed before dispatching on ActionType. CreatePurchaseOrder
 * is the only type with a handler; it builds a purchase order from the JSON payload and saves it
 * through the purchase DAL. After a failure or an exception, the store is asked to return the
 * action to Pending. When the status move is refused, CurrentStateResult reports the action's
 * present state instead.
 */
using System.Text.Json;
using System.Threading.Tasks;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Microsoft.Extensions.Logging;

namespace Jalvanor.Erp.Windows.Service.Services.AI
{
    /// <summary>
    /// AI 待确认操作的执行器（"人类二次确认门"）。
    /// 执行前在当前用户上下文内完成：租户一致性校验 + 原按钮权限校验 +
    /// 原子地把状态 Pending -> Confirmed（防重复执行）。
    /// 写操作复用已有的保存链（如 SavePurchaseOrder）。
    /// 当前白名单：CreatePurchaseOrder（仅创建采购单）。
    /// </summary>
    public class AiActionExecutor
    {
        /// <summary>
        /// Store holds the pending actions and performs their status changes. CurrentUser supplies
        /// the id, tenant and permissions that every check compares against.
        /// </summary>
        private readonly AiPendingActionStore Store;
        private readonly TradePurchaseDal PurchaseDal;
        private readonly ModelCreatorService ModelCreator;
        private readonly ICurrentUser CurrentUser;
        private readonly ILogger<AiActionExecutor> Logger;

        public AiActionExecutor(
            AiPendingActionStore store,
            TradePurchaseDal purchaseDal,
            ModelCreatorService modelCreator,
            ICurrentUser currentUser,
            ILogger<AiActionExecutor> logger)
        {
            Store = store;
            PurchaseDal = purchaseDal;
            ModelCreator = modelCreator;
            CurrentUser = currentUser;
            Logger = logger;
        }

        /// <summary>确认执行待确认操作</summary>
        public async Task<AiActionExecuteResult> ConfirmAsync(Guid actionId)
        {
            var action = Store.Get(actionId);
            // A non-null result from Precheck ends the call, either because the action is missing
            // or because another user created it.
            var pre = Precheck(action);
            if (pre != null) return pre;

            // 执行前再校验一次租户，防止拿他人/跨租户的 actionId
            if (!string.Equals(action!.TenantId, CurrentUser.TenantId, StringComparison.OrdinalIgnoreCase))
                return AiActionExecuteResult.Fail("租户不匹配，无法执行该操作");

            // 执行时重校验原按钮权限
            var requiredPermission = GetRequiredPermission(action.ActionType);
            // The permission is checked before TryTransition, so a refused request leaves the
            // action's status untouched. An action type with no mapped permission skips this
            // check.
            if (!string.IsNullOrEmpty(requiredPermission)
                && !CurrentUser.HasPermission(requiredPermission))
                return AiActionExecuteResult.Fail("当前账号没有该操作的权限，请联系管理员授权后重试");

            // 原子状态迁移：防并发/重放（连点确认只会成功执行一次）
            if (!Store.TryTransition(action, AiPendingActionStatus.Confirmed))
                return CurrentStateResult(action);

            try
            {
                AiActionExecuteResult result;
                // Any ActionType other than CreatePurchaseOrder gets a Fail result, which then
                // takes the revert branch below.
                if (action.ActionType == "CreatePurchaseOrder")
                    result = await ExecuteCreatePurchaseOrderAsync(action);
                else
                    result = AiActionExecuteResult.Fail("未知的操作类型: " + action.ActionType);

                if (result.Success)
                {
                    // The message and link are kept on the action so that a later repeated confirm
                    // can return them through CurrentStateResult.
                    action.ResultMessage = result.Message;
                    action.ResultLink = result.Link;
                    Logger.LogInformation("[AI Action] 已执行 {Type} (操作 {Id}, 用户 {User}): {Message}",
                        action.ActionType, action.Id, CurrentUser.UserName, result.Message);
                }
                else
                {
                    // After a failed execution the store is asked to put the action back to
                    // Pending, so the user can confirm it again.
                    Store.RevertToPending(action);
                    Logger.LogWarning("[AI Action] 执行失败 {Type} (操作 {Id}): {Message}",
                        action.ActionType, action.Id, result.Message);
                }
                // Status is read from the action after any revert, so the front end learns the
                // card's current state. Handler results don't set Status themselves.
                result.Status = action.Status;
                return result;
            }
            catch (Exception ex)
            {
                // Exceptions, including malformed payload JSON thrown by the deserializer, also
                // revert. The status is passed explicitly because Fail would otherwise report
                // Pending.
                Store.RevertToPending(action);
                Logger.LogError(ex, "[AI Action] 执行异常 {Type} (操作 {Id})", action.ActionType, action.Id);
                return AiActionExecuteResult.Fail("执行失败: " + ex.Message, action.Status);
            }
        }

        /// <summary>取消待确认操作（只有未执行的 Pending 才能取消）</summary>
        public AiActionExecuteResult Cancel(Guid actionId)
        {
            var action = Store.Get(actionId);
            var pre = Precheck(action);
            if (pre != null) return pre;

            // Cancel runs only Precheck before the move to Cancelled. If the store refuses the
            // move, the reply reflects the current state, for example a Success result for an
            // action that is already Confirmed.
            if (!Store.TryTransition(action!, AiPendingActionStatus.Cancelled))
                return CurrentStateResult(action!);

            return new AiActionExecuteResult
            {
                Success = true,
                Message = "已取消，未执行任何操作",
                Status = action!.Status
            };
        }

        /// <summary>
        /// 按 ActionId 取待确认操作（供渲染结算卡），不存在时返回 null。
        /// </summary>
        public AiPendingAction? GetAction(Guid actionId) => Store.Get(actionId);

        /// <summary>
        /// 执行前的统一校验：操作是否存在/是否属于当前用户
        /// 返回 null 表示可以继续
        /// </summary>
        private AiActionExecuteResult? Precheck(AiPendingAction? action)
        {
            // A null action is reported with Expired status, since the store no longer has it.
            if (action == null)
                return AiActionExecuteResult.Fail("操作不存在或已失效（超时/服务重启），请让 AI 重新发起", AiPendingActionStatus.Expired);

            // 只能本人发起的操作自己确认/取消
            var currentUserId = CurrentUser.Id?.ToString() ?? "";
            // A null user id becomes the empty string and is rejected. Ids compare
            // case-insensitively, so "ABC" matches "abc".
            if (string.IsNullOrEmpty(currentUserId)
                || !string.Equals(action.CreatorUserId, currentUserId, StringComparison.OrdinalIgnoreCase))
                return AiActionExecuteResult.Fail("只有发起该操作的用户本人可以确认或取消");

            return null;
        }

        /// <summary>
        /// 操作已非 Pending（已执行/已取消/已过期）时的处理
        /// - 已执行：幂等返回原执行结果
        /// - 已取消/已过期：提示用户
        /// </summary>
        private static AiActionExecuteResult CurrentStateResult(AiPendingAction action)
        {
            // A Confirmed action returns Success with the stored message and link, so
            // double-clicking confirm gives the same answer twice. Any status other than Confirmed
            // or Cancelled gets the expired message.
            return action.Status switch
            {
                AiPendingActionStatus.Confirmed => new AiActionExecuteResult
                {
                    Success = true,
                    Message = action.ResultMessage ?? "该操作已执行过",
                    Link = action.ResultLink,
                    Status = action.Status
                },
                AiPendingActionStatus.Cancelled => AiActionExecuteResult.Fail("该操作已被取消", action.Status),
                _ => AiActionExecuteResult.Fail("该操作已过期，请让 AI 重新发起", action.Status)
            };
        }

        /// <summary>
        /// 各白名单操作执行时需要的"原按钮权限"码。
        /// 返回 null 表示该操作只需发起者身份校验。
        /// </summary>
        private static string? GetRequiredPermission(string actionType)
        {
            // Only CreatePurchaseOrder maps to a permission code; every other type returns null.
            return actionType switch
            {
                "CreatePurchaseOrder" => "Purchase.Order:Add",
                _ => null
            };
        }

        /// <summary>
        /// 执行"创建采购单"：拼装 PurchaseInfoDto，然后走 TradePurchaseDal.SavePurchaseOrder。
        /// 注意：仅创建「未审核」状态的采购单。
        /// </summary>
        private async Task<AiActionExecuteResult> ExecuteCreatePurchaseOrderAsync(AiPendingAction action)
        {
            // Default JsonSerializer options match property names case-sensitively. A payload that
            // is JSON null or has no items is rejected before anything is created.
            var payload = JsonSerializer.Deserialize<AiPurchasePayload>(action.PayloadJson);
            if (payload == null || payload.Items == null || payload.Items.Count == 0)
                return AiActionExecuteResult.Fail("操作参数无效: 商品明细为空");

            // The entity from ModelCreator is the source of the id, order number, tenant and
            // creator fields copied into mainDto below.
            var main = await ModelCreator.CreateOrderMainAsync<Jalvanor.Erp.Models.Entites.TradePurchaseMainEntity>(OrderType.Purchase);
            main.SupplierId = payload.SupplierId;
            main.SupplierName = payload.SupplierName;
            // OrderTime takes the server's local time.
            main.OrderTime = DateTime.Now;

            var mainDto = new PurchaseMainDto
            {
                Id = main.Id,
                OrderNo = main.OrderNo,
                OrderTime = main.OrderTime,
                SupplierId = main.SupplierId,
                SupplierName = main.SupplierName,
                TenantId = main.TenantId,
                CreatorId = main.CreatorId,
                CreatorName = main.CreatorName,
                CreationTime = main.CreationTime,
                LastModifierId = main.LastModifierId,
                OrderType = OrderType.Purchase
            };

            var detailDtos = new List<PurchaseListDto>();
            decimal totalAmt = 0;
            int index = 0;
            foreach (var item in payload.Items)
            {
                // Each detail is created from main, and its id, tenant and creator fields are
                // copied into the DTO. The line's OrderNo comes from main.
                var detail = ModelCreator.CreateOrderDetail<Jalvanor.Erp.Models.Entites.TradePurchaseListEntity>(main);
                // The line total is quantity times price. For example, 3 units at 12.50 give
                // 37.50, and a second line of 2 at 5.00 adds 10.00. That makes mainDto.TotalAmt
                // 47.50, with the two lines at Index 0 and 1. A missing batch number or unit
                // becomes an empty string.
                var detailDto = new PurchaseListDto
                {
                    Id = detail.Id,
                    OrderNo = main.OrderNo,
                    TenantId = detail.TenantId,
                    GoodCode = item.GoodCode,
                    PurchaseQuantity = item.Quantity,
                    Price = item.Price,
                    TotalAmt = (decimal)item.Quantity * item.Price,
                    BatchNo = item.BatchNo ?? "",
                    TradingUnit = item.Unit ?? "",
                    Index = index++,
                    CreatorId = detail.CreatorId,
                    CreatorName = detail.CreatorName,
                    CreationTime = detail.CreationTime,
                };
                totalAmt += detailDto.TotalAmt;
                detailDtos.Add(detailDto);
            }
            mainDto.TotalAmt = totalAmt;

            var createParam = ModelCreator.Create<CreatePurchaseParam>();
            createParam.Info = new PurchaseInfoDto
            {
                Main = mainDto,
                Details = detailDtos,
            };

            // SavePurchaseOrder is synchronous, so it runs on a thread-pool thread and is awaited.
            var saved = await Task.Run(() => PurchaseDal.SavePurchaseOrder(createParam));

            // If the save returns null or has no Main, the order number assigned before saving is
            // used in the message and link.
            var orderNo = saved?.Main?.OrderNo ?? main.OrderNo;
            return new AiActionExecuteResult
            {
                Success = true,
                Message = $"采购单 {orderNo} 已创建（未审核状态，请在采购模块完成审核）",
                Link = new PageLink
                {
                    Text = "查看采购单 " + orderNo,
                    Url = "/management/purchase/edit/" + orderNo
                }
            };
        }
    }

    /// <summary>待确认操作的执行结果</summary>
    public class AiActionExecuteResult
    {
        public bool Success { get; set; }
        public string Message { get; set; } = "";
        public PageLink? Link { get; set; }

        /// <summary>执行后的操作状态（用于前端更新结算卡）</summary>
        public AiPendingActionStatus Status { get; set; }

        /// <summary>
        /// A failure reports Pending status unless a status is passed in.
        /// </summary>
        public static AiActionExecuteResult Fail(string message, AiPendingActionStatus status = AiPendingActionStatus.Pending)
            => new AiActionExecuteResult { Success = false, Message = message, Status = status };
    }
}
