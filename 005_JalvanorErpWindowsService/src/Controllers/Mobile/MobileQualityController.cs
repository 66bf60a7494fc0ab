/*
 * Serves the warehouse quality endpoints of the mobile app under api/mobile/quality: temperature
 * and humidity logs, device maintenance, quality inspections, clearup and dressup records,
 * first-apv audits, staff bodychecks, training, defective-drug statistics and near-expiry batches.
 * Most actions check route and body values, pass the work to the injected MobileQualityDal, and
 * wrap the result in a MobileApiResult envelope. Every action answers through Ok, so the HTTP
 * status is 200 and the real outcome is the envelope's Code: 200, 400, 404 or 500. The
 * compatibility actions at the end skip the DAL, query the ORM directly, and scope rows by the
 * current user's TenantId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos.Mobile;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Entites;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Jalvanor.Erp.Windows.Service.Controllers.Mobile
{
    /// <summary>
    /// 移动端仓管质量 API。
    /// </summary>
    [ApiController]
    [Route("api/mobile/quality")]
    [Authorize(AuthenticationSchemes = "Bearer")]
    public class MobileQualityController : ControllerBase
    {
        /// <summary>
        /// Only the compatibility actions read this, taking TenantId from it to scope their ORM
        /// queries and to stamp new rows. The DAL-backed actions never consult it.
        /// </summary>
        private readonly ICurrentUser CurrentUser;
        /// <summary>
        /// Every action outside the compatibility region depends on this. The controller passes it
        /// filters, ids and parameter objects, but never a tenant or user value.
        /// </summary>
        private readonly MobileQualityDal QualityDal;

        /// <summary>
        /// 仓管质量域（Bearer JWT + ICurrentUser）
        /// </summary>
        public MobileQualityController(ICurrentUser currentUser, MobileQualityDal qualityDal)
        {
            // Construction fails at once with ArgumentNullException if the container hands in
            // null, so no action needs its own guard against a missing dependency.
            CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
            // The DAL gets the same guard. Both checks run before any request can reach an action.
            QualityDal = qualityDal ?? throw new ArgumentNullException(nameof(qualityDal));
        }

        #region 温湿度记录

        /// <summary>温湿度列表 (移动端扫码录入回显)</summary>
        [HttpGet("temp-humidity/list")]
        public IActionResult GetTempHumidityListV2(
            [FromQuery] DateTime? date = null,
            [FromQuery] int limit = 50)
        {
            // Each action wraps its work like this. Any exception from parsing or the DAL becomes
            // a Code 500 envelope, still sent with HTTP 200, whose message is a fixed prefix plus
            // the exception text.
            try
            {
                // date and limit go to the DAL as they arrive. When the client omits them, date is
                // null and limit is 50, and this controller sets no lower or upper bound on limit.
                var list = QualityDal.GetTempHumidityList(date, limit);
                // Data holds the DAL's list as returned. Client code must read Code, not the HTTP
                // status, to tell this apart from the error envelopes.
                return Ok(new MobileApiResult<List<MobileTempHumidityListItemDto>> { Code = 200, Data = list });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "查询失败: " + ex.Message });
            }
        }

        /// <summary>温湿度详情</summary>
        [HttpGet("temp-humidity/{id}")]
        public IActionResult GetTempHumidityDetail(string id)
        {
            // The Guid check runs inside the try, so only a DAL failure reaches the 500 branch. An
            // invalid id never does.
            try
            {
                // An id that is not a Guid stops here with Code 400, before the DAL is called.
                // Routing prefers literal segments, so "temp-humidity/list" and
                // "temp-humidity/today-summary" go to their own actions and never arrive here as
                // an id.
                if (!Guid.TryParse(id, out var gid))
                    return Ok(new MobileApiResult { Code = 400, Message = "无效的 Id" });

                var detail = QualityDal.GetTempHumidityById(gid);
                // A null from the DAL is the only not-found signal. It becomes Code 404 rather
                // than a Code 200 with empty Data.
                if (detail == null)
                    return Ok(new MobileApiResult { Code = 404, Message = "记录不存在" });

                return Ok(new MobileApiResult<MobileTempHumidityDetailDto> { Code = 200, Data = detail });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "查询失败: " + ex.Message });
            }
        }

        /// <summary>新增温湿度记录</summary>
        [HttpPost("temp-humidity")]
        public IActionResult CreateTempHumidityV2([FromBody] MobileTempHumiditySaveParam param)
        {
            try
            {
                // [FromBody] can bind null for an empty body. Without this check, the field reads
                // below would throw and the client would get the 500 branch instead of a Code 400.
                if (param == null)
                    return Ok(new MobileApiResult { Code = 400, Message = "请求参数不能为空" });

                // Whitespace counts as missing, so "   " is rejected exactly like null or "".
                if (string.IsNullOrWhiteSpace(param.StorageArea))
                    return Ok(new MobileApiResult { Code = 400, Message = "储存区域不能为空" });

                // Disposal measures are required only when IsAbnormal is true. A normal reading
                // with a blank DisposalMeasures passes.
                if (param.IsAbnormal && string.IsNullOrWhiteSpace(param.DisposalMeasures))
                    return Ok(new MobileApiResult { Code = 400, Message = "异常情况下必须填写处置措施" });

                // null-out Id to ensure new entity creation
                param.Id = null;

                // SaveTempHumidity serves both create and update. This action reaches it with a
                // null Id, and UpdateTempHumidity reaches it with the path id.
                var id = QualityDal.SaveTempHumidity(param);

                // The returned id is turned into a string so the client can call the
                // "temp-humidity/{id}" detail route with it directly.
                return Ok(new MobileApiResult<string> { Code = 200, Message = "已记录", Data = id.ToString() });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "保存失败: " + ex.Message });
            }
        }

        /// <summary>编辑温湿度记录</summary>
        [HttpPut("temp-humidity/{id}")]
        public IActionResult UpdateTempHumidity(string id, [FromBody] MobileTempHumiditySaveParam param)
        {
            try
            {
                // Update checks only for a null body and the id format. The StorageArea and
                // DisposalMeasures rules enforced on create are not repeated here.
                if (param == null)
                    return Ok(new MobileApiResult { Code = 400, Message = "请求参数不能为空" });

                // The parsed Guid is thrown away. TryParse only gates the format, and the original
                // path string, in whatever Guid format the client used, is what goes into
                // param.Id.
                if (!Guid.TryParse(id, out _))
                    return Ok(new MobileApiResult { Code = 400, Message = "无效的 Id" });

                // Set Id from path to ensure update (not insert)
                param.Id = id;

                // The body's own Id has been overwritten, so only the path value reaches the DAL
                // for this call.
                var resultId = QualityDal.SaveTempHumidity(param);

                // The message "已更新" tells an update apart from a create's "已记录". Data echoes the
                // id the DAL returns.
                return Ok(new MobileApiResult<string> { Code = 200, Message = "已更新", Data = resultId.ToString() });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "更新失败: " + ex.Message });
            }
        }

        /// <summary>删除温湿度记录</summary>
        [HttpDelete("temp-humidity/{id}")]
        public IActionResult DeleteTempHumidity(string id)
        {
            try
            {
                // Delete uses the same format gate as detail, so a malformed id gets Code 400 and
                // never a 404.
                if (!Guid.TryParse(id, out var gid))
                    return Ok(new MobileApiResult { Code = 400, Message = "无效的 Id" });

                // The DAL's boolean is the whole outcome: true maps to Code 200, false to Code
                // 404. Data repeats the boolean, so the client can test either field.
                var success = QualityDal.DeleteTempHumidity(gid);
                return Ok(new MobileApiResult<bool> 
                { 
                    Code = success ? 200 : 404, 
                    Message = success ? "已删除" : "未找到记录", 
                    Data = success 
                });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "删除失败: " + ex.Message });
            }
        }

        /// <summary>今天的温湿度汇总 (工作台卡片数据源)</summary>
        [HttpGet("temp-humidity/today-summary")]
        public IActionResult GetTempHumidityTodaySummary()
        {
            try
            {
                // The summary call takes no arguments. The controller supplies no date, tenant or
                // user; whatever defines "today" lies behind this call.
                var summary = QualityDal.GetTempHumidityTodaySummary();
                return Ok(new MobileApiResult<MobileTempHumidityTodaySummaryDto> { Code = 200, Data = summary });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "查询失败: " + ex.Message });
            }
        }

        #endregion

        #region 设备管理

        /// <summary>设备列表</summary>
        [HttpGet("device/list")]
        public IActionResult GetDeviceList(
            [FromQuery] string? keyword = null,
            [FromQuery] int limit = 100)
        {
            try
            {
                // keyword may be null. The default limit here is 100, twice the temperature list's
                // default, and it is also passed on unchecked.
                var list = QualityDal.GetDeviceList(keyword, limit);
                return Ok(new MobileApiResult<List<MobileDeviceListItemDto>> { Code = 200, Data = list });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "查询失败: " + ex.Message });
            }
        }

        /// <summary>设备详情</summary>
        [HttpGet("device/{id}")]
        public IActionResult GetDeviceDetail(string id)
        {
            try
            {
                // "device/list" is a literal route and never lands here. "device/maintenance/list"
                // and "device/due-maintenance" cannot match either: the first has three segments
                // and the second is a literal.
                if (!Guid.TryParse(id, out var gid))
                    return Ok(new MobileApiResult { Code = 400, Message = "无效的 Id" });

                var detail = QualityDal.GetDeviceDetail(gid);
                // Not-found has its own device message, but the same Code 404 convention as the
                // other detail actions.
                if (detail == null)
                    return Ok(new MobileApiResult { Code = 404, Message = "设备不存在" });

                return Ok(new MobileApiResult<MobileDeviceDetailDto> { Code = 200, Data = detail });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "查询失败: " + ex.Message });
            }
        }

        /// <summary>设备保养列表</summary>
        [HttpGet("device/maintenance/list")]
        public IActionResult GetMaintenanceList(
            [FromQuery] string? deviceId = null,
            [FromQuery] string? month = null,
            [FromQuery] int limit = 50)
        {
            try
            {
                // deviceId and month arrive as raw strings and go to the DAL unparsed. Unlike the
                // detail routes, no Guid check is applied to deviceId here.
                var list = QualityDal.GetMaintenanceList(deviceId, month, limit);
                return Ok(new MobileApiResult<List<MobileDeviceMaintenanceItemDto>> { Code = 200, Data = list });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "查询失败: " + ex.Message });
            }
        }

        /// <summary>新增保养记录</summary>
        [HttpPost("device/maintenance")]
        public IActionResult CreateMaintenance([FromBody] MobileDeviceMaintenanceSaveParam param)
        {
            try
            {
                if (param == null)
                    return Ok(new MobileApiResult { Code = 400, Message = "请求参数不能为空" });

                // Maintenance must name its device. Blank or whitespace DeviceId is refused before
                // content is checked, so a body missing both fields reports only the device error.
                if (string.IsNullOrWhiteSpace(param.DeviceId))
                    return Ok(new MobileApiResult { Code = 400, Message = "设备 Id 不能为空" });

                if (string.IsNullOrWhiteSpace(param.MaintenanceContent))
                    return Ok(new MobileApiResult { Code = 400, Message = "养护内容不能为空" });

                // Unlike every other create action here, no Id is cleared before the save, so any
                // Id in the body reaches SaveMaintenance as sent.
                var id = QualityDal.SaveMaintenance(param);
                return Ok(new MobileApiResult<string> { Code = 200, Message = "已记录", Data = id.ToString() });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "保存失败: " + ex.Message });
            }
        }

        /// <summary>到期保养设备</summary>
        [HttpGet("device/due-maintenance")]
        public IActionResult GetDueMaintenance()
        {
            try
            {
                // The due list takes no filter or limit. Which devices count as due is decided
                // entirely by the DAL call.
                var list = QualityDal.GetDueMaintenance();
                return Ok(new MobileApiResult<List<MobileDeviceDueMaintenanceItemDto>> { Code = 200, Data = list });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "查询失败: " + ex.Message });
            }
        }

        #endregion

        #region 质量检查 (收货/出库/巡检/储存检查)

        /// <summary>质量检查记录列表</summary>
        [HttpGet("inspection-record/list")]
        public IActionResult GetInspectionRecordList(
            [FromQuery] DateTime? date = null,
            [FromQuery] string? type = null,
            [FromQuery] int limit = 50)
        {
            try
            {
                // type is a free string passed through unvalidated. A null type, like a null date,
                // is simply forwarded to the DAL.
                var list = QualityDal.GetInspectionRecordList(date, type, limit);
                return Ok(new MobileApiResult<List<MobileInspectionRecordListItemDto>> { Code = 200, Data = list });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "查询失败: " + ex.Message });
            }
        }

        /// <summary>今日质量检查汇总 (工作台卡片数据源)</summary>
        [HttpGet("inspection-record/today-summary")]
        public IActionResult GetInspectionTodaySummary()
        {
            try
            {
                // The "today-summary" route is literal, so it wins over "inspection-record/{id}"
                // even though both have two segments after the prefix.
                var summary = QualityDal.GetInspectionTodaySummary();
                return Ok(new MobileApiResult<MobileInspectionTodaySummaryDto> { Code = 200, Data = summary });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "查询失败: " + ex.Message });
            }
        }

        /// <summary>质量检查记录详情</summary>
        [HttpGet("inspection-record/{id}")]
        public IActionResult GetInspectionRecordDetail(string id)
        {
            try
            {
                // Same format gate as the other detail actions. A well-formed Guid that matches
                // nothing falls through to the 404 below.
                if (!Guid.TryParse(id, out var gid))
                    return Ok(new MobileApiResult { Code = 400, Message = "无效的 Id" });

                var detail = QualityDal.GetInspectionRecordById(gid);
                if (detail == null)
                    return Ok(new MobileApiResult { Code = 404, Message = "记录不存在" });

                return Ok(new MobileApiResult<MobileInspectionRecordDetailDto> { Code = 200, Data = detail });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "查询失败: " + ex.Message });
            }
        }

        /// <summary>新增质量检查记录</summary>
        [HttpPost("inspection-record")]
        public IActionResult CreateInspectionRecord([FromBody] MobileInspectionRecordSaveParam param)
        {
            try
            {
                // Only a null body is refused on this create. No field of the inspection record is
                // checked by the controller.
                if (param == null)
                    return Ok(new MobileApiResult { Code = 400, Message = "请求参数不能为空" });

                // Any Id the client sent is cleared, so the save runs as a create through the
                // method UpdateInspectionRecord also uses.
                param.Id = null;
                var id = QualityDal.SaveInspectionRecord(param);
                return Ok(new MobileApiResult<string> { Code = 200, Message = "已记录", Data = id.ToString() });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "保存失败: " + ex.Message });
            }
        }

        /// <summary>更新质量检查记录</summary>
        [HttpPut("inspection-record/{id}")]
        public IActionResult UpdateInspectionRecord(string id, [FromBody] MobileInspectionRecordSaveParam param)
        {
            try
            {
                if (param == null)
                    return Ok(new MobileApiResult { Code = 400, Message = "请求参数不能为空" });

                // Format is checked after the null-body check, so a request with both faults
                // reports the missing body.
                if (!Guid.TryParse(id, out _))
                    return Ok(new MobileApiResult { Code = 400, Message = "无效的 Id" });

                // The path string replaces the body's Id before the shared save call.
                param.Id = id;
                var resultId = QualityDal.SaveInspectionRecord(param);
                return Ok(new MobileApiResult<string> { Code = 200, Message = "已更新", Data = resultId.ToString() });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "更新失败: " + ex.Message });
            }
        }

        /// <summary>删除质量检查记录</summary>
        [HttpDelete("inspection-record/{id}")]
        public IActionResult DeleteInspectionRecord(string id)
        {
            try
            {
                if (!Guid.TryParse(id, out var gid))
                    return Ok(new MobileApiResult { Code = 400, Message = "无效的 Id" });

                // Same boolean-to-Code mapping as every delete here: false means Code 404, with
                // Data false.
                var success = QualityDal.DeleteInspectionRecord(gid);
                return Ok(new MobileApiResult<bool>
                {
                    Code = success ? 200 : 404,
                    Message = success ? "已删除" : "未找到记录",
                    Data = success
                });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "删除失败: " + ex.Message });
            }
        }

        #endregion

        #region 清斗记录

        /// <summary>清斗记录列表</summary>
        [HttpGet("clearup/list")]
        public IActionResult GetClearupList(
            [FromQuery] string? month = null,
            [FromQuery] int limit = 100)
        {
            try
            {
                // month is an optional raw string handed to the DAL. The default limit is 100.
                var list = QualityDal.GetClearupList(month, limit);
                return Ok(new MobileApiResult<List<MobileClearupListItemDto>> { Code = 200, Data = list });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "查询失败: " + ex.Message });
            }
        }

        /// <summary>清斗记录详情</summary>
        [HttpGet("clearup/{id}")]
        public IActionResult GetClearupDetail(string id)
        {
            try
            {
                // A malformed id gets Code 400. A valid but unknown id gets Code 404 from the null
                // check below.
                if (!Guid.TryParse(id, out var gid))
                    return Ok(new MobileApiResult { Code = 400, Message = "无效的 Id" });

                var detail = QualityDal.GetClearupById(gid);
                if (detail == null)
                    return Ok(new MobileApiResult { Code = 404, Message = "记录不存在" });

                return Ok(new MobileApiResult<MobileClearupDetailDto> { Code = 200, Data = detail });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "查询失败: " + ex.Message });
            }
        }

        /// <summary>新增清斗记录</summary>
        [HttpPost("clearup")]
        public IActionResult CreateClearup([FromBody] MobileClearupSaveParam param)
        {
            try
            {
                if (param == null)
                    return Ok(new MobileApiResult { Code = 400, Message = "请求参数不能为空" });

                // A clearup record must name a good by GoodCode. Blank or whitespace values are
                // refused with Code 400.
                if (string.IsNullOrWhiteSpace(param.GoodCode))
                    return Ok(new MobileApiResult { Code = 400, Message = "请选择药材" });

                // Any Id from the body is dropped, so SaveClearup is reached with a null Id on
                // this route.
                param.Id = null;
                var id = QualityDal.SaveClearup(param);
                return Ok(new MobileApiResult<string> { Code = 200, Message = "已记录", Data = id.ToString() });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "保存失败: " + ex.Message });
            }
        }

        /// <summary>更新清斗记录</summary>
        [HttpPut("clearup/{id}")]
        public IActionResult UpdateClearup(string id, [FromBody] MobileClearupSaveParam param)
        {
            try
            {
                if (param == null)
                    return Ok(new MobileApiResult { Code = 400, Message = "请求参数不能为空" });

                // Update re-checks only the body and id format, not GoodCode, so a blank GoodCode
                // is passed on here.
                if (!Guid.TryParse(id, out _))
                    return Ok(new MobileApiResult { Code = 400, Message = "无效的 Id" });

                // The path id overrides the body Id before saving.
                param.Id = id;
                var resultId = QualityDal.SaveClearup(param);
                return Ok(new MobileApiResult<string> { Code = 200, Message = "已更新", Data = resultId.ToString() });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "更新失败: " + ex.Message });
            }
        }

        /// <summary>删除清斗记录</summary>
        [HttpDelete("clearup/{id}")]
        public IActionResult DeleteClearup(string id)
        {
            try
            {
                if (!Guid.TryParse(id, out var gid))
                    return Ok(new MobileApiResult { Code = 400, Message = "无效的 Id" });

                // The Data boolean matches the Code: true with 200, false with 404.
                var success = QualityDal.DeleteClearup(gid);
                return Ok(new MobileApiResult<bool>
                {
                    Code = success ? 200 : 404,
                    Message = success ? "已删除" : "未找到记录",
                    Data = success
                });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "删除失败: " + ex.Message });
            }
        }

        #endregion

        #region 装斗记录

        /// <summary>装斗记录列表</summary>
        [HttpGet("dressup/list")]
        public IActionResult GetDressupList(
            [FromQuery] string? month = null,
            [FromQuery] int limit = 100)
        {
            try
            {
                // Same shape as the clearup list: an optional month string and a default limit of
                // 100.
                var list = QualityDal.GetDressupList(month, limit);
                return Ok(new MobileApiResult<List<MobileDressupListItemDto>> { Code = 200, Data = list });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "查询失败: " + ex.Message });
            }
        }

        /// <summary>装斗记录详情</summary>
        [HttpGet("dressup/{id}")]
        public IActionResult GetDressupDetail(string id)
        {
            try
            {
                // The Guid gate sits in front of the DAL lookup for dressup records too.
                if (!Guid.TryParse(id, out var gid))
                    return Ok(new MobileApiResult { Code = 400, Message = "无效的 Id" });

                var detail = QualityDal.GetDressupById(gid);
                if (detail == null)
                    return Ok(new MobileApiResult { Code = 404, Message = "记录不存在" });

                return Ok(new MobileApiResult<MobileDressupDetailDto> { Code = 200, Data = detail });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "查询失败: " + ex.Message });
            }
        }

        /// <summary>新增装斗记录</summary>
        [HttpPost("dressup")]
        public IActionResult CreateDressup([FromBody] MobileDressupSaveParam param)
        {
            try
            {
                if (param == null)
                    return Ok(new MobileApiResult { Code = 400, Message = "请求参数不能为空" });

                // GoodCode is checked first. A body missing both it and BatchNo reports only the
                // missing good.
                if (string.IsNullOrWhiteSpace(param.GoodCode))
                    return Ok(new MobileApiResult { Code = 400, Message = "请选择药材" });

                // Dressup adds a rule clearup lacks: a batch number is mandatory, and whitespace
                // counts as missing.
                if (string.IsNullOrWhiteSpace(param.BatchNo))
                    return Ok(new MobileApiResult { Code = 400, Message = "装斗必须填写批号" });

                // Clearing Id keeps this create on the same save path UpdateDressup reaches with
                // the path id.
                param.Id = null;
                var id = QualityDal.SaveDressup(param);
                return Ok(new MobileApiResult<string> { Code = 200, Message = "已记录", Data = id.ToString() });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "保存失败: " + ex.Message });
            }
        }

        /// <summary>更新装斗记录</summary>
        [HttpPut("dressup/{id}")]
        public IActionResult UpdateDressup(string id, [FromBody] MobileDressupSaveParam param)
        {
            try
            {
                if (param == null)
                    return Ok(new MobileApiResult { Code = 400, Message = "请求参数不能为空" });

                // On update the GoodCode and BatchNo rules are not re-applied. Only the body and
                // id format are checked.
                if (!Guid.TryParse(id, out _))
                    return Ok(new MobileApiResult { Code = 400, Message = "无效的 Id" });

                // The path id overrides the body Id before the shared save.
                param.Id = id;
                var resultId = QualityDal.SaveDressup(param);
                return Ok(new MobileApiResult<string> { Code = 200, Message = "已更新", Data = resultId.ToString() });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "更新失败: " + ex.Message });
            }
        }

        /// <summary>删除装斗记录</summary>
        [HttpDelete("dressup/{id}")]
        public IActionResult DeleteDressup(string id)
        {
            try
            {
                if (!Guid.TryParse(id, out var gid))
                    return Ok(new MobileApiResult { Code = 400, Message = "无效的 Id" });

                // A false return is reported as "未找到记录" with Code 404, the same as the other
                // delete actions.
                var success = QualityDal.DeleteDressup(gid);
                return Ok(new MobileApiResult<bool>
                {
                    Code = success ? 200 : 404,
                    Message = success ? "已删除" : "未找到记录",
                    Data = success
                });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "删除失败: " + ex.Message });
            }
        }

        #endregion

        #region 首营资料审核

        /// <summary>首营资料列表</summary>
        [HttpGet("first-apv/list")]
        public IActionResult GetFirstApvList(
            [FromQuery] string? status = null,
            [FromQuery] string? type = null,
            [FromQuery] int limit = 100)
        {
            try
            {
                // status and type are optional strings passed through unvalidated, with a default
                // limit of 100.
                var list = QualityDal.GetFirstApvList(status, type, limit);
                return Ok(new MobileApiResult<List<MobileFirstApvListItemDto>> { Code = 200, Data = list });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "查询失败: " + ex.Message });
            }
        }

        /// <summary>首营资料待审核汇总 (工作台首页卡片数据源)</summary>
        [HttpGet("first-apv/pending-summary")]
        public IActionResult GetFirstApvPendingSummary()
        {
            try
            {
                // The literal "first-apv/pending-summary" route takes priority over
                // "first-apv/{id}", so this summary is never mistaken for a detail request.
                var summary = QualityDal.GetFirstApvPendingSummary();
                return Ok(new MobileApiResult<MobileFirstApvPendingSummaryDto> { Code = 200, Data = summary });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "查询失败: " + ex.Message });
            }
        }

        /// <summary>首营资料详情</summary>
        [HttpGet("first-apv/{id}")]
        public IActionResult GetFirstApvDetail(string id)
        {
            try
            {
                // The id is validated before the body is looked at, so a malformed id with a good
                // body still gets Code 400.
                if (!Guid.TryParse(id, out var gid))
                    return Ok(new MobileApiResult { Code = 400, Message = "无效的 Id" });

                var detail = QualityDal.GetFirstApvById(gid);
                if (detail == null)
                    return Ok(new MobileApiResult { Code = 404, Message = "首营资料不存在" });

                return Ok(new MobileApiResult<MobileFirstApvDetailDto> { Code = 200, Data = detail });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "查询失败: " + ex.Message });
            }
        }

        /// <summary>通过首营审核</summary>
        [HttpPost("first-apv/approve/{id}")]
        public IActionResult ApproveFirstApv(string id, [FromBody] MobileFirstApvAuditParam param)
        {
            try
            {
                if (!Guid.TryParse(id, out var gid))
                    return Ok(new MobileApiResult { Code = 400, Message = "无效的 Id" });

                // A missing body or a null View both become an empty string. Approval needs no
                // opinion text, and the DAL always receives a non-null view.
                var view = param?.View ?? string.Empty;
                // false from the DAL is reported as not found (Code 404), the same mapping the
                // delete actions use.
                var success = QualityDal.ApproveFirstApv(gid, view);
                return Ok(new MobileApiResult<bool>
                {
                    Code = success ? 200 : 404,
                    Message = success ? "已通过" : "未找到记录",
                    Data = success
                });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "操作失败: " + ex.Message });
            }
        }

        /// <summary>驳回首营审核</summary>
        [HttpPost("first-apv/reject/{id}")]
        public IActionResult RejectFirstApv(string id, [FromBody] MobileFirstApvAuditParam param)
        {
            try
            {
                if (!Guid.TryParse(id, out var gid))
                    return Ok(new MobileApiResult { Code = 400, Message = "无效的 Id" });

                // Rejection, unlike approval, requires a non-blank View. After this check param is
                // known to be non-null, so no null-conditional is needed below.
                if (param == null || string.IsNullOrWhiteSpace(param.View))
                    return Ok(new MobileApiResult { Code = 400, Message = "驳回必须填写意见" });

                // View is passed exactly as sent, untrimmed. Only the blank test above is applied
                // to it.
                var success = QualityDal.RejectFirstApv(gid, param.View);
                return Ok(new MobileApiResult<bool>
                {
                    Code = success ? 200 : 404,
                    Message = success ? "已驳回" : "未找到记录",
                    Data = success
                });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "操作失败: " + ex.Message });
            }
        }

        #endregion

        #region 体检记录

        /// <summary>体检记录列表</summary>
        [HttpGet("bodycheck/list")]
        public IActionResult GetBodycheckList(
            [FromQuery] int? year = null,
            [FromQuery] int limit = 100)
        {
            try
            {
                // year and limit are integers. Under the framework's default [ApiController]
                // handling, a non-numeric value fails binding and gets an automatic HTTP 400
                // before this action runs, not a Code 400 envelope.
                var list = QualityDal.GetBodycheckList(year, limit);
                return Ok(new MobileApiResult<List<MobileBodycheckListItemDto>> { Code = 200, Data = list });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "查询失败: " + ex.Message });
            }
        }

        /// <summary>临期体检统计</summary>
        [HttpGet("bodycheck/expiring-summary")]
        public IActionResult GetBodycheckExpiringSummary()
        {
            try
            {
                // The expiring summary takes no window or tenant from the controller. The DAL call
                // has no arguments.
                var summary = QualityDal.GetBodycheckExpiringSummary();
                return Ok(new MobileApiResult<MobileBodycheckExpiringSummaryDto> { Code = 200, Data = summary });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "查询失败: " + ex.Message });
            }
        }

        /// <summary>体检详情</summary>
        [HttpGet("bodycheck/{id}")]
        public IActionResult GetBodycheckDetail(string id)
        {
            try
            {
                // Same Guid gate. The bodycheck not-found message differs, but the Code is the
                // same 404.
                if (!Guid.TryParse(id, out var gid))
                    return Ok(new MobileApiResult { Code = 400, Message = "无效的 Id" });

                var detail = QualityDal.GetBodycheckById(gid);
                if (detail == null)
                    return Ok(new MobileApiResult { Code = 404, Message = "体检记录不存在" });

                return Ok(new MobileApiResult<MobileBodycheckDetailDto> { Code = 200, Data = detail });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "查询失败: " + ex.Message });
            }
        }

        /// <summary>新增体检记录</summary>
        [HttpPost("bodycheck")]
        public IActionResult CreateBodycheck([FromBody] MobileBodycheckSaveParam param)
        {
            try
            {
                if (param == null)
                    return Ok(new MobileApiResult { Code = 400, Message = "请求参数不能为空" });

                // A bodycheck record must name the employee. A blank or whitespace UserName is
                // refused before the save.
                if (string.IsNullOrWhiteSpace(param.UserName))
                    return Ok(new MobileApiResult { Code = 400, Message = "员工姓名不能为空" });

                // The body Id is cleared so the shared SaveBodycheck is reached as a create.
                param.Id = null;
                var id = QualityDal.SaveBodycheck(param);
                return Ok(new MobileApiResult<string> { Code = 200, Message = "已记录", Data = id.ToString() });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "保存失败: " + ex.Message });
            }
        }

        /// <summary>更新体检记录</summary>
        [HttpPut("bodycheck/{id}")]
        public IActionResult UpdateBodycheck(string id, [FromBody] MobileBodycheckSaveParam param)
        {
            try
            {
                if (param == null)
                    return Ok(new MobileApiResult { Code = 400, Message = "请求参数不能为空" });

                // Update skips the UserName rule and checks only the body and id format.
                if (!Guid.TryParse(id, out _))
                    return Ok(new MobileApiResult { Code = 400, Message = "无效的 Id" });

                // The path id is written over the body's Id before saving.
                param.Id = id;
                var resultId = QualityDal.SaveBodycheck(param);
                return Ok(new MobileApiResult<string> { Code = 200, Message = "已更新", Data = resultId.ToString() });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "更新失败: " + ex.Message });
            }
        }

        /// <summary>删除体检记录</summary>
        [HttpDelete("bodycheck/{id}")]
        public IActionResult DeleteBodycheck(string id)
        {
            try
            {
                if (!Guid.TryParse(id, out var gid))
                    return Ok(new MobileApiResult { Code = 400, Message = "无效的 Id" });

                // The Data boolean mirrors the Code mapping.
                var success = QualityDal.DeleteBodycheck(gid);
                return Ok(new MobileApiResult<bool>
                {
                    Code = success ? 200 : 404,
                    Message = success ? "已删除" : "未找到记录",
                    Data = success
                });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "删除失败: " + ex.Message });
            }
        }

        #endregion

        #region 培训记录

        /// <summary>培训记录列表</summary>
        [HttpGet("training/list")]
        public IActionResult GetTrainingList(
            [FromQuery] int? year = null,
            [FromQuery] int limit = 100)
        {
            try
            {
                // Same year/limit shape as the bodycheck list: a nullable year and a default limit
                // of 100.
                var list = QualityDal.GetTrainingList(year, limit);
                return Ok(new MobileApiResult<List<MobileTrainingListItemDto>> { Code = 200, Data = list });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "查询失败: " + ex.Message });
            }
        }

        /// <summary>培训详情</summary>
        [HttpGet("training/{id}")]
        public IActionResult GetTrainingDetail(string id)
        {
            try
            {
                // Malformed ids get Code 400. Valid ids with no record get Code 404 below.
                if (!Guid.TryParse(id, out var gid))
                    return Ok(new MobileApiResult { Code = 400, Message = "无效的 Id" });

                var detail = QualityDal.GetTrainingById(gid);
                if (detail == null)
                    return Ok(new MobileApiResult { Code = 404, Message = "培训记录不存在" });

                return Ok(new MobileApiResult<MobileTrainingDetailDto> { Code = 200, Data = detail });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "查询失败: " + ex.Message });
            }
        }

        /// <summary>新增培训记录</summary>
        [HttpPost("training")]
        public IActionResult CreateTraining([FromBody] MobileTrainingSaveParam param)
        {
            try
            {
                if (param == null)
                    return Ok(new MobileApiResult { Code = 400, Message = "请求参数不能为空" });

                // A training record needs a topic in PlanName. Whitespace counts as missing.
                if (string.IsNullOrWhiteSpace(param.PlanName))
                    return Ok(new MobileApiResult { Code = 400, Message = "培训主题不能为空" });

                // Clearing Id routes this create through the save shared with UpdateTraining.
                param.Id = null;
                var id = QualityDal.SaveTraining(param);
                return Ok(new MobileApiResult<string> { Code = 200, Message = "已记录", Data = id.ToString() });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "保存失败: " + ex.Message });
            }
        }

        /// <summary>更新培训记录</summary>
        [HttpPut("training/{id}")]
        public IActionResult UpdateTraining(string id, [FromBody] MobileTrainingSaveParam param)
        {
            try
            {
                if (param == null)
                    return Ok(new MobileApiResult { Code = 400, Message = "请求参数不能为空" });

                // Only the body and id format are checked on update. PlanName is not re-validated.
                if (!Guid.TryParse(id, out _))
                    return Ok(new MobileApiResult { Code = 400, Message = "无效的 Id" });

                // The path id replaces the body's Id before saving.
                param.Id = id;
                var resultId = QualityDal.SaveTraining(param);
                return Ok(new MobileApiResult<string> { Code = 200, Message = "已更新", Data = resultId.ToString() });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "更新失败: " + ex.Message });
            }
        }

        /// <summary>删除培训记录</summary>
        [HttpDelete("training/{id}")]
        public IActionResult DeleteTraining(string id)
        {
            try
            {
                if (!Guid.TryParse(id, out var gid))
                    return Ok(new MobileApiResult { Code = 400, Message = "无效的 Id" });

                // A false return becomes Code 404 with Data false.
                var success = QualityDal.DeleteTraining(gid);
                return Ok(new MobileApiResult<bool>
                {
                    Code = success ? 200 : 404,
                    Message = success ? "已删除" : "未找到记录",
                    Data = success
                });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "删除失败: " + ex.Message });
            }
        }

        #endregion

        #region 不合格药材统计

        /// <summary>不合格药材统计</summary>
        [HttpGet("defective-drugs")]
        public IActionResult GetDefectiveDrugList(
            [FromQuery] string? keyword = null,
            [FromQuery] DateTime? startDate = null,
            [FromQuery] DateTime? endDate = null,
            [FromQuery] int limit = 100)
        {
            try
            {
                // keyword and both date bounds are optional and are not compared to each other
                // here, so an endDate earlier than startDate is passed on as given. The DAL
                // returns one result object, not a bare list.
                var result = QualityDal.GetDefectiveDrugList(keyword, startDate, endDate, limit);
                return Ok(new MobileApiResult<MobileDefectiveDrugListResultDto> { Code = 200, Data = result });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "查询失败: " + ex.Message });
            }
        }

        #endregion

        #region 历史保留的简易端点（保持向后兼容）

        /// <summary>
        /// Writes a temperature/humidity row straight through the ORM instead of QualityDal. It
        /// uses an older request shape with Location, and this path has no abnormal/disposal rule.
        /// </summary>
        [HttpPost("temp-humidity-legacy")]
        public IActionResult CreateTempHumidityLegacy([FromBody] MobileTempHumidityRequest req)
        {
            try
            {
                // A null body and a blank Location give the same Code 400 message.
                if (req == null || string.IsNullOrWhiteSpace(req.Location))
                    return Ok(new MobileApiResult { Code = 400, Message = "位置不能为空" });

                // 从 Bearer JWT 取当前用户信息
                var userId = User.FindFirst("userId")?.Value
                            ?? User.FindFirst("UserId")?.Value
                            ?? "";
                // The display name comes from the "sub" claim. Like the user id above, which tries
                // "userId" then "UserId", it falls back to an empty string when the claim is
                // missing, so the insert still goes ahead.
                var userName = User.FindFirst("sub")?.Value ?? "";
                // The tenant comes from ICurrentUser, not from the token claims read above. It is
                // the only scoping value written on the row.
                string factoryId = CurrentUser.TenantId;

                // The Id is created here rather than by the database, so it can be returned
                // without reading the row back. A RecordedAt the client left unset binds as the
                // default DateTime and is replaced by the server's local current time.
                var ent = new MobileQualityTempHumidityEntity
                {
                    Id = Guid.NewGuid(),
                    TenantId = factoryId,
                    Location = req.Location,
                    Temperature = req.Temperature,
                    Humidity = req.Humidity,
                    PhotoUrl = req.PhotoUrl,
                    Remark = req.Remark,
                    RecordedAt = req.RecordedAt == default ? DateTime.Now : req.RecordedAt,
                    RecorderId = userId,
                    RecorderName = userName,
                };

                // The insert runs synchronously and its affected-row count is ignored. A failed
                // write shows up only as an exception caught below.
                OrmDb.Instance.Fsql.Insert(ent).ExecuteAffrows();
                // The response envelope is the same shape as CreateTempHumidityV2's, so a client
                // can treat both create routes alike.
                return Ok(new MobileApiResult<string> { Code = 200, Message = "已记录", Data = ent.Id.ToString() });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "记录失败: " + ex.Message });
            }
        }

        // ---------- 以下用于工作台卡片（显示当日已记录过的环境） ----------
        [HttpGet("temp-humidity/today")]
        public IActionResult GetTempHumidityToday()
        {
            try
            {
                // Rows are limited to the caller's tenant, unlike the DAL-backed list, which
                // receives no tenant from this controller.
                var factoryId = CurrentUser.TenantId;
                var todayStart = DateTime.Now.Date;
                // The window is half-open, [today 00:00, tomorrow 00:00) in server local time. A
                // reading at 23:59:59 is included; one exactly at the next midnight belongs to the
                // next day.
                var tomorrowStart = todayStart.AddDays(1);

                // Tenant and time filters and the newest-first ordering run in the database. After
                // ToList, the in-memory Select maps each entity to a DTO, putting "" in place of
                // null Location, RecorderId and RecorderName, while PhotoUrl and Remark may stay
                // null.
                var list = OrmDb.Instance.Fsql
                    .Select<MobileQualityTempHumidityEntity>()
                    .Where(t => t.TenantId == factoryId)
                    .Where(t => t.RecordedAt >= todayStart && t.RecordedAt < tomorrowStart)
                    .OrderByDescending(t => t.RecordedAt)
                    .ToList()
                    .Select(t => new MobileTempHumidityDto
                    {
                        Id = t.Id.ToString(),
                        Location = t.Location ?? "",
                        Temperature = t.Temperature,
                        Humidity = t.Humidity,
                        PhotoUrl = t.PhotoUrl,
                        Remark = t.Remark,
                        RecordedAt = t.RecordedAt,
                        RecorderId = t.RecorderId ?? "",
                        RecorderName = t.RecorderName ?? ""
                    })
                    .ToList();

                // No limit is applied. Every reading the tenant recorded today is returned, newest
                // first.
                return Ok(new MobileApiResult<List<MobileTempHumidityDto>> { Code = 200, Data = list });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "查询失败: " + ex.Message });
            }
        }

        [HttpPost("expiry-check")]
        public IActionResult ExpiryCheck([FromBody] MobileExpiryCheckRequest req)
        {
            if (req == null || req.BatchItems == null || req.BatchItems.Count == 0)
                return Ok(new MobileApiResult { Code = 400, Message = "没有核查项" });

            return Ok(new MobileApiResult<int> { Code = 501, Message = "效期核查待接入养护流水 (P2)", Data = req.BatchItems.Count });
        }

        // ---------- 临期预警：聚合有效期 <= 今日 + days 且仍有库存的批次 ----------
        [HttpGet("expiring")]
        public IActionResult GetExpiring([FromQuery] int days = 30)
        {
            try
            {
                // days is clamped to 1–365 instead of being rejected. For example, 0 or -5 becomes
                // 1 and 1000 becomes 365, so the deadline is at most a year ahead.
                if (days < 1) days = 1;
                if (days > 365) days = 365;

                var tenantId = CurrentUser.TenantId;
                // today is local midnight. DaysLeft below is counted from this value.
                var today = DateTime.Now.Date;
                // deadline is midnight at the start of today plus days. The query has only this
                // upper bound and requires stock above zero, so already expired batches that still
                // hold stock are included and sort first. A UsefulDate carrying a time later than
                // midnight on the deadline day is left out.
                var deadline = today.AddDays(days);

                // 1) 查有效期 <= 截止日的批次，剔除已归零库存
                var rawBatches = OrmDb.Instance.Fsql
                    .Select<GoodsBatchEntity>()
                    .Where(b => b.TenantId == tenantId)
                    .Where(b => b.StockQuantity > 0)
                    .Where(b => b.UsefulDate <= deadline)
                    .OrderBy(b => b.UsefulDate)
                    .ToList(b => new { b.Id, b.GoodCode, b.BatchNo, b.UsefulDate, b.StockQuantity, b.MftDate });

                // 2) 批量补充 name / spec / factory
                var codes = rawBatches
                    .Select(x => x.GoodCode)
                    .Where(c => !string.IsNullOrEmpty(c))
                    .Distinct()
                    .ToList();

                // Maps GoodCode to its catalog name, spec and factory. Because the loop below
                // assigns by indexer, a code that appears twice in the catalog overwrites instead
                // of throwing, and the last row read wins.
                var nameMap = new Dictionary<string, (string name, string spec, string factory)>();
                // When no batch has a non-empty code, the catalog query is skipped entirely.
                if (codes.Count > 0)
                {
                    // Contains over the code list becomes a set filter in the ORM query. The
                    // tenant filter is applied again, so names come only from the caller's own
                    // catalog.
                    var goods = OrmDb.Instance.Fsql
                        .Select<GoodsBaseinfoEntity>()
                        .Where(g => g.TenantId == tenantId)
                        .Where(g => codes.Contains(g.GoodCode))
                        .ToList(g => new { g.GoodCode, g.GoodName, g.Spec, g.Factory });
                    // Null catalog fields are stored as "", so a matched good never yields null
                    // name, spec or factory.
                    foreach (var g in goods)
                        nameMap[g.GoodCode] = (g.GoodName ?? "", g.Spec ?? "", g.Factory ?? "");
                }

                // Select keeps the UsefulDate order of rawBatches, so the earliest-expiring batch
                // stays first in the response.
                var list = rawBatches.Select(b =>
                {
                    // ?? "" avoids a null dictionary key, which would throw. When the lookup
                    // fails, nf keeps its default value with three null strings, so batches with a
                    // null or empty code, or with no catalog match, get null GoodName, Spec and
                    // Factory rather than "".
                    nameMap.TryGetValue(b.GoodCode ?? "", out var nf);
                    // DaysLeft uses dates only. A batch expiring today gives 0, one that expired
                    // three days ago gives -3, and with days = 30 a batch expiring on the deadline
                    // day gives 30.
                    return new MobileExpiringItemDto
                    {
                        BatchId = b.Id.ToString(),
                        GoodCode = b.GoodCode ?? "",
                        GoodName = nf.name,
                        Spec = nf.spec,
                        Factory = nf.factory,
                        BatchNo = b.BatchNo ?? "",
                        MftDate = b.MftDate,
                        UsefulDate = b.UsefulDate,
                        StockQty = b.StockQuantity,
                        DaysLeft = (b.UsefulDate.Date - today).Days
                    };
                }).ToList();

                // An empty list is still a Code 200 success. A tenant with no qualifying batches
                // gets Data as an empty list, not a 404.
                return Ok(new MobileApiResult<List<MobileExpiringItemDto>> { Code = 200, Data = list });
            }
            catch (Exception ex)
            {
                // Failures in either query or in the mapping land here as Code 500 with the
                // exception text.
                return Ok(new MobileApiResult { Code = 500, Message = "查询失败: " + ex.Message });
            }
        }
        #endregion
    }
}
