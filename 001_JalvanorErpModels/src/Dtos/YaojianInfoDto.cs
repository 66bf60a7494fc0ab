using System.Collections.Generic;
using Jalvanor.Erp.Models.Dtos.Base;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 药监药品信息DTO
    /// </summary>
    public class YaojianInfoDto
    {
        /// <summary>药监ID</summary>
        public string Id { get; set; } = string.Empty;
        /// <summary>药品编码</summary>
        public string DrugCode { get; set; } = string.Empty;
        /// <summary>批准文号</summary>
        public string ApprovalNumber { get; set; } = string.Empty;
        /// <summary>药品名称</summary>
        public string ProductName { get; set; } = string.Empty;
        /// <summary>剂型</summary>
        public string DosageForm { get; set; } = string.Empty;
        /// <summary>规格</summary>
        public string Specification { get; set; } = string.Empty;
        /// <summary>上市许可持有人</summary>
        public string LicenseHolder { get; set; } = string.Empty;
        /// <summary>上市许可持有人(英文)</summary>
        public string LicenseHolderEn { get; set; } = string.Empty;
        /// <summary>生产厂家</summary>
        public string Manufacturer { get; set; } = string.Empty;
        /// <summary>生产厂家(英文)</summary>
        public string ManufacturerEn { get; set; } = string.Empty;
        /// <summary>药品编码备注</summary>
        public string DrugCodeRemark { get; set; } = string.Empty;
        /// <summary>数据来源</summary>
        public string Source { get; set; } = string.Empty;
    }

    /// <summary>
    /// 药监药品搜索结果
    /// </summary>
    public class YaojianSearchResultDto 
    {
        /// <summary>总记录数</summary>
        public long TotalCount { get; set; }
        /// <summary>药品列表</summary>
        public List<YaojianInfoDto> Items { get; set; } = new();
    }

    /// <summary>
    /// 药材图片DTO
    /// </summary>
    public class DrugImageResultDto
    {
        /// <summary>是否匹配</summary>
        public bool Matched { get; set; }
        /// <summary>批准文号</summary>
        public string ApprovalNumber { get; set; } = string.Empty;
        /// <summary>外部药品ID</summary>
        public string ExternalDrugId { get; set; } = string.Empty;
        /// <summary>图片URL列表</summary>
        public List<string> ImageUrls { get; set; } = new();
    }

    /// <summary>
    /// 批量匹配请求
    /// </summary>
    public class YaojianBatchMatchRequestDto
    {
        /// <summary>批准文号列表</summary>
        public List<string> ApprovalNumbers { get; set; } = new();
    }

    /// <summary>
    /// 批量匹配结果项
    /// </summary>
    public class YaojianBatchMatchItemDto 
    {
        /// <summary>批准文号</summary>
        public string ApprovalNumber { get; set; } = string.Empty;
        /// <summary>匹配数量</summary>
        public int MatchCount { get; set; }
        /// <summary>药品记录 (可选)</summary>
        public YaojianInfoDto Record { get; set; }
    }

    /// <summary>
    /// 批量匹配结果
    /// </summary>
    public class YaojianBatchMatchResultDto
    {
        /// <summary>匹配结果项</summary>
        public List<YaojianBatchMatchItemDto> Items { get; set; } = new();
    }
}
