/*
 * Caches public signing keys by kid through the Orm inherited from BaseCommonDal, and treats rows
 * flagged IsDeleted as absent. GetByKid and GetAll read only non-deleted rows. Upsert uses
 * GetByKid to choose between inserting a new row and updating the found row by its Id.
 */
using System;
using System.Collections.Generic;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals
{
    /// <summary>公钥缓存 Dal。</summary>
    public class LocalSigningKeyCacheDal : BaseCommonDal<LocalSigningKeyCacheEntity, LocalSigningKeyCacheEntity>
    {
        /// <summary>按 Kid 取一条记录（返回实体）。</summary>
        public LocalSigningKeyCacheEntity GetByKid(string kid)
        {
            // A blank or whitespace kid returns null without querying, the same result as a
            // missing row.
            if (string.IsNullOrWhiteSpace(kid)) return null;
            return Orm.Select<LocalSigningKeyCacheEntity>()
                .Where(e => e.Kid == kid && !e.IsDeleted)
                .ToOne();
        }

        /// <summary>拉取全部未删除记录。</summary>
        public List<LocalSigningKeyCacheEntity> GetAll()
        {
            return Orm.Select<LocalSigningKeyCacheEntity>()
                .Where(e => !e.IsDeleted)
                .ToList();
        }

        /// <summary>
        /// 写入 / Upsert：Kid 为键，存在则更新公钥材料与状态，否则插入。
        /// </summary>
        public void Upsert(string kid, string pem, string algorithm,
            DateTime? validFrom, DateTime? validUntil, string status)
        {
            // If either kid or pem is blank, the call does nothing and reports nothing.
            if (string.IsNullOrWhiteSpace(kid) || string.IsNullOrWhiteSpace(pem)) return;

            // Soft-deleted rows are skipped here, so a kid whose only row is deleted gets a new
            // inserted row.
            var existing = GetByKid(kid);
            if (existing == null)
            {
                // A null algorithm becomes "RS256" and a null status becomes "active"; SyncedTime
                // is stamped in UTC.
                Orm.Insert(new LocalSigningKeyCacheEntity
                {
                    Id = Guid.NewGuid(),
                    Kid = kid,
                    PublicKeyPem = pem,
                    Algorithm = algorithm ?? "RS256",
                    ValidFrom = validFrom,
                    ValidUntil = validUntil,
                    Status = status ?? "active",
                    SyncedTime = DateTime.UtcNow
                }).ExecuteAffrows();
            }
            else
            {
                // Matches on the Id found above, and overwrites every field, including null
                // validity dates.
                Orm.Update<LocalSigningKeyCacheEntity>()
                    .Set(e => e.PublicKeyPem, pem)
                    .Set(e => e.Algorithm, algorithm ?? "RS256")
                    .Set(e => e.ValidFrom, validFrom)
                    .Set(e => e.ValidUntil, validUntil)
                    .Set(e => e.Status, status ?? "active")
                    .Set(e => e.SyncedTime, DateTime.UtcNow)
                    .Where(e => e.Id == existing.Id)
                    .ExecuteAffrows();
            }
        }
    }
}
