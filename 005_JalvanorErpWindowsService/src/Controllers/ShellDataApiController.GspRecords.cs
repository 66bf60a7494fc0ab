/*
 * Serves print data for four record types, each looked up by a list of record ids. Every endpoint
 * follows the same path: parse the ids, return an empty DTO if none remain, filter rows by the
 * current tenants and soft-delete flag, then wrap the resulting list in the DTO's Main property.
 * The cleaning-inspection and device endpoints also left-join user accounts to add display names.
 * The drug-recall endpoint maps rows to DTOs in memory with Mapster.
 */
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.ShellApi;
using Mapster;
using Microsoft.AspNetCore.Mvc;

namespace Jalvanor.Erp.Windows.Service.Controllers;

/// <summary>
/// Shell 打印统一查询（按单据 Id 列表）
/// </summary>
public partial class ShellDataApiController : ControllerBase
{
    #region 0230_初营检验记录

    /// <summary>
    /// 初营检验记录 - 收货抽样单打印（主表列数据）
    /// </summary>
    [HttpGet("print/entp-first-apv")]
    public ActionResult<ShellPrintMainOnlyDto<SupplierDto>> GetEntpFirstApv([FromQuery] ShellPrintByIdsInput input)
    {
        var guids = ParseGuids(input?.Ids);
        // An empty id list returns an empty DTO without querying the database.
        if (guids.Count == 0)
        {
            return new ShellPrintMainOnlyDto<SupplierDto>();
        }

        // The tenant ids are copied into a local array so the query lambda captures a plain value
        // for its Contains filter.
        string[] tenantId = TenantIds;
        // Rows must match both a current tenant and a requested id and must not be soft-deleted,
        // then they are projected straight into SupplierDto.
        var list = Fsql.Select<SupplierEntity>()
            .Where(s => tenantId.Contains(s.TenantId) && s.IsDeleted == false)
            .Where(s => guids.Contains(s.Id))
            .ToList<SupplierDto>();
        return new ShellPrintMainOnlyDto<SupplierDto>
        {
            Main = list,
        };
    }

    #endregion 0230_初营检验记录

    #region 0330_清洁批生产检查记录

    /// <summary>
    /// 清洁批生产检查记录 - 打印（主表列数据）
    /// </summary>
    [HttpGet("print/cleaning-inspection")]
    public ActionResult<ShellPrintMainOnlyDto<GspCleaningInspectionDto>> GetCleaningInspection([FromQuery] ShellPrintByIdsInput input)
    {
        var guids = ParseGuids(input?.Ids);
        if (guids.Count == 0)
        {
            return new ShellPrintMainOnlyDto<GspCleaningInspectionDto>();
        }

        string[] tenantId = TenantIds;

        // Each of the three user id columns is stored as text, parsed to a Guid and left-joined to
        // its own alias of the user account table. Because these are left joins, an inspection
        // with no matching user is still returned with a null name.
        var list = Fsql.Select<GspCleaningInspectionEntity>()
            .Where(x => tenantId.Contains(x.TenantId) && x.IsDeleted == false)
            .Where(x => guids.Contains(x.Id))
            .From<UserAccountEntity, UserAccountEntity, UserAccountEntity>((detail, insp, proc, qual) => detail
            .LeftJoin(detail => Guid.Parse(detail.InspectorId) == insp.Id)
            .LeftJoin(detail => Guid.Parse(detail.ProcessorId) == proc.Id)
            .LeftJoin(detail => Guid.Parse(detail.QualityManagerId) == qual.Id)
            ).ToList((detail, insp, proc, qual) => new GspCleaningInspectionDto
            {
                InspectorName = insp.UserName,
                ProcessorName = proc.UserName,
                QualityManagerName = qual.UserName
            });

        return new ShellPrintMainOnlyDto<GspCleaningInspectionDto>
        {
            Main = list
        };
    }

    #endregion 0330_清洁批生产检查记录

    #region 0440_设备登记表

    /// <summary>
    /// 设备登记表 - 打印（主表列数据）
    /// </summary>
    [HttpGet("print/device-register")]
    public ActionResult<ShellPrintMainOnlyDto<GspDeviceDto>> GetDeviceRegister([FromQuery] ShellPrintByIdsInput input)
    {
        var guids = ParseGuids(input?.Ids);
        if (guids.Count == 0)
        {
            return new ShellPrintMainOnlyDto<GspDeviceDto>();
        }
        string[] tenantId = TenantIds;
        // A single left join supplies the responsible person's user name. Devices without a
        // matching account keep a null name.
        var list = Fsql.Select<GspDeviceEntity>()
            .Where(x => tenantId.Contains(x.TenantId) && x.IsDeleted == false)
            .Where(x => guids.Contains(x.Id))
            .From<UserAccountEntity>((detail, ucache) => detail.LeftJoin(detail => Guid.Parse(detail.ResponsiblePersonId) == ucache.Id))
            .ToList((detail, ucache) => new GspDeviceDto
            {
                ResponsiblePersonName = ucache.UserName
            });

        return new ShellPrintMainOnlyDto<GspDeviceDto>
        {
            Main = list
        };
    }

    #endregion 0440_设备登记表

    #region 0710_药品召回执行记录

    /// <summary>
    /// 药品召回执行记录 - 打印（主表列数据）
    /// </summary>
    [HttpGet("print/drug-recall")]
    public ActionResult<ShellPrintMainOnlyDto<GspDrugRecallDto>> GetDrugRecall([FromQuery] ShellPrintByIdsInput input)
    {
        var guids = ParseGuids(input?.Ids);
        if (guids.Count == 0)
        {
            return new ShellPrintMainOnlyDto<GspDrugRecallDto>();
        }
        string[] tenantId = TenantIds;
        // Full entities are loaded first and converted afterwards, so no user names are joined for
        // this record type.
        var entities = Fsql.Select<GspDrugRecallEntity>()
            .Where(x => tenantId.Contains(x.TenantId) && x.IsDeleted == false)
            .Where(x => guids.Contains(x.Id))
            .ToList();

        // Mapster builds the DTO list in memory from the loaded entities.
        var main = entities.Adapt<List<GspDrugRecallDto>>();

        return new ShellPrintMainOnlyDto<GspDrugRecallDto> { Main = main };
    }

    #endregion 0710_药品召回执行记录

}
