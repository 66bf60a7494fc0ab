/*
 * Renders and runs one edit form shared by two kinds of bucket review record, qingdou and
 * zhuangdou, choosing the kind from the current URI and add or edit mode from the optional Id
 * route value. For an edit, OnInitializedAsync loads the matching entity through QualityViewDal,
 * serializes it to camelCase JSON and copies its properties into the private v-prefixed fields.
 * The render tree binds those fields two-way to its inputs. Saving builds a new entity of the
 * matching type from the fields, passes it to QualityViewDal.SaveEntity with the edit flag, then
 * returns to the list for that kind.
 */
using System;
using System.Linq.Expressions;
using System.Text.Json;
using System.Threading.Tasks;
using AntDesign;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Blls;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Jalvanor.Erp.Models.Common.Interfaces;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Quality
{
    /// <summary>
    /// Four routes reach the same component. Two of them contain "/zhuangdou", which is the only
    /// thing OnInitializedAsync checks to pick the kind. The Id segment is optional, so a bare path
    /// opens the add form.
    /// </summary>
    [Route("/management/quality/qingdou/edit/{Id?}")]
    [Route("/management/quality/zhuangdou/edit/{Id?}")]
    [Route("/management/quality/bucket-review/edit/qingdou/{Id?}")]
    [Route("/management/quality/bucket-review/edit/zhuangdou/{Id?}")]
    public class QualityBucketReviewEdit : ComponentBase
    {
        [Inject] private ICurrentUser CurrentUser { get; set; }
        [Inject] private ModelCreatorService ModelCreator { get; set; }
        [Inject] private QualityViewDal QualityViewDal { get; set; }
        [Inject] private AppMessageService Message { get; set; }
        [Inject] private NavigationManager Navigation { get; set; }

        /// <summary>
        /// Shared by every load so that entity property names such as GoodCode come out as
        /// "goodCode", the exact keys BindFromJson looks up.
        /// </summary>
        private static readonly JsonSerializerOptions CamelCaseOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };

        /// <summary>
        /// The tree is built by hand: EditPageLayout gets a TitleContent fragment with the back
        /// button, title, subtitle and save button, and a ChildContent fragment with three cards.
        /// The sequence numbers are fixed literals that rise through the method so the renderer can
        /// match frames between renders; keep them unique and ordered when inserting elements.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<EditPageLayout>(0);
            builder.AddAttribute(1, "TitleContent", (RenderFragment)(title =>
            {
                title.OpenElement(2, "div");
                title.AddAttribute(3, "style", "display:flex; align-items:center; gap:12px;");
                title.OpenComponent<Button>(4);
                title.AddAttribute(5, "Type", "text");
                title.AddAttribute(6, "Size", "large");
                // The back arrow and the post-save redirect share OnBackClick, so both return to
                // the same list for the current kind.
                title.AddAttribute(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackClick));
                title.AddAttribute(8, "ChildContent", (RenderFragment)(back =>
                {
                    back.AddMarkupContent(9, "<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><path d=\"M19 12H5M12 19l-7-7 7-7\"></path></svg>");
                }));
                title.CloseComponent();
                title.OpenElement(10, "div");
                title.OpenElement(11, "h2");
                title.AddAttribute(12, "style", "margin:0; font-size:20px; font-weight:600; color:#1a1a2e;");
                // PageTitle is re-read on every render, so it reflects IsQingdou and IsEdit once
                // OnInitializedAsync has set them.
                title.AddContent(13, PageTitle);
                title.CloseElement();
                title.AddMarkupContent(14, "<div style=\"font-size:13px; color:#999; margin-top:2px;\">记录中药饮片清斗/装斗复核情况</div>");
                title.CloseElement();
                title.CloseElement();

                title.OpenComponent<Space>(15);
                title.AddAttribute(16, "ChildContent", (RenderFragment)(space =>
                {
                    space.OpenComponent<SpaceItem>(17);
                    space.AddAttribute(18, "ChildContent", (RenderFragment)(item =>
                    {
                        // The save button is rendered only as child content of PermView with
                        // action "Add|Edit". Whether it appears is decided there, not in this
                        // class.
                        item.OpenComponent<PermView>(19);
                        item.AddAttribute(20, "Action", "Add|Edit");
                        item.AddAttribute(21, "ChildContent", (RenderFragment)(perm =>
                        {
                            perm.OpenComponent<Button>(22);
                            perm.AddAttribute(23, "Type", "primary");
                            // OnSaveClick is async, and the callback awaits it. The page therefore
                            // re-renders after the warning, success or error message.
                            perm.AddAttribute(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveClick));
                            perm.AddAttribute(25, "ChildContent", (RenderFragment)(save =>
                            {
                                save.AddMarkupContent(26, "保存");
                            }));
                            perm.CloseComponent();
                        }));
                        item.CloseComponent();
                    }));
                    space.CloseComponent();
                }));
                title.CloseComponent();
            }));
            builder.AddAttribute(27, "ChildContent", (RenderFragment)(body =>
            {
                // 药品信息
                body.OpenElement(28, "div");
                body.AddAttribute(29, "class", "edit-card");
                body.AddMarkupContent(30, "<div class=\"edit-card-header\"><div class=\"edit-card-header-icon\"></div>\r\n                <h4 class=\"edit-card-header-title\">药品信息</h4></div>");
                body.OpenElement(31, "div");
                body.AddAttribute(32, "class", "edit-card-body");
                body.OpenElement(33, "div");
                body.AddAttribute(34, "class", "edit-form-grid");

                body.OpenElement(35, "div");
                body.AddAttribute(36, "class", "edit-field");
                body.AddMarkupContent(37, "<label><span class=\"required\">*</span> 中药品种</label>");
                // GoodsPicker has two ways back into this component. ValueChanged keeps vGoodCode
                // in step with what is typed or picked, and OnSelected copies the whole goods
                // record into the display fields.
                body.OpenComponent<GoodsPicker>(38);
                body.AddAttribute(39, "DisplayName", vGoodName);
                body.AddAttribute(40, "OnSelected", EventCallback.Factory.Create<GoodsBaseinfoDto>(this, OnGoodsSelected));
                body.AddAttribute(41, "ChineseHerbOnly", true);
                // Placeholder and drawer title switch on IsQingdou, the same flag that later picks
                // which entity type is saved.
                body.AddAttribute(42, "Placeholder", IsQingdou ? "请选择需要清斗的中药" : "请选择需要装斗的中药");
                body.AddAttribute(43, "DrawerTitle", IsQingdou ? "选择中药品种 (清斗)" : "选择中药品种 (装斗)");
                body.AddAttribute(44, "Value", vGoodCode);
                body.AddAttribute(45, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vGoodCode = v));
                body.CloseComponent();
                body.CloseElement();

                body.OpenElement(46, "div");
                body.AddAttribute(47, "class", "edit-field");
                body.AddMarkupContent(48, "<label>药品名称</label>");
                body.OpenComponent<Input<string>>(49);
                body.AddAttribute(50, "Placeholder", "药品名称");
                // Disabled: this field is filled only by OnGoodsSelected or BindFromJson, never
                // typed. The same holds for spec, factory and origin below.
                body.AddAttribute(51, "Disabled", true);
                body.AddAttribute(52, "Value", vGoodName);
                body.AddAttribute(53, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vGoodName = v));
                // The ValueExpression points the input at the same field the Value and
                // ValueChanged pair reads and writes.
                body.AddAttribute(54, "ValueExpression", (Expression<Func<string>>)(() => vGoodName));
                body.CloseComponent();
                body.CloseElement();

                body.OpenElement(55, "div");
                body.AddAttribute(56, "class", "edit-field");
                body.AddMarkupContent(57, "<label>规格</label>");
                body.OpenComponent<Input<string>>(58);
                body.AddAttribute(59, "Placeholder", "规格");
                body.AddAttribute(60, "Disabled", true);
                body.AddAttribute(61, "Value", vSpec);
                body.AddAttribute(62, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vSpec = v));
                body.AddAttribute(63, "ValueExpression", (Expression<Func<string>>)(() => vSpec));
                body.CloseComponent();
                body.CloseElement();

                body.OpenElement(64, "div");
                body.AddAttribute(65, "class", "edit-field");
                body.AddMarkupContent(66, "<label>批号</label>");
                body.OpenComponent<Input<string>>(67);
                body.AddAttribute(68, "Placeholder", "请输入批号");
                body.AddAttribute(69, "Value", vBatchNo);
                body.AddAttribute(70, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vBatchNo = v));
                body.AddAttribute(71, "ValueExpression", (Expression<Func<string>>)(() => vBatchNo));
                body.CloseComponent();
                body.CloseElement();

                body.OpenElement(72, "div");
                body.AddAttribute(73, "class", "edit-field");
                body.AddMarkupContent(74, "<label>剩余数量</label>");
                // Bound as int, so vQuantity is always a number. Its default 0 is what gets saved
                // when the user never touches it.
                body.OpenComponent<InputNumber<int>>(75);
                body.AddAttribute(76, "Style", "width: 100%;");
                body.AddAttribute(77, "Value", vQuantity);
                body.AddAttribute(78, "ValueChanged", EventCallback.Factory.Create<int>(this, v => vQuantity = v));
                body.AddAttribute(79, "ValueExpression", (Expression<Func<int>>)(() => vQuantity));
                body.CloseComponent();
                body.CloseElement();

                body.OpenElement(80, "div");
                body.AddAttribute(81, "class", "edit-field");
                body.AddMarkupContent(82, "<label>生产厂家</label>");
                body.OpenComponent<Input<string>>(83);
                body.AddAttribute(84, "Placeholder", "生产厂家");
                body.AddAttribute(85, "Disabled", true);
                body.AddAttribute(86, "Value", vFactory);
                body.AddAttribute(87, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vFactory = v));
                body.AddAttribute(88, "ValueExpression", (Expression<Func<string>>)(() => vFactory));
                body.CloseComponent();
                body.CloseElement();

                body.OpenElement(89, "div");
                body.AddAttribute(90, "class", "edit-field edit-field-span");
                body.AddMarkupContent(91, "<label>产地</label>");
                body.OpenComponent<Input<string>>(92);
                body.AddAttribute(93, "Placeholder", "产地");
                body.AddAttribute(94, "Disabled", true);
                body.AddAttribute(95, "Value", vFactoryAddress);
                body.AddAttribute(96, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vFactoryAddress = v));
                body.AddAttribute(97, "ValueExpression", (Expression<Func<string>>)(() => vFactoryAddress));
                body.CloseComponent();
                body.CloseElement();

                body.CloseElement();
                body.CloseElement();
                body.CloseElement();

                // 操作记录
                body.OpenElement(98, "div");
                body.AddAttribute(99, "class", "edit-card");
                body.AddMarkupContent(100, "<div class=\"edit-card-header\"><div class=\"edit-card-header-icon\" style=\"background: linear-gradient(135deg, #10b981, #059669);\"></div>\r\n                <h4 class=\"edit-card-header-title\">操作记录</h4></div>");
                body.OpenElement(101, "div");
                body.AddAttribute(102, "class", "edit-card-body");
                body.OpenElement(103, "div");
                body.AddAttribute(104, "class", "edit-form-grid");

                body.OpenElement(105, "div");
                body.AddAttribute(106, "class", "edit-field");
                body.OpenElement(107, "label");
                body.AddContent(108, IsQingdou ? "清斗日期" : "装斗日期");
                body.CloseElement();
                // Nullable value: if the picker is cleared, vOrderTime becomes null and
                // OnSaveClick substitutes DateTime.Now.
                body.OpenComponent<EditableDatePicker<DateTime?>>(109);
                body.AddAttribute(110, "Format", "yyyy-MM-dd");
                body.AddAttribute(111, "Style", "width: 100%; min-width:160px;");
                body.AddAttribute(112, "Value", vOrderTime);
                body.AddAttribute(113, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vOrderTime = v));
                body.CloseComponent();
                body.CloseElement();

                body.OpenElement(114, "div");
                body.AddAttribute(115, "class", "edit-field");
                body.OpenElement(116, "label");
                body.AddMarkupContent(117, "<span class=\"required\">*</span> ");
                body.AddContent(118, IsQingdou ? "清斗人签字" : "装斗人签字");
                body.CloseElement();
                // The selectors bind vOperatorId and vReOperatorId as strings through EditValue
                // and EditValueChanged. Both are copied unchanged into the entity on save.
                body.OpenComponent<UserDropListSelector>(119);
                body.AddAttribute(120, "Placeholder", IsQingdou ? "请选择清斗人" : "请选择装斗人");
                body.AddAttribute(121, "EditValue", vOperatorId);
                body.AddAttribute(122, "EditValueChanged", EventCallback.Factory.Create<string>(this, v => vOperatorId = v));
                body.CloseComponent();
                body.CloseElement();

                // The asterisk marks the field as required in the label only. OnSaveClick checks
                // nothing but vGoodCode, so an empty reviewer is still saved.
                body.OpenElement(123, "div");
                body.AddAttribute(124, "class", "edit-field edit-field-span");
                body.AddMarkupContent(125, "<label><span class=\"required\">*</span> 复核人签字</label>");
                body.OpenComponent<UserDropListSelector>(126);
                body.AddAttribute(127, "Placeholder", "请选择复核人");
                body.AddAttribute(128, "EditValue", vReOperatorId);
                body.AddAttribute(129, "EditValueChanged", EventCallback.Factory.Create<string>(this, v => vReOperatorId = v));
                body.CloseComponent();
                body.CloseElement();

                body.CloseElement();
                body.CloseElement();
                body.CloseElement();

                // 质量评估
                body.OpenElement(130, "div");
                body.AddAttribute(131, "class", "edit-card");
                body.AddMarkupContent(132, "<div class=\"edit-card-header\"><div class=\"edit-card-header-icon\" style=\"background: linear-gradient(135deg, #f59e0b, #d97706);\"></div>\r\n                <h4 class=\"edit-card-header-title\">质量评估</h4></div>");
                body.OpenElement(133, "div");
                body.AddAttribute(134, "class", "edit-card-body");
                body.OpenElement(135, "div");
                body.AddAttribute(136, "class", "edit-form-grid-1");
                body.OpenElement(137, "div");
                body.AddAttribute(138, "class", "edit-field");
                body.AddMarkupContent(139, "<label>质量状况</label>");
                // The only free-text field of the third card. Its value goes to
                // entity.QualityStatus on save.
                body.OpenComponent<TextArea>(140);
                body.AddAttribute(141, "Placeholder", "请输入质量状况");
                body.AddAttribute(142, "Rows", 4u);
                body.AddAttribute(143, "Value", vQualityStatus);
                body.AddAttribute(144, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vQualityStatus = v));
                body.AddAttribute(145, "ValueExpression", (Expression<Func<string>>)(() => vQualityStatus));
                body.CloseComponent();
                body.CloseElement();
                body.CloseElement();
                body.CloseElement();
                body.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Route value from the optional {Id?} segment. It stays null on the bare add routes.
        /// </summary>
        [Parameter] public string Id { get; set; }

        /// <summary>
        /// Starts true and is overwritten in OnInitializedAsync from the URI. A render that
        /// happened before that would show the qingdou texts.
        /// </summary>
        private bool IsQingdou = true;
        /// <summary>
        /// Edit mode needs an Id that parses as a Guid. An Id such as "abc" counts as add mode, so
        /// saving creates a new Guid instead of failing.
        /// </summary>
        private bool IsEdit => !string.IsNullOrEmpty(Id) && Guid.TryParse(Id, out _);
        /// <summary>
        /// Example: Id "3f2b…" on a zhuangdou route gives the edit prefix plus the zhuangdou record
        /// title.
        /// </summary>
        private string PageTitle => (IsEdit ? "编辑" : "新增") + (IsQingdou ? "清斗复核记录" : "装斗复核记录");

        /// <summary>
        /// The form state that the render tree binds to and OnSaveClick reads. Initial values are
        /// what a new record shows and saves unless the user changes them.
        /// </summary>
        private DateTime? vOrderTime = DateTime.Now;
        private string vGoodCode = "";
        private string vGoodName = "";
        private string vSpec = "";
        private string vBatchNo = "";
        private int vQuantity = 0;
        private string vFactory = "";
        private string vFactoryAddress = "";
        private string vQualityStatus = "";
        private string vOperatorId = "";
        private string vReOperatorId = "";

        /// <summary>
        /// Holds the parsed Id in edit mode. It is used as the entity Id on save so the existing
        /// record is targeted rather than a new one.
        /// </summary>
        private Guid EntityId = Guid.Empty;

        /// <summary>
        /// A null pick changes nothing. Otherwise every goods property replaces the current value,
        /// with null mapped to "" so bound inputs never get null strings. The batch number and
        /// quantity are left as they are.
        /// </summary>
        private void OnGoodsSelected(GoodsBaseinfoDto goods)
        {
            if (goods == null) return;
            vGoodCode = goods.GoodCode ?? "";
            vGoodName = goods.GoodName ?? "";
            vSpec = goods.Spec ?? "";
            vFactory = goods.Factory ?? "";
            vFactoryAddress = goods.FactoryAddress ?? "";
        }

        /// <summary>
        /// Runs once per component instance. The kind is fixed first because it decides which DAL
        /// getter to call and which texts render.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            var uri = Navigation.Uri;
            // Substring test on the full URI, so any URI containing "/zhuangdou" selects zhuangdou
            // and every other URI selects qingdou.
            IsQingdou = !uri.Contains("/zhuangdou");

            // IsEdit already proved the Id parses. The second TryParse only extracts the value
            // into editId.
            if (IsEdit && Guid.TryParse(Id, out var editId))
            {
                EntityId = editId;
                try
                {
                    if (IsQingdou)
                    {
                        // Task.Run moves the DAL call onto a thread-pool thread, and its result is
                        // awaited. A null result leaves the form at its defaults.
                        var entity = await Task.Run(() => QualityViewDal.GetClearupbucketById(editId));
                        if (entity != null)
                        {
                            // Serializing to JSON lets one BindFromJson serve both entity types,
                            // since it reads by property name rather than by type.
                            var json = JsonSerializer.SerializeToElement(entity, CamelCaseOptions);
                            BindFromJson(json);
                        }
                    }
                    else
                    {
                        var entity = await Task.Run(() => QualityViewDal.GetDressupbucketById(editId));
                        if (entity != null)
                        {
                            var json = JsonSerializer.SerializeToElement(entity, CamelCaseOptions);
                            BindFromJson(json);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any load failure, including one thrown while binding, is shown as a message.
                    // The form stays usable with whatever fields were already set, and EntityId
                    // still holds the edit Id.
                    await Message.Error($"加载数据失败: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Each key is optional. A missing property keeps the field's current value, so vOrderTime
        /// stays at DateTime.Now if the entity has no orderTime.
        /// </summary>
        private void BindFromJson(JsonElement json)
        {
            if (json.TryGetProperty("orderTime", out var ot)) vOrderTime = ot.GetDateTime();
            if (json.TryGetProperty("goodCode", out var gc)) vGoodCode = gc.GetString() ?? "";
            if (json.TryGetProperty("goodName", out var gn)) vGoodName = gn.GetString() ?? "";
            if (json.TryGetProperty("spec", out var sp)) vSpec = sp.GetString() ?? "";
            if (json.TryGetProperty("batchNo", out var bn)) vBatchNo = bn.GetString() ?? "";
            // Reads the JSON number as a 32-bit int to fit vQuantity.
            if (json.TryGetProperty("quantity", out var qty)) vQuantity = qty.GetInt32();
            if (json.TryGetProperty("factory", out var fac)) vFactory = fac.GetString() ?? "";
            if (json.TryGetProperty("factoryAddress", out var fa)) vFactoryAddress = fa.GetString() ?? "";
            if (json.TryGetProperty("qualityStatus", out var qs)) vQualityStatus = qs.GetString() ?? "";
            if (json.TryGetProperty("operatorId", out var oi)) vOperatorId = oi.GetString() ?? "";
            if (json.TryGetProperty("reOperatorId", out var ro)) vReOperatorId = ro.GetString() ?? "";
        }

        /// <summary>
        /// The entity is built fresh from the form fields on every save rather than from the loaded
        /// entity. Name, spec, factory and origin are not copied in; only the fields assigned below
        /// are set.
        /// </summary>
        private async Task OnSaveClick()
        {
            // The goods code is the only field validated. A whitespace-only code is rejected too,
            // and nothing is sent to the DAL.
            if (string.IsNullOrWhiteSpace(vGoodCode))
            {
                await Message.Warning("商品编码不能为空！");
                return;
            }

            try
            {
                _ = CurrentUser.TenantId;

                if (IsQingdou)
                {
                    var entity = ModelCreator.Create<GspClearupbucketEntity>();
                    // Example: an edit of Id 3f2b… keeps 3f2b… here, while any add gets a new
                    // random Guid. The IsEdit flag passed to SaveEntity matches this choice.
                    entity.Id = IsEdit ? EntityId : Guid.NewGuid();
                    // Falls back to the save moment when the date picker was cleared.
                    entity.OrderTime = vOrderTime ?? DateTime.Now;
                    entity.GoodCode = vGoodCode;
                    entity.BatchNo = vBatchNo;
                    entity.Quantity = vQuantity;
                    entity.QualityStatus = vQualityStatus;
                    entity.OperatorId = vOperatorId;
                    entity.ReOperatorId = vReOperatorId;

                    // Awaited inside the try, so a DAL exception skips the success message and
                    // navigation and lands in the catch below.
                    await Task.Run(() => QualityViewDal.SaveEntity(entity, IsEdit));
                }
                else
                {
                    // Same field mapping as the qingdou branch, applied to the zhuangdou entity
                    // type.
                    var entity = ModelCreator.Create<GspDressupbucketEntity>();
                    entity.Id = IsEdit ? EntityId : Guid.NewGuid();
                    entity.OrderTime = vOrderTime ?? DateTime.Now;
                    entity.GoodCode = vGoodCode;
                    entity.BatchNo = vBatchNo;
                    entity.Quantity = vQuantity;
                    entity.QualityStatus = vQualityStatus;
                    entity.OperatorId = vOperatorId;
                    entity.ReOperatorId = vReOperatorId;

                    await Task.Run(() => QualityViewDal.SaveEntity(entity, IsEdit));
                }

                await Message.Success("保存成功");
                // Leaves the page only after a successful save. On failure the user stays on the
                // form with their input intact.
                OnBackClick();
            }
            catch (Exception ex)
            {
                // The exception message is shown to the user, and the form state is not reset.
                await Message.Error($"保存失败: {ex.Message}");
            }
        }

        private void OnBackClick()
        {
            // The target depends only on IsQingdou, so the two bucket-review edit routes also
            // return to the short list routes.
            Navigation.NavigateTo(IsQingdou ? "/management/quality/qingdou" : "/management/quality/zhuangdou");
        }
    }
}
