/*
 * Backs a Blazor page that recharges a member's balance. When the route carries an Id,
 * initialization loads that member through the DAL and maps it to a DTO. The preset buttons and
 * the custom amount input both write ChargeForm.Amount and keep SelectedQuickAmount in step with
 * it. Saving checks the amount and builds a balance record whose before and after balances come
 * from the loaded Balance. It then hands the record to the DAL and returns to the member list only
 * when the DAL reports success.
 */
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Dtos.Base;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Mapster;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Primitives;
using Microsoft.JSInterop;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Member
{
    [Route("/management/member/charge")]
    [Route("/management/member/charge/{Id:guid}")]
    public partial class MemberCharge
    {
        [Inject]
        private ModelCreatorService ModelCreator { get; set; }

        [Inject]
        private MemberDal MemberDal { get; set; }

        [Inject]
        private AppMessageService Message { get; set; }

        [Inject]
        private NavigationManager Navigation { get; set; }

        [Parameter]
        public Guid? Id { get; set; }

        /// <summary>
        /// Set only while a save is running; the finally block clears it even when the save throws.
        /// </summary>
        private bool Loading = false;

        /// <summary>
        /// Stays null when there is no usable Id, the member is not found, or loading fails;
        /// OnSaveClick then returns without any message.
        /// </summary>
        private MemberDto MemberInfo;

        private ChargeFormModel ChargeForm = new ChargeFormModel();

        /// <summary>
        /// When a typed custom amount equals one of these presets, that preset is also shown as
        /// selected.
        /// </summary>
        private static readonly decimal[] QuickAmounts = { 50, 100, 200, 300, 500, 1000 };

        private decimal? SelectedQuickAmount = null;

        /// <summary>
        /// Copied onto the saved record as its payment type, starting as cash.
        /// </summary>
        private PayType vPayType = PayType.Cash;

        protected override async Task OnInitializedAsync()
        {
            await BindingDataSource();
        }

        protected async Task BindingDataSource()
        {
            try
            {

                // Without a usable Id nothing is loaded, so saving is impossible.
                if (Id.HasValue && Id.Value != Guid.Empty)
                {
                    await LoadMemberInfo();
                }
            }
            catch (Exception ex)
            {
                await Message.Error($"加载数据失败: {ex.Message}");
            }
        }

        private async Task LoadMemberInfo()
        {
            try
            {
                // Runs the DAL lookup through Task.Run so it executes on the thread pool; any
                // error is reported here and not rethrown.
                var memberEntity = await Task.Run(() => MemberDal.GetMemberEntityById(Id.Value));
                MemberInfo = memberEntity != null ? memberEntity.Adapt<MemberDto>() : null;
            }
            catch (Exception ex)
            {
                await Message.Error($"加载会员信息失败: {ex.Message}");
            }
        }

        private void SelectQuickAmount(decimal amount)
        {
            SelectedQuickAmount = amount;
            ChargeForm.Amount = amount;
        }

        private void OnCustomAmountChange(decimal value)
        {
            ChargeForm.Amount = value;
            // For example, typing 200 marks the 200 preset, while typing 250 clears the selection.
            SelectedQuickAmount = QuickAmounts.Contains(value) ? value : null;
        }

        private async Task OnSaveClick()
        {
            // Zero or negative amounts are rejected; GiftAmount has no check of its own.
            if (ChargeForm.Amount <= 0)
            {
                await Message.Warning("请输入有效的充值金额");
                return;
            }

            if (MemberInfo == null)
            {
                return;
            }

            Loading = true;
            try
            {
                // Example: Amount 100 plus GiftAmount 20 gives 120; with a Balance of 50, PreAmt
                // is 50 and AfterAmt is 170.
                decimal totalAmt = ChargeForm.Amount + ChargeForm.GiftAmount;

                var recordDto = ModelCreator.Create<MemberBalanceRecordDto>();
                recordDto.MemberId = MemberInfo.Id;
                recordDto.MemberCode = MemberInfo.MemberCode;
                recordDto.MemberName = MemberInfo.MemberName;
                recordDto.RechargeAmt = ChargeForm.Amount;
                recordDto.GiftAmt = ChargeForm.GiftAmount;
                recordDto.TotalAmt = totalAmt;
                // Uses the balance read when the page loaded, not a fresh read.
                recordDto.PreAmt = MemberInfo.Balance;
                recordDto.AfterAmt = MemberInfo.Balance + totalAmt;
                recordDto.ChangeType = ChargeRecordType.MemberCharge;
                recordDto.PayType = vPayType;
                recordDto.TradeTime = DateTime.Now;
                // A null remark is stored as an empty string.
                recordDto.Remark = ChargeForm.Remark ?? "";

                var param = ModelCreator.Create<CreateMemberBalanceRecordParam>();
                param.Model = recordDto;

                // A false result shows a failure message, and an exception is caught below; in
                // both cases the user stays on the form.
                var success = await Task.Run(() => MemberDal.CreateMemberBalanceRecord(param));

                if (success)
                {
                    await Message.Success("充值成功");
                    Navigation.NavigateTo($"/management/member", false, false);
                }
                else
                {
                    await Message.Error("充值失败");
                }
            }
            catch (Exception ex)
            {
                await Message.Error($"充值失败: {ex.Message}");
            }
            finally
            {
                Loading = false;
            }
        }

        private void OnBackClick()
        {
            Navigation.NavigateTo($"/management/member", false, false);
        }

        /// <summary>
        /// Only levels 1 to 3 have their own names; any other value, including 0, falls back to the
        /// ordinary member name.
        /// </summary>
        private string GetLevelName(int level)
        {
            return level switch
            {
                1 => "银卡会员",
                2 => "金卡会员",
                3 => "铂金会员",
                _ => "普通会员"
            };
        }

        /// <summary>
        /// Mirrors GetLevelName with the same level numbers and the same fallback, giving CSS class
        /// names instead.
        /// </summary>
        private string GetLevelClass(int level)
        {
            return level switch
            {
                1 => "level-silver",
                2 => "level-gold",
                3 => "level-platinum",
                _ => "level-normal"
            };
        }

        /// <summary>
        /// Holds the form input. Amount starts at 0, so a save is refused until an amount is
        /// chosen.
        /// </summary>
        private class ChargeFormModel
        {
            public decimal Amount { get; set; }

            public decimal GiftAmount { get; set; }

            public string Remark { get; set; } = "";
        }
    }
}
