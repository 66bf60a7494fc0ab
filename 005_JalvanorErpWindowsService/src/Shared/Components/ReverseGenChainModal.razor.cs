/*
 * A Blazor modal collects the purchase-order and acceptance dates, plus five staff assignments,
 * for a chain that is added behind an existing stock-in receipt. ShowAsync resets the bound
 * parameters, opens the modal and hands the caller a Task from a new TaskCompletionSource. The OK
 * and Cancel handlers complete that Task, so ShowAsync must run before either handler can produce
 * a result. OK completes it only after validation passes.
 */
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Shared.Components
{
    /// <summary>
    /// 反向补录链 Modal 弹窗组件。
    /// 当前入库单未关联采购单/验收单时，由用户选定采购单、验收单的日期与人员后返回给调用方。
    /// </summary>
    public partial class ReverseGenChainModal : ComponentBase
    {
        // ==================== 输入 ====================

        [Inject]
        private AppMessageService Message { get; set; } = null!;

        /// <summary>
        /// 可选人员清单，由调用方预先加载。
        /// </summary>
        [Parameter]
        public List<UserAccountDto> UserList { get; set; } = new();

        // ==================== 状态 ====================

        /// <summary>
        /// 当前窗口参数（双向绑定到输入控件）
        /// </summary>
        private ReverseGenChainParam Param = new();

        /// <summary>
        /// 是否显示 Modal
        /// </summary>
        private bool Visible = false;

        /// <summary>
        /// 当前入库单时间（用于校验不得晚于链日期）
        /// </summary>
        private DateTime BuyinOrderTime = DateTime.Today;

        /// <summary>
        /// 异步等待通道：弹窗返回结果时由 TCS 设值，调用方 await 该 Task 拿结果。
        /// </summary>
        private TaskCompletionSource<(bool Confirmed, ReverseGenChainParam Result)>? Tcs;

        // ==================== 用户下拉数据 ====================

        /// <summary>
        /// AntDesign Select 数据源（由组件外部传入的人员清单转换）
        /// </summary>
        private List<UserOptionDto> UserOptions => UserList
            .Select(u => new UserOptionDto { Id = u.Id.ToString(), UserName = u.UserName })
            .ToList();

        /// <summary>
        /// UserOption 简化包装 (AntDesign Select 需字符串 Id/Label)
        /// </summary>
        public class UserOptionDto
        {
            public string Id { get; set; } = string.Empty;
            public string UserName { get; set; } = string.Empty;
        }

        // ==================== 公共方法 ====================

        /// <summary>
        /// 显示弹窗并等待用户操作结果。
        /// </summary>
        /// <param name="buyinOrderTime">当前入库单时间，用作采购单与验收单时间的不晚于上界</param>
        /// <param name="defaultUserId">默认人员 ID</param>
        /// <param name="defaultUserName">默认人员名称</param>
        /// <returns>(是否确认, 用户输入参数)</returns>
        public Task<(bool Confirmed, ReverseGenChainParam Result)> ShowAsync(
            DateTime buyinOrderTime, string defaultUserId, string defaultUserName)
        {
            // Dropping the time part makes the later check compare whole days. A receipt at 15:30
            // becomes midnight of that day, so an acceptance date on the same day still passes.
            BuyinOrderTime = buyinOrderTime.Date;

            // A new object per showing discards edits from an earlier showing. The defaults
            // (purchase seven days before, acceptance one day before) already satisfy both date
            // checks in OnOkClick.
            Param = new ReverseGenChainParam
            {
                PurchaseOrderTime = buyinOrderTime.Date.AddDays(-7),
                TakeoverOrderTime = buyinOrderTime.Date.AddDays(-1),
                PurchaserId = defaultUserId,
                PurchaserName = defaultUserName,
                PurchaseAuditorId = defaultUserId,
                PurchaseAuditorName = defaultUserName,
                TakeoverId = defaultUserId,
                TakeoverName = defaultUserName,
                RePsnId = defaultUserId,
                RePsnName = defaultUserName,
                TakeoverAuditorId = defaultUserId,
                TakeoverAuditorName = defaultUserName
            };

            Visible = true;
            // Calling ShowAsync again before a button is clicked replaces this field, and the
            // earlier Task is left pending.
            Tcs = new TaskCompletionSource<(bool, ReverseGenChainParam)>();
            // ShowAsync is called from outside this component's own events, so the render is
            // requested explicitly.
            StateHasChanged();
            return Tcs.Task;
        }

        // ==================== 事件 ====================

        /// <summary>
        /// 确认按钮：进行客户端校验后通知调用方。
        /// </summary>
        private void OnOkClick()
        {
            // Checks run in order and stop at the first failure, leaving the modal open and the
            // Task pending. For example, purchase on the 10th and acceptance on the 9th fails
            // here.
            if (Param.PurchaseOrderTime > Param.TakeoverOrderTime)
            {
                Message.Warning("采购单时间不能晚于验收单时间。");
                return;
            }
            // Only a strictly later date fails, so acceptance on the receipt's own day is
            // accepted.
            if (Param.TakeoverOrderTime > BuyinOrderTime)
            {
                Message.Warning($"验收单时间不能晚于入库单时间。");
                return;
            }
            // Only the IDs are checked; the name fields are not.
            if (string.IsNullOrEmpty(Param.PurchaserId)
                || string.IsNullOrEmpty(Param.PurchaseAuditorId)
                || string.IsNullOrEmpty(Param.TakeoverId)
                || string.IsNullOrEmpty(Param.RePsnId)
                || string.IsNullOrEmpty(Param.TakeoverAuditorId))
            {
                Message.Warning("所有人员字段必填。");
                return;
            }

            Visible = false;
            // The caller receives the same Param instance that the inputs are bound to.
            Tcs?.TrySetResult((true, Param));
            StateHasChanged();
        }

        /// <summary>
        /// 取消按钮：直接通知调用方取消。
        /// </summary>
        private void OnCancelClick()
        {
            Visible = false;
            // A blank parameter object is returned, so callers should rely on Confirmed alone.
            Tcs?.TrySetResult((false, new ReverseGenChainParam()));
            StateHasChanged();
        }
    }
}
