/*
 * Builds one add-or-edit page for three kinds of quality records: drug recalls, equipment
 * registrations and annual training plans. The route's Type picks the DTO, the form and the back
 * target, and a non-empty Id switches the page from add to edit. OnParametersSetAsync loads or
 * seeds the matching DTO only when Type or Id changes. The hand-written render tree binds each
 * editor straight to a DTO property. OnSaveClick maps that DTO to its entity, passes it to
 * QualityViewDal.SaveEntity along with the edit flag, and then navigates back to the list page for
 * that type.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AntDesign;
using Mapster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Jalvanor.Erp.Models.Common.Interfaces;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Quality
{
    /// <summary>
    /// Id is optional in the second template, so the same component serves both the add URL and the
    /// edit URL; Type is required by both templates.
    /// </summary>
    [Route("/management/quality/edit/{Type}")]
    [Route("/management/quality/edit/{Type}/{Id}")]
    public class QualityEdit : ComponentBase
    {
        /// <summary>
        /// Shows the success and error toasts after loads and saves; every Error and Success call
        /// is awaited.
        /// </summary>
        [Inject] private AppMessageService Message { get; set; }
        [Inject] private NavigationManager Navigation { get; set; }
        [Inject] private ICurrentUser CurrentUser { get; set; }
        /// <summary>
        /// Data access for all three record types; its calls are synchronous and are wrapped in
        /// Task.Run below.
        /// </summary>
        [Inject] private QualityViewDal QualityViewDal { get; set; }

        /// <summary>
        /// Stays a string so that "no Id" can be detected; it is parsed as a Guid only when a
        /// record is loaded.
        /// </summary>
        [Parameter] public string Id { get; set; }

        /// <summary>
        /// Matched exactly and case-sensitively against "recall", "device" and "training"; any
        /// other value renders an empty body and an empty title.
        /// </summary>
        [Parameter] public string Type { get; set; } = "";

        /// <summary>
        /// Each form type has its own DTO, but only the one matching Type is loaded, rendered and
        /// saved; the other two keep their initial empty instances.
        /// </summary>
        private GspDrugRecallDto recallEntity = new();
        private GspDeviceDto deviceEntity = new();
        private GspTrainingPlanDto trainingEntity = new();

        /// <summary>
        /// Computed on every read, so it follows Id when the route changes without any extra state.
        /// </summary>
        private bool isEdit => !string.IsNullOrEmpty(Id);

        /// <summary>
        /// The "drug-recall" arm only matters before OnParametersSetAsync rewrites Type. For
        /// example, Type "device" with no Id gives "新增" + "仪器设备登记".
        /// </summary>
        private string pageTitle => Type switch
        {
            "recall" or "drug-recall" => (isEdit ? "编辑" : "新增") + "药品召回记录",
            "device" => (isEdit ? "编辑" : "新增") + "仪器设备登记",
            "training" => (isEdit ? "编辑" : "新增") + "年度培训计划",
            _ => ""
        };

        /// <summary>
        /// An empty subtitle for an unknown Type makes RenderTitle skip the subtitle element
        /// entirely.
        /// </summary>
        private string pageSubtitle => Type switch
        {
            "recall" or "drug-recall" => "记录药品召回处理情况",
            "device" => "登记和管理仪器设备台账信息",
            "training" => "制定和管理年度培训计划",
            _ => ""
        };

        // 用于检测参数是否真正发生变化（避免重复加载数据）
        private string LastType = null;
        private string LastId = null;

        /// <summary>
        /// Emitted as raw markup ahead of the layout on every render. It defines the tip-card
        /// classes used by the tip constants and the header-hint class produced by CardHeader.
        /// </summary>
        private const string PageStyle =
            "<style>\r\n" +
            "    .gsp-tip-card {\r\n" +
            "        display: flex; gap: 14px; padding: 14px 18px; margin: 0 0 16px 0;\r\n" +
            "        background: linear-gradient(135deg, #eff6ff, #dbeafe);\r\n" +
            "        border: 1px solid #bfdbfe; border-left: 4px solid #2563eb;\r\n" +
            "        border-radius: 8px; box-shadow: 0 1px 2px rgba(37, 99, 235, 0.04);\r\n" +
            "    }\r\n" +
            "    .gsp-tip-icon {\r\n" +
            "        flex-shrink: 0; width: 36px; height: 36px;\r\n" +
            "        display: flex; align-items: center; justify-content: center;\r\n" +
            "        background: #2563eb; color: #fff; border-radius: 8px;\r\n" +
            "    }\r\n" +
            "    .gsp-tip-body { flex: 1; min-width: 0; }\r\n" +
            "    .gsp-tip-title { font-size: 14px; font-weight: 600; color: #1e3a8a; margin-bottom: 4px; letter-spacing: 0.2px; }\r\n" +
            "    .gsp-tip-text { font-size: 13px; color: #1e40af; line-height: 1.7; }\r\n" +
            "    .gsp-tip-text strong { color: #1e3a8a; background: rgba(37, 99, 235, 0.12); padding: 0 4px; border-radius: 3px; }\r\n" +
            "    .edit-card-header { display: flex; align-items: center; gap: 10px; flex-wrap: wrap; }\r\n" +
            "    .edit-card-header-hint { font-size: 12px; color: #94a3b8; margin-left: auto; font-weight: normal; }\r\n" +
            "</style>\r\n\r\n";

        /// <summary>
        /// Raw SVG markup placed inside the back button through AddMarkupContent, so the Button
        /// receives it as child content rather than as text.
        /// </summary>
        private const string BackIcon =
            "<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><path d=\"M19 12H5M12 19l-7-7 7-7\"></path></svg>";

        /// <summary>
        /// target _blank opens a new tab, and rel noopener noreferrer keeps that tab from reaching
        /// this page through window.opener.
        /// </summary>
        private const string GspLink =
            "<a class=\"gsp-tip-link\" href=\"https://www.samr.gov.cn/zw/zfxxgk/fdzdgknr/bgt/art/2023/art_bc07ffdb7a1c4e46be371ac5a4a65f9c.html\" target=\"_blank\" rel=\"noopener noreferrer\">GSP 原文 ↗</a>";

        private const string RegulationLink =
            "<a class=\"gsp-tip-link\" href=\"https://www.samr.gov.cn/zw/zfxxgk/fdzdgknr/fgs/art/2023/art_db526cfcd7204874b8b23297fa3b02dc.html\" target=\"_blank\" rel=\"noopener noreferrer\">《办法》原文 ↗</a>";

        /// <summary>
        /// Built from other constants, so the whole card is still a compile-time constant string.
        /// It is shown at the top of the recall form as markup, not as encoded text.
        /// </summary>
        private const string RecallTip =
            "<div class=\"gsp-tip-card\"><div class=\"gsp-tip-icon\"><svg width=\"22\" height=\"22\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><path d=\"M12 9v2m0 4h.01m-6.938 4h13.856c1.54 0 2.502-1.667 1.732-3L13.732 4c-.77-1.333-2.694-1.333-3.464 0L3.34 16c-.77 1.333.192 3 1.732 3z\"></path></svg></div>\r\n" +
            "<div class=\"gsp-tip-body\"><div class=\"gsp-tip-title\">\r\n" +
            "GSP 第一百一十七、一百一十八条 / 《药品经营和使用质量监督管理办法》第三十五、五十七条\r\n" +
            GspLink + "\r\n" +
            RegulationLink + "</div>\r\n" +
            "<div class=\"gsp-tip-text\">\r\n" +
            "GSP 第一百一十七条: <strong>企业发现已售出药品有严重质量问题, 应当立即通知购货单位停售、追回并做好记录, 同时向食品药品监督管理部门报告</strong>。\r\n" +
            "GSP 第一百一十八条: <strong>企业应当协助药品生产企业履行召回义务, 按照召回计划的要求及时传达、反馈药品召回信息, 控制和收回存在安全隐患的药品, 并建立药品召回记录</strong>。\r\n" +
            "</div></div></div>";

        /// <summary>
        /// Same card layout as RecallTip, with only the single link constant in its title.
        /// </summary>
        private const string DeviceTip =
            "<div class=\"gsp-tip-card\"><div class=\"gsp-tip-icon\"><svg width=\"22\" height=\"22\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><path d=\"M19.428 15.428a2 2 0 00-1.022-.547l-2.387-.477a6 6 0 00-3.86.517l-.318.158a6 6 0 01-3.86.517L6.05 15.21a2 2 0 00-1.806.547M8 4h8l-1 1v5.172a2 2 0 00.586 1.414l5 5c1.26 1.26.367 3.414-1.415 3.414H4.828c-1.782 0-2.674-2.154-1.414-3.414l5-5A2 2 0 009 10.172V5L8 4z\"></path></svg></div>\r\n" +
            "<div class=\"gsp-tip-body\"><div class=\"gsp-tip-title\">\r\n" +
            "GSP 第四十七、五十二、五十三条 (设施设备配置与维护)\r\n" +
            GspLink + "</div>\r\n" +
            "<div class=\"gsp-tip-text\">\r\n" +
            "GSP 第四十七条: 必备 <strong>自动监测、记录库房温湿度的设备、防虫鼠、避光通风等设施</strong>。\r\n" +
            "第五十二条: <strong>储存、运输设施设备的定期检查、清洁和维护应当由专人负责, 并建立记录和档案</strong>。\r\n" +
            "第五十三条: 应 <strong>对计量器具、温湿度监测设备等定期进行校准或者检定</strong>。\r\n" +
            "</div></div></div>";

        /// <summary>
        /// Same structure as RecallTip, with both link constants in its title.
        /// </summary>
        private const string TrainingTip =
            "<div class=\"gsp-tip-card\"><div class=\"gsp-tip-icon\"><svg width=\"22\" height=\"22\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><path d=\"M12 6.253v13m0-13C10.832 5.477 9.246 5 7.5 5S4.168 5.477 3 6.253v13C4.168 18.477 5.754 18 7.5 18s3.332.477 4.5 1.253m0-13C13.168 5.477 14.754 5 16.5 5c1.747 0 3.332.477 4.5 1.253v13C19.832 18.477 18.247 18 16.5 18c-1.746 0-3.332.477-4.5 1.253\"></path></svg></div>\r\n" +
            "<div class=\"gsp-tip-body\"><div class=\"gsp-tip-title\">\r\n" +
            "GSP 第二十五~二十八条 / 《药品经营和使用质量监督管理办法》第三十七条\r\n" +
            GspLink + "\r\n" +
            RegulationLink + "</div>\r\n" +
            "<div class=\"gsp-tip-text\">\r\n" +
            "GSP 第二十五条: 企业应当对各岗位人员进行 <strong>与其职责和工作内容相关的岗前培训和继续培训</strong>。\r\n" +
            "第二十七条: <strong>按照培训管理制度制定年度培训计划</strong>。\r\n" +
            "第二十八条: 冷藏冷冻药品操作人员 <strong>应当接受相关法律法规和专业知识培训并经考核合格后方可上岗</strong>。\r\n" +
            "培训内容须涵盖《药品管理法》《药品经营质量管理规范》、岗位 SOP、新进药品知识等。\r\n" +
            "</div></div></div>";

        /// <summary>
        /// The tree is built by hand, so each sequence number is a fixed literal tied to its source
        /// position. The renderer diffs by these numbers, so they must not be computed or reordered
        /// between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, PageStyle);
            builder.OpenComponent<EditPageLayout>(1);
            // Both fragments are method groups on this instance, so they read the current Type and
            // DTO state each time the layout renders them.
            builder.AddAttribute(2, "TitleContent", (RenderFragment)RenderTitle);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)RenderBody);
            builder.CloseComponent();
        }

        /// <summary>
        /// Lays out a row with the back button, the title block and the action area. The action
        /// area is passed to Space as a separate fragment.
        /// </summary>
        private void RenderTitle(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "display:flex; align-items:center; gap:12px;");
            builder.OpenComponent<Button>(2);
            // EventCallback created with this as receiver, so the click is dispatched through this
            // component.
            builder.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackClick));
            builder.AddAttribute(4, "Type", "text");
            builder.AddAttribute(5, "Size", "large");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(icon => icon.AddMarkupContent(0, BackIcon)));
            builder.CloseComponent();
            builder.OpenElement(7, "div");
            builder.OpenElement(8, "h2");
            builder.AddAttribute(9, "style", "margin:0; font-size:20px; font-weight:600; color:#1a1a2e;");
            builder.AddContent(10, pageTitle);
            builder.CloseElement();
            // The subtitle keeps sequences 11 to 13 whether or not it is present. A fixed sequence
            // lets the diff add or drop the block cleanly when Type changes.
            if (!string.IsNullOrEmpty(pageSubtitle))
            {
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "style", "font-size:13px; color:#999; margin-top:2px;");
                builder.AddContent(13, pageSubtitle);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            // Sequence 14 follows the conditional block, so the Space keeps the same identity
            // whether the subtitle rendered or not.
            builder.OpenComponent<Space>(14);
            builder.AddAttribute(15, "ChildContent", (RenderFragment)RenderActions);
            builder.CloseComponent();
        }

        /// <summary>
        /// The only action is the save button, wrapped in PermView with the action string
        /// "Add|Edit"; each nested fragment starts its own sequence numbering at 0.
        /// </summary>
        private void RenderActions(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SpaceItem>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<PermView>(0);
                item.AddAttribute(1, "Action", "Add|Edit");
                item.AddAttribute(2, "ChildContent", (RenderFragment)(perm =>
                {
                    perm.OpenComponent<Button>(0);
                    perm.AddAttribute(1, "Type", "primary");
                    // Save goes through an EventCallback, so the component re-renders once
                    // OnSaveClick's task completes.
                    perm.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveClick));
                    perm.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, "保存")));
                    perm.CloseComponent();
                }));
                item.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The three checks are independent ifs, but Type can match at most one of them. Each form
        /// sits in its own region, so its sequence numbers cannot clash with the others. Type
        /// "drug-recall" never reaches here because OnParametersSetAsync rewrites it before the
        /// first render.
        /// </summary>
        private void RenderBody(RenderTreeBuilder builder)
        {
            if (Type == "recall")
            {
                builder.OpenRegion(0);
                RenderRecallForm(builder);
                builder.CloseRegion();
            }
            if (Type == "device")
            {
                builder.OpenRegion(1);
                RenderDeviceForm(builder);
                builder.CloseRegion();
            }
            if (Type == "training")
            {
                builder.OpenRegion(2);
                RenderTrainingForm(builder);
                builder.CloseRegion();
            }
        }

        /// <summary>
        /// A tip card at sequence 0 is followed by three cards at 1 to 3. Each card's fields are
        /// numbered from 0 inside their own region.
        /// </summary>
        private void RenderRecallForm(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, RecallTip);

            // Null icon style and null hint give the default header icon and no hint text.
            RenderCard(builder, 1, "基本信息", null, null, "edit-form-grid", grid =>
            {
                RenderField(grid, 0, "召回日期", DateEditor(recallEntity.RecallDate, v => recallEntity.RecallDate = v));
                // required: true only adds the red asterisk to the label; nothing in OnSaveClick
                // checks these fields.
                RenderField(grid, 1, "召回单号", TextInput("请输入召回单号", recallEntity.DRNo, v => recallEntity.DRNo = v, () => recallEntity.DRNo), required: true);
                RenderField(grid, 2, "药品名称", TextInput("请输入药品名称", recallEntity.DrugName, v => recallEntity.DrugName = v, () => recallEntity.DrugName), required: true);
                RenderField(grid, 3, "批号", TextInput("请输入批号", recallEntity.BatchNo, v => recallEntity.BatchNo = v, () => recallEntity.BatchNo));
                RenderField(grid, 4, "规格", TextInput("请输入规格", recallEntity.Style, v => recallEntity.Style = v, () => recallEntity.Style));
                RenderField(grid, 5, "单位", TextInput("请输入单位", recallEntity.Unit, v => recallEntity.Unit = v, () => recallEntity.Unit));
                // span: true adds edit-field-span, which the last field of each grid card uses.
                RenderField(grid, 6, "生产厂家", TextInput("请输入生产厂家", recallEntity.Manufacturer, v => recallEntity.Manufacturer = v, () => recallEntity.Manufacturer), span: true);
            });

            RenderCard(builder, 2, "召回详情", "background: linear-gradient(135deg, #f59e0b, #d97706);", null, "edit-form-grid", grid =>
            {
                RenderField(grid, 0, "召回级别", TextInput("请输入召回级别", recallEntity.DRLevel, v => recallEntity.DRLevel = v, () => recallEntity.DRLevel));
                RenderField(grid, 1, "召回方式", TextInput("请输入召回方式", recallEntity.Methods, v => recallEntity.Methods = v, () => recallEntity.Methods));
                // The quantity is bound as free text through TextInput, not through a numeric
                // editor.
                RenderField(grid, 2, "召回数量", TextInput("请输入召回数量", recallEntity.RecallQuantity, v => recallEntity.RecallQuantity = v, () => recallEntity.RecallQuantity));
                RenderField(grid, 3, "召回范围", TextInput("请输入召回范围", recallEntity.RecallScope, v => recallEntity.RecallScope = v, () => recallEntity.RecallScope));
                RenderField(grid, 4, "召回结果", TextInput("请输入召回结果", recallEntity.RecallResult, v => recallEntity.RecallResult = v, () => recallEntity.RecallResult), span: true);
            });

            // This card uses edit-form-grid-1 instead of edit-form-grid, because it holds only the
            // multi-line text areas.
            RenderCard(builder, 3, "处理措施", "background: linear-gradient(135deg, #ef4444, #dc2626);", null, "edit-form-grid-1", grid =>
            {
                // The uint literal sets the visible row count; remarks get 2 rows and the other
                // areas get 3.
                RenderField(grid, 0, "召回原因", TextAreaEditor("请输入召回原因", 3u, recallEntity.RecallReason, v => recallEntity.RecallReason = v, () => recallEntity.RecallReason));
                RenderField(grid, 1, "处理措施", TextAreaEditor("请输入处理措施", 3u, recallEntity.TreatmentMeasures, v => recallEntity.TreatmentMeasures = v, () => recallEntity.TreatmentMeasures));
                RenderField(grid, 2, "备注", TextAreaEditor("请输入备注", 2u, recallEntity.Remark, v => recallEntity.Remark = v, () => recallEntity.Remark));
            });
        }

        /// <summary>
        /// Same three-card structure as the recall form, bound to deviceEntity.
        /// </summary>
        private void RenderDeviceForm(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, DeviceTip);

            RenderCard(builder, 1, "基本信息", null, null, "edit-form-grid", grid =>
            {
                RenderField(grid, 0, "设备名称", TextInput("请输入设备名称", deviceEntity.DeviceName, v => deviceEntity.DeviceName = v, () => deviceEntity.DeviceName), required: true);
                RenderField(grid, 1, "设备编号", TextInput("请输入设备编号", deviceEntity.DeviceSN, v => deviceEntity.DeviceSN = v, () => deviceEntity.DeviceSN));
                RenderField(grid, 2, "设备型号", TextInput("请输入设备型号", deviceEntity.DeviceModel, v => deviceEntity.DeviceModel = v, () => deviceEntity.DeviceModel));
                RenderField(grid, 3, "生产厂家", TextInput("请输入生产厂家", deviceEntity.Factory, v => deviceEntity.Factory = v, () => deviceEntity.Factory));
                RenderField(grid, 4, "出厂日期", DateEditor(deviceEntity.FactoryDate, v => deviceEntity.FactoryDate = v));
                RenderField(grid, 5, "购买日期", DateEditor(deviceEntity.PurchaseDate, v => deviceEntity.PurchaseDate = v));
            });

            RenderCard(builder, 2, "管理信息", "background: linear-gradient(135deg, #10b981, #059669);", null, "edit-form-grid", grid =>
            {
                RenderField(grid, 0, "登记日期", DateEditor(deviceEntity.RegistrationDate, v => deviceEntity.RegistrationDate = v));
                RenderField(grid, 1, "使用部门", TextInput("请输入使用部门", deviceEntity.UsageDepartment, v => deviceEntity.UsageDepartment = v, () => deviceEntity.UsageDepartment));
                RenderField(grid, 2, "存放位置", TextInput("请输入存放位置", deviceEntity.StoragePlace, v => deviceEntity.StoragePlace = v, () => deviceEntity.StoragePlace));
                RenderField(grid, 3, "检定周期", TextInput("请输入检定周期", deviceEntity.CalibrationPeriod, v => deviceEntity.CalibrationPeriod = v, () => deviceEntity.CalibrationPeriod));
                // Status values are stored as the displayed Chinese strings themselves, since
                // OptionSelect uses each option as both value and label.
                RenderField(grid, 4, "设备状态", OptionSelect(new[] { "正常", "维修中", "已报废" }, deviceEntity.DeviceStatus, v => deviceEntity.DeviceStatus = v, () => deviceEntity.DeviceStatus), span: true);
            });

            RenderCard(builder, 3, "备注", "background: linear-gradient(135deg, #f59e0b, #d97706);", null, "edit-form-grid-1", grid =>
            {
                RenderField(grid, 0, "备注信息", TextAreaEditor("请输入备注", 3u, deviceEntity.Remark, v => deviceEntity.Remark = v, () => deviceEntity.Remark));
            });
        }

        /// <summary>
        /// Card headers here carry hint text, the only form in this component to pass a non-null
        /// hint.
        /// </summary>
        private void RenderTrainingForm(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, TrainingTip);

            RenderCard(builder, 1, "计划基本信息", null, "明确培训目标、覆盖时间段和培训对象", "edit-form-grid", grid =>
            {
                RenderField(grid, 0, "制定时间", DateEditor(trainingEntity.PlanTime, v => trainingEntity.PlanTime = v));
                RenderField(grid, 1, "计划名称", TextInput("如「2026 年度药学技术人员培训计划」", trainingEntity.PlanName, v => trainingEntity.PlanName = v, () => trainingEntity.PlanName), required: true);
                RenderField(grid, 2, "计划开始时间", DateEditor(trainingEntity.PlannedStartTime, v => trainingEntity.PlannedStartTime = v));
                RenderField(grid, 3, "计划结束时间", DateEditor(trainingEntity.PlannedEndTime, v => trainingEntity.PlannedEndTime = v));
            });

            RenderCard(builder, 2, "授课与培训对象", "background: linear-gradient(135deg, #8b5cf6, #7c3aed);", "授课人可以是内部员工、外部专家或药监培训机构", "edit-form-grid", grid =>
            {
                RenderField(grid, 0, "授课人", TextInput("请输入授课人姓名 (内部员工或外部讲师均可)", trainingEntity.InstructorName, v => trainingEntity.InstructorName = v, () => trainingEntity.InstructorName));
                RenderField(grid, 1, "授课人部门 / 单位", TextInput("如「质管部」「省药监所」", trainingEntity.InstructorDept, v => trainingEntity.InstructorDept = v, () => trainingEntity.InstructorDept));
                RenderField(grid, 2, "授课方式", OptionSelect(new[] { "集中授课", "线上培训", "现场实操", "自学考核", "外派学习" }, trainingEntity.TeachingMethod, v => trainingEntity.TeachingMethod = v, () => trainingEntity.TeachingMethod));
                // Planned hours use a dedicated decimal editor because TextInput and OptionSelect
                // only bind strings.
                RenderField(grid, 3, "计划总课时", HoursInput());
                RenderField(grid, 4, "培训地点", TextInput("如「公司二楼会议室」", trainingEntity.PlannedLocation, v => trainingEntity.PlannedLocation = v, () => trainingEntity.PlannedLocation));
                RenderField(grid, 5, "培训对象", TextInput("如「全体药学人员」「中药营业员」", trainingEntity.PlannedRecipients, v => trainingEntity.PlannedRecipients = v, () => trainingEntity.PlannedRecipients));
            });

            RenderCard(builder, 3, "培训内容与考核要点", "background: linear-gradient(135deg, #10b981, #059669);", "需明确培训科目、涉及法规和考核形式", "edit-form-grid-1", grid =>
            {
                // The trailing 1000 is the only maxLength passed anywhere here, so only this text
                // area gets a length limit and a counter.
                RenderField(grid, 0, "培训内容", TextAreaEditor("如：1. 药品管理法 修订要点；2. 处方药与非处方药销售 SOP；3. 不良反应监测与上报流程...", 4u, trainingEntity.TrainingContent, v => trainingEntity.TrainingContent = v, () => trainingEntity.TrainingContent, 1000));
                RenderField(grid, 1, "备注", TextAreaEditor("如考核方式、合格标准、奖惩等", 2u, trainingEntity.Remark, v => trainingEntity.Remark = v, () => trainingEntity.Remark));
            });
        }

        /// <summary>
        /// Returns a header as one HTML string, which RenderCard inserts as markup. Title, style
        /// and hint are interpolated verbatim, so every caller passes literal text. Example: a null
        /// iconStyle with hint "x" produces the plain icon div, the h4 title and a hint div
        /// containing x.
        /// </summary>
        private static string CardHeader(string title, string iconStyle, string hint)
        {
            var icon = iconStyle == null
                ? "<div class=\"edit-card-header-icon\"></div>"
                : $"<div class=\"edit-card-header-icon\" style=\"{iconStyle}\"></div>";
            var hintHtml = hint == null ? "" : $"<div class=\"edit-card-header-hint\">{hint}</div>";
            return $"<div class=\"edit-card-header\">{icon}<h4 class=\"edit-card-header-title\">{title}</h4>{hintHtml}</div>";
        }

        /// <summary>
        /// Wraps a card in a region at the caller's sequence, so the numbers 0 to 7 inside are
        /// private to this card. The closes unwind the two inner divs and then the outer card div,
        /// in reverse order of opening.
        /// </summary>
        private static void RenderCard(RenderTreeBuilder builder, int sequence, string title, string iconStyle, string hint, string gridClass, RenderFragment fields)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "edit-card");
            builder.AddMarkupContent(2, CardHeader(title, iconStyle, hint));
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "edit-card-body");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", gridClass);
            builder.AddContent(7, fields);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders one label-plus-editor cell. The editor fragment runs at sequence 3, inside the
        /// field's region. The label is raw markup, so labels are literal text from the callers.
        /// </summary>
        private static void RenderField(RenderTreeBuilder builder, int sequence, string label, RenderFragment editor, bool required = false, bool span = false)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", span ? "edit-field edit-field-span" : "edit-field");
            builder.AddMarkupContent(2, required
                ? $"<label><span class=\"required\">*</span> {label}</label>"
                : $"<label>{label}</label>");
            builder.AddContent(3, editor);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The returned fragment captures value at creation time, which is fine because every
        /// render creates fresh fragments. ValueChanged runs setValue on the DTO and then
        /// re-renders this component, and the next render reads the updated property.
        /// valueExpression identifies the bound property for the input.
        /// </summary>
        private RenderFragment TextInput(string placeholder, string value, Action<string> setValue, Expression<Func<string>> valueExpression) => builder =>
        {
            builder.OpenComponent<Input<string>>(0);
            builder.AddAttribute(1, "Placeholder", placeholder);
            builder.AddAttribute(2, "Value", value);
            builder.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.AddAttribute(4, "ValueExpression", valueExpression);
            builder.CloseComponent();
        };

        /// <summary>
        /// TValue is inferred from the DTO property passed in, so one helper covers whatever date
        /// type those properties use. Unlike the other editors, it passes no ValueExpression.
        /// </summary>
        private RenderFragment DateEditor<TValue>(TValue value, Action<TValue> setValue) => builder =>
        {
            builder.OpenComponent<EditableDatePicker<TValue>>(0);
            builder.AddAttribute(1, "Format", "yyyy-MM-dd");
            builder.AddAttribute(2, "Style", "width: 100%; min-width:160px;");
            builder.AddAttribute(3, "Value", value);
            builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<TValue>(this, setValue));
            builder.CloseComponent();
        };

        /// <summary>
        /// When maxLength is null, sequences 3 and 4 are simply skipped. That is allowed, because
        /// the numbers that are emitted still increase.
        /// </summary>
        private RenderFragment TextAreaEditor(string placeholder, uint rows, string value, Action<string> setValue, Expression<Func<string>> valueExpression, int? maxLength = null) => builder =>
        {
            builder.OpenComponent<TextArea>(0);
            builder.AddAttribute(1, "Placeholder", placeholder);
            builder.AddAttribute(2, "Rows", rows);
            if (maxLength.HasValue)
            {
                builder.AddAttribute(3, "MaxLength", maxLength.Value);
                builder.AddAttribute(4, "ShowCount", true);
            }
            builder.AddAttribute(5, "Value", value);
            builder.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.AddAttribute(7, "ValueExpression", valueExpression);
            builder.CloseComponent();
        };

        /// <summary>
        /// Every option is emitted at sequence 0 inside the loop without a key, so options are
        /// matched by position when the list re-renders. The list comes from the fixed arrays in
        /// the forms.
        /// </summary>
        private RenderFragment OptionSelect(string[] options, string value, Action<string> setValue, Expression<Func<string>> valueExpression) => builder =>
        {
            builder.OpenComponent<Select<string, string>>(0);
            builder.AddAttribute(1, "Placeholder", "请选择");
            builder.AddAttribute(2, "Style", "width: 100%;");
            builder.AddAttribute(3, "Value", value);
            builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.AddAttribute(5, "ValueExpression", valueExpression);
            builder.AddAttribute(6, "SelectOptions", (RenderFragment)(list =>
            {
                foreach (var option in options)
                {
                    list.OpenComponent<SelectOption<string, string>>(0);
                    list.AddAttribute(1, "Value", option);
                    list.AddAttribute(2, "Label", option);
                    list.CloseComponent();
                }
            }));
            builder.CloseComponent();
        };

        /// <summary>
        /// Reads and writes trainingEntity.PlannedHours directly instead of taking parameters,
        /// because it is the only decimal field in this component.
        /// </summary>
        private RenderFragment HoursInput() => builder =>
        {
            builder.OpenComponent<InputNumber<decimal>>(0);
            builder.AddAttribute(1, "Style", "width: 100%;");
            // Min 0 with Step 0.5 lets the stepper move in half-hour steps, for example 0 → 0.5 →
            // 1.0.
            builder.AddAttribute(2, "Min", 0m);
            builder.AddAttribute(3, "Step", 0.5m);
            builder.AddAttribute(4, "Placeholder", "单位：学时");
            builder.AddAttribute(5, "Value", trainingEntity.PlannedHours);
            builder.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<decimal>(this, v => trainingEntity.PlannedHours = v));
            builder.AddAttribute(7, "ValueExpression", (Expression<Func<decimal>>)(() => trainingEntity.PlannedHours));
            builder.CloseComponent();
        };

        protected override async Task OnParametersSetAsync()
        {
            // Blazor calls this method after every parameter set, including re-renders caused by
            // the parent. The guard reloads data only when the route's Type or Id actually
            // changes, so unsaved edits are not overwritten. The "drug-recall" alias is
            // normalised to "recall" first, so LastType holds the normalised value.
            if (Type == "drug-recall")
                Type = "recall";
            // Comparing the normalised Type means a navigation from the drug-recall URL to the
            // recall URL with the same Id does not trigger a reload.
            if (LastType != Type || LastId != Id)
            {
                LastType = Type;
                LastId = Id;
                // Awaited in this order so that an OnInit override always sees the loaded or
                // seeded DTO. While these awaits are pending, the page can render with the
                // previous DTO contents.
                await BindingDataSource();
                await OnInit();
            }
        }

        /// <summary>
        /// Chooses between loading and seeding. If Id is non-empty and parses as a Guid, the record
        /// is fetched; otherwise a fresh DTO with defaults is created. Only the DTO matching Type
        /// is replaced. Any exception is shown as a toast, and the DTO fields keep whatever they
        /// held before the failure.
        /// </summary>
        protected async Task BindingDataSource()
        {


            // Changing the Type parameter here means the component's own value now differs from
            // the route value. OnParametersSetAsync already normalises the alias before it
            // compares Type with LastType, so on that path this rewrite changes nothing.
            try
            {
                // 兼容 drug-recall 类型：统一按 recall 处理
                if (Type == "drug-recall")
                    Type = "recall";

                // Both conditions must hold for a load, so an empty Id or a non-Guid Id goes to
                // the seeding branch below.
                if (isEdit && Guid.TryParse(Id, out var id))
                {
                    if (Type == "recall")
                    {
                        // Task.Run moves the synchronous DAL call off the render thread, and the
                        // await returns to the component's context before the field is assigned.
                        var entity = await Task.Run(() => QualityViewDal.GetDrugRecallById(id));
                        // Mapster's Adapt copies matching members from the entity into a new DTO.
                        // A null result, meaning no record was found, leaves an empty DTO with no
                        // TenantId.
                        recallEntity = entity?.Adapt<GspDrugRecallDto>() ?? new GspDrugRecallDto();
                    }
                    else if (Type == "device")
                    {
                        var entity = await Task.Run(() => QualityViewDal.GetDeviceById(id));
                        deviceEntity = entity?.Adapt<GspDeviceDto>() ?? new GspDeviceDto();
                    }
                    else if (Type == "training")
                    {
                        var entity = await Task.Run(() => QualityViewDal.GetTrainingPlanById(id));
                        trainingEntity = entity?.Adapt<GspTrainingPlanDto>() ?? new GspTrainingPlanDto();
                    }
                }
                else
                {
                    // 新增模式：初始化默认租户ID
                    if (Type == "recall")
                    {
                        // The number is "ZH" followed by year, month, day, hour, minute and
                        // second, which makes 2 + 14 = 16 characters. Two new recall forms opened
                        // in the same second get the same number.
                        recallEntity = new GspDrugRecallDto
                        {
                            TenantId = CurrentUser.TenantId,
                            RecallDate = DateTime.Now,
                            DRNo = $"ZH{DateTime.Now:yyyyMMddHHmmss}"
                        };
                    }
                    else if (Type == "device")
                    {
                        deviceEntity = new GspDeviceDto
                        {
                            TenantId = CurrentUser.TenantId,
                            RegistrationDate = DateTime.Now
                        };
                    }
                    else if (Type == "training")
                    {
                        trainingEntity = new GspTrainingPlanDto
                        {
                            TenantId = CurrentUser.TenantId,
                            PlanTime = DateTime.Now
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                await Message.Error("加载数据失败: " + ex.Message);
            }
        }

        /// <summary>
        /// An empty hook that runs after the data has been bound; a subclass can override it to
        /// adjust the DTO before the user edits it.
        /// </summary>
        protected virtual Task OnInit()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Saves only the DTO for the current Type and passes isEdit so the DAL knows whether it is
        /// an insert or an update. On success, it awaits the toast and then navigates away; on
        /// failure, it stays on the page with the user's edits kept.
        /// </summary>
        private async Task OnSaveClick()
        {
            try
            {
                if (Type == "recall")
                {
                    if (!isEdit)
                    {
                        // The Id is assigned just before saving in add mode. A retry after a
                        // failed save assigns a new Guid again.
                        recallEntity.Id = Guid.NewGuid();
                    }
                    // Adapt converts the DTO into the entity type the DAL expects; the conversion
                    // runs inside Task.Run along with the DAL call.
                    await Task.Run(() => QualityViewDal.SaveEntity(recallEntity.Adapt<GspDrugRecallEntity>(), isEdit));
                }
                else if (Type == "device")
                {
                    if (!isEdit)
                    {
                        deviceEntity.Id = Guid.NewGuid();
                    }
                    await Task.Run(() => QualityViewDal.SaveEntity(deviceEntity.Adapt<GspDeviceEntity>(), isEdit));
                }
                else if (Type == "training")
                {
                    if (!isEdit)
                    {
                        trainingEntity.Id = Guid.NewGuid();
                    }
                    await Task.Run(() => QualityViewDal.SaveEntity(trainingEntity.Adapt<GspTrainingPlanEntity>(), isEdit));
                }

                await Message.Success("保存成功");
                // Runs only after SaveEntity returns without throwing, because an exception skips
                // straight to the catch block.
                OnBackClick();
            }
            catch (Exception ex)
            {
                await Message.Error("保存失败: " + ex.Message);
            }
        }

        private void OnBackClick()
        {
            // "drug-recall" is kept as a case even though the alias is rewritten to "recall", so
            // the back target stays correct if Type ever holds the alias. Unknown types fall back
            // to the recall list.
            var url = Type switch
            {
                "recall" or "drug-recall" => "/management/quality/drug-recall",
                "device" => "/management/quality/device-register",
                "training" => "/management/quality/training",
                _ => "/management/quality/drug-recall"
            };
            // Navigates within the app, so this component is left or re-parameterised by the
            // router instead of reloading the whole page.
            Navigation.NavigateTo(url);
        }
    }
}
