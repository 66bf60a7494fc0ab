/*
 * Provides data access for a download and upload exchange. The list reads return goods, goods
 * batches and stores, one method upserts a single goods row, and five Add methods replace sales
 * and return records by deleting each incoming entity and inserting it again. All calls go through
 * one static IFreeSql taken from OrmDb.Instance. Each Add method runs its whole list inside its
 * own unit of work, so the list is stored together or not at all. None of the read methods uses
 * its parameter object.
 */
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;

namespace Jalvanor.Erp.Dals;

public class DataServiceDal {

    /// <summary>
    /// Read from OrmDb.Instance on every access, so all instances of this class share the same ORM.
    /// </summary>
    protected static IFreeSql Orm => OrmDb.Instance.Fsql;


    /// <summary>
    /// 下载门店商品
    /// </summary>
    public List<GoodsBaseinfoEntity> DownloadGoods(SearchGoodsBaseinfoParam model) {

        // Only goods whose State, cast to int, equals 1 are returned; the search parameter does
        // not narrow the result.
        return Orm.Select<GoodsBaseinfoEntity>()
            .Where(x => (int)x.State == 1)
            .ToList();

    }
    /// <summary>
    /// 下载商品批次表
    /// </summary>
    public List<GoodsBatchEntity> DownloadBatch(SearchGoodsBaseinfoParam model) {

        // Returns every batch row with no filter.
        return Orm.Select<GoodsBatchEntity>().ToList();
    }

    /// <summary>
    /// 查询门店信息
    /// </summary>
    /// <param name="model"></param>
    /// <returns></returns>
    public List<StoreInformation> DownloadStore(StoreParam model) {
        // Only stores whose State equals 1 are returned.
        return Orm.Select<StoreInformation>().Where(x => x.State == 1).ToList();


    }

    /// <summary>
    ///更新或者添加商品表信息
    /// </summary>
    public GoodsBaseinfoEntity InsertOrUpdateModelGoods(GoodsBaseinfoEntity entity) {
        var flag = false;
        // Existence is checked by Id in a separate query before writing, so the check and the
        // write are two round trips with no transaction around them.
        if (Orm.Select<GoodsBaseinfoEntity>().Where(x => x.Id == entity.Id).Any()) {
            // SetSource(entity) updates the row that matches the entity's key with all of its
            // column values.
            flag = Orm.Update<GoodsBaseinfoEntity>().SetSource(entity).ExecuteAffrows() > 0;
        }
        else {
            flag = Orm.Insert(entity).ExecuteAffrows() > 0;
        }

        if (flag) {
            return entity;
        }

        // Returns null when the update or insert affected no row, so callers must treat null as a
        // failed save.
        return default;
    }

    /// <summary>
    /// 添加销售单主表
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public List<TradeSaleMainEntity> AddSaleMainList(List<TradeSaleMainEntity> input) {
        // A null list is rejected; an empty list commits an empty unit of work and returns that
        // same empty list.
        if (input == null) {
            throw new ArgumentNullException("input", "无效的参数信息");
        }

        // Every delete and insert below runs on uow.Orm inside one transaction. An exception
        // leaves the loop before Commit, and disposing the uncommitted unit of work discards all
        // changes made so far.
        using var uow = Orm.CreateUnitOfWork();

        // Deleting by the entity and then inserting it makes each call a replace: a record sent
        // again overwrites the stored one instead of failing on a duplicate key.
        foreach (var item in input) {
            //删除单据
            uow.Orm.Delete<TradeSaleMainEntity>(item)
                .ExecuteAffrows();

            //插入单据
            uow.Orm.Insert(item)
                .ExecuteAffrows();
        }

        uow.Commit();

        // Returns the same list instance it was given.
        return input;
    }
    /// <summary>
    /// 添加销售单明细表
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public List<TradeSaleListEntity> AddSaleList(List<TradeSaleListEntity> input) {
        if (input == null) {
            throw new ArgumentNullException("input", "无效的参数信息");
        }

        // Applies the same delete-then-insert replace in one unit of work as AddSaleMainList, here
        // to sale line rows.
        using var uow = Orm.CreateUnitOfWork();

        foreach (var item in input) {
            //删除单据
            uow.Orm.Delete<TradeSaleListEntity>(item)
                .ExecuteAffrows();

            //插入单据
            uow.Orm.Insert(item)
                .ExecuteAffrows();
        }

        uow.Commit();

        return input;
    }


    /// <summary>
    /// 添加销售单主表支付表
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public List<TradeSaleMainPaymentEntity> AddSalePay(List<TradeSaleMainPaymentEntity> input) {
        if (input == null) {
            throw new ArgumentNullException("input", "无效的参数信息");
        }

        // Applies the same delete-then-insert replace in one unit of work, here to payment rows.
        using var uow = Orm.CreateUnitOfWork();

        foreach (var item in input) {
            //删除单据
            uow.Orm.Delete<TradeSaleMainPaymentEntity>(item)
                .ExecuteAffrows();

            //插入单据
            uow.Orm.Insert(item)
                 .ExecuteAffrows();
        }

        uow.Commit();

        return input;
    }

    /// <summary>
    /// 添加退单主表
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public List<TradeRtninMainEntity> AddRtninMainList(List<TradeRtninMainEntity> input) {
        if (input == null) {
            throw new ArgumentNullException("input", "无效的参数信息");
        }

        // Applies the same delete-then-insert replace in one unit of work, here to return header
        // rows.
        using var uow = Orm.CreateUnitOfWork();

        foreach (var item in input) {
            //删除单据
            uow.Orm.Delete<TradeRtninMainEntity>(item)
                .ExecuteAffrows();

            //插入单据
            uow.Orm.Insert(item)
                .ExecuteAffrows();
        }

        uow.Commit();

        return input;


    }
    /// <summary>
    /// 添加退单明细表
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public List<TradeRtninListEntity> AddRtninList(List<TradeRtninListEntity> input) {
        if (input == null) {
            throw new ArgumentNullException("input", "无效的参数信息");
        }

        // Applies the same delete-then-insert replace in one unit of work, here to return line
        // rows.
        using var uow = Orm.CreateUnitOfWork();

        foreach (var item in input) {
            //删除单据
            uow.Orm.Delete<TradeRtninListEntity>(item)
                .ExecuteAffrows();

            //插入单据
            uow.Orm.Insert(item)
                .ExecuteAffrows();
        }

        uow.Commit();

        return input;


    }

}
