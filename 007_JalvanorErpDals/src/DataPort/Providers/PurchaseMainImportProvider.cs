/*
 * Defines purchase order headers for import and export: the type key, display name, permission
 * codes, a match filter on OrderNo alone, and the column list. Here OrderNo is the only business
 * key. The purchase detail provider instead matches on OrderNo together with goods code, batch and
 * IsChaiLing, so one header number can appear on many detail rows.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Models.Common.DataPort;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals.DataPort.Providers
{
    public class PurchaseMainImportProvider : DataImportProviderBase<TradeBuyinMainEntity>
    {
        public PurchaseMainImportProvider(IRepositoryBase<TradeBuyinMainEntity> repo) : base(repo) { }

        public override string TargetType => "PurchaseMain";
        public override string DisplayName => "进货主单";

        // 订单主表类：写整模块权限（销售员/收银员可进口销售订单；进货同理）
        public override string ImportPermissionCode => "DataImportPurchaseMain";
        public override string ExportPermissionCode => "DataExportPurchaseMain";

        /// <summary>
        /// OrderNo is copied to a local so the returned expression holds its value, not the entity.
        /// Two rows with the same number but different dates or suppliers therefore match the same
        /// header.
        /// </summary>
        protected override Expression<Func<TradeBuyinMainEntity, bool>> BuildBusinessKeyFilter(TradeBuyinMainEntity c)
        {
            var orderNo = c.OrderNo;
            return x => x.OrderNo == orderNo;
        }

        /// <summary>
        /// Only OrderNo and OrderTime are required, and OrderTime is a non-nullable DateTime. The
        /// invoicing, departure and arrival times are DateTime?. The departure and arrival
        /// temperatures and the two transport condition columns are declared as string, and the
        /// supplier and staff columns take Id strings rather than names.
        /// </summary>
        public override List<ImportFieldMeta> GetFieldMetadata()
        {
            return new List<ImportFieldMeta>
            {
                new ImportFieldMeta { FieldName = "OrderNo",           DisplayName = "进货单号", IsRequired = true, IsBusinessKey = true, FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "OrderTime",         DisplayName = "进货日期", IsRequired = true, FieldType = typeof(DateTime) },
                new ImportFieldMeta { FieldName = "SupplierId",        DisplayName = "供货商Id", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "TotalAmt",          DisplayName = "合计金额", FieldType = typeof(decimal) },
                new ImportFieldMeta { FieldName = "PurchaserId",       DisplayName = "采购员Id", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "TakeoverId",        DisplayName = "收货员Id", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "StoreManagerId",    DisplayName = "库管员Id", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "Remark",            DisplayName = "订单备注", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "PurchaseOrderNo",   DisplayName = "关联采购单号", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "TakeoverOrderNo",   DisplayName = "关联收货/验收单号", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "SuiHuoTongXingNo",  DisplayName = "随货同行单号", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "KaiPiaoTime",       DisplayName = "开票时间", FieldType = typeof(DateTime?) },
                new ImportFieldMeta { FieldName = "QiYunTime",         DisplayName = "启运时间", FieldType = typeof(DateTime?) },
                new ImportFieldMeta { FieldName = "DaoHuoTime",        DisplayName = "到货时间", FieldType = typeof(DateTime?) },
                new ImportFieldMeta { FieldName = "QiYunTemp",         DisplayName = "启运温度", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "DaoHuoTemp",        DisplayName = "到货温度", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "YunshuTool",        DisplayName = "运输工具", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "YunshuToolNo",      DisplayName = "运输工具编号", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "QiYunAddress",      DisplayName = "启运地址", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "DaoHuoAddress",     DisplayName = "到货地址", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "IsYunshuMiBi",      DisplayName = "运输是否密封", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "IsYunshuQingJie",   DisplayName = "运输是否清洁", FieldType = typeof(string) },
            };
        }
    }
}
