/*
 * One monitoring code scanned against one line of a trade document. The line is identified by
 * OrderType, OrderNo and ListId, the goods by GoodCode and BatchNo. The record also carries the
 * code's quantity, the audit, verify and split-pack flags, and the package details of the scanned
 * code. AuditStatus is virtual, so a derived DTO can change how it is stored or read.
 */
using Jalvanor.Erp.Models.Dtos.Base;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// Marked DisableSyncStructure, so FreeSql maps this class for queries without syncing a table
    /// for it.
    /// </summary>
    [FreeSql.DataAnnotations.Table(DisableSyncStructure = true)]
    public class TradeMoncodeDto : BaseDto
    {
        /// <summary>
        /// 单据类型（进销存业务类型）
        /// </summary>
        [Description("订单类型")]
        public Jalvanor.Erp.Models.Common.Enums.OrderType OrderType { get; set; } = Jalvanor.Erp.Models.Common.Enums.OrderType.None;

        /// <summary>
        /// 交易单号
        /// </summary>
        [Description("交易单号")]
        public string OrderNo { get; set; }

        /// <summary>
        /// 单据时间
        /// </summary>
        [Description("单据时间")]
        public DateTime? OrderTime { get; set; }

        /// <summary>
        /// 交易明细ID
        /// </summary>
        [Description("交易明细ID")]
        public string ListId { get; set; }

        /// <summary>
        /// 商品码
        /// </summary>
        [Description("商品码")]
        public string GoodCode { get; set; }

        /// <summary>
        /// 批号
        /// </summary>
        [Description("批号")]
        public string BatchNo { get; set; }

        /// <summary>
        /// 监管码
        /// </summary>
        [Description("监管码")]
        public string MonCode { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        [Description("数量")]
        public int Quantity { get; set; }

        /// <summary>
        /// 单据审核状态
        /// 审核通过后才能进行后续操作
        /// UI相关校验：审核未通过时禁止删除/编辑
        /// </summary>
        [Description("单据审核状态")]
        public virtual Jalvanor.Erp.Models.Common.Enums.AuditStatus AuditStatus { get; set; }

        /// <summary>
        /// 是否复核
        /// 是否可以接收入库/出库
        /// 数据接收入库的时候 才能入库进来
        /// 库存出库的时候 才能出库
        /// UI相关校验：复核未通过时禁止删除/编辑
        /// </summary>
        [Description("是否复核")]
        public bool IsVerify { get; set; }

        /// <summary>
        /// 是否拆零
        /// 接收入库数据时的一个标记
        /// </summary>
        [Description("是否拆零")]
        public bool IsChaiLing { get; set; }

        #region 追溯码类 贯通主监管码 子监管码 在所有保存监管码的地方 加入到返回信息中 以此区分 应对如果两次扫码都是无效的 但却不知道是那次扫码无效的情况
        /// <summary>
        /// These six strings have no initializer, unlike the string.Empty defaults in the sibling
        /// DTOs, so each stays null unless filled.
        /// </summary>
        public string PackageSpec { get; set; }
        public string Code { get; set; }
        public string CodeLevel { get; set; }
        /// <summary>
        /// Stored as a string, so any arithmetic on the package amount must first parse it and
        /// handle empty or null text.
        /// </summary>
        public string PkgAmount { get; set; }
        /// <summary>
        /// Also a string, so the same parsing is needed before this amount is used as a number.
        /// </summary>
        public string PrepnAmount { get; set; }
        public string PrepnSpec { get; set; }

        #endregion
    }
}
