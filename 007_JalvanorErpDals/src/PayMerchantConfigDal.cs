/*
 * Reads and saves the single payment merchant configuration through the repository supplied to
 * BaseDal. GetConfigAsync returns the first non-deleted row, and SaveConfigAsync inserts the input
 * when no row exists or copies it onto the existing row.
 */
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Models.Entites;
using System;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 支付（微付平台分账）商户配置 Dal
    /// </summary>
    public class PayMerchantConfigDal : BaseDal<PayMerchantConfigEntity>
    {
        public PayMerchantConfigDal(IRepositoryBase<PayMerchantConfigEntity> repo) : base(repo)
        {
        }

        /// <summary>
        /// 取当前租户的商户配置（仅一条，返回 null 表示尚未配置）
        /// </summary>
        public virtual Task<PayMerchantConfigEntity> GetConfigAsync()
        {
            // Returns null when no non-deleted row exists, and SaveConfigAsync relies on that to
            // choose between insert and update.
            return Repo.FirstAsync(x => !x.IsDeleted);
        }

        /// <summary>
        /// 保存商户配置（无则插入，有则更新）。
        /// 注意：密钥字段 PrivateKey / MerchPublicKey 为空时保留旧值，避免编辑丢失。
        /// </summary>
        public virtual async Task<PayMerchantConfigEntity> SaveConfigAsync(PayMerchantConfigEntity input)
        {
            if (input == null) throw new ArgumentNullException(nameof(input));

            var exists = await GetConfigAsync().ConfigureAwait(false);
            if (exists == null)
            {
                // On the first save, the input itself is inserted and returned, including whatever
                // key values it carries.
                await Repo.InsertAsync(input).ConfigureAwait(false);
                return input;
            }

            // These fields are overwritten even when blank, so clearing one in the input also
            // clears it in storage.
            exists.Enabled = input.Enabled;
            exists.SysId = input.SysId;
            exists.ProductId = input.ProductId;
            exists.HuifuId = input.HuifuId;
            exists.HuifuPublicKey = input.HuifuPublicKey;
            exists.GatewayUrl = input.GatewayUrl;
            exists.NotifyUrl = input.NotifyUrl;
            exists.Remark = input.Remark;
            // 仅当传入非空才更新密钥，避免编辑时清空
            if (!string.IsNullOrWhiteSpace(input.PrivateKey)) exists.PrivateKey = input.PrivateKey;
            if (!string.IsNullOrWhiteSpace(input.MerchPublicKey)) exists.MerchPublicKey = input.MerchPublicKey;

            await Repo.UpdateAsync(exists).ConfigureAwait(false);
            return exists;
        }
    }
}
