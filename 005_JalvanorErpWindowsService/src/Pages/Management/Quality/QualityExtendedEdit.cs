/*
 * Prepares the model behind a quality form that serves thirteen record kinds, chosen by the
 * editType string. In edit mode it loads the stored record through that kind's data-access object
 * on a thread-pool task and maps it to the form's DTO with Mapster's Adapt. For some kinds it also
 * looks up extra display values: device dates and snapshot fallbacks, or a goods name from the
 * record's GoodCode. Otherwise it builds a blank DTO stamped with the current user's tenant and
 * the current time. Only the field for the chosen kind is assigned, and an unmatched editType
 * leaves every field untouched. Any failure is reported through Message.Error instead of being
 * rethrown.
 */
using System;
using System.Threading.Tasks;
using AntDesign;
using Mapster;
using Microsoft.AspNetCore.Components;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Models.Entites.Base;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Quality
{
    /// <summary>
    /// 通用质量表单编辑（多类型共享）
    /// </summary>
    public partial class QualityExtendedEdit : ComponentBase
    {
        /// <summary>
        /// Runs once when the component starts, before the form renders with the prepared entity.
        /// Edit mode needs both isEdit and an Id that parses as a Guid. If isEdit is set but Id is
        /// malformed, control falls through to the create branch, and the form opens as a new
        /// record.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                if (isEdit && Guid.TryParse(Id, out var id))
                {
                    switch (editType)
                    {
                        case "drug-maintenance":
                            // Each lookup wraps the synchronous GetById in Task.Run so the wait
                            // happens off the rendering thread. Awaiting WhenAll over a single
                            // task just awaits that task, so Result is already available
                            // afterwards and does not block. If the lookup throws, the await
                            // rethrows it into the catch below.
                            var mtTask = Task.Run(() => _mainDal.GetById(id));
                            await Task.WhenAll(mtTask);
                            var mtBiz = mtTask.Result;
                            // A missing record yields an empty DTO rather than null, so the form
                            // can still bind. Unlike the create branch, it gets no tenant or
                            // default date.
                            mtEntity = mtBiz != null ? mtBiz.Adapt<GspMtmainDto>() : new GspMtmainDto();
                            break;
                        case "device-maintenance":
                            var dmTask = Task.Run(() => _maintDal.GetById(id));
                            await Task.WhenAll(dmTask);
                            var dmBiz = dmTask.Result;
                            deviceMaintEntity = dmBiz != null ? dmBiz.Adapt<GspDeviceMaintenanceDto>() : new GspDeviceMaintenanceDto();
                            
                            // The device reference is stored as a string, so the second lookup
                            // happens only when it is non-empty and parses as a Guid. Otherwise
                            // the dates and snapshots stay as loaded.
                            if (!string.IsNullOrEmpty(deviceMaintEntity.DeviceId) && Guid.TryParse(deviceMaintEntity.DeviceId, out var dvId))
                            {
                                var deviceTask = Task.Run(() => _deviceDal.GetById(dvId));
                                await Task.WhenAll(deviceTask);
                                var device = deviceTask.Result;
                                if (device != null)
                                {
                                    // The device's factory and purchase dates go into separate
                                    // view fields for display and are not copied onto the
                                    // maintenance DTO.
                                    vMaintFactoryDate = device.FactoryDate;
                                    vMaintPurchaseDate = device.PurchaseDate;
                                    // 如果维修记录字段为空，则回填设备信息
                                    if (string.IsNullOrEmpty(deviceMaintEntity.DeviceNameSnapshot)) deviceMaintEntity.DeviceNameSnapshot = device.DeviceName ?? string.Empty;
                                    // As with the name, only empty snapshot fields are filled. A
                                    // serial number or model already saved on the record is kept
                                    // even if the device now differs.
                                    if (string.IsNullOrEmpty(deviceMaintEntity.DeviceSNSnapshot)) deviceMaintEntity.DeviceSNSnapshot = device.DeviceSN ?? string.Empty;
                                    if (string.IsNullOrEmpty(deviceMaintEntity.DeviceModelSnapshot)) deviceMaintEntity.DeviceModelSnapshot = device.DeviceModel ?? string.Empty;
                                }
                            }
                            break;
                        case "cleaning-qingdou":
                            var crTask = Task.Run(() => _clearRDal.GetById(id));
                            await Task.WhenAll(crTask);
                            var crBiz = crTask.Result;
                            clearingEntity = crBiz != null ? crBiz.Adapt<GspClearingReviewDto>() : new GspClearingReviewDto();
                            break;
                        case "cleaning-zhuangdou":
                            var lrTask = Task.Run(() => _loadRDal.GetById(id));
                            await Task.WhenAll(lrTask);
                            var lrBiz = lrTask.Result;
                            loadingEntity = lrBiz != null ? lrBiz.Adapt<GspLoadingReviewDto>() : new GspLoadingReviewDto();
                            break;
                        case "sanitation":
                            var clnTask = Task.Run(() => _cleanDal.GetById(id));
                            await Task.WhenAll(clnTask);
                            var clnBiz = clnTask.Result;
                            cleaningEntity = clnBiz != null ? clnBiz.Adapt<GspCleaningInspectionDto>() : new GspCleaningInspectionDto();
                            break;
                        case "temp-humidity":
                            var tempTask = Task.Run(() => _tempDal.GetById(id));
                            await Task.WhenAll(tempTask);
                            var tempBiz = tempTask.Result;
                            tempEntity = tempBiz != null ? tempBiz.Adapt<GspTemperatureDto>() : new GspTemperatureDto();
                            break;
                        case "staff-training":
                            var trnTask = Task.Run(() => _trainDal.GetById(id));
                            await Task.WhenAll(trnTask);
                            var trnBiz = trnTask.Result;
                            trainingRecordEntity = trnBiz != null ? trnBiz.Adapt<GspTrainingRecordDto>() : new GspTrainingRecordDto();
                            break;
                        case "staff-exam":
                            // Staff exams take a different path. The id travels as text in the
                            // Keyword of a BaseGetParam, and the view query returns the DTO
                            // directly, so no Adapt step is needed.
                            var getParam = ModelCreator.Create<BaseGetParam>();
                            getParam.Keyword = id.ToString();
                            var examTask = Task.Run(() => _staffViewDal.GetByStaffBodyCheckById(getParam));
                            await Task.WhenAll(examTask);
                            // A null result is replaced by an empty DTO so the form always has a
                            // model.
                            bodycheckEntity = examTask.Result ?? new GspBodycheckDto();
                            break;
                        case "receiving-record":
                            var recvTask = Task.Run(() => _receivingDal.GetById(id));
                            await Task.WhenAll(recvTask);
                            var recvBiz = recvTask.Result;
                            receivingEntity = recvBiz != null ? recvBiz.Adapt<GspReceivingInspectionDto>() : new GspReceivingInspectionDto();
                            break;
                        case "defective-drug":
                            // Defective-drug records use the same DTO type as receiving records
                            // but are read through a separate data-access object.
                            var defTask = Task.Run(() => _lemivirDal.GetById(id));
                            await Task.WhenAll(defTask);
                            var defBiz = defTask.Result;
                            defectiveEntity = defBiz != null ? defBiz.Adapt<GspReceivingInspectionDto>() : new GspReceivingInspectionDto();
                            break;
                        case "after-sales":
                            var asTask = Task.Run(() => _afterViewServiceDal.GetById(id));
                            await Task.WhenAll(asTask);
                            var asBiz = asTask.Result;
                            afterServiceEntity = asBiz != null ? asBiz.Adapt<GspAfterserviceDto>() : new GspAfterserviceDto();
                            // The goods name is resolved after mapping from the DTO's GoodCode.
                            // When the record was missing, the code comes from the empty DTO
                            // created above. The name is kept in a view field, not on the DTO.
                            var asNameTask = Task.Run(() => QualityViewDal.GetGoodsNameByCode(afterServiceEntity.GoodCode));
                            await Task.WhenAll(asNameTask);
                            vAfterSalesGoodsName = asNameTask.Result;
                            break;
                        case "quality-file":
                            var qfTask = Task.Run(() => _qualityFilesDal.GetById(id));
                            await Task.WhenAll(qfTask);
                            var qfBiz = qfTask.Result;
                            qualityFileEntity = qfBiz != null ? qfBiz.Adapt<GspQualityfilesDto>() : new GspQualityfilesDto();
                            // Same pattern as after-sales: map first, then resolve the goods name
                            // from GoodCode into a view-only field.
                            var qfNameTask = Task.Run(() => QualityViewDal.GetGoodsNameByCode(qualityFileEntity.GoodCode));
                            await Task.WhenAll(qfNameTask);
                            vQualityFileGoodsName = qfNameTask.Result;
                            break;
                        case "display-plan":
                            var dpTask = Task.Run(() => _displayRecordDal.GetById(id));
                            await Task.WhenAll(dpTask);
                            var dpBiz = dpTask.Result;
                            displayPlanEntity = dpBiz != null ? dpBiz.Adapt<GspClearupbucketDto>() : new GspClearupbucketDto();
                            // Display plans also show a goods name looked up by the mapped
                            // GoodCode, held outside the DTO.
                            var dpNameTask = Task.Run(() => QualityViewDal.GetGoodsNameByCode(displayPlanEntity.GoodCode));
                            await Task.WhenAll(dpNameTask);
                            vDisplayPlanGoodsName = dpNameTask.Result;
                            break;
                    }
                }
                else
                {
                    // The create branch stamps every new DTO with the signed-in user's tenant.
                    // Each kind's main date field is set from DateTime.Now, which is local machine
                    // time, so the user starts from today's date.
                    var tenantId = CurrentUser.TenantId;
                    switch (editType)
                    {
                        case "drug-maintenance":
                            // Only the tenant and date are preset. All other fields keep the DTO's
                            // own defaults until the user fills them in.
                            mtEntity = new GspMtmainDto { TenantId = tenantId, MTDate = DateTime.Now };
                            break;
                        case "device-maintenance":
                            // New device maintenance starts without a device. Snapshot fields and
                            // the factory and purchase view dates stay unset until a device is
                            // chosen elsewhere.
                            deviceMaintEntity = new GspDeviceMaintenanceDto { TenantId = tenantId, MaintenanceDate = DateTime.Now };
                            break;
                        case "cleaning-qingdou":
                            clearingEntity = new GspClearingReviewDto { TenantId = tenantId, ReviewDate = DateTime.Now };
                            break;
                        case "cleaning-zhuangdou":
                            loadingEntity = new GspLoadingReviewDto { TenantId = tenantId, ReviewDate = DateTime.Now };
                            break;
                        case "sanitation":
                            cleaningEntity = new GspCleaningInspectionDto { TenantId = tenantId, InspectionDate = DateTime.Now };
                            break;
                        case "temp-humidity":
                            tempEntity = new GspTemperatureDto { TenantId = tenantId, RecordDate = DateTime.Now };
                            break;
                        case "staff-training":
                            trainingRecordEntity = new GspTrainingRecordDto { TenantId = tenantId, TrainingDate = DateTime.Now };
                            break;
                        case "staff-exam":
                            // A new staff exam is prepared the same way as the other kinds, even
                            // though its load path above differs.
                            bodycheckEntity = new GspBodycheckDto { TenantId = tenantId, CheckDate = DateTime.Now };
                            break;
                        case "receiving-record":
                            receivingEntity = new GspReceivingInspectionDto { TenantId = tenantId, InspectionDate = DateTime.Now };
                            break;
                        case "defective-drug":
                            // A new defective-drug record is also a receiving-inspection DTO. Its
                            // result is preset to the non-conforming value so that it is recorded
                            // as a failed inspection.
                            defectiveEntity = new GspReceivingInspectionDto { TenantId = tenantId, InspectionDate = DateTime.Now, InspectionResult = "不合格" };
                            break;
                        case "after-sales":
                            afterServiceEntity = new GspAfterserviceDto { TenantId = tenantId, EnterTime = DateTime.Now };
                            break;
                        case "quality-file":
                            qualityFileEntity = new GspQualityfilesDto { TenantId = tenantId, RegisterDate = DateTime.Now };
                            break;
                        case "display-plan":
                            displayPlanEntity = new GspClearupbucketDto { TenantId = tenantId, OrderTime = DateTime.Now };
                            break;
                    }
                }

            }
            catch (Exception ex)
            {
                // Only the exception text is shown. Any field assigned before the failure keeps
                // its value, and the rest stay as they were, so the form may render partly loaded.
                await Message.Error($"加载数据失败: {ex.Message}");
            }
        }
    }
}
