/*
 * Bulk-inserts reconciliation rows in one FreeSql insert and returns the affected row count; a
 * null or empty list returns 0 without a database call.
 */
using Jalvanor.Erp.Models.YiBao.SdkDto;
using System.Collections.Generic;

namespace Jalvanor.Erp.Dals.Medical;

/// <summary>
/// 医保对帐数据表dal
/// </summary>
public class YbSaleReconciliationDal
{
    /// <summary>
    /// 机构独立库删除插入医保对帐数据表
    /// </summary>
    /// <param name="list"></param>
    /// <returns></returns>
    public int Insert(List<YbSaleReconciliationDto> list)
    {
        if (list == null || list.Count == 0)
        {
            return 0;
        }
        return OrmDb.Instance.Fsql.Insert(list).ExecuteAffrows();
    }
}
