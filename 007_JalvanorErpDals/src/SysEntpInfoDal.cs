/*
 * Manages the single enterprise registration record, the RegEntpInfoEntity row keyed by
 * Guid.Empty. It reads that row, overwrites it from user or admin input, and stores activation,
 * API-secret and last-online fields. Update and UpsertFromAdmin always call
 * SysContext.RefreshEntpInfo afterwards, SaveActivationResult and SaveTenantApiSecret call it only
 * when a row changed, and UpdateLastSeenOnline never does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Mapster;

namespace Jalvanor.Erp.Dals
{
    public class SysEntpInfoDal : BaseCommonDal<RegEntpInfoEntity, RegEntpInfoDto>
    {
        private readonly ISystemContext SysContext;
        public SysEntpInfoDal(ISystemContext sysContext)
        {
            // The context is required because every writer but UpdateLastSeenOnline refreshes
            // through it.
            SysContext = sysContext ?? throw new ArgumentNullException(nameof(sysContext));
        }

        public RegEntpInfoDto GetRegEntpInfo()
        {
            return Orm.Select<RegEntpInfoEntity>().Where(it => it.Id == Guid.Empty).ToOne<RegEntpInfoDto>();
        }

        public RegEntpInfoDto Update(RegEntpInfoDto input)
        {
            if (input is null)
            {
                throw new Exception("无效的注册信息");
            }

            // The stored row is read first so that the EntpName rule below can see what is already
            // saved.
            var item = Orm.Select<RegEntpInfoEntity>().Where(it => it.Id == Guid.Empty).ToOne();
            var data = new List<RegEntpInfoEntity> { input.Adapt<RegEntpInfoEntity>() };

            // SetSource takes every column from the input except Mobile, which this path never
            // changes.
            var updateObj = Orm.Update<RegEntpInfoEntity>()
                  .SetSource(data, a => a.Id)
                  .IgnoreColumns(it => it.Mobile); // 忽略更新手机号码

            // Once a name is stored it cannot be changed here; an empty stored name lets the first
            // one through.
            if (!string.IsNullOrWhiteSpace(item.EntpName))
            {
                updateObj = updateObj.IgnoreColumns(it => it.EntpName); // 如果已经注册了，那么忽略更新企业名称
            }

            updateObj.Where(it => it.Id == Guid.Empty)
                .ExecuteAffrows();

            // Re-reads after the write so the caller gets the stored values, then refreshes the
            // context.
            var result = Orm.Select<RegEntpInfoEntity>().Where(it => it.Id == Guid.Empty).ToOne<RegEntpInfoDto>();
            SysContext.RefreshEntpInfo();
            return result;
        }

        public RegEntpInfoDto UpsertFromAdmin(RegEntpInfoDto input)
        {
            if (input is null)
            {
                throw new ArgumentNullException(nameof(input));
            }

            var existing = Orm.Select<RegEntpInfoEntity>()
                .Where(it => it.Id == Guid.Empty)
                .ToOne();

            var data = input.Adapt<RegEntpInfoEntity>();
            // Forcing the Id makes admin input always target the single row, whatever Id it
            // carried.
            data.Id = Guid.Empty;
            // A blank Mobile or one containing '*' keeps the stored number; with nothing stored,
            // the input value is written as given.
            if (string.IsNullOrWhiteSpace(data.Mobile) || data.Mobile.Contains('*'))
            {
                if (!string.IsNullOrWhiteSpace(existing?.Mobile))
                {
                    data.Mobile = existing.Mobile;
                }
            }
            // A blank EntpInfoId likewise keeps the stored one.
            if (string.IsNullOrWhiteSpace(data.EntpInfoId))
            {
                if (!string.IsNullOrWhiteSpace(existing?.EntpInfoId))
                {
                    data.EntpInfoId = existing.EntpInfoId;
                }
            }

            // Inserts when the row does not exist yet. Otherwise it updates with no ignored
            // columns, so unlike Update this path can change EntpName and Mobile.
            if (existing == null)
            {
                Orm.Insert<RegEntpInfoEntity>(data).ExecuteAffrows();
            }
            else
            {
                var updateObj = Orm.Update<RegEntpInfoEntity>()
                      .SetSource(new List<RegEntpInfoEntity> { data }, a => a.Id);
                updateObj.Where(it => it.Id == Guid.Empty).ExecuteAffrows();
            }

            var result = Orm.Select<RegEntpInfoEntity>().Where(it => it.Id == Guid.Empty).ToOne<RegEntpInfoDto>();
            SysContext.RefreshEntpInfo();
            return result;
        }

        /// <summary>
        /// Always writes the license fields and sets RegStatus to 3. EntpInfoId is written only
        /// when non-blank, and the agent fields whenever they are non-null, so "" clears them.
        /// Returns the affected row count, which is 0 if the row is absent.
        /// </summary>
        public int SaveActivationResult(string licenseJws, string kid, string jti, DateTime expiresAt, string deviceFingerprint, string entpInfoId = null, string agentId = null, string agentName = null)
        {
            var affected = Orm.Update<RegEntpInfoEntity>()
                .Set(it => it.LicenseFileContent, licenseJws)
                .Set(it => it.LicenseKid, kid)
                .Set(it => it.LicenseJti, jti)
                .Set(it => it.LicenseEndDate, expiresAt)
                .Set(it => it.DeviceFingerprint, deviceFingerprint)
                .SetIf(!string.IsNullOrWhiteSpace(entpInfoId), it => it.EntpInfoId, entpInfoId)
                .SetIf(agentId != null, it => it.AgentId, agentId)
                .SetIf(agentName != null, it => it.AgentName, agentName)
                .Set(it => it.RegStatus, 3)
                .Where(it => it.Id == Guid.Empty)
                .ExecuteAffrows();
            if (affected > 0)
            {
                SysContext.RefreshEntpInfo();
            }
            return affected;
        }

        /// <summary>
        /// Stores the secret exactly as passed, together with its version and the device
        /// fingerprint; the returned count is 0 if the row is absent.
        /// </summary>
        public int SaveTenantApiSecret(string encryptedSecret, int version, string deviceFingerprint)
        {
            var affected = Orm.Update<RegEntpInfoEntity>()
                .Set(it => it.TenantApiSecretEncrypted, encryptedSecret)
                .Set(it => it.TenantApiSecretVersion, version)
                .Set(it => it.DeviceFingerprint, deviceFingerprint)
                .Where(it => it.Id == Guid.Empty)
                .ExecuteAffrows();
            if (affected > 0)
            {
                SysContext.RefreshEntpInfo();
            }
            return affected;
        }

        /// <summary>
        /// No refresh follows, so the cached info keeps the previous LastSeenOnline.
        /// </summary>
        public int UpdateLastSeenOnline(DateTime utcNow)
        {
            return Orm.Update<RegEntpInfoEntity>()
                .Set(it => it.LastSeenOnline, utcNow)
                .Where(it => it.Id == Guid.Empty)
                .ExecuteAffrows();
        }
    }
}
