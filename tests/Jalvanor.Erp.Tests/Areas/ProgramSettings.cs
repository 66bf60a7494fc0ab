using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Entites;
using Microsoft.Extensions.DependencyInjection;

namespace Jalvanor.Erp.Tests.Areas;

internal static class ProgramSettings
{
    /// <summary>
    /// Saved as the settings pages save them (DataParamDal). The fresh database holds no parameter rows (AutoUpdate seeds
    /// none, and a row BatchSaveDataParams inserts has no ValueDataType, so it reads as unset): the built-in definitions
    /// are put in first.
    /// </summary>
    public static void Save(IServiceProvider services, string tenantId, Dictionary<string, string> values)
    {
        var fsql = OrmDb.Instance.Fsql;
        foreach (var param in DbConstDefinitionDataParam.AllDataParams.Where(p => values.ContainsKey(p.Code)))
            if (!fsql.Select<DataParamEntity>().Where(p => p.TenantId == tenantId && p.Code == param.Code).Any())
            {
                var row = Mapster.TypeAdapter.Adapt<DataParamEntity>(param);
                row.TenantId = tenantId;
                fsql.Insert(row).ExecuteAffrows();
            }
        services.GetRequiredService<DataParamDal>().BatchSaveDataParams(tenantId, values);
    }
}
