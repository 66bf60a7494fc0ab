/*
 * A settings page where the current tenant edits its enterprise profile, such as identity, staff,
 * contact, finance and warehouse details, all kept as string parameters keyed by code. On init,
 * FormValues is seeded with an empty string for every key in AllParamKeys, the stored values are
 * read through DataParamDal, and a few blank fields are filled from SystemContext.EntpInfo. The UI
 * is built by hand with RenderTreeBuilder from the static Tabs table, and each editor reads and
 * writes FormValues through GetVal and SetVal. Save sends the filtered dictionary to
 * BatchSaveDataParams. The Loading and Saving flags drive the spinner and the button's busy state.
 */
using AntDesign;
using Jalvanor.Erp.Blls;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Linq;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Settings
{
    [Route("/management/settings/enterprise")]
    public class EnterpriseInfo : ComponentBase
    {
        /// <summary>
        /// The framework sets injected properties before OnInitializedAsync runs; the null!
        /// initialisers only satisfy nullable analysis.
        /// </summary>
        [Inject] ISystemContext SystemContext { get; set; } = null!;
        [Inject] ICurrentUser CurrentUser { get; set; } = null!;
        [Inject] ModelCreatorService ModelCreator { get; set; } = null!;
        [Inject] DataParamDal DataParamDal { get; set; } = null!;
        [Inject] AppMessageService Message { get; set; } = null!;

        /// <summary>
        /// This master key list drives seeding, loading and the save filter. Each FieldDef.Key in
        /// Tabs appears here (21 keys across 6+4+5+3+3 fields). A key added to Tabs but not here
        /// would render but never load, and OnSaveClick would drop it.
        /// </summary>
        private static readonly string[] AllParamKeys = new[] {
            "Enterprise.Name", "Enterprise.Code",
            "Enterprise.BusinessLicenseNo", "Enterprise.BusinessLicenseAddr",
            "Enterprise.BusinessScope", "Enterprise.BusinessMode",
            "Enterprise.LegalPerson", "Enterprise.QualityPerson",
            "Enterprise.PharmacyPerson", "Enterprise.Manager",
            "Enterprise.ContactPerson", "Enterprise.ContactPhone",
            "Enterprise.FaxNo", "Enterprise.Email", "Enterprise.Website",
            "Enterprise.TaxNo",
            "Enterprise.BankName", "Enterprise.BankAccount",
            "Enterprise.WarehouseAddr", "Enterprise.WarehouseArea", "Enterprise.WarehouseTempReq"
        };

        /// <summary>
        /// Key ties a field to both FormValues and the stored parameter code. Style is passed as
        /// inline CSS to the editor, MultiLine swaps Input for a 3-row TextArea, and a non-null
        /// Unit appends a span after the editor.
        /// </summary>
        private sealed record FieldDef(string Label, string Desc, string Key, string Style, string Placeholder, bool MultiLine = false, string? Unit = null);

        /// <summary>
        /// Key is compared with ActiveTab, Title labels the nav button, and SectionTitle heads the
        /// section body.
        /// </summary>
        private sealed record TabDef(string Key, string Title, string SectionTitle, FieldDef[] Fields);

        /// <summary>
        /// Array order is the order of the nav buttons; the first entry's key matches the default
        /// ActiveTab.
        /// </summary>
        private static readonly TabDef[] Tabs = new[] {
            new TabDef("basic", "基本信息", "企业基本资料", new[] {
                new FieldDef("企业名称", "营业执照上登记的企业全称", "Enterprise.Name", "width:360px", "请输入企业名称"),
                new FieldDef("统一社会信用代码", "18位统一社会信用代码", "Enterprise.Code", "width:280px", "请输入统一社会信用代码"),
                new FieldDef("营业执照号", "营业执照注册号", "Enterprise.BusinessLicenseNo", "width:280px", "请输入营业执照号"),
                new FieldDef("经营地址", "营业执照上登记的经营场所地址", "Enterprise.BusinessLicenseAddr", "width:420px", "请输入经营地址"),
                new FieldDef("经营范围", "营业执照上登记的经营范围", "Enterprise.BusinessScope", "width:420px", "请输入经营范围", MultiLine: true),
                new FieldDef("经营方式", "如零售、批发、连锁等", "Enterprise.BusinessMode", "width:200px", "请输入经营方式")
            }),
            new TabDef("person", "人员信息", "企业人员信息", new[] {
                new FieldDef("法人代表", "企业法定代表人姓名", "Enterprise.LegalPerson", "width:200px", "请输入法人代表"),
                new FieldDef("质量负责人", "企业药品质量管理负责人", "Enterprise.QualityPerson", "width:200px", "请输入质量负责人"),
                new FieldDef("药学技术人员", "具有药学专业技术资格的人员", "Enterprise.PharmacyPerson", "width:200px", "请输入药学技术人员"),
                new FieldDef("企业负责人", "企业日常经营管理负责人", "Enterprise.Manager", "width:200px", "请输入企业负责人")
            }),
            new TabDef("contact", "联系方式", "联系方式", new[] {
                new FieldDef("联系人", "企业主要联系人姓名", "Enterprise.ContactPerson", "width:200px", "请输入联系人"),
                new FieldDef("联系电话", "企业联系电话或手机号", "Enterprise.ContactPhone", "width:200px", "请输入联系电话"),
                new FieldDef("传真", "企业传真号码", "Enterprise.FaxNo", "width:200px", "请输入传真号码"),
                new FieldDef("电子邮箱", "企业电子邮件地址", "Enterprise.Email", "width:280px", "请输入电子邮箱"),
                new FieldDef("网址", "企业官方网站地址", "Enterprise.Website", "width:320px", "请输入网址")
            }),
            new TabDef("finance", "财务信息", "财务信息", new[] {
                new FieldDef("税号", "企业纳税人识别号", "Enterprise.TaxNo", "width:280px", "请输入税号"),
                new FieldDef("开户行名称", "企业基本户开户银行名称", "Enterprise.BankName", "width:320px", "请输入开户行名称"),
                new FieldDef("银行账号", "企业基本户银行账号", "Enterprise.BankAccount", "width:280px", "请输入银行账号")
            }),
            new TabDef("warehouse", "仓库信息", "仓库信息", new[] {
                new FieldDef("仓库地址", "药品储存仓库的实际地址", "Enterprise.WarehouseAddr", "width:420px", "请输入仓库地址"),
                new FieldDef("仓库面积", "仓库建筑面积", "Enterprise.WarehouseArea", "width:160px", "请输入面积", Unit: "m2"),
                new FieldDef("仓库温度要求", "药品储存温度控制要求，如常温/阴凉/冷藏", "Enterprise.WarehouseTempReq", "width:280px", "如：常温 10~30C / 阴凉 0~20C")
            })
        };

        /// <summary>
        /// Must equal some TabDef.Key; if none matches, only the nav bar renders and no section
        /// appears.
        /// </summary>
        private string ActiveTab = "basic";
        /// <summary>
        /// Starts true so the render that happens while OnInitializedAsync awaits the load shows
        /// the spinner instead of empty inputs.
        /// </summary>
        private bool Loading = true;
        private bool Saving = false;

        /// <summary>
        /// Keyed by parameter code; values survive tab switches because the editors only read from
        /// and write to this map.
        /// </summary>
        private Dictionary<string, string> FormValues = new();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The header and body are passed as RenderFragment delegates, so EditPageLayout
            // decides where each one is rendered.
            builder.OpenComponent<EditPageLayout>(0);
            builder.AddAttribute(1, "Title", "企业信息");
            builder.AddAttribute(2, "Subtitle", "管理企业基本资料、人员、联系方式、财务及仓库信息");
            builder.AddAttribute(3, "HeaderActions", (RenderFragment)RenderHeaderActions);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)RenderContent);
            builder.CloseComponent();
        }

        private void RenderHeaderActions(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PermView>(0);
            builder.AddAttribute(1, "Action", "Edit");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(permContent =>
            {
                permContent.OpenComponent<SpaceItem>(0);
                permContent.AddAttribute(1, "ChildContent", (RenderFragment)(itemContent =>
                {
                    itemContent.OpenComponent<Button>(0);
                    itemContent.AddAttribute(1, "Type", "primary");
                    // Bound to Saving, so the button shows its loading state between the start and
                    // end of OnSaveClick.
                    itemContent.AddAttribute(2, "Loading", Saving);
                    // Because the callback's receiver is this component, Blazor re-renders it
                    // after the handler runs, which shows the Saving changes.
                    itemContent.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveClick));
                    itemContent.AddAttribute(4, "ChildContent", (RenderFragment)(buttonContent =>
                    {
                        buttonContent.OpenComponent<Icon>(0);
                        buttonContent.AddAttribute(1, "Type", "save");
                        buttonContent.AddAttribute(2, "Theme", "outline");
                        buttonContent.CloseComponent();
                        buttonContent.AddMarkupContent(3, " 保存\n");
                    }));
                    itemContent.CloseComponent();
                }));
                permContent.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderContent(RenderTreeBuilder builder)
        {
            // Returns early so the nav bar and fields are not built while data is pending; the
            // spinner branch uses sequences 0–4, apart from the form's 5–9.
            if (Loading)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "style", "display:flex;align-items:center;justify-content:center;height:300px;");
                builder.OpenComponent<Spin>(2);
                builder.AddAttribute(3, "Size", "large");
                builder.AddAttribute(4, "Tip", "加载中...");
                builder.CloseComponent();
                builder.CloseElement();
                return;
            }

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "sp-tab-nav");
            // A newline separator is emitted between buttons but not before the first. Reusing
            // sequence 7 and 8 inside the loop is fine because each button is wrapped in its own
            // region.
            for (var i = 0; i < Tabs.Length; i++)
            {
                if (i > 0)
                    builder.AddMarkupContent(7, "\n");
                RenderTabButton(builder, 8, Tabs[i]);
            }
            builder.CloseElement();

            // Only the matching tab's section is added, so switching tabs discards the other
            // editors while their values stay in FormValues.
            foreach (var tab in Tabs)
            {
                if (ActiveTab == tab.Key)
                    RenderSection(builder, 9, tab);
            }
        }

        private void RenderTabButton(RenderTreeBuilder builder, int sequence, TabDef tab)
        {
            // The region gives this helper its own sequence space, so its local numbers 0–3 cannot
            // clash with the caller's numbers.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", "sp-tab-btn " + (ActiveTab == tab.Key ? "active" : ""));
            // The lambda captures this tab; setting ActiveTab and the automatic re-render then
            // show its section.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ActiveTab = tab.Key));
            builder.AddContent(3, tab.Title);
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void RenderSection(RenderTreeBuilder builder, int sequence, TabDef tab)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "sp-tab-content");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "sp-section");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "sp-section-title");
            builder.AddContent(6, tab.SectionTitle);
            builder.CloseElement();
            builder.AddMarkupContent(7, "\n");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "sp-section-body");
            // Same pattern as the nav loop: the newline goes only between fields, and each field
            // sits in its own region.
            for (var i = 0; i < tab.Fields.Length; i++)
            {
                if (i > 0)
                    builder.AddMarkupContent(10, "\n");
                RenderField(builder, 11, tab.Fields[i]);
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void RenderField(RenderTreeBuilder builder, int sequence, FieldDef field)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<SpItem>(0);
            builder.AddAttribute(1, "Label", field.Label);
            builder.AddAttribute(2, "Desc", field.Desc);
            // The editor is rendered lazily inside SpItem's ChildContent, with field captured by
            // the lambda.
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => RenderEditor(content, field)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private void RenderEditor(RenderTreeBuilder builder, FieldDef field)
        {
            // Each edit calls SetVal and re-renders the component, so the next GetVal returns the
            // typed value.
            var valueChanged = EventCallback.Factory.Create<string>(this, v => SetVal(field.Key, v));
            // The two branches use different sequence ranges (0–5 and 6–10), so the diff treats
            // TextArea and Input as different components.
            if (field.MultiLine)
            {
                builder.OpenComponent<TextArea>(0);
                builder.AddAttribute(1, "Value", GetVal(field.Key));
                builder.AddAttribute(2, "ValueChanged", valueChanged);
                builder.AddAttribute(3, "Style", field.Style);
                builder.AddAttribute(4, "Rows", 3u);
                builder.AddAttribute(5, "Placeholder", field.Placeholder);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<Input<string>>(6);
                builder.AddAttribute(7, "Value", GetVal(field.Key));
                builder.AddAttribute(8, "ValueChanged", valueChanged);
                builder.AddAttribute(9, "Style", field.Style);
                builder.AddAttribute(10, "Placeholder", field.Placeholder);
                builder.CloseComponent();
            }

            // Only the warehouse area field sets Unit, so it renders as an input followed by a
            // span holding "m2".
            if (field.Unit != null)
            {
                builder.AddMarkupContent(11, "\n");
                builder.OpenElement(12, "span");
                builder.AddAttribute(13, "class", "sp-unit");
                builder.AddContent(14, field.Unit);
                builder.CloseElement();
            }
        }

        protected override async Task OnInitializedAsync()
        {
            // Seeding first means every key exists even if the load below throws.
            foreach (var key in AllParamKeys)
                FormValues[key] = "";
            await LoadDataAsync();
        }

        private async Task LoadDataAsync()
        {
            Loading = true;
            try
            {
                // The DAL call runs on the thread pool rather than the render thread and is scoped
                // to the current user's tenant.
                var allParams = await Task.Run(() =>
                    DataParamDal.GetDataParamsByCodes(CurrentUser.TenantId, AllParamKeys));
                // Null values become empty strings. Duplicate Code values would make ToDictionary
                // throw, and that is reported by the catch below.
                var paramDict = allParams.ToDictionary(x => x.Code, x => x.Value ?? "");

                // Keys the store doesn't return are reset to empty.
                foreach (var key in AllParamKeys)
                    FormValues[key] = paramDict.GetValueOrDefault(key, "");

                // Runs after stored values are applied, so any non-blank stored value wins over
                // the fallback.
                ApplyEntpInfoFallback();
            }
            catch (Exception ex)
            {
                // On failure, the fallback is skipped and the form shows whatever FormValues held
                // before the exception.
                await Message.Error("加载企业信息失败: " + ex.Message);
            }
            finally
            {
                // Clearing the flag here lets the render after initialisation show the form
                // whether the load succeeded or failed.
                Loading = false;
            }
        }

        /// <summary>SAAS 会员企业信息作为部分字段的兜底：仅当 DataParam 该字段为空时填入。</summary>
        private void ApplyEntpInfoFallback()
        {
            // Only five fields have fallbacks; if EntpInfo is null, the form stays as loaded.
            var e = SystemContext.EntpInfo;
            if (e is null) return;
            TrySet("Enterprise.Name", e.EntpName);
            TrySet("Enterprise.Code", e.SocialCreditCode);
            TrySet("Enterprise.BusinessLicenseNo", e.License);
            TrySet("Enterprise.BusinessLicenseAddr", e.RegAddress);
            TrySet("Enterprise.LegalPerson", e.LegalRepresentative);
        }

        private void TrySet(string key, string fallback)
        {
            // Both sides are checked for blankness. A stored "  " with EntpName "ABC" becomes
            // "ABC", while a stored "XYZ" stays. A filled fallback is saved on the next Save like
            // any edit.
            if (string.IsNullOrWhiteSpace(FormValues.GetValueOrDefault(key)) && !string.IsNullOrWhiteSpace(fallback))
                FormValues[key] = fallback;
        }

        // Safe accessors (null-safe)
        private string GetVal(string key) => FormValues.GetValueOrDefault(key, "");
        /// <summary>
        /// Writes the value as given, null included; OnSaveClick turns null into an empty string.
        /// </summary>
        private void SetVal(string key, string value) => FormValues[key] = value;

        private async Task OnSaveClick()
        {
            Saving = true;
            try
            {
                // Keeps only known parameter codes and maps null to "", so every one of the 21
                // keys is sent, changed or not.
                var valuesToSave = FormValues
                    .Where(kv => AllParamKeys.Contains(kv.Key))
                    .ToDictionary(kv => kv.Key, kv => kv.Value ?? "");

                // Fallback-filled values are persisted by this call too, since they sit in
                // FormValues like user input.
                await Task.Run(() => DataParamDal.BatchSaveDataParams(CurrentUser.TenantId, valuesToSave));
                await Message.Success("企业信息保存成功");
            }
            catch (Exception ex)
            {
                // Edits stay in FormValues after a failure, so the user can click Save again.
                await Message.Error("保存失败: " + ex.Message);
            }
            finally
            {
                // Always clears the busy state, so the button becomes clickable again after
                // success or failure.
                Saving = false;
            }
        }
    }
}
