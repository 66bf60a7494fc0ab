/*
 * Backs the page that creates or edits one goods record, including its base data, the Yibao
 * insurance record and the list of traceability-code (DI code) mappings. OnInitializedAsync either
 * loads an existing record through LoadDetail or builds a new one with defaults and a generated
 * code. The markup binds to the shared form, MedicalInsurance and DICodeItems state. OnSubmitClick
 * validates the form, may ask for price confirmation, writes the base entity, then the Yibao
 * record, then the DI codes, and finally chooses where to navigate. When a new record is saved,
 * the page reloads its edit URL with saved=1, and OnAfterRenderAsync turns that flag into a
 * one-time success message.
 */
using AntDesign;
using Jalvanor.Erp.Blls;
using Jalvanor.Erp.CommonUtils.Ai;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Jalvanor.Erp.Windows.Service.Services;
using Mapster;
using Microsoft.AspNetCore.Components;
using System.Text.RegularExpressions;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Goods
{
    [Route("/management/goods/edit")]
    [Route("/management/goods/edit/{Id:guid}")]
    public partial class GoodsEdit : ComponentBase
    {
        #region 注入服务
        /// <summary>
        /// Read only by the price-warning getters, which guard against null settings and against
        /// exceptions.
        /// </summary>
        [Inject] private ISystemContext SystemContext { get; set; } = default!;
        /// <summary>
        /// TenantId scopes both the DI-code read in LoadDetail and the DI-code upsert after every
        /// save.
        /// </summary>
        [Inject] private ICurrentUser CurrentUser { get; set; } = default!;
        [Inject] private WarehouseShelfDal WarehouseShelfDal { get; set; } = default!;
        /// <summary>
        /// Produces the starting DTOs and the code-generation parameter, so defaults come from this
        /// service rather than from bare constructors.
        /// </summary>
        [Inject] private ModelCreatorService ModelCreator { get; set; } = default!;
        [Inject] private GoodsImageSyncService ImageSyncService { get; set; } = default!;
        [Inject] private GoodsYaojianSyncService YaojianSyncService { get; set; } = default!;
        /// <summary>
        /// Yibao records are fetched and saved by GoodCode, not by the goods Id.
        /// </summary>
        [Inject] private GoodsBaseinfoYibaoDal YibaoDal { get; set; } = default!;
        [Inject] private GoodsBaseinfoBll GoodsBaseinfoBll { get; set; } = default!;
        [Inject] private GoodsBaseinfoDal GoodsBaseinfoDal { get; set; } = default!;
        [Inject] private AppMessageService Message { get; set; } = default!;
        [Inject] private NavigationManager Navigation { get; set; } = default!;

        /// <summary>同步药品信息按钮的加载指示。</summary>
        private bool SyncingDrugInfo;
        /// <summary>同步图片按钮的加载指示。</summary>
        private bool SyncingImage;

        #endregion

        #region 页面参数

        /// <summary>本页面可编辑的商品类型，其余类型跳转到对应的编辑页。</summary>
        private static readonly System.Collections.Generic.HashSet<GoodsType> AllowedTypes = new System.Collections.Generic.HashSet<GoodsType>
        {
            GoodsType.XiYao, GoodsType.ZhongChengYao, GoodsType.ZhongYaoYinPian, GoodsType.ZhongCaoYao, GoodsType.None, GoodsType.Unknown,
        };

        /// <summary>商品ID（编辑时传入）</summary>
        [Parameter] public Guid? Id { get; set; }

        /// <summary>预设商品类型（新增时来自 query 参数 type）</summary>
        [SupplyParameterFromQuery(Name = "type")]
        [Parameter] public int? PresetType { get; set; }

        /// <summary>保存成功后的提示标记，来自保存后的 query 参数。</summary>
        [SupplyParameterFromQuery(Name = "saved")]
        [Parameter] public string? SavedFlag { get; set; }

        #endregion

        #region 状态

        /// <summary>
        /// Starts true so the page shows as loading until OnInitializedAsync finishes; its finally
        /// block clears the flag whether loading succeeds or throws.
        /// </summary>
        private bool Loading = true;
        private bool Saving;
        /// <summary>
        /// New records open with the header editable. The value at save time decides between saving
        /// in place and navigating away.
        /// </summary>
        private bool IsHeaderEditMode;
        /// <summary>
        /// Stays null until the drawer component is assigned. While it is null, OnSyncDrugInfoClick
        /// passes its checks but opens nothing.
        /// </summary>
        private DrugUnifiedLookupDrawer? UcDrugLookupDrawer;
        /// <summary>
        /// Replaced as a whole by OnInitializedAsync and LoadDetail, so other code should read it
        /// fresh rather than keep references to it.
        /// </summary>
        private GoodsBaseinfoDto form = new();
        /// <summary>
        /// Saved beside form on every submit, with its GoodCode overwritten from form first.
        /// </summary>
        private GoodsBaseinfoYibaoDto MedicalInsurance = new();
        /// <summary>追溯码列表</summary>
        private List<GoodsDICodeMappingItemDto> DICodeItems = new();

        /// <summary>
        /// Edit mode depends only on whether the route supplied an Id, not on whether a record was
        /// found.
        /// </summary>
        private bool IsEdit => Id.HasValue;

        /// <summary>
        /// Combines the action word with the type's display name. For example, a new record whose
        /// type has a non-empty Chinese name gets "新增" plus that name, and an empty name falls back
        /// to "新增商品".
        /// </summary>
        private string TitleText
        {
            get
            {
                var action = IsEdit ? "编辑" : "新增";
                var typeName = GoodsTypeExtensions.ToChineseName(form.GoodType);
                if (!string.IsNullOrEmpty(typeName))
                {
                    return action + typeName;
                }
                return action + "商品";
            }
        }

        /// <summary>
        /// Any status outside the four listed values shows the fallback text.
        /// </summary>
        private string StatusText
            => form.State switch
{
    GoodsStatus.Disabled => "不再使用",
    GoodsStatus.New => "新商品",
    GoodsStatus.Active => "使用中",
    GoodsStatus.Banned => "禁止使用",
    _ => "未知状态"
};

        /// <summary>
        /// Covers the same cases as StatusText, so each status label has a matching tag style and
        /// unknown statuses use the default style.
        /// </summary>
        private string StatusTagClass
            => form.State switch
            {
                GoodsStatus.Disabled => "goodedit-summary-tag-default",
                GoodsStatus.New => "goodedit-summary-tag-primary",
                GoodsStatus.Active => "goodedit-summary-tag-success",
                GoodsStatus.Banned => "goodedit-summary-tag-danger",
                _ => "goodedit-summary-tag-default"
            };

        private void OnExpandHeaderClick()
            => IsHeaderEditMode = true;

        private void OnCollapseHeaderClick()
            => IsHeaderEditMode = false;

        #endregion

        #region 生命周期

        /// <summary>
        /// Edit mode loads the record and may redirect by type. Create mode fills in defaults and
        /// tries to generate a code.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            Loading = true;
            IsHeaderEditMode = !IsEdit;
            try
            {
                if (IsEdit)
                {
                    // Id is always set whenever IsEdit is true, so this check never skips the
                    // load.
                    if (Id != null)
                    {
                        await LoadDetail();

                        // Records whose type this page does not handle are sent to their own
                        // editor. Returning skips nothing here except the finally block, which
                        // still clears Loading.
                        if (!AllowedTypes.Contains(form.GoodType))
                        {
                            // Replacing the history entry means the back button does not return to
                            // this page, which would only redirect again.
                            var route = Services.GoodsRouteHelper.RouteOf(form.GoodType, form.Id);
                            Navigation.NavigateTo(route, replace: true);
                            return;
                        }
                    }
                }
                else
                {
                    // Defaults for a new record: status New and a shelf life of 36 with unit "月",
                    // with dates recorded to the day.
                    form = ModelCreator.Create<GoodsBaseinfoDto>();
                    form.GoodType = ResolveInitialType();
                    form.State = GoodsStatus.New;
                    form.UsefulTimeLen = 36;
                    form.UsefulTimeUnit = "月";
                    form.UsefulAndMftTimeAccuracy = "天";
                    try
                    {
                        var codeParam = ModelCreator.Create<CreateGoodCodeParam>();
                        // Code generation runs off the render thread. A failure is reported but
                        // does not block creation, and the user can type a code, which
                        // OnSubmitClick then validates.
                        form.GoodCode = await Task.Run(() => GoodsBaseinfoDal.CreateGoodCode(codeParam));
                    }
                    catch (Exception ex)
                    {
                        await Message.Error($"自动生成商品编码失败，请手动填写或重试: {ex.Message}");
                    }
                    // A new record gets an empty insurance DTO, whose GoodCode is set from form at
                    // save time.
                    MedicalInsurance = ModelCreator.Create<Models.Dtos.GoodsBaseinfoYibaoDto>();
                }
            }
            finally
            {
                Loading = false;
            }
        }

        /// <summary>
        /// Acts only on the first render after a create-save redirect. It clears the flag, shows
        /// the message, then replaces the URL with one that has no query, so a refresh does not
        /// show the message again.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender && SavedFlag == "1" && Id != null)
            {
                SavedFlag = null;
                await Message.Success("添加成功");
                Navigation.NavigateTo($"/management/goods/edit/{Id.Value}", replace: true);
            }
        }

        /// <summary>
        /// A query value that is not a defined GoodsType, or that is defined but not in
        /// AllowedTypes, falls back to XiYao. A missing query value also falls back to XiYao.
        /// </summary>
        private GoodsType ResolveInitialType()
        {
            if (PresetType.HasValue && Enum.IsDefined(typeof(GoodsType), PresetType.Value))
            {
                var t = (GoodsType)PresetType.Value;
                if (AllowedTypes.Contains(t)) return t;
            }
            return GoodsType.XiYao;
        }

        /// <summary>
        /// Requires Id to be set. Used by initial load and by the in-place save path, and it
        /// replaces form, DICodeItems and MedicalInsurance each time.
        /// </summary>
        private async Task LoadDetail()
        {
            try
            {
                var entity = await Task.Run(() => GoodsBaseinfoDal.GetGoodsBaseinfoById(Id!.Value));
                // A missing record sends the user back to the list. form keeps its previous value,
                // which OnInitializedAsync then checks against AllowedTypes.
                if (entity is null)
                {
                    await Message.Error("未找到对应商品，已返回列表");
                    Navigation.NavigateTo("/management/goods", replace: true);
                    return;
                }

                // Mapster copies the entity's matching properties into a new DTO.
                form = entity.Adapt<GoodsBaseinfoDto>();
                DICodeItems = await Task.Run(() => GoodsBaseinfoBll.GetDICodeMappings(CurrentUser.TenantId, form.Id));
                // The Yibao lookup uses the GoodCode just loaded, so it must run after form is
                // assigned.
                var yb = await Task.Run(() => YibaoDal.GetByGoodCode(form.GoodCode));
                if (yb != null)
                {
                    MedicalInsurance = yb.Adapt<Models.Dtos.GoodsBaseinfoYibaoDto>();
                }
                else
                {
                    // With no Yibao row, the DTO is seeded from the insurance columns on the goods
                    // record itself. The panel then shows those values, and the next save writes
                    // them as a Yibao row.
                    MedicalInsurance = ModelCreator.Create<Models.Dtos.GoodsBaseinfoYibaoDto>();
                    MedicalInsurance.GoodCode = form.GoodCode;
                    MedicalInsurance.MedicalInsuranceCode = form.MedicalInsuranceCode;
                    MedicalInsurance.ProjectCode = form.ProjectCode;
                    MedicalInsurance.MedicalInsuranceName = form.MedicalInsuranceName;
                    MedicalInsurance.MedicalInsuranceFactory = form.MedicalInsuranceFactory;
                    MedicalInsurance.MedicalInsurancePrescriptionCategory = form.MedicalInsurancePrescriptionCategory;
                    MedicalInsurance.MedicalInsuranceDrugCategory = form.MedicalInsuranceDrugCategory;
                    MedicalInsurance.IsMedicalInsuranceMapped = form.IsMedicalInsuranceMapped;
                    MedicalInsurance.IsFourCategoryDrug = form.IsFourCategoryDrug;
                    MedicalInsurance.IsRestrictedDrug = form.IsRestrictedDrug;
                }
            }
            catch (Exception ex)
            {
                // A failure at any step, whether base record, DI codes or Yibao, leaves the page
                // for the list.
                await Message.Error($"加载商品详情失败，已返回列表: {ex.Message}");
                Navigation.NavigateTo("/management/goods", replace: true);
            }
        }

        /// <summary>
        /// Turning splitting off resets unit, rate and both split prices to empty or zero. Turning
        /// it on keeps whatever values are present.
        /// </summary>
        private void OnIsAllowChaiLingChanged(bool value)
        {
            form.IsAllowChaiLing = value;
            if (!value)
            {
                form.ChaiLingUnit = string.Empty;
                form.ChaiLingRate = 0;
                form.ChaiLingSalePrice = 0;
                form.LastChaiLingBuyinPrice = 0;
            }
        }

        private void OnGoodNameBlur()
        {
            // Recomputed on every blur of the name, so a manually typed DoCode is overwritten
            // whenever the name field loses focus.
            form.DoCode = PinyinHelper.GetFirstLetters(form.GoodName ?? string.Empty);
        }

        /// <summary>
        /// 批准文号失焦时按文号前缀推断商品类型：
        /// 「H」→ 西药，「Z」→ 中成药；文号无法识别时不改动类型。
        /// </summary>
        private void OnAprvnoBlur() => InferGoodTypeFromAprvno();

        /// <summary>
        /// Looks anywhere in the number for an optional "准字" marker, then H or Z (either case),
        /// then 6 to 8 digits. For example, "h12345678" yields H and sets XiYao. A number with no
        /// such match leaves the type unchanged.
        /// </summary>
        private void InferGoodTypeFromAprvno()
        {
            if (string.IsNullOrWhiteSpace(form.Aprvno)) return;
            // Without anchors, "Z123456789" still matches on its first eight digits and gives Z.
            var m = Regex.Match(form.Aprvno, @"(?:准字\s*)?([HZ])\d{6,8}", RegexOptions.IgnoreCase);
            if (!m.Success) return;
            var prefix = m.Groups[1].Value.ToUpperInvariant();
            if (prefix == "H" && AllowedTypes.Contains(GoodsType.XiYao)) { form.GoodType = GoodsType.XiYao; return; }
            if (prefix == "Z" && AllowedTypes.Contains(GoodsType.ZhongChengYao)) { form.GoodType = GoodsType.ZhongChengYao; return; }
        }

        #endregion

        #region 按钮事件
        /// <summary>
        /// Checks run in a fixed order and each stops at its first failure: DoCode fill-in, code
        /// present, digits only, at most 8 characters, uniqueness on create, name, type-specific
        /// fields, then price confirmation.
        /// </summary>
        private async Task OnSubmitClick()
        {
            // Only fills a blank DoCode. An existing value is kept, unlike OnGoodNameBlur, which
            // always overwrites it.
            if (!string.IsNullOrWhiteSpace(form.GoodName) && string.IsNullOrWhiteSpace(form.DoCode))
            {
                form.DoCode = PinyinHelper.GetFirstLetters(form.GoodName);
            }

            if (string.IsNullOrWhiteSpace(form.GoodCode))
            {
                await Message.Warning("请输入商品编码");
                return;
            }

            // Every character must pass char.IsDigit. For example, "A123" is rejected before the
            // length check.
            if (!form.GoodCode.All(char.IsDigit))
            {
                await Message.Warning("商品编码只允许输入数字");
                return;
            }

            // Length is checked after the digit check, so "123456789" reaches this step and is
            // rejected as too long.
            if (form.GoodCode.Length > 8)
            {
                await Message.Warning("商品编码最多 8 位");
                return;
            }

            // Uniqueness is checked only on create. In edit mode a changed code is saved without
            // this check.
            if (!IsEdit)
            {
                var exists = await Task.Run(() => GoodsBaseinfoDal.IsGoodCodeExists(form.GoodCode));
                if (exists)
                {
                    await Message.Warning($"商品编码【{form.GoodCode}】已存在，请更换商品编码");
                    return;
                }
            }

            if (string.IsNullOrWhiteSpace(form.GoodName))
            {
                await Message.Warning("请输入商品名称");
                return;
            }

            // The four drug types require number, factory, spec, dosage form and unit. Every other
            // type requires only the unit.
            if (form.GoodType is GoodsType.XiYao or GoodsType.ZhongChengYao or GoodsType.ZhongYaoYinPian or GoodsType.ZhongCaoYao)
            {
                if (string.IsNullOrWhiteSpace(form.Aprvno)) { await Message.Warning("药品建档必须填写批准文号"); return; }
                if (string.IsNullOrWhiteSpace(form.Factory)) { await Message.Warning("药品建档必须填写生产厂家"); return; }
                if (string.IsNullOrWhiteSpace(form.Spec)) { await Message.Warning("药品建档必须填写规格"); return; }
                if (string.IsNullOrWhiteSpace(form.Dosform)) { await Message.Warning("药品建档必须填写剂型"); return; }
                if (string.IsNullOrWhiteSpace(form.Unit)) { await Message.Warning("药品建档必须选择主单位"); return; }
            }
            else if (string.IsNullOrWhiteSpace(form.Unit))
            {
                await Message.Warning("请选择主单位");
                return;
            }

            // 价格提醒（开启时校验零售价是否在设置的价格区间内）
            var warnings = GetPriceWarnViolations();
            // Violations are joined into one confirmation. Cancelling ends the submit before
            // Saving is set.
            if (warnings.Count > 0)
            {
                var go = await Message.ConfirmAsync(
                    string.Join("；", warnings) + "，是否继续保存？",
                    "价格提醒", "确定", "取消", "primary");
                if (!go) return;
            }

            Saving = true;
            try
            {
                // Captures the mode before any writes. The branch at the end depends on how the
                // page was opened and whether the header was expanded.
                bool wasEdit = IsEdit;
                bool wasInHeaderEditMode = IsHeaderEditMode;
                Guid savedGoodsId;
                if (IsEdit && Id != null)
                {
                    await Task.Run(() => GoodsBaseinfoDal.UpdateGoodsBaseinfoEntity(form.Adapt<GoodsBaseinfoEntity>()));
                    var miEntity = MedicalInsurance.Adapt<GoodsBaseinfoYibaoEntity>();
                    // Forces the Yibao row onto the current code, so an edited GoodCode carries
                    // its insurance data along.
                    miEntity.GoodCode = form.GoodCode;
                    await Task.Run(() => YibaoDal.Save(miEntity));
                    savedGoodsId = form.Id;
                    await Message.Success("更新成功");
                }
                else
                {
                    var entity = form.Adapt<GoodsBaseinfoEntity>();
                    // The Id used for DI codes is read from the entity after the create call, not
                    // from form.
                    await Task.Run(() => GoodsBaseinfoDal.CreateGoodsBaseinfoEntity(entity));
                    var miEntity = MedicalInsurance.Adapt<GoodsBaseinfoYibaoEntity>();
                    miEntity.GoodCode = entity.GoodCode;
                    await Task.Run(() => YibaoDal.Save(miEntity));
                    savedGoodsId = entity.Id;
                }

                // Runs only after both record writes succeed. A failure here is reported by the
                // catch below, and the earlier writes remain.
                await Task.Run(() => GoodsBaseinfoBll.UpsertGoodsDICodes(CurrentUser.TenantId, savedGoodsId, DICodeItems, true));

                // Edit with header expanded reloads in place and collapses the header. Edit with
                // header collapsed returns to the list. Create forces a full load of the new edit
                // URL with saved=1 for OnAfterRenderAsync.
                if (wasEdit && wasInHeaderEditMode)
                {
                    // 就地保存
                    await LoadDetail();
                    IsHeaderEditMode = false;
                }
                else if (wasEdit)
                {
                    Navigation.NavigateTo("/management/goods", replace: false);
                }
                else
                {
                    Navigation.NavigateTo($"/management/goods/edit/{savedGoodsId}?saved=1", forceLoad: true);
                }
            }
            catch (Exception ex)
            {
                await Message.Error($"保存失败: {ex.Message}");
            }
            finally
            {
                Saving = false;
            }
        }

        /// <summary>读取系统设置中的 IsPriceWarn（安全读取，未开启或缺失时返回 false）。</summary>
        private bool GetIsPriceWarn()
        {
            // The null-conditional chain plus catch means a missing context or missing settings
            // reads as "warning off".
            try { return SystemContext?.Settings?.IsPriceWarn == true; }
            catch { return false; }
        }

        /// <summary>读取系统设置中的 MinPrice（缺失时返回 0）。</summary>
        private decimal GetMinPrice()
        {
            // A missing minimum reads as 0, which GetPriceWarnViolations treats as no lower bound.
            try { return SystemContext?.Settings?.MinPrice ?? 0; }
            catch { return 0; }
        }

        /// <summary>读取系统设置中的 MaxPrice（缺失时返回 0）。</summary>
        private decimal GetMaxPrice()
        {
            try { return SystemContext?.Settings?.MaxPrice ?? 0; }
            catch { return 0; }
        }

        /// <summary>根据存储的上下限构造提示消息片段。</summary>
        private List<string> GetPriceWarnViolations()
        {
            // A bound of 0 or less means unbounded. For example, min 5, max 0 and sale price 3
            // gives the range "[5~不限]" and one violation for the sale price.
            var list = new List<string>();
            if (!GetIsPriceWarn()) return list;
            var min = GetMinPrice();
            var max = GetMaxPrice();
            // With both bounds off, no price can be out of range, so the range text is never
            // built.
            if (min <= 0 && max <= 0) return list;

            bool IsOut(decimal price) =>
                (min > 0 && price < min) || (max > 0 && price > max);

            var range = $"[{(min > 0 ? min.ToString("0.##") : "不限")}~{(max > 0 ? max.ToString("0.##") : "不限")}]";
            if (IsOut(form.SalePrice))
                list.Add($"零售价 ¥{form.SalePrice:0.##} 超出合理区间 {range}");
            // The split price is checked only when splitting is allowed and the price is above
            // zero, so a cleared split price never triggers a warning.
            if (form.IsAllowChaiLing && form.ChaiLingSalePrice > 0 && IsOut(form.ChaiLingSalePrice))
                list.Add($"拆零零售价 ¥{form.ChaiLingSalePrice:0.##} 超出合理区间 {range}");
            return list;
        }

        /// <summary>
        /// 同步药品信息。打开 DrugUnifiedLookupDrawer（抽屉，包含药监 + 医保）。
        /// </summary>
        private async Task OnSyncDrugInfoClick()
        {
            // A GoodCode is required because the selection callback saves the Yaojian record under
            // it.
            if (string.IsNullOrWhiteSpace(form.GoodCode))
            {
                await Message.Warning("请先保存商品或输入商品编码后再同步");
                return;
            }

            // Search text priority is trimmed Aprvno, then ProductName, then GoodName. Because ??
            // skips only null, an empty ProductName is used as "" instead of falling through to
            // GoodName.
            var approvalNo = !string.IsNullOrWhiteSpace(form.Aprvno) ? form.Aprvno.Trim() : (form.ProductName ?? form.GoodName ?? string.Empty).Trim();

            if (UcDrugLookupDrawer != null)
            {
                // The type is passed as its enum member name, not its numeric value.
                await UcDrugLookupDrawer.OpenAsync(approvalNo, form.GoodType.ToString());
            }
        }

        /// <summary>
        /// 统一字段差异构造器：所有 form:* 字段，加上 MedicalInsuranceResult 命中时的 mi:* 字段。
        /// </summary>
        private List<SyncFieldDiffPanel.DiffRow> BuildDrugDiffRows(DrugLookupSelection row)
        {
            // Always builds seven base rows, plus eleven more when Medical data is present. Each
            // Key matches a string that OnUnifiedDrugSelected tests, and the prefix names the
            // target: form: writes to form and mi: writes to MedicalInsurance.
            var mi = row.Medical;
            return new List<SyncFieldDiffPanel.DiffRow>
            {
                new() { Key = "form:ProductName", Label = "通用名", LocalValue = form.ProductName ?? "", RemoteValue = row.ProductName },
                new() { Key = "form:Aprvno", Label = "批准文号", LocalValue = form.Aprvno ?? "", RemoteValue = row.Aprvno },
                new() { Key = "form:Factory", Label = "生产厂家", LocalValue = form.Factory ?? "", RemoteValue = row.Factory },
                new() { Key = "form:Holder", Label = "上市许可持有人", LocalValue = form.Holder ?? "", RemoteValue = row.Holder },
                new() { Key = "form:Dosform", Label = "剂型", LocalValue = form.Dosform ?? "", RemoteValue = row.Dosform },
                new() { Key = "form:Spec", Label = "规格", LocalValue = form.Spec ?? "", RemoteValue = row.Spec },
                new() { Key = "form:GbCode", Label = "本位码", LocalValue = form.GbCode ?? "", RemoteValue = row.GbCode },
            }.Concat(mi == null ? new List<SyncFieldDiffPanel.DiffRow>() : new List<SyncFieldDiffPanel.DiffRow>
            {
                new() { Key = "form:Unit", Label = "包装单位", LocalValue = form.Unit ?? "", RemoteValue = mi.Unit ?? "" },
                new() { Key = "form:MinPrepUnit", Label = "最小制剂单位", LocalValue = form.MinPrepUnit ?? "", RemoteValue = mi.MinPrepUnit ?? "" },
                new() { Key = "form:PackageQty", Label = "包装数量", LocalValue = form.PackageQty.ToString(), RemoteValue = mi.PackageQty.ToString() },
                new() { Key = "form:PackageSpec", Label = "包装规格", LocalValue = form.PackageSpec ?? "", RemoteValue = mi.PackageSpec ?? ""},
                new() { Key = "form:EachDos", Label = "用法用量", LocalValue = form.EachDos ?? "", RemoteValue = mi.EachDos ?? ""},
                new() { Key = "form:EfccAtd", Label = "适应症", LocalValue = form.EfccAtd ?? "", RemoteValue = mi.EfccAtd ?? ""},
                new() { Key = "mi:MedicalInsuranceCode", Label = "医保代码", LocalValue = MedicalInsurance.MedicalInsuranceCode ?? "", RemoteValue = mi.MedicalInsuranceCode ?? "" },
                new() { Key = "mi:MedicalInsuranceName", Label = "医保品名", LocalValue = MedicalInsurance.MedicalInsuranceName ?? "", RemoteValue = mi.MedicalInsuranceName ?? "" },
                new() { Key = "mi:MedicalInsuranceFactory", Label = "医保生产厂家", LocalValue = MedicalInsurance.MedicalInsuranceFactory ?? "", RemoteValue = mi.MedicalInsuranceFactory ?? "" },
                new() { Key = "mi:DrugCategory", Label = "医保甲乙类", LocalValue = MedicalInsurance.MedicalInsuranceDrugCategory ?? "", RemoteValue = mi.MedicalInsuranceDrugCategory ?? "" },
                new() { Key = "mi:PrescriptionCategory", Label = "处方用药分类", LocalValue = MedicalInsurance.MedicalInsurancePrescriptionCategory ?? "", RemoteValue = mi.MedicalInsurancePrescriptionCategory ?? "" },
            }).ToList();
        }

        /// <summary>
        /// 药品统一查询抽屉确认回调：按用户勾选的字段回填药监与医保信息，并保存药监记录。
        /// </summary>
        private async Task OnUnifiedDrugSelected(DrugLookupSelection row)
        {
            // A null selection, or one with no picked fields, returns without changing the form or
            // saving anything.
            if (row == null) return;
            var yaojian = row.Yaojian;
            var mi = row.Medical;
            var picked = row.PickedFields;
            if (picked == null || picked.Count == 0) return;

            SyncingDrugInfo = true;
            try
            {
                if (picked.Contains("form:ProductName"))
                {
                    form.ProductName = row.ProductName;
                    // On create, ProductName always becomes the name and DoCode is rebuilt. On
                    // edit, this happens only if the name is still blank.
                    if (!IsEdit || string.IsNullOrWhiteSpace(form.GoodName))
                    {
                        if (!string.IsNullOrWhiteSpace(form.ProductName))
                        {
                            form.GoodName = form.ProductName;
                            form.DoCode = PinyinHelper.GetFirstLetters(form.GoodName);
                        }
                    }
                }
                if (picked.Contains("form:Aprvno"))
                {
                    form.Aprvno = row.Aprvno;
                    // 根据批准文号推断商品类型
                    InferGoodTypeFromAprvno();
                }
                if (picked.Contains("form:Factory")) form.Factory = row.Factory;
                if (picked.Contains("form:Holder")) form.Holder = row.Holder;
                if (picked.Contains("form:Dosform")) form.Dosform = row.Dosform;
                if (picked.Contains("form:Spec")) form.Spec = row.Spec;
                if (picked.Contains("form:GbCode")) form.GbCode = row.GbCode;

                // Medical-only keys are ignored when Medical is null, even if they are in the
                // picked set.
                if (mi != null)
                {
                    if (picked.Contains("form:Unit")) form.Unit = mi.Unit ?? string.Empty;
                    if (picked.Contains("form:MinPrepUnit")) form.MinPrepUnit = mi.MinPrepUnit ?? string.Empty;
                    // A negative quantity from the lookup is not copied. Zero is copied.
                    if (picked.Contains("form:PackageQty") && mi.PackageQty >= 0) form.PackageQty = mi.PackageQty;
                    if (picked.Contains("form:PackageSpec")) form.PackageSpec = mi.PackageSpec ?? string.Empty;
                    if (picked.Contains("form:EachDos")) form.EachDos = mi.EachDos ?? string.Empty;
                    if (picked.Contains("form:EfccAtd")) form.EfccAtd = mi.EfccAtd ?? string.Empty;
                    if (picked.Contains("mi:MedicalInsuranceCode")) MedicalInsurance.MedicalInsuranceCode = mi.MedicalInsuranceCode ?? string.Empty;
                    if (picked.Contains("mi:MedicalInsuranceName")) MedicalInsurance.MedicalInsuranceName = mi.MedicalInsuranceName ?? string.Empty;
                    if (picked.Contains("mi:MedicalInsuranceFactory")) MedicalInsurance.MedicalInsuranceFactory = mi.MedicalInsuranceFactory ?? string.Empty;
                    if (picked.Contains("mi:DrugCategory")) MedicalInsurance.MedicalInsuranceDrugCategory = mi.MedicalInsuranceDrugCategory ?? string.Empty;
                    if (picked.Contains("mi:PrescriptionCategory")) MedicalInsurance.MedicalInsurancePrescriptionCategory = mi.MedicalInsurancePrescriptionCategory ?? string.Empty;
                }

                // Only the Yaojian record is saved here, under the current GoodCode. Field changes
                // on form and MedicalInsurance stay unsaved until OnSubmitClick.
                await Task.Run(() => YaojianSyncService.SaveYaojianRecord(form.GoodCode, yaojian));
                // Forces a re-render so the filled fields appear before the success message is
                // awaited.
                StateHasChanged();
                // The count is the size of the picked set, which can include medical keys that
                // were skipped.
                await Message.Success($"药品信息已同步（{(row.HasMedical ? "药监 + 医保" : "仅药监")}，已更新 {picked.Count} 个字段）");
            }
            catch (Exception ex)
            {
                await Message.Error($"同步失败: {ex.Message}");
            }
            finally
            {
                SyncingDrugInfo = false;
            }
        }

        /// <summary>
        /// 同步图片。按批准文号匹配并同步商品图片，结果以提示消息反馈。
        /// </summary>
        private async Task OnSyncImageClick()
        {
            // Matching is done by approval number, and the GoodCode determines which goods the
            // images attach to, so both are required before calling the service.
            if (string.IsNullOrWhiteSpace(form.Aprvno))
            {
                await Message.Warning("请先填写批准文号，再同步图片");
                return;
            }

            if (string.IsNullOrWhiteSpace(form.GoodCode))
            {
                await Message.Warning("请先保存商品或输入商品编码后再同步图片");
                return;
            }

            SyncingImage = true;
            try
            {
                var result = await ImageSyncService.SyncImagesByApprovalAsync(form.GoodCode, form.Aprvno);

                // An unmatched result is not an exception. It is shown as a warning using the
                // service's own message.
                if (!result.Matched)
                {
                    await Message.Warning(result.Message);
                    return;
                }

                await Message.Success(result.Message);
            }
            catch (Exception ex)
            {
                await Message.Error($"同步图片失败: {ex.Message}");
            }
            finally
            {
                SyncingImage = false;
            }
        }

        #endregion

        #region 基础事件

        /// <summary>
        /// 返回商品列表。
        /// </summary>
        private void OnBackClick()
        {
            Navigation.NavigateTo("/management/goods", replace: false);
        }

        #endregion

        #region 标签页切换

        /// <summary>
        /// The price tab is active on first render. PillTabCls adds the active class only for the
        /// tab whose key equals ActiveTab.
        /// </summary>
        private string ActiveTab = "price";

        private string PillTabCls(string tab)
            => ActiveTab == tab ? "sp-tab-btn active" : "sp-tab-btn";

        #endregion

        #region 货位回调

        /// <summary>
        /// A selection fills the shelf and warehouse Id and name, with the shelf Id stored as a
        /// string. A null selection clears all four fields together.
        /// </summary>
        private void OnDefaultShelfSelected(WarehouseShelfDto shelf)
        {
            if (shelf != null)
            {
                form.DefaultShelfId = shelf.Id.ToString();
                form.DefaultShelfName = shelf.ShelfName;
                form.DefaultWarehouseId = shelf.WarehouseId;
                form.DefaultWarehouseName = shelf.WarehouseName;
            }
            else
            {
                form.DefaultShelfId = null;
                form.DefaultShelfName = null;
                form.DefaultWarehouseId = null;
                form.DefaultWarehouseName = null;
            }
        }

        #endregion
    }
}
