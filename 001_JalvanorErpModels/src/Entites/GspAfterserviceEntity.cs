namespace Jalvanor.Erp.Models.Entites
{
    using System;
    using FreeSql.DataAnnotations;
    using Jalvanor.Erp.Models.Entites.Base;
    using System.ComponentModel;

    /// <summary>
    /// 客户售后服务实体
    ///  字段名  数据类型    大小  默认值   允许为空  注释
    ///  ServiceID   string  32      Y   ID编码
    ///  AfterServiceMessage string  1024    Y   售后情况说明
    ///  EnterTime   DateTime        Y   录入时间
    ///  GoodCode    string  32      Y   商品编码
    ///  PersonCharge    string  32      Y   商品质量负责人
    ///  PersonChargeID  Int         Y   商品质量负责人编号
    ///  Phone   string  32      Y   联系电话
    ///  PurchaserName   string  32      Y   购买人姓名
    ///  SaleNo  string  32      Y   销售单号
    ///  IsAfterService  Boolean     false   Y   是否属于售后范围之内
    /// </summary>
    [Table(Name = "qwx_gsp_afterservice")]
    public class GspAfterserviceEntity : BaseEntity
    {
        /// <summary>
        /// ID编码
        /// </summary>
        [Column(StringLength = 32, IsPrimary = true)]
        [Description("ID编码")]
        public string ServiceID { get; set; }

        /// <summary>
        /// 售后情况说明
        /// </summary>
        [Column(StringLength = 1024, IsNullable = true)]
        [Description("售后情况说明")]
        public string AfterServiceMessage { get; set; }

        /// <summary>
        /// 录入时间
        /// </summary>
        [Column(DbType = "datetime", IsNullable = true)]
        [Description("录入时间")]
        public DateTime? EnterTime { get; set; }

        /// <summary>
        /// 商品编码
        /// </summary>
        [Column(StringLength = 32, IsNullable = true)]
        [Description("商品编码")]
        public string GoodCode { get; set; }

        /// <summary>
        /// 商品质量负责人
        /// </summary>
        [Column(StringLength = 32, IsNullable = true)]
        [Description("商品质量负责人")]
        public string PersonCharge { get; set; }

        /// <summary>
        /// 商品质量负责人编号
        /// </summary>
        [Column(DbType = "int", IsNullable = true)]
        [Description("商品质量负责人编号")]
        public int? PersonChargeID { get; set; }

        /// <summary>
        /// 联系电话
        /// </summary>
        [Column(StringLength = 32, IsNullable = true)]
        [Description("联系电话")]
        public string Phone { get; set; }

        /// <summary>
        /// 购买人姓名
        /// </summary>
        [Column(StringLength = 32, IsNullable = true)]
        [Description("购买人姓名")]
        public string PurchaserName { get; set; }

        /// <summary>
        /// 销售单号
        /// </summary>
        [Column(StringLength = 32, IsNullable = true)]
        [Description("销售单号")]
        public string SaleNo { get; set; }

        /// <summary>
        /// 是否属于售后范围之内
        /// </summary>
        [Column(CanInsert = false, IsNullable = true)]
        [Description("是否属于售后范围之内")]
        public bool? IsAfterService { get; set; } = false;
    }
}
