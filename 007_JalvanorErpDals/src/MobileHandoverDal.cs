/*
 * Records shift handovers and finds a user's latest one. SaveShiftAsync inserts the handover
 * record, then copies its ShiftEnd into the matching user account's LastShiftTime.
 * GetLastShiftAsync reads records back by tenant and user, newest ShiftEnd first.
 */
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Models.Entites;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// Mobile S9: 交接班数据访问
    /// </summary>
    public class MobileHandoverDal : BaseDal<ShiftHandoverEntity>
    {
        private readonly IRepositoryBase<UserAccountEntity> UserRepo;

        public MobileHandoverDal(IRepositoryBase<ShiftHandoverEntity> repo, IRepositoryBase<UserAccountEntity> userRepo) : base(repo)
        {
            // A null user repository fails here at construction instead of later inside
            // SaveShiftAsync.
            UserRepo = userRepo ?? throw new ArgumentNullException(nameof(userRepo));
        }

        /// <summary>
        /// 保存交接班记录并更新用户指针（事务）
        /// </summary>
        [Repository.Transaction]
        public virtual async Task<ShiftHandoverEntity> SaveShiftAsync(ShiftHandoverEntity entity, Guid userId)
        {
            if (entity == null) throw new ArgumentNullException(nameof(entity));
            await Repo.InsertAsync(entity);
            // The update's affected-row count is discarded, so a userId that matches no account
            // still returns the inserted entity.
            await UserRepo.Orm.Update<UserAccountEntity>()
                .Set(u => u.LastShiftTime, entity.ShiftEnd)
                .Where(u => u.Id == userId)
                .ExecuteAffrowsAsync();
            return entity;
        }

        /// <summary>
        /// 查询最近一次交接班
        /// </summary>
        public Task<ShiftHandoverEntity> GetLastShiftAsync(string tenantId, string userId)
        {
            // Records with equal ShiftEnd values have no further ordering, so which of them comes
            // first is not fixed.
            return Orm.Select<ShiftHandoverEntity>()
                .Where(h => h.TenantId == tenantId)
                .Where(h => h.UserId == userId)
                .OrderByDescending(h => h.ShiftEnd)
                .FirstAsync();
        }
    }
}
