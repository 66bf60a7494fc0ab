/*
 * Describes purchase detail lines for import and export: the type key, display name, permission
 * codes, the column list and a match filter built from four fields together. A row counts as an
 * existing line only when OrderNo, GoodCode, BatchNo and IsChaiLing all equal the incoming values.
 * The metadata marks exactly those four as required business keys.
 */
using System;
using System.Collections.Generic;
using Jalvanor.Erp.Models.Common.DataPort;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Dals.Repository;
using System.Linq.Expressions;

namespace Jalvanor.Erp.Dals.DataPort.Providers
{
    public class PurchaseDetailImportProvider : DataImportProviderBase<TradeBuyinListEntity>
    {
        public PurchaseDetailImportProvider(IRepositoryBase<TradeBuyinListEntity> repo) : base(repo) { }

        public override string TargetType => "PurchaseDetail";
        public override string DisplayName => "进货明细";

        // 订单明细类：写整模块权限
        public override string ImportPermissionCode => "DataImportPurchaseDetail";
        public override string ExportPermissionCode => "DataExportPurchaseDetail";

        /// <summary>
        /// Locals fix the four values at call time, so the expression captures values rather than
        /// the entity. Example: the same order, goods code and batch with IsChaiLing true and false
        /// match as two separate lines.
        /// </summary>
        protected override Expression<Func<TradeBuyinListEntity, bool>> BuildBusinessKeyFilter(TradeBuyinListEntity c)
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
        /// Six columns are required: the four key columns plus QualifiedQuantity and TotalAmt.
        /// MftDate and UsefulDate are non-nullable DateTime, and SupplierId takes an Id string
        /// rather than a name.
        /// </summary>
        public override List<ImportFieldMeta> GetFieldMetadata()
        {
            return new List<ImportFieldMeta>
            {
                new ImportFieldMeta { FieldName = "OrderNo",           DisplayName = "进货单号", IsRequired = true, IsBusinessKey = true, FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "GoodCode",          DisplayName = "商品编码", IsRequired = true, IsBusinessKey = true, FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "BatchNo",           DisplayName = "批号", IsRequired = true, IsBusinessKey = true, FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "IsChaiLing",        DisplayName = "是否拆零", IsRequired = true, IsBusinessKey = true, FieldType = typeof(bool) },
                new ImportFieldMeta { FieldName = "TradingUnit",       DisplayName = "进货单位", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "QualifiedQuantity", DisplayName = "进货数量", IsRequired = true, FieldType = typeof(int) },
                new ImportFieldMeta { FieldName = "Price",             DisplayName = "进货单价", FieldType = typeof(decimal) },
                new ImportFieldMeta { FieldName = "TotalAmt",          DisplayName = "合计金额", IsRequired = true, FieldType = typeof(decimal) },
                new ImportFieldMeta { FieldName = "CostPrice",         DisplayName = "成本单价", FieldType = typeof(decimal) },
                new ImportFieldMeta { FieldName = "MftDate",   DisplayName = "生产日期", FieldType = typeof(DateTime) },
                new ImportFieldMeta { FieldName = "UsefulDate",DisplayName = "有效期", FieldType = typeof(DateTime) },
                new ImportFieldMeta { FieldName = "SupplierId",        DisplayName = "供应商Id", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "Index",             DisplayName = "行号", FieldType = typeof(int) },
            };
        }
    }
}
