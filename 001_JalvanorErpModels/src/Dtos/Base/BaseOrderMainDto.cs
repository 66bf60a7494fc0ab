/*
 * Extends the base DTO with order header fields: an OrderType, an order number and an order time.
 * BusiOrderNo and BusiId are read-only views of OrderNo and Id. Id is rendered with Guid.ToString,
 * so it uses the hyphenated default format. These two views, along with RowNumber and
 * ShowRowNumber, are excluded from column mapping, so they exist only in memory.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using FreeSql.DataAnnotations;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Dtos.Base
{
    /// <summary>
    /// OrderTime is initialised from DateTime.Now, so an unset order time is the local construction
    /// moment, not UTC.
    /// </summary>
    [Table( DisableSyncStructure = true)]
    public class BaseOrderMainDto : BaseDto, IOrderMainEntity, IAttachmentContainer, IAbsoluteRowNumberModel
    {

        /// <summary>
        /// 订单类型
        /// </summary>
        [Description("订单类型")]
        public virtual OrderType OrderType { get; set; }



        /// <summary>
        /// 单据编号
        /// </summary>
        [Description("单据编号")]
        public virtual string OrderNo { get; set; }

        /// <summary>
        /// 业务单号
        /// </summary>
        [Column(IsIgnore = true)]
        public string BusiOrderNo => OrderNo;

        /// <summary>
        /// 业务Id
        /// </summary>
        [Column(IsIgnore = true)]
        public string BusiId => Id.ToString();

        /// <summary>
        /// 行号
        /// </summary>
        [Column(IsIgnore = true)]
        public int RowNumber { get; set; }

        /// <summary>
        /// 是否显示行号
        /// </summary>
        [Column(IsIgnore = true)]
        public bool ShowRowNumber { get; set; }



        /// <summary>
        /// 订单时间
        /// </summary>
        [Description("订单时间")]
        public virtual DateTime OrderTime { get; set; } = DateTime.Now;
    }
}
