/*
 * Describes one SaaS merchant row in qwx_saas_merchant, keyed by the string MerchantId, with shop
 * name, contact mobile, dedicated database name, provisioning status, failure reason, build stamp
 * and source IP. Unlike the BaseEntity types, it declares every column itself.
 */
using FreeSql.DataAnnotations;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// SaaS 商户注册表（Master 库唯一真相源）
    /// 禁用 FreeSql 自动建表，由手工 SQL 统一创建并保留中文列注释
    /// </summary>
    [Description("SaaS商户注册表")]
    [Table(Name = "qwx_saas_merchant", DisableSyncStructure = true)]
    public class SaasMerchantEntity
    {
        /// <summary>
        /// Sole primary key, a string of up to 32 characters; it is empty on a new instance until
        /// assigned.
        /// </summary>
        [Description("商户Id")]
        [Column(IsPrimary = true, DbType = "varchar(32)")]
        public string MerchantId { get; set; } = string.Empty;

        [Description("店铺名称")]
        [Column(DbType = "varchar(128)")]
        public string ShopName { get; set; } = string.Empty;

        [Description("管理人手机号")]
        [Column(DbType = "varchar(20)")]
        public string ContactMobile { get; set; } = string.Empty;

        [Description("专属数据库名")]
        [Column(DbType = "varchar(64)")]
        public string DbName { get; set; } = string.Empty;

        [Description("开通状态")]
        public int Status { get; set; }

        [Description("失败原因")]
        [Column(DbType = "varchar(512)")]
        public string ErrorMessage { get; set; } = string.Empty;

        [Description("应用构建戳")]
        public long AppStamp { get; set; }

        [Description("来源IP")]
        [Column(DbType = "varchar(64)")]
        public string ClientIp { get; set; } = string.Empty;

        [Description("注册时间")]
        public DateTime CreatedTime { get; set; }

        /// <summary>
        /// ReadyTime is the only nullable date here and stays null until set, while CreatedTime, a
        /// plain DateTime, can never be null.
        /// </summary>
        [Description("开通完成时间")]
        public DateTime? ReadyTime { get; set; }
    }
}
