using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos.Base;
using System;
using System.ComponentModel.DataAnnotations;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 监管码信息列表展示Dto
    /// </summary>
    public class TraceCodeMapListDto : BaseDto
    {
        /// <summary>
        /// 监管码
        /// </summary>
        public string MonCode { get; set; } = string.Empty;

        /// <summary>
        /// 商品码
        /// </summary>
        public string GoodCode { get; set; } = string.Empty;

        /// <summary>
        /// 商品批号
        /// </summary>
        public string BatchNo { get; set; } = string.Empty;

        /// <summary>
        /// 商品包装规格
        /// </summary>
        public string PackageSpec { get; set; } = string.Empty;

        /// <summary>
        /// 追溯码编码
        /// </summary> 
        public string Code { get; set; } = string.Empty;

        /// <summary>
        /// 追溯码级别,包装或项目  0=4级 1=6 2-8 3-10  对应说明 医药包装级别编码标识代码
        /// 取值范围：
        /// 0	项目（X）
        /// 1	小包装（1）
        /// 2	中包装（2）
        /// 3	大包装（3）
        /// </summary>
        public string CodeLevel { get; set; } = string.Empty;

        /// <summary>
        /// 是否拆零
        /// </summary>
        public bool IsChaiLing { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string GoodName { get; set; } = string.Empty;

        /// <summary>
        /// 规格
        /// </summary>
        public string Spec { get; set; } = string.Empty;

        /// <summary>
        /// 生产厂家
        /// </summary>
        public string Factory { get; set; } = string.Empty;

        /// <summary>
        /// 单位
        /// </summary>
        public string Unit { get; set; } = string.Empty;

        /// <summary>
        /// 批准文号
        /// </summary>
        public string Aprvno { get; set; } = string.Empty;

        /// <summary>
        /// 供应商名称
        /// </summary>
        [FreeSql.DataAnnotations.Column(IsIgnore = true)]
        public string SupplierName { get; set; } = string.Empty;

        /// <summary>
        /// 关联的采购入库单
        /// </summary>
        [FreeSql.DataAnnotations.Column(IsIgnore = true)]
        public string BuyinOrderNo { get; set; } = string.Empty;

        /// <summary>
        /// 关联的采购入库单时间
        /// </summary>
        [FreeSql.DataAnnotations.Column(IsIgnore = true)]
        public DateTime? BuyinOrderTime { get; set; }

        /// <summary>
        /// 最后一单操作类型
        /// </summary>
        public OrderType? LastOperationType { get; set; }

        /// <summary>
        /// 最后一单操作时间
        /// </summary>
        public DateTime? LastOperationTime { get; set; }

        /// <summary>
        /// 商品类型
        /// </summary>
        public GoodsType? GoodType { get; set; }

    }
}
