namespace Jalvanor.Erp.Models.Dtos.Mobile
{
    /// <summary>
    /// 合规检查中间表（读取分页）
    /// </summary>
    public class MobileMedicalComplianceItemDto
    {
        /// <summary>商品编号</summary>
        public string GoodCode { get; set; } = string.Empty;

        /// <summary>商品名称</summary>
        public string GoodName { get; set; } = string.Empty;

        /// <summary>规格</summary>
        public string Spec { get; set; } = string.Empty;

        /// <summary>单位</summary>
        public string Unit { get; set; } = string.Empty;

        /// <summary>售价</summary>
        public decimal SalePrice { get; set; }

        /// <summary>厂家</summary>
        public string Factory { get; set; } = string.Empty;

        /// <summary>医保编码</summary>
        public string MedicalInsuranceCode { get; set; } = string.Empty;

        /// <summary>医保项目编号</summary>
        public string ProjectCode { get; set; } = string.Empty;

        /// <summary>医保名称</summary>
        public string MedicalInsuranceName { get; set; } = string.Empty;

        /// <summary>医保目录类型名称</summary>
        public string CatalogName { get; set; } = string.Empty;

        /// <summary>状态 NotMapped/Mapped</summary>
        public string Status { get; set; } = "NotMapped";

        /// <summary>状态显示名称</summary>
        public string StatusLabel { get; set; } = string.Empty;

        /// <summary>严重级别 0=Normal/1=Warning/2=Critical</summary>
        public int Severity { get; set; }

        /// <summary>是否已对码</summary>
        public bool IsMedicalInsuranceMapped { get; set; }

        /// <summary>问题描述</summary>
        public string IssueText { get; set; } = string.Empty;
    }
}
