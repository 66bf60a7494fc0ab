/*
 * Defines sales order headers for import and export: the type key, display name, permission codes,
 * a match filter on OrderNo alone, and the column list. Matching on the order number only means
 * every other header value is not part of the key. The sales detail provider matches on OrderNo
 * plus goods code, batch and IsChaiLing, so one header number can cover many detail rows.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Models.Common.DataPort;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals.DataPort.Providers
{
    public class SaleMainImportProvider : DataImportProviderBase<TradeSaleMainEntity>
    {
        public SaleMainImportProvider(IRepositoryBase<TradeSaleMainEntity> repo) : base(repo) { }

        public override string TargetType => "SaleMain";
        public override string DisplayName => "销售主单";

        // 订单主表类：写整模块权限（销售员/收银员可进口销售订单；进货同理）
        public override string ImportPermissionCode => "DataImportSaleMain";
        public override string ExportPermissionCode => "DataExportSaleMain";

        /// <summary>
        /// OrderNo is copied to a local so the returned expression captures its value rather than
        /// the entity.
        /// </summary>
        protected override Expression<Func<TradeSaleMainEntity, bool>> BuildBusinessKeyFilter(TradeSaleMainEntity c)
        {
            var orderNo = c.OrderNo;
            return x => x.OrderNo == orderNo;
        }

        /// <summary>
        /// Only OrderNo, OrderTime and TotalAmt are required, and OrderNo also accepts one short
        /// alias as a column heading. The amount columns split the sale into a pre-discount total,
        /// discounts, amount due, amount paid and a rounding-off amount. Payment columns cover cash
        /// with change, aggregated electronic payment with its transaction number, member card and
        /// medical insurance. IsYbSettlement and IsReturned are bool, and MemberNo is a plain
        /// string with no lookup declared in its metadata.
        /// </summary>
        public override List<ImportFieldMeta> GetFieldMetadata()
        {
            return new List<ImportFieldMeta>
            {
                new ImportFieldMeta { FieldName = "OrderNo",          DisplayName = "销售单号", IsRequired = true, IsBusinessKey = true, FieldType = typeof(string), Aliases = new List<string> { "单号" } },
                new ImportFieldMeta { FieldName = "OrderTime",        DisplayName = "销售时间", IsRequired = true, FieldType = typeof(DateTime), Example = "2026-05-07 10:30:00" },
                new ImportFieldMeta { FieldName = "TotalSaleAmt",     DisplayName = "优惠前总额", FieldType = typeof(decimal) },
                new ImportFieldMeta { FieldName = "DiscountAmt",      DisplayName = "优惠额", FieldType = typeof(decimal) },
                new ImportFieldMeta { FieldName = "TotalDiscountAmt", DisplayName = "总优惠额", FieldType = typeof(decimal) },
                new ImportFieldMeta { FieldName = "TotalDueAmt",      DisplayName = "应收金额", FieldType = typeof(decimal) },
                new ImportFieldMeta { FieldName = "TotalAmt",         DisplayName = "实际支付总额", IsRequired = true, FieldType = typeof(decimal) },
                new ImportFieldMeta { FieldName = "MolingAmt",        DisplayName = "抹零金额", FieldType = typeof(decimal) },
                new ImportFieldMeta { FieldName = "TotalCostAmt",     DisplayName = "成本总额", FieldType = typeof(decimal) },
                new ImportFieldMeta { FieldName = "GrossProfit",      DisplayName = "毛利润", FieldType = typeof(decimal) },
                new ImportFieldMeta { FieldName = "CashPayAmt",       DisplayName = "现金收银金额", FieldType = typeof(decimal) },
                new ImportFieldMeta { FieldName = "ChangeAmt",        DisplayName = "找零金额", FieldType = typeof(decimal) },
                new ImportFieldMeta { FieldName = "ElecPayAmt",       DisplayName = "聚合支付金额", FieldType = typeof(decimal) },
                new ImportFieldMeta { FieldName = "ElecTransactionNo",DisplayName = "电子支付流水号", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "MemberCardPayAmt", DisplayName = "会员卡支付金额", FieldType = typeof(decimal) },
                new ImportFieldMeta { FieldName = "MemberNo",         DisplayName = "会员编号", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "YbPayAmt",         DisplayName = "医保支付总额", FieldType = typeof(decimal) },
                new ImportFieldMeta { FieldName = "YbPerPayAmt",      DisplayName = "个人支付金额", FieldType = typeof(decimal) },
                new ImportFieldMeta { FieldName = "IsYbSettlement",   DisplayName = "是否医保结算", FieldType = typeof(bool) },
                new ImportFieldMeta { FieldName = "YbSetlId",         DisplayName = "医保结算编号", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "YbMdtrtId",        DisplayName = "医保就诊编号", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "CashierId",        DisplayName = "收银员Id", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "PromoterId",       DisplayName = "促销员Id", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "IsReturned",       DisplayName = "是否退货", FieldType = typeof(bool) },
                new ImportFieldMeta { FieldName = "ReturnOrderNo",    DisplayName = "退货单号", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "RxNo",             DisplayName = "处方编号", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "CustomerName",     DisplayName = "客户姓名", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "CustomerMobile",   DisplayName = "客户手机号", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "CustomerIdCard",   DisplayName = "客户身份证号", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "PosCode",          DisplayName = "收银机编号", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "Remark",           DisplayName = "备注", FieldType = typeof(string) },
            };
        }
    }
}
