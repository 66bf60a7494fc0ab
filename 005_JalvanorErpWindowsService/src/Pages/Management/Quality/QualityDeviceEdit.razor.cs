/*
 * Backs a Blazor page that creates or edits one device record. On init, a route DeviceId that
 * parses as a Guid loads that entity and maps it into the form model; otherwise a fresh model gets
 * a new Id and the current time as its registration date. Saving checks the device name, maps the
 * model back to an entity, passes the edit flag to the data layer, shows the result and returns to
 * the device list.
 */
using global::Jalvanor.Erp.Dals;
using global::Jalvanor.Erp.Models.Dtos;
using global::Jalvanor.Erp.Models.Entites;
using global::Jalvanor.Erp.Windows.Service.Services;
using global::Jalvanor.Erp.Windows.Service.Shared.Components;
using global::Mapster;
using global::Microsoft.AspNetCore.Components;
using global::Microsoft.AspNetCore.Components.Web;
namespace Jalvanor.Erp.Windows.Service.Pages.Management.Quality
{
    [Route("/management/quality/device-register/edit")]
    [Route("/management/quality/device-register/edit/{DeviceId}")]
    public partial class QualityDeviceEdit : ComponentBase
    {
        private GspDeviceDto model = new GspDeviceDto();
        /// <summary>
        /// True while a save is running; the finally block resets it even after the validation
        /// return or an exception.
        /// </summary>
        private bool Saving;

        [Inject]
        private ModelCreatorService? ModelCreator { get; set; }

        [Inject]
        private QualityViewDal? QualityViewDal { get; set; }

        [Inject]
        private AppMessageService? Message { get; set; }

        [Inject]
        private NavigationManager? Navigation { get; set; }

        [Parameter]
        public string? DeviceId { get; set; }

        private bool isEdit => !string.IsNullOrEmpty(DeviceId);

        protected async override Task OnInitializedAsync()
        {
            if (isEdit && Guid.TryParse(DeviceId, out var id))
            {
                try
                {
                    // The synchronous data-layer lookup runs on a thread-pool thread through
                    // Task.Run.
                    var entity = await Task.Run(() => QualityViewDal.GetDeviceById(id));
                    // When no record matches, the model stays the empty instance created at field
                    // initialisation.
                    if (entity != null)
                        model = entity.Adapt<GspDeviceDto>();
                }
                catch (Exception ex)
                {
                    await Message.Error($"加载数据失败: {ex.Message}");
                }
            }
            else
            {
                model = ModelCreator.Create<GspDeviceDto>();
                model.Id = Guid.NewGuid();
                model.RegistrationDate = DateTime.Now;
            }
        }

        private async Task OnSaveClick()
        {
            Saving = true;
            try
            {
                // Whitespace-only names count as empty, and the return skips mapping and saving.
                if (string.IsNullOrWhiteSpace(model.DeviceName))
                {
                    await Message.Warning("设备名称不能为空！");
                    return;
                }

                var entity = model.Adapt<GspDeviceEntity>();
                await Task.Run(() => QualityViewDal.SaveEntity(entity, isEdit));

                await Message.Success("保存成功");
                // Navigation only follows a successful save; on an exception the user stays on the
                // page with the error shown.
                OnBackClick();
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
            Navigation.NavigateTo("/management/quality/device-register");
        }
    }
}
