/*
 * Reads and writes the self-service merchant registry table, sending every statement through
 * OrmDb.Instance.MasterFsql. EnsureTableAndRecover creates the table, and the other methods all
 * query it, so it has to run first. Status codes follow the table definition: 0 queued, 1
 * provisioning, 2 ready, 3 failed. UpdateStatus can set any code, MarkReady sets 2, and
 * RecoverUnfinishedForResume moves stale 0/1 rows to 3 and lists the remaining 0/1 rows for
 * resumption.
 */
using FreeSql;
using Jalvanor.Erp.Models.Entites;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvanor.Erp.Dals.Saas
{
    /// <summary>
    /// SaaS 自助注册：qwx_saas_merchant 注册表数据访问。
    /// 全程强制走主库（Master），建（DDL）与写（DML）同一连接。
    /// IP 防刷用的 COUNT 走 idx_saas_merchant_ip_time 索引。
    /// </summary>
    public class SaasMerchantRegistryDal
    {
        /// <summary>
        /// Resolved on each use. DDL and DML here both go through this master instance, so reads
        /// never fall back to another connection.
        /// </summary>
        private static IFreeSql Master => OrmDb.Instance.MasterFsql;

        /// <summary>
        /// 幂等建表 qwx_saas_merchant（仅主库）。
        /// </summary>
        public void EnsureTableAndRecover()
        {
            // IF NOT EXISTS makes repeat calls a no-op. An existing table is not altered, so
            // column changes in this text do not reach a table that already exists.
            Master.Ado.ExecuteNonQuery(
                "CREATE TABLE IF NOT EXISTS `qwx_saas_merchant` (\n" +
                "  `MerchantId` varchar(32) NOT NULL COMMENT '商户Id(GuidN)',\n" +
                "  `ShopName` varchar(128) NOT NULL DEFAULT '' COMMENT '店铺名称',\n" +
                "  `ContactMobile` varchar(20) NOT NULL DEFAULT '' COMMENT '联系手机号',\n" +
                "  `DbName` varchar(64) NOT NULL DEFAULT '' COMMENT '专属数据库名',\n" +
                "  `Status` int NOT NULL DEFAULT 0 COMMENT '0排队 1开通中 2就绪 3失败',\n" +
                "  `ErrorMessage` varchar(512) NOT NULL DEFAULT '' COMMENT '失败原因',\n" +
                "  `ClientIp` varchar(64) NOT NULL DEFAULT '' COMMENT '注册来源IP',\n" +
                "  `AppStamp` bigint NOT NULL DEFAULT 0 COMMENT '最近AutoUpdate时的应用构建戳',\n" +
                "  `CreatedTime` datetime NOT NULL DEFAULT CURRENT_TIMESTAMP COMMENT '注册时间',\n" +
                "  `ReadyTime` datetime NULL COMMENT '开通完成时间',\n" +
                "  PRIMARY KEY (`MerchantId`),\n" +
                "  KEY `idx_saas_merchant_ip_time` (`ClientIp`,`CreatedTime`)\n" +
                ") ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COMMENT='SaaS商户注册表(仅主库)'",
                null);
        }

        /// <summary>
        /// 将注册超过 24 小时仍处于排队/开通中（0/1）的商户标记为失败（3），
        /// 再按 CreatedTime 返回仍处于 0/1 的商户号，供续跑/重试。
        /// </summary>
        public List<string> RecoverUnfinishedForResume()
        {
            // Runs before the select, so the rows it fails are not returned. Example: at 10:00 the
            // cutoff is 10:00 one day earlier. A Status 1 row created at 09:59 that day becomes 3,
            // while one created at 10:01 stays 1 and is listed. Uses local DateTime.Now.
            Master.Ado.ExecuteNonQuery(
                "UPDATE `qwx_saas_merchant` SET `Status`=?failed, `ErrorMessage`='开通多次中断未完成，请重新注册' " +
                "WHERE `Status` IN (?queued, ?prov) AND `CreatedTime` < ?cutoff",
                new { failed = 3, queued = 0, prov = 1, cutoff = DateTime.Now.AddHours(-24) });

            // Oldest registrations come first, and only the ids are returned.
            return Master.Select<SaasMerchantEntity>()
                .Where(x => x.Status == 0 || x.Status == 1)
                .OrderBy(x => x.CreatedTime)
                .ToList(x => x.MerchantId);
        }

        /// <summary>插入 qwx_saas_merchant 注册表。</summary>
        public void Insert(SaasMerchantEntity entity)
        {
            Master.Insert(entity).ExecuteAffrows();
        }

        /// <summary>按商户号查询注册表。</summary>
        public SaasMerchantEntity GetById(string merchantId)
        {
            // A blank or whitespace id returns null without querying.
            if (string.IsNullOrWhiteSpace(merchantId)) return null;
            return Master.Select<SaasMerchantEntity>().Where(x => x.MerchantId == merchantId).ToOne();
        }

        /// <summary>按专属库名反查商户。</summary>
        public SaasMerchantEntity GetByDbName(string dbName)
        {
            if (string.IsNullOrWhiteSpace(dbName)) return null;
            return Master.Select<SaasMerchantEntity>().Where(x => x.DbName == dbName).ToOne();
        }

        /// <summary>全量商户数。强制 Master。</summary>
        public long CountAll()
        {
            return Master.Select<SaasMerchantEntity>().Count();
        }

        /// <summary>指定 IP 在 since 之后的注册数。</summary>
        public long CountByIpSince(string clientIp, DateTime since)
        {
            // A blank IP returns 0 however many rows exist. The filter fits
            // idx_saas_merchant_ip_time: equality on ClientIp, then a range on CreatedTime with
            // since inclusive.
            if (string.IsNullOrWhiteSpace(clientIp)) return 0;
            return Master.Select<SaasMerchantEntity>()
                .Where(x => x.ClientIp == clientIp && x.CreatedTime >= since)
                .Count();
        }

        /// <summary>更新开通状态（写入 status/error_message）。强制主库。</summary>
        public void UpdateStatus(string merchantId, int status, string errorMessage = null)
        {
            // Null becomes an empty string for the NOT NULL column. Longer text is cut to its
            // first 500 characters, so a 620-character message keeps 500.
            var err = (errorMessage ?? string.Empty);
            if (err.Length > 500) err = err.Substring(0, 500);
            // Affected rows are not checked, so an unknown merchantId updates nothing and raises
            // no error.
            Master.Update<SaasMerchantEntity>()
                .Set(x => x.Status, status)
                .Set(x => x.ErrorMessage, err)
                .Where(x => x.MerchantId == merchantId)
                .ExecuteAffrows();
        }

        /// <summary>开通完成：status=2，写入 ready_time 与当前 AppStamp。强制主库。</summary>
        public void MarkReady(string merchantId, long appStamp)
        {
            // Also clears ErrorMessage, so a merchant that failed earlier shows no old reason once
            // ready. ReadyTime is local server time.
            Master.Update<SaasMerchantEntity>()
                .Set(x => x.Status, 2)
                .Set(x => x.ErrorMessage, string.Empty)
                .Set(x => x.ReadyTime, DateTime.Now)
                .Set(x => x.AppStamp, appStamp)
                .Where(x => x.MerchantId == merchantId)
                .ExecuteAffrows();
        }

        /// <summary>按注册时间倒序取商户（limit 非正时取 50 条）。</summary>
        public List<SaasMerchantEntity> ListForStatus(int limit)
        {
            // A limit of 0 or -5 falls back to 50. Newest registrations come first.
            return Master.Select<SaasMerchantEntity>()
                .OrderByDescending(x => x.CreatedTime)
                .Limit(limit > 0 ? limit : 50)
                .ToList();
        }

        /// <summary>按商户回写 AppStamp。强制主库。</summary>
        public void TouchAppStamp(string merchantId, long appStamp)
        {
            // Changes only AppStamp and leaves Status and the time columns untouched.
            Master.Update<SaasMerchantEntity>()
                .Set(x => x.AppStamp, appStamp)
                .Where(x => x.MerchantId == merchantId)
                .ExecuteAffrows();
        }
    }
}
