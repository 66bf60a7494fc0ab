/*
 * Stores one approval form in qwx_goods_firstapvtable, with OrderType defaulting to SYSP and
 * OrderTime set to DateTime.Now when the object is constructed. The form has a reporter plus four
 * sign-off stages: business, quality, quality credit and manager. Each stage repeats the same four
 * columns: a person Id string, an opinion of up to 64 characters, a nullable date and a success
 * flag. Seven more booleans record which supporting documents are attached. Nothing in the type
 * enforces the order of the stages or links one stage's fields to another's. Any workflow rules
 * belong to the code that fills the form.
 */
namespace Jalvanor.Erp.Models.Entites
{
    using System;
    using FreeSql.DataAnnotations;
    using Jalvanor.Erp.Models.Common.Enums;
    using Jalvanor.Erp.Models.Entites.Base;
    using System.ComponentModel;

    /// <summary>
    /// This class does not override Id, unlike the other entities here that map Id to varchar(36).
    /// The key therefore keeps whatever mapping it inherits from BaseEntity.
    /// </summary>
    [Table(Name = "qwx_goods_firstapvtable")]
    public class GoodsFirstApvtableEntity : BaseEntity
    {
        /// <summary>
        /// 单据编号
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("单据编号")]
        public string OrderNo { get; set; }


        /// <summary>
        /// RptPersonId holds the Id of the person who filled in the form. It is kept as a plain
        /// string, not a Guid.
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("填报人Id")]
        public string RptPersonId { get; set; }

        /// <summary>
        /// RptDate is nullable in both C# and the column, so a row can be saved before any report
        /// date is known.
        /// </summary>
        [Column(IsNullable = true)]
        public DateTime? RptDate { get; set; }

        /// <summary>
        /// SupplierId is a nullable varchar(36) string. Nothing in this class ties it to a supplier
        /// record.
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("供应商Id")]
        public virtual string SupplierId { get; set; }


        /// <summary>
        /// 业务部门负责人Id
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("业务部门负责人Id")]
        public string BusinessManagerId { get; set; }

        /// <summary>
        /// 业务部门审批意见
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("业务部门审批意见")]
        public string BusinessView { get; set; }

        /// <summary>
        /// BusinessReportDate is the date of the business stage. It pairs with BusinessManagerId
        /// and BusinessView.
        /// </summary>
        [Column(IsNullable = true)]
        public DateTime? BusinessReportDate { get; set; }

        /// <summary>
        /// IsBusinessAuditSuccess is a non-nullable bool that defaults to false. A stage that has
        /// not been reviewed reads the same as one that was rejected, so check BusinessReportDate
        /// to tell the two apart.
        /// </summary>
        [Column(IsNullable = true)]
        public bool IsBusinessAuditSuccess { get; set; }

        /// <summary>
        /// 质量管理负责人Id
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("质量管理负责人Id")]
        public string QualityAuditPersonId { get; set; }

        /// <summary>
        /// 质量部门审批意见
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("质量部门审批意见")]
        public string QualityView { get; set; }

        /// <summary>
        /// QualityAuditDate is the date of the quality-management stage, paired with
        /// QualityAuditPersonId and QualityView.
        /// </summary>
        [Column(IsNullable = true)]
        public DateTime? QualityAuditDate { get; set; }

        /// <summary>
        /// IsQualityAuditSuccess defaults to false, like the other stage flags. A missing
        /// QualityAuditDate is the only way to tell that this stage has not been reached yet.
        /// </summary>
        [Column(IsNullable = true)]
        public bool IsQualityAuditSuccess { get; set; }

        /// <summary>
        /// 质量信誉考察人
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("质量信誉考察人")]
        public string QualityCreditPersonId { get; set; }

        /// <summary>
        /// 质量信誉考察意见
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("质量信誉考察意见")]
        public string QualityCreditView { get; set; }

        /// <summary>
        /// QualityCreditDate is the date of the quality-credit inspection, paired with
        /// QualityCreditPersonId and QualityCreditView.
        /// </summary>
        [Column(IsNullable = true)]
        public DateTime? QualityCreditDate { get; set; }

        /// <summary>
        /// IsQualityCreditAuditSuccess starts out false. Its meaning only becomes clear together
        /// with QualityCreditDate.
        /// </summary>
        [Column(IsNullable = true)]
        public bool IsQualityCreditAuditSuccess { get; set; }

        /// <summary>
        /// 主管部门负责人Id
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("主管部门负责人Id")]
        public string ManagerPersonId { get; set; }

        /// <summary>
        /// 企业负责人审批意见
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("企业负责人审批意见")]
        public string ManagerView { get; set; }

        /// <summary>
        /// ManagerDate is the date of the manager sign-off, paired with ManagerPersonId and
        /// ManagerView.
        /// </summary>
        [Column(IsNullable = true)]
        public DateTime? ManagerDate { get; set; }

        /// <summary>
        /// IsManagerAuditSuccess defaults to false, so a new form reads as not approved at every
        /// stage until each flag is set.
        /// </summary>
        [Column(IsNullable = true)]
        public bool IsManagerAuditSuccess { get; set; }


        /// <summary>
        /// 是否附药品生产批件
        /// </summary>
        [Column(IsNullable = true)]
        public bool IsYaopinShengChanPiJian { get; set; }
        /// <summary>
        /// 是否附药品注册标准
        /// </summary>
        [Column(IsNullable = true)]
        public bool IsYaopinZhuCeBiaoZhun { get; set; }
        /// <summary>
        /// 是否附药品质量标准
        /// </summary>
        [Column(IsNullable = true)]
        public bool IsYaopinZhiLiangBiaoZhun { get; set; }
        /// <summary>
        /// 是否附药品检测报告
        /// </summary>
        [Column(IsNullable = true)]
        public bool IsYaopinJianCeBaoGao { get; set; }
        /// <summary>
        /// 是否附药品合格证
        /// </summary>
        [Column(IsNullable = true)]
        public bool IsYaopinHeGeZheng { get; set; }
        /// <summary>
        /// 是否附药品包装说明
        /// </summary>
        [Column(IsNullable = true)]
        public bool IsYaopinBaoZhuangShuoMing { get; set; }
        /// <summary>
        /// 是否附药品物价批文
        /// </summary>
        [Column(IsNullable = true)]
        public bool IsYaopinWuJiaPiWen { get; set; }


        /// <summary>
        /// 商品编码（对应goods.Code） varchar(8)
        /// </summary>
        [Column(DbType = "varchar(8)", IsNullable = true)]
        [Description("商品码")]
        public virtual string GoodCode { get; set; } = string.Empty;

        /// <summary>
        /// 订单类型
        /// </summary>
        [Description("订单类型")]
        [Column(MapType = typeof(int), IsNullable = true)]
        public OrderType OrderType { get; set; } = OrderType.SYSP;

        /// <summary>
        /// 订单时间
        /// </summary>
        [Column(IsNullable = true)]
        [Description("订单时间")]
        public DateTime OrderTime { get; set; } = DateTime.Now;

    }
}
