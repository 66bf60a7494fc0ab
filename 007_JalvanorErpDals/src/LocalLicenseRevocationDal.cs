/*
 * Keeps a local list of revoked license token ids: a lookup checks for a non-deleted row with the
 * given Jti, and remote entries are merged in one at a time, skipping blank or already present
 * ids.
 */
using Jalvanor.Erp.Models.Entites;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 本地离线吊销名单 Dal：查询 / 合并 / 检查是否已吊销
    /// </summary>
    public class LocalLicenseRevocationDal : BaseCommonDal<LocalLicenseRevocationEntity, LocalLicenseRevocationEntity>
    {
        /// <summary>
        /// 该 JTI 是否已被吊销
        /// </summary>
        public bool IsRevoked(string jti)
        {
            // Blank ids are reported as not revoked without a query.
            if (string.IsNullOrWhiteSpace(jti)) return false;
            return Orm.Select<LocalLicenseRevocationEntity>()
                .Where(e => e.Jti == jti && e.IsDeleted == false)
                .Any();
        }

        /// <summary>
        /// 全量吊销名单
        /// </summary>
        public List<LocalLicenseRevocationEntity> GetAll()
        {
            return Orm.Select<LocalLicenseRevocationEntity>()
                .Where(e => e.IsDeleted == false)
                .ToList();
        }

        /// <summary>
        /// 合并远端下发的吊销条目（按 Jti 幂等插入）
        /// </summary>
        public void MergeFromRemote(IEnumerable<(string Jti, string LicenseId, string Reason, DateTime RevokedAt)> entries)
        {
            if (entries == null) return;
            foreach (var e in entries)
            {
                if (string.IsNullOrWhiteSpace(e.Jti)) continue;
                // Each entry gets its own existence check, run after any earlier insert in the
                // same call, so a Jti repeated within one batch is stored once.
                var exists = Orm.Select<LocalLicenseRevocationEntity>()
                    .Where(x => x.Jti == e.Jti && x.IsDeleted == false)
                    .Any();
                if (exists) continue;

                // Only the Jti and reason are stored, along with the sync time in UTC.
                Orm.Insert<LocalLicenseRevocationEntity>(new LocalLicenseRevocationEntity
                {
                    Id = Guid.NewGuid(),
                    Jti = e.Jti,
                    Reason = e.Reason ?? string.Empty,
                    SyncedTime = DateTime.UtcNow
                }).ExecuteAffrows();
            }
        }
    }
}
