/*
 * Reads and writes tenant parameter rows (DataParamEntity) through the inherited Orm. There are
 * two kinds of rows: tenant-wide ones, whose PosId is empty or null, and per-terminal ones, keyed
 * by a PosId value. Each write path updates existing rows first and inserts only when no row
 * matched, so a code is created the first time it is saved. The bulk saves, SaveDataParamList and
 * BatchSaveDataParams, ask the injected ISystemContext to reload settings afterwards;
 * SavePosSettingValue does not. Deleting is refused outright.
 */
using System.Linq.Expressions;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params.Common;
using Mapster;

namespace Jalvanor.Erp.Dals;

public class DataParamDal : BaseCommonDal<DataParamEntity> {
    /// <summary>
    /// Supplies the tenant id for the terminal lookups and the settings refresh after bulk saves;
    /// the constructor rejects null.
    /// </summary>
    private readonly ISystemContext SysContext;
    
    public DataParamDal(ISystemContext sysContext) {
        SysContext = sysContext ?? throw new ArgumentNullException(nameof(sysContext));
    }

    /// <summary>
    /// Always throws, so no parameter row can be removed through the base delete path; the message
    /// says parameter items must not be deleted.
    /// </summary>
    public override bool Delete(BaseDeleteParam input) {
        throw new NotImplementedException("Delete：系统参数项禁止删除.");
    }

    /// <summary>
    /// 系统默认参数列表
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public List<DataParamDto> GetAllDataParamList(BaseGetParam input) {
        return Orm.Select<DataParamEntity>()
            .UseTenant(input)
            .ToList<DataParamDto>();
    }

    /// <summary>
    /// 只更新值有修改的参数项，其他的不更新
    /// </summary>
    /// <param name="list"></param>
    /// <returns></returns>
    /// <exception cref="Exception"></exception>
    public int SaveDataParamList(List<DataParamDto> list) {
        // Any failure below, including one from mapping or from the database, is rethrown as a
        // plain Exception whose message ends with the original message and whose inner exception
        // is the original.
        try {
            // Null or empty input saves nothing and returns 0 without refreshing settings.
            if (list == null || list.Count == 0) {
                return 0;
            }

            //只更新修改过的数据
            list = list.FindAll(it => it.IsValueChanged);

            //以ID为更新
            var effects = Orm.Update<DataParamEntity>().SetSource(list.Adapt<List<DataParamEntity>>(), it => it.Id)
                //只有Value允许更新，其他的不更新
                .Set(it => it.Value)
                .ExecuteAffrows();
            // Settings are reloaded only when the update reports at least one affected row.
            if (effects > 0) {
                //刷新配置信息
                SysContext.RefreshSettings();
            }
            
            // The count is the database's affected-row figure for the Id-matched update.
            return effects;
        }
        catch (Exception ex) {
            throw new Exception(" 保存数据失败. DataParamDal.SaveDataParamList,详细信息： " + ex.Message, ex);
        }
    }

    /// <summary>
    /// 根据Code批量获取数据
    /// </summary>
    /// <param name="tenantId"></param>
    /// <param name="codes"></param>
    /// <returns></returns>
    public List<DataParamEntity> GetDataParamsByCodes(string tenantId, string[] codes) {
        // Filters on exact tenant and on membership of Code in codes, which the ORM turns into an
        // IN list; rows for every PosId, tenant-wide and per-terminal, are returned.
        return Orm.Select<DataParamEntity>()
            .Where(x => x.TenantId == tenantId && codes.Contains(x.Code))
            .ToList();
    }

    /// <summary>
    /// 批量保存系统参数（按 TenantId + Code 做 upsert）
    /// </summary>
    public void BatchSaveDataParams(string tenantId, Dictionary<string, string> values) {
        // Each entry gets its own update and, if needed, its own insert, with no enclosing
        // transaction, so a failure midway leaves earlier entries saved.
        foreach (var kv in values) {
            var affected = Orm.Update<DataParamEntity>()
                .Set(x => x.Value, kv.Value)
                .Set(x => x.LastModificationTime, DateTime.Now)
                .Where(x => x.TenantId == tenantId && x.Code == kv.Key && (x.PosId == string.Empty || x.PosId == null))
                .ExecuteAffrows();

            // The update touched only tenant-wide rows (PosId empty or null); when none matched, a
            // new tenant-wide row is inserted with the key doubling as Name and PosId set to
            // empty.
            if (affected == 0) {
                Orm.Insert(new DataParamEntity {
                    TenantId = tenantId,
                    Code = kv.Key,
                    Name = kv.Key,
                    Value = kv.Value,
                    PosId = string.Empty,
                    CreationTime = DateTime.Now
                }).ExecuteAffrows();
            }
        }
        // Refreshes once after the loop, even when values is empty.
        SysContext.RefreshSettings();
    }

    /// <summary>
    /// 获取系统参数列表
    /// </summary>
    public List<DataParamEntity> GetSystemParamList(string tenantId) {
        // Returns every row of the tenant, both tenant-wide and per-terminal, ordered by Code.
        return Orm.Select<DataParamEntity>()
            .Where(x => x.TenantId == tenantId)
            .OrderBy(x => x.Code)
            .ToList();
    }

    /// <summary>
    /// 获取门店机别配置.
    /// </summary>
    public string GetPosSettingValue(string code, string posId) {
        // A null posId becomes the empty string, so it matches tenant-wide rows stored with an
        // empty PosId but not those stored with null; only Value is selected, and the result is
        // null when no row matches.
        return Orm.Select<DataParamEntity>()
            .Where(x => x.TenantId == SysContext.TenantId && x.Code == code && x.PosId == (posId ?? string.Empty))
            .First(x => x.Value);
    }

    /// <summary>
    /// 保存门店机别配置.
    /// </summary>
    public void SavePosSettingValue(string code, string posId, string name, string value) {
        var tenantId = SysContext.TenantId;
        // Normalising null to empty keeps the update filter and the inserted row consistent with
        // the lookup in GetPosSettingValue.
        posId ??= string.Empty;

        var rows = Orm.Update<DataParamEntity>()
            .Set(x => x.Value, value)
            .Set(x => x.LastModificationTime, DateTime.Now)
            .Where(x => x.TenantId == tenantId && x.Code == code && x.PosId == posId)
            .ExecuteAffrows();

        // No row exists yet for this tenant, code and terminal, so the first save creates it with
        // the caller's name; later saves change only Value and LastModificationTime and leave Name
        // as first written.
        if (rows == 0) {
            Orm.Insert(new DataParamEntity {
                TenantId = tenantId,
                Code = code,
                Name = name,
                Value = value,
                PosId = posId,
                CreationTime = DateTime.Now
            }).ExecuteAffrows();
        }
    }
}
