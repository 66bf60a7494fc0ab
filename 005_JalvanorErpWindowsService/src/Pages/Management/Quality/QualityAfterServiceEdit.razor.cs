/*
 * Blazor page for creating or editing one after-service quality record, built by hand in
 * BuildRenderTree rather than from markup. OnInitializedAsync first loads the user list, then
 * either loads the record named by the route Id and maps it with Mapster into a
 * GspAfterserviceDto, or starts a fresh DTO. The form's ValueChanged callbacks write straight into
 * that DTO. On save the DTO is checked for a goods code, mapped to GspAfterserviceEntity and
 * handed to QualityViewDal, after which the page navigates back to the list. The user list is
 * shared state: on load it turns the stored person name into a picker id, and on change it turns
 * the picked id back into a name.
 */
using System.Linq.Expressions;
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Mapster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Quality
{
    [Route("/management/quality/after-service/edit")]
    [Route("/management/quality/after-service/edit/{Id}")]
    public class QualityAfterServiceEdit : ComponentBase
    {
        [Inject] private ModelCreatorService ModelCreator { get; set; } = null!;
        [Inject] private QualityViewDal QualityViewDal { get; set; } = null!;
        [Inject] private SysUserAccountDal SysUserAccountDal { get; set; } = null!;
        [Inject] private AppMessageService Message { get; set; } = null!;
        [Inject] private NavigationManager Navigation { get; set; } = null!;

        [Parameter] public string? Id { get; set; }

        /// <summary>
        /// Initialised so the first render, which Blazor can run while OnInitializedAsync is still
        /// awaiting, has a non-null model to bind. If loading fails or finds nothing, this empty
        /// instance stays in place.
        /// </summary>
        private GspAfterserviceDto model = new GspAfterserviceDto();
        /// <summary>
        /// Id of the user picked in the person selector, kept as a string outside the model, which
        /// stores only the name.
        /// </summary>
        private string? vPersonChargeId;
        /// <summary>
        /// Loaded once in OnInitializedAsync and used for both directions of the name/id lookup.
        /// </summary>
        private List<UserAccountDto> vUsers = new List<UserAccountDto>();
        /// <summary>
        /// Name shown by the goods picker. Only OnGoodsSelected sets it, so when an existing record
        /// is loaded it starts empty.
        /// </summary>
        private string vSelectedGoodsName = "";

        /// <summary>
        /// True whenever Id is non-empty, even if it does not parse as a Guid. The title, the Id
        /// assignment in OnSaveClick and the flag passed to SaveEntity all read it.
        /// </summary>
        private bool isEdit => !string.IsNullOrEmpty(Id);

        /// <summary>
        /// Bridges the nullable IsAfterService to the checkbox's plain bool. Null and false both
        /// read as unchecked, and a change writes a concrete true or false.
        /// </summary>
        private bool isAfterServiceChecked
        {
            get => model.IsAfterService == true;
            set => model.IsAfterService = value;
        }

        /// <summary>
        /// Hands the two render methods to EditPageLayout as RenderFragments for its title and body
        /// slots.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<EditPageLayout>(0);
            builder.AddAttribute(1, "TitleContent", (RenderFragment)BuildTitle);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildBody);
            builder.CloseComponent();
        }

        private void BuildTitle(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "display:flex; align-items:center; gap:12px;");

            builder.OpenComponent<Button>(2);
            // The back button uses the same navigation that a successful save ends with.
            builder.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackClick));
            builder.AddAttribute(4, "Type", "text");
            builder.AddAttribute(5, "Size", "large");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(icon =>
                icon.AddMarkupContent(0, "<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><path d=\"M19 12H5M12 19l-7-7 7-7\"></path></svg>")));
            builder.CloseComponent();

            builder.OpenElement(7, "div");
            builder.OpenElement(8, "h2");
            builder.AddAttribute(9, "style", "margin:0; font-size:20px; font-weight:600; color:#1a1a2e;");
            builder.AddContent(10, isEdit ? "编辑售后服务记录" : "新增售后服务记录");
            builder.CloseElement();
            builder.AddMarkupContent(11, "<div style=\"font-size:13px; color:#999; margin-top:2px;\">记录售后服务处理情况</div>");
            builder.CloseElement();

            builder.CloseElement();

            // Opened after the title div closes, so the action bar is a sibling of the title row,
            // not inside it.
            builder.OpenComponent<Space>(12);
            builder.AddAttribute(13, "ChildContent", (RenderFragment)BuildActions);
            builder.CloseComponent();
        }

        private void BuildActions(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SpaceItem>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(item =>
            {
                // The save button is PermView's child content, passed with Action set to Add|Edit.
                item.OpenComponent<PermView>(0);
                item.AddAttribute(1, "Action", "Add|Edit");
                item.AddAttribute(2, "ChildContent", (RenderFragment)(perm =>
                {
                    perm.OpenComponent<Button>(0);
                    perm.AddAttribute(1, "Type", "primary");
                    perm.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveClick));
                    perm.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(0, "保存")));
                    perm.CloseComponent();
                }));
                item.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The three cards open regions 0, 1 and 2, so each can number its own frames from 0
        /// without clashing.
        /// </summary>
        private void BuildBody(RenderTreeBuilder builder)
        {
            BuildCustomerCard(builder);
            BuildGoodsCard(builder);
            BuildRemarkCard(builder);
        }

        private void BuildCustomerCard(RenderTreeBuilder builder)
        {
            // Blazor's diff matches frames by sequence number, so inside this region the numbers
            // stay fixed literals per position rather than being computed at render time.
            builder.OpenRegion(0);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "edit-card");
            builder.AddMarkupContent(2, "<div class=\"edit-card-header\"><div class=\"edit-card-header-icon\"></div><h4 class=\"edit-card-header-title\">客户信息</h4></div>");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "edit-card-body");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "edit-form-grid");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "edit-field");
            builder.AddMarkupContent(9, "<label>录入时间</label>");
            builder.OpenComponent<EditableDatePicker<DateTime?>>(10);
            builder.AddAttribute(11, "Format", "yyyy-MM-dd HH:mm:ss");
            builder.AddAttribute(12, "ShowTime", true);
            builder.AddAttribute(13, "Style", "width: 100%; min-width:230px;");
            builder.AddAttribute(14, "Value", model.EnterTime);
            // The picked date goes straight into the model with no validation; a cleared picker
            // stores null.
            builder.AddAttribute(15, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => { model.EnterTime = value; }));
            builder.CloseComponent();
            builder.CloseElement();

            // Each AddTextField call opens its own region at sequence 16, 17 or 18, so the numbers
            // 0 to 7 used inside each field repeat without clashing.
            AddTextField(builder, 16, "购买人姓名", "请输入购买人姓名", model.PurchaserName,
                value => { model.PurchaserName = value; }, () => model.PurchaserName);
            AddTextField(builder, 17, "联系电话", "请输入联系电话", model.Phone,
                value => { model.Phone = value; }, () => model.Phone);
            AddTextField(builder, 18, "销售单号", "请输入销售单号", model.SaleNo,
                value => { model.SaleNo = value; }, () => model.SaleNo);

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void BuildGoodsCard(RenderTreeBuilder builder)
        {
            builder.OpenRegion(1);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "edit-card");
            builder.AddMarkupContent(2, "<div class=\"edit-card-header\"><div class=\"edit-card-header-icon\" style=\"background: linear-gradient(135deg, #10b981, #059669);\"></div><h4 class=\"edit-card-header-title\">商品与质量</h4></div>");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "edit-card-body");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "edit-form-grid");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "edit-field");
            builder.AddMarkupContent(9, "<label><span class=\"required\">*</span> 商品编码</label>");
            builder.OpenComponent<GoodsPicker>(10);
            // Value carries the code bound to the model, while DisplayName carries the name cached
            // by OnGoodsSelected.
            builder.AddAttribute(11, "DisplayName", vSelectedGoodsName);
            builder.AddAttribute(12, "OnSelected", EventCallback.Factory.Create<GoodsBaseinfoDto>(this, OnGoodsSelected));
            builder.AddAttribute(13, "Value", model.GoodCode);
            // Both this callback and OnSelected write GoodCode. OnSaveClick checks only GoodCode,
            // not the display name.
            builder.AddAttribute(14, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { model.GoodCode = value; }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "edit-field");
            builder.AddMarkupContent(17, "<label>质量负责人</label>");
            builder.OpenComponent<UserDropListSelector>(18);
            builder.AddAttribute(19, "Placeholder", "请选择质量负责人");
            builder.AddAttribute(20, "EditValue", vPersonChargeId);
            // The record keeps the person's name in PersonCharge, so the picked id is turned into
            // that user's name.
            builder.AddAttribute(21, "EditValueChanged", EventCallback.Factory.Create<string>(this, value => { vPersonChargeId = value; model.PersonCharge = vUsers.FirstOrDefault(u => u.Id.ToString() == value)?.UserName; }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "edit-field edit-field-span");
            builder.AddMarkupContent(24, "<label>是否售后范围</label>");
            builder.OpenComponent<Checkbox>(25);
            builder.AddAttribute(26, "Value", isAfterServiceChecked);
            builder.AddAttribute(27, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => { isAfterServiceChecked = value; }));
            // The expression points at the bound property, which Blazor form components use to
            // identify the field.
            builder.AddAttribute(28, "ValueExpression", (Expression<Func<bool>>)(() => isAfterServiceChecked));
            builder.AddAttribute(29, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(0, "属于售后范围")));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void BuildRemarkCard(RenderTreeBuilder builder)
        {
            builder.OpenRegion(2);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "edit-card");
            builder.AddMarkupContent(2, "<div class=\"edit-card-header\"><div class=\"edit-card-header-icon\" style=\"background: linear-gradient(135deg, #f59e0b, #d97706);\"></div><h4 class=\"edit-card-header-title\">售后说明</h4></div>");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "edit-card-body");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "edit-form-grid-1");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "edit-field");
            builder.AddMarkupContent(9, "<label>售后情况说明</label>");
            builder.OpenComponent<TextArea>(10);
            builder.AddAttribute(11, "Placeholder", "请输入售后情况说明");
            builder.AddAttribute(12, "Rows", 4u);
            builder.AddAttribute(13, "Value", model.AfterServiceMessage);
            builder.AddAttribute(14, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { model.AfterServiceMessage = value; }));
            builder.AddAttribute(15, "ValueExpression", (Expression<Func<string>>)(() => model.AfterServiceMessage));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders one labelled Input&lt;string&gt; inside a region numbered by sequence, so every
        /// caller must pass a distinct sequence. The value is read once per render, and setter and
        /// valueExpression carry changes back to the model.
        /// </summary>
        private void AddTextField(RenderTreeBuilder builder, int sequence, string label, string placeholder,
            string? value, Action<string> setter, Expression<Func<string>> valueExpression)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "edit-field");
            builder.AddMarkupContent(2, "<label>" + label + "</label>");
            builder.OpenComponent<Input<string>>(3);
            builder.AddAttribute(4, "Placeholder", placeholder);
            builder.AddAttribute(5, "Value", value);
            builder.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<string>(this, setter));
            builder.AddAttribute(7, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void OnGoodsSelected(GoodsBaseinfoDto goods)
        {
            // A null selection is ignored. Null code or name fields become empty strings, so after
            // a selection GoodCode is never null.
            if (goods == null) return;
            model.GoodCode = goods.GoodCode ?? "";
            vSelectedGoodsName = goods.GoodName ?? "";
        }

        protected override async Task OnInitializedAsync()
        {
            // Task.Run moves the synchronous DAL call off the calling thread. A null result
            // becomes an empty list, so the later FirstOrDefault lookups never run on null. The
            // list is loaded before branching because both the edit lookup and the person picker
            // need it.
            vUsers = await Task.Run(() => SysUserAccountDal.GetUserCacheList(ModelCreator.Create<BaseParam>())) ?? new List<UserAccountDto>();
            // Edit loading needs both a non-empty Id and a successful Guid parse. An Id such as
            // "abc" fails the parse and takes the new-record branch below.
            if (isEdit && Guid.TryParse(Id!, out var id))
            {
                try
                {
                    var entity = await Task.Run(() => QualityViewDal.GetAfterserviceById(id));
                    // A null entity leaves model as the field's initial empty instance and shows
                    // no message.
                    if (entity != null)
                    {
                        model = entity.Adapt<GspAfterserviceDto>();
                        // The picker shows the user whose name the record holds.
                        vPersonChargeId = vUsers.FirstOrDefault(u => u.UserName == model.PersonCharge)?.Id.ToString();
                    }
                }
                catch (Exception ex)
                {
                    // The error is shown and swallowed, so the page stays open with whatever model
                    // holds at that point.
                    await Message.Error("加载数据失败: " + ex.Message);
                }
            }
            else
            {
                // For a new record, ServiceID is a fresh Guid in "N" format (32 hex digits, no
                // hyphens), and EnterTime defaults to local now. Id is not set here; OnSaveClick
                // assigns it.
                model = ModelCreator.Create<GspAfterserviceDto>();
                model.ServiceID = Guid.NewGuid().ToString("N");
                model.EnterTime = DateTime.Now;
            }
        }

        private async Task OnSaveClick()
        {
            try
            {
                // This is the only required-field check. A blank or whitespace-only code stops the
                // save before any mapping.
                if (string.IsNullOrWhiteSpace(model.GoodCode))
                {
                    await Message.Warning("商品编码不能为空！");
                    return;
                }

                if (!isEdit)
                {
                    // New records get their Id only at save time, so each retry after a failed
                    // create draws a fresh Guid. Edits keep the Id loaded from the entity.
                    model.Id = Guid.NewGuid();
                }

                // Mapping happens after the Id is set so the entity carries it. The picked person
                // is already in PersonCharge; vSelectedGoodsName lives outside the model, so it is
                // not part of this mapping.
                var entity = model.Adapt<GspAfterserviceEntity>();
                // isEdit tells SaveEntity whether the page was opened with an Id.
                await Task.Run(() => QualityViewDal.SaveEntity<GspAfterserviceEntity>(entity, isEdit));
                await Message.Success("保存成功");
                // Navigation happens only after a successful save. Any exception from mapping,
                // saving or the message goes to the catch block, and the page keeps the user's
                // edits.
                OnBackClick();
            }
            catch (Exception ex)
            {
                await Message.Error("保存失败: " + ex.Message);
            }
        }

        private void OnBackClick()
        {
            // forceLoad false makes this a client-side navigation to the list page with no full
            // reload.
            Navigation.NavigateTo("/management/quality/after-sales", false);
        }
    }
}
