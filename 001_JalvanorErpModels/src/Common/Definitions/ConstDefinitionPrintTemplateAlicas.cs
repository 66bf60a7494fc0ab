/*
 * Supplies the label table for the goods first-approval print template. Each key is a field name,
 * and each value is the Chinese caption printed with it.
 */
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Common.Definitions
{
    public class ConstDefinitionPrintTemplateAlicas
    {
        /// <summary>
        /// 租户ID
        /// </summary>
        public static string TenantId { get; set; }

        /// <summary>
        /// 商品首营审批
        /// </summary>
        public Dictionary<string, string> GoodsFirstApv
        {
            get
            {
                // The getter builds a new dictionary on every read, so a caller can change the
                // returned table without affecting later reads or other callers.
                return new Dictionary<string, string>()
                {
                    { "GoodCode","商品码"},
                    { "RptPersonName","填报人姓名"},
                    { "RptDate","填报日期"},
                    { "ProductName","通用名"},
                    { "GoodsSpec","规格"},
                    { "GoodsUsefulTimeLen","有效期时长"},
                    { "GoodsSalePrice","商品价格"},
                    { "GoodsAprvno","批准文号"},
                    { "GoodsFactory","生产厂家"},
                    { "FactoryAddress","生产厂家地址"},

                    { "BusinessView","业务部门审批意见"},
                    { "QualityView","质量部门审批意见"},
                    { "ManagerView","企业负责人审批意见"},
                    { "BusinessManagerName","业务部门负责人"},
                    { "QualityAuditPersonName","质量管理负责人"},
                    { "ManagerPersonName","主管部门负责人"},
                    { "BusinessReportDate","业务报告日期"},
                    { "QualityAuditDate","质量审核日期"},
                    { "ManagerDate","管理日期"},
                    { "DoesType","剂型"},
                    { "NewPurcPrice","采购价"},
                    { "QltyStandard","质量标准"},
                    { "StorageCdtion","储藏条件"},
                    { "FactoryAddr","生产厂家地址"},
                    { "IndicationAndMainFction","适应症及主治功能"}
                };
            }
        }
    }
}
