/*
 * Code-behind for a Blazor page that creates or edits a supplier. On initialization, a non-empty
 * Id loads the supplier through the data layer on a worker thread and maps it to the form DTO.
 * Otherwise a new DTO is built with a default status and type, and a supplier code is requested;
 * if that request fails, the error is ignored. Saving checks the required fields in order, fills a
 * blank short code from the name, wraps the form in a save parameter and returns to the list on
 * success.
 */
using Jalvanor.Erp.CommonUtils.Ai;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Mapster;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Supplier;

[Route("/management/supplier/edit")]
[Route("/management/supplier/edit/{Id:guid}")]
public partial class SupplierEdit
{
    [Parameter] public Guid? Id { get; set; }
    [Parameter] public bool ReadOnly { get; set; }

    [Inject] private ModelCreatorService ModelCreator { get; set; } = null!;
    [Inject] private SupplierDal SupplierDal { get; set; } = null!;
    [Inject] private AppMessageService Message { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;

    private bool Loading = true;
    private bool Saving;
    private string ErrorMessage = "";
    private SupplierDto SupplierForm = null!;
    private string ActiveTab = "1";

    /// <summary>
    /// An Id equal to Guid.Empty counts as new, so a route carrying an empty guid opens the create
    /// path rather than a lookup.
    /// </summary>
    private bool IsEdit => Id.HasValue && Id.Value != Guid.Empty;
    /// <summary>
    /// The URI check is a plain substring match over the whole address, not a parsed query
    /// parameter.
    /// </summary>
    private bool IsReadOnly => ReadOnly || Navigation.Uri.Contains("readonly=true");

    protected override async Task OnInitializedAsync()
    {
        Loading = true;
        try
        {
            if (IsEdit)
            {
                // The data call is synchronous, so Task.Run moves it off the render thread; Id has
                // a value here because IsEdit checked it.
                var entity = await Task.Run(() =>  SupplierDal.GetSupplierById(Id!.Value) );
                if (entity != null)
                {
                    SupplierForm = entity.Adapt<SupplierDto>();
                }
                else
                {
                    // SupplierForm stays null in this case, which the first check in OnSaveClick
                    // relies on.
                    ErrorMessage = "未找到供货商信息";
                }
            }
            else
            {
                // 新增模式：创建 DTO 并生成供货商编码
                SupplierForm = ModelCreator.Create<SupplierDto>();
                SupplierForm.DataStatus = SupplierStatus.未审核;
                SupplierForm.SupplierType = "批发商";
         
                // 通过 SupplierDal 生成供货单位编码
                try
                {
                    var codeParam = ModelCreator.Create<CreateSupplierCodeParam>();
                    // If this throws, SupplierCode keeps whatever ModelCreator gave it, and saving
                    // will then stop with a warning if it is blank.
                    var code =await Task.Run( () => SupplierDal.CreateSupplierCode(codeParam));
                    SupplierForm.SupplierCode = code;
                }
                catch
                {
                    // 编码生成失败不阻塞创建
                }
            }
        }
        catch (Exception ex)
        {
            // Failures from the lookup or the mapping land here and leave SupplierForm possibly
            // null.
            ErrorMessage = $"加载数据失败: {ex.Message}";
        }
        finally
        {
            Loading = false;
        }
    }

    private async Task OnSaveClick()
    {
        // Covers an edit whose lookup found nothing or threw.
        if (SupplierForm == null) return;

        if (string.IsNullOrWhiteSpace(SupplierForm.SupplierName))
        {
            await Message.Warning("供货商名称不能为空！");
            return;
        }

        // A blank short code is filled with the name's pinyin initials, as the goods page does; a typed one is kept.
        if (string.IsNullOrWhiteSpace(SupplierForm.SupplierDoCode))
        {
            // This runs after the name check, so the name is never blank here, and before the
            // remaining checks.
            SupplierForm.SupplierDoCode = PinyinHelper.GetFirstLetters(SupplierForm.SupplierName, 16);
        }

        if (string.IsNullOrWhiteSpace(SupplierForm.SupplierCode))
        {
            await Message.Warning("供货商编码不能为空！");
            return;
        }

        if (string.IsNullOrWhiteSpace(SupplierForm.CocialCreditCode))
        {
            await Message.Warning("统一社会信用代码不能为空！");
            return;
        }

        if (string.IsNullOrWhiteSpace(SupplierForm.BusinessLicenseNumber))
        {
            await Message.Warning("经营许可证号不能为空！");
            return;
        }

        if (string.IsNullOrWhiteSpace(SupplierForm.LegalRepresentative))
        {
            await Message.Warning("法人代表不能为空！");
            return;
        }

        // Saving is set only once every check has passed.
        Saving = true;
        try
        {
            var param =ModelCreator.Create<CreateSupplierParam>();
            param.Supplier = SupplierForm;
            await Task.Run(() => SupplierDal.SaveSupplier(param));
            await Message.Success("保存成功");
            // Reached only if SaveSupplier returned without throwing; on an exception the form
            // stays on screen unchanged.
            Navigation.NavigateTo("/management/supplier");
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

    private void OnBackClick()
    {
        Navigation.NavigateTo("/management/supplier");
    }
    /// <summary>
    /// Tab 按钮 CSS 类
    /// </summary>
    private string PillTabCls(string tab)
    {
        // For example, ActiveTab "1" with tab "1" gives "sp-tab-btn active", and tab "2" gives
        // "sp-tab-btn".
        return ActiveTab == tab ? "sp-tab-btn active" : "sp-tab-btn";
    }
}
