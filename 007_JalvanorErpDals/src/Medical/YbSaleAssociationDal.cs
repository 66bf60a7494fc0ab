/*
 * Inserts sale-association records and later stamps return details onto them through the shared
 * FreeSql instance, reporting success as a boolean.
 */
using Jalvanor.Erp.Models.YiBao.SdkDto;
using System;
using System.Linq;

namespace Jalvanor.Erp.Dals.Medical;

/// <summary>
/// 医保关联销售数据表dal
/// </summary>
public class YbSaleAssociationDal
{
    /// <summary>
    /// 机构独立库删除插入医保关联销售数据表
    /// </summary>
    /// <param name="model"></param>
    /// <returns></returns>
    public bool Insert(YbSaleAssociationDto model)
    {
        if (model == null)
        {
            return false;
        }
        // This only inserts; no earlier row is deleted here. A null model returns false rather
        // than throwing.
        return OrmDb.Instance.Fsql.Insert(model).ExecuteAffrows() > 0;
    }

    /// <summary>
    /// 更新退货信息
    /// </summary>
    /// <param name="saleNo"></param>
    /// <param name="rtnInNo"></param>
    /// <param name="rtnInNumber"></param>
    /// <param name="rtnInTime"></param>
    /// <param name="operId"></param>
    /// <param name="operName"></param>
    /// <returns></returns>
    public bool UpdateRefund(string saleNo, string rtnInNo, string rtnInNumber, DateTime rtnInTime, int operId, string operName)
    {
        if (string.IsNullOrEmpty(saleNo))
        {
            return false;
        }
        // Every row with this sale number gets the same return number, quantity text, time and
        // operator. False means either an empty number or no matching row.
        return OrmDb.Instance.Fsql.Update<YbSaleAssociationDto>()
            .Set(x => x.RtnInNo, rtnInNo)
            .Set(x => x.RtnInNumber, rtnInNumber)
            .Set(x => x.RtnInTime, rtnInTime)
            .Set(x => x.RtnInOperID, operId)
            .Set(x => x.RtnInOperName, operName)
            .Where(x => x.SaleNo == saleNo)
            .ExecuteAffrows() > 0;
    }
}
