/*
 * Describes sales detail lines for import and export: the type key, display name, permission
 * codes, the column list and a match filter over four fields together. A row matches an existing
 * line only when OrderNo, GoodCode, BatchNo and IsChaiLing all agree. The metadata marks exactly
 * those four as required business keys.
 */
using System;
using System.Collections.Generic;
using Jalvanor.Erp.Models.Common.DataPort;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Dals.Repository;
using System.Linq.Expressions;

namespace Jalvanor.Erp.Dals.DataPort.Providers
{
    public class SaleDetailImportProvider : DataImportProviderBase<TradeSaleListEntity>
    {
        public SaleDetailImportProvider(IRepositoryBase<TradeSaleListEntity> repo) : base(repo) { }

        public override string TargetType => "SaleDetail";
        public override string DisplayName => "销售明细";

        // 订单明细类：写整模块权限（销售员/收银员可进口销售订单；进货同理）
        public override string ImportPermissionCode => "DataImportSaleDetail";
        public override string ExportPermissionCode => "DataExportSaleDetail";

        /// <summary>
        /// The four values are copied to locals so the expression captures them as they stand now.
        /// Example: the same order, goods code and batch sold both whole and split (IsChaiLing
        /// false and true) are kept as two lines.
        /// </summary>
        protected override Expression<Func<TradeSaleListEntity, bool>> BuildBusinessKeyFilter(TradeSaleListEntity c)
        {
            var orderNo = c.OrderNo;
            var goodCode = c.GoodCode;
            var batchNo = c.BatchNo;
            var isChaiLing = c.IsChaiLing;
            return x => x.OrderNo == orderNo
                     && x.GoodCode == goodCode
                     && x.BatchNo == batchNo
                     && x.IsChaiLing == isChaiLing;
        }

        /// <summary>
        /// Six columns are required: the four keys plus Quantity and TotalAmt. SalePrice is the
        /// unit price before discount and Price the actual unit price, and MftDate and UsefulDate
        /// are non-nullable DateTime.
        /// </summary>
        public override List<ImportFieldMeta> GetFieldMetadata()
        {
            return new List<ImportFieldMeta>
            {
                new ImportFieldMeta { FieldName = "OrderNo",     DisplayName = "销售单号", IsRequired = true, IsBusinessKey = true, FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "GoodCode",    DisplayName = "商品编码", IsRequired = true, IsBusinessKey = true, FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "BatchNo",     DisplayName = "批号", IsRequired = true, IsBusinessKey = true, FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "IsChaiLing",  DisplayName = "是否拆零", IsRequired = true, IsBusinessKey = true, FieldType = typeof(bool) },
                new ImportFieldMeta { FieldName = "TradingUnit", DisplayName = "销售单位", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "Quantity",    DisplayName = "销售数量", IsRequired = true, FieldType = typeof(int) },
                new ImportFieldMeta { FieldName = "SalePrice",   DisplayName = "优惠前单价", FieldType = typeof(decimal) },
                new ImportFieldMeta { FieldName = "Price",       DisplayName = "实际单价", FieldType = typeof(decimal) },
                new ImportFieldMeta { FieldName = "TotalAmt",    DisplayName = "实收金额", IsRequired = true, FieldType = typeof(decimal) },
                new ImportFieldMeta { FieldName = "CostPrice",   DisplayName = "成本单价", FieldType = typeof(decimal) },
                new ImportFieldMeta { FieldName = "MftDate",     DisplayName = "生产日期", FieldType = typeof(DateTime) },
                new ImportFieldMeta { FieldName = "UsefulDate",  DisplayName = "有效期", FieldType = typeof(DateTime) },
            };
        }
    }
}
