using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 药品匹配统一结果。
    /// </summary>
    public class DrugMatchResultDto
    {
        /// <summary>是否匹配成功。</summary>
        public bool Matched { get; set; }
        /// <summary>数据来源，默认 "none"。</summary>
        public string Source { get; set; } = "none";
        /// <summary>外部药品Id。</summary>
        public string ExternalDrugId { get; set; } = string.Empty;
        /// <summary>国药准字。</summary>
        public string ApprovalNumber { get; set; } = string.Empty;
        /// <summary>药品名。</summary>
        public string DrugName { get; set; } = string.Empty;
        /// <summary>产品名。</summary>
        public string GoodsName { get; set; } = string.Empty;
        /// <summary>生产企业。</summary>
        public string ProdCorpName { get; set; } = string.Empty;
        /// <summary>生产企业地址。</summary>
        public string ProdCorpAddr { get; set; } = string.Empty;
        /// <summary>剂型。</summary>
        public string Form { get; set; } = string.Empty;
        /// <summary>规格。</summary>
        public string Standard { get; set; } = string.Empty;
        /// <summary>包装规格。</summary>
        public string PackageNorm { get; set; } = string.Empty;
        /// <summary>条码 / 监管码。</summary>
        public string BarCode { get; set; } = string.Empty;
        /// <summary>是否OTC标志。</summary>
        public string IfOtc { get; set; } = string.Empty;
        /// <summary>是否基药。</summary>
        public string IfBaseDrug { get; set; } = string.Empty;
        /// <summary>原始图片数据（字符串）。</summary>
        public string LogoPic { get; set; } = string.Empty;
        /// <summary>图片地址列表。</summary>
        public List<string> ImageUrls { get; set; } = new();
    }
}
