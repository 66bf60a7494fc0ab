/*
 * Creates or edits a member points-redemption plan, reached with or without a Guid in the route.
 * On initialization it builds a blank form, then either loads the stored plan by Id or fills
 * defaults for a new plan. The start and end dates live in two nullable fields apart from the form
 * and are copied onto it only at save time, with DateTime.MinValue standing for "no date". Saving
 * checks the fields required by the chosen prize mode, maps the form to an entity for the create
 * or update call, and then returns to the plan list.
 */
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Mapster;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Member
{
    [Route("/management/member/integral-plan/edit")]
    [Route("/management/member/integral-plan/edit/{Id:guid}")]
    public partial class MemberIntegralPlanEdit : ComponentBase
    {
        static readonly float[] QuickIntegrals = { 100f, 200f, 500f, 1000f, 2000f, 5000f };
        /// <summary>
        /// Shown name of the chosen redeem goods; the form itself keeps only the goods code.
        /// </summary>
        private string vRedeemGoodsName = "";
        [Inject] private ModelCreatorService ModelCreator { get; set; } = null!;
        [Inject] private MemberDal MemberDal { get; set; } = null!;
        [Inject] private AppMessageService Message { get; set; } = null!;  
        [Inject] private NavigationManager Navigation { get; set; } = null!;

        [Parameter] public Guid? Id { get; set; }

        /// <summary>
        /// A Guid.Empty Id counts as create mode, the same as no Id.
        /// </summary>
        private bool IsEdit => Id.HasValue && Id.Value != Guid.Empty;

        private bool loading;
        private MemberIntegralPlanDto form;
        private DateTime? startDate;
        private DateTime? endDate;

        private void OnRedeemGoodsSelected(GoodsBaseinfoDto goods)
        {
            // A null selection leaves both the code and the shown name unchanged.
            if (goods == null) return;
            form.GoodCode = goods.GoodCode ?? "";
            vRedeemGoodsName = goods.GoodName ?? "";
        }

        protected override async Task OnInitializedAsync()
        {
            // The form must exist before BindingDataSource, whose create branch writes into it; in
            // edit mode LoadDetail replaces it.
            form = ModelCreator.Create<MemberIntegralPlanDto>();
            await BindingDataSource();
        }

        protected async Task BindingDataSource()
        {
            try
            {
                // Edit mode returns early, so the defaults below apply only to new plans.
                if (IsEdit)
                {
                    await LoadDetail();
                    return;
                }

                form.Quantity = 1;
                form.PrizeMode = IntegralPrizeMode.RedeemProduct;
                // A new plan's window runs from now to the same moment one year later.
                startDate = DateTime.Now;
                endDate = DateTime.Now.AddYears(1);
            }
            catch (Exception e)
            {
                await Message.Error("加载数据失败: " + e.Message);
            }
        }

        private async Task LoadDetail()
        {
            try
            {
                // The data-access call runs through Task.Run. When no entity is found, a blank
                // form is used instead of an error.
                var entity = await Task.Run(() => MemberDal.GetIntegralPlanEntityById(Id!.Value));
                form = entity != null
                    ? TypeAdapter.Adapt<MemberIntegralPlanDto>(entity)
                    : ModelCreator.Create<MemberIntegralPlanDto>();

                // MinValue is what a save stores for an empty date, so it leaves the matching date
                // field null.
                if (form.PrizeStartTime != DateTime.MinValue)
                    startDate = form.PrizeStartTime;

                if (form.PrizeEndTime != DateTime.MinValue)
                    endDate = form.PrizeEndTime;
            }
            catch (Exception e)
            {
                await Message.Error("加载失败: " + e.Message);
                // On a load failure the user is sent back to the plan list.
                Navigation.NavigateTo("/management/member/integral-plan", forceLoad: false, replace: false);
            }
        }

        private async Task OnSaveClick()
        {
            // The checks run in order and stop at the first failure, so only one warning shows at
            // a time.
            if (string.IsNullOrWhiteSpace(form.PlanName))
            {
                await Message.Warning("请输入方案名称");
                return;
            }

            if (form.IntegralQty <= 0)
            {
                await Message.Warning("所需积分必须大于0");
                return;
            }

            // Only the fields of the selected prize mode are checked; any other mode value gets no
            // extra check.
            if (form.PrizeMode == IntegralPrizeMode.RedeemProduct)
            {
                if (string.IsNullOrWhiteSpace(form.GoodCode))
                {
                    await Message.Warning("请选择兑换商品");
                    return;
                }

                if (form.Quantity <= 0)
                {
                    await Message.Warning("兑换数量必须大于0");
                    return;
                }
            }
            else if (form.PrizeMode == IntegralPrizeMode.Gift)
            {
                if (string.IsNullOrWhiteSpace(form.PrizeName))
                {
                    await Message.Warning("请输入物品名称");
                    return;
                }
            }
            else if (form.PrizeMode == IntegralPrizeMode.BanlanceAmount)
            {
                if (form.BlanceAmount <= 0)
                {
                    await Message.Warning("兑换金额必须大于0");
                    return;
                }
            }

            // The finally block clears this flag on both success and failure.
            loading = true;
            try
            {
                // An empty date is saved as DateTime.MinValue, which LoadDetail reads back as no
                // date.
                form.PrizeStartTime = startDate ?? DateTime.MinValue;
                form.PrizeEndTime = endDate ?? DateTime.MinValue;

                // Both branches map the same form to an entity; only the param type and the
                // data-access call differ.
                if (IsEdit)
                {
                    var param = ModelCreator.Create<UpdateMemberIntegralPlanParam>();
                    param.Model = TypeAdapter.Adapt<MemberIntegralPlanEntity>(form);
                    await Task.Run(() => MemberDal.UpdateMemberIntegralPlan(param));
                }
                else
                {
                    var param = ModelCreator.Create<CreateMemberIntegralPlanParam>();
                    param.Model = TypeAdapter.Adapt<MemberIntegralPlanEntity>(form);
                    await Task.Run(() => MemberDal.CreateMemberIntegralPlan(param));
                }

                await Message.Success("保存成功");
                // The page navigates away only after a successful save; on error it stays open
                // with the entered data.
                Navigation.NavigateTo("/management/member/integral-plan", forceLoad: false, replace: false);
            }
            catch (Exception e)
            {
                await Message.Error("保存失败: " + e.Message);
            }
            finally
            {
                loading = false;
            }
        }

        private void OnBackClick()
        {
            Navigation.NavigateTo("/management/member/integral-plan", forceLoad: false, replace: false);
        }
    }
}
