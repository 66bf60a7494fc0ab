/*
 * Writes and patches rows of the prescription log table through the shared FreeSql instance on
 * OrmDb.Instance. Insert replaces any earlier row with the same prescription number and patient
 * name inside one transaction, copying the model through MapToEntity. The two update methods patch
 * reviewer and pharmacist details, or the sale number, on every row matching a prescription
 * number.
 */
using Jalvanor.Erp.Dals.Extensions;
using Jalvanor.Erp.Models.YiBao;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using System;
using System.Linq;

namespace Jalvanor.Erp.Dals.Medical;

public class YbRxBillLogDal
{

    #region 处方病种信息

    /// <summary>
    /// 插入处方单病种信息
    /// </summary>
    /// <param name="model"></param>
    /// <returns></returns>
    public bool Insert(YbRxbillLog model)
    {
        if (model == null) throw new ArgumentNullException(nameof(model));

        int affected = 0;
        OrmDb.Instance.Fsql.Transaction(() =>
        {
            // Deleting first inside the same transaction makes a resubmitted prescription for the
            // same patient replace the earlier row instead of adding another. If the insert
            // throws, the transaction rolls back the delete too.
            OrmDb.Instance.Fsql.Delete<YbRxbillLogEntity>()
                .Where(x => x.hiRxno == model.hiRxno && x.patnName == model.patnName)
                .ExecuteAffrows();

            var entity = MapToEntity(model);
            affected = OrmDb.Instance.Fsql
                        .Insert<YbRxbillLogEntity>(entity)
                        .ExecuteAffrows();
        });

        // affected holds only the insert's row count, so rows removed by the delete do not count
        // toward the result.
        return affected > 0;
    }

    /// <summary>
    /// 根据处方号手动修改医保Biz请求流水号和药师信息
    /// </summary>
    /// <param name="hiRxno">处方号</param>
    /// <param name="rxChkBizSn">医保Biz请求流水号</param>
    /// <param name="pharName">药师姓名</param>
    /// <param name="pharCode">药师工号</param>
    /// <param name="pharCertno">药师身份证号</param>
    /// <returns></returns>
    public bool UpdateRxChkBizSn(string hiRxno, string rxChkBizSn, string pharName, string pharCode, string pharCertno)
    {
        if (string.IsNullOrEmpty(hiRxno))
            return false;

        // Every row with this prescription number is updated, and null arguments are written as
        // given, so passing null clears that column. An empty number returns false without
        // touching the database.
        var affected = OrmDb.Instance.Fsql.Update<YbRxbillLogEntity>()
            .Set(x => x.rxChkBizSn, rxChkBizSn)
            .Set(x => x.pharName, pharName)
            .Set(x => x.pharCode, pharCode)
            .Set(x => x.pharCertno, pharCertno)
            .Where(x => x.hiRxno == hiRxno)
            .ExecuteAffrows();

        return affected > 0;
    }

    /// <summary>
    /// 根据处方号更新销售单号
    /// </summary>
    /// <param name="hiRxno">处方号</param>
    /// <param name="saleNo">销售单号</param>
    /// <returns></returns>
    public bool UpdateSaleNo(string hiRxno, string saleNo)
    {
        if (string.IsNullOrEmpty(hiRxno))
            return false;

        // Returns false both for an empty number and when no row carries this prescription number.
        var affected = OrmDb.Instance.Fsql.Update<YbRxbillLogEntity>()
            .Set(x => x.SaleNo, saleNo)
            .Where(x => x.hiRxno == hiRxno)
            .ExecuteAffrows();

        return affected > 0;
    }

    /// <summary>
    /// 映射到数据源Entity
    /// </summary>
    /// <param name="m"></param>
    /// <returns></returns>
    private static YbRxbillLogEntity MapToEntity(YbRxbillLog m)
    {
        // Copies the model field by field. A field that exists on both types but is not listed
        // here is not saved by Insert.
        var entity = new YbRxbillLogEntity
        {
            ID = m.ID,
            patnName = m.patnName,
            patnAge = m.patnAge,
            gend = m.gend,
            hiRxno = m.hiRxno,
            rxTraceCode = m.rxTraceCode,
            prscTime = m.prscTime,
            rxFilePath = m.rxFilePath,
            rxResponse = m.rxResponse,
            rxChkBizSn = m.rxChkBizSn,
            SaleNo = m.SaleNo,
            rx_fixmedins_code = m.rx_fixmedins_code,
            rx_fixmedins_name = m.rx_fixmedins_name,
            medType = m.medType,
            maindiagCode = m.maindiagCode,
            maindiagName = m.maindiagName,
            diseCodg = m.diseCodg,
            diseName = m.diseName,
            diseCondDscr = m.diseCondDscr,
            pharName = m.pharName,
            pharCode = m.pharCode,
            pharCertno = m.pharCertno
        };
        return entity;
    }

    #endregion
}
