/*
 * Inventory data-access class over goods batch entities that holds its injected repository, unit
 * of work, current user and batch repository, and exposes the unit of work's database transaction.
 */
using Jalvanor.Erp.Dals.Repository.Trade;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.CommonUtils;
using Jalvanor.Erp.Dals.Repository.Inventory;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Models.Dtos;
using System;
using System.Data.Common;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 库存数据层 - 操作库存相关的数据库操作
    /// </summary>
    public partial class InventoryApiDal : BaseDal<GoodsBatchEntity>
    {
        private readonly IInventoryApiRepository Repository;
        private readonly IJalvanorUnitOfWork Uow;
        private readonly ICurrentUser CurrentUser;
        private readonly IGoodsBatchRepositoryService GoodsBatchRepo;
        private const int CycleSampleSize = 200;

        /// <summary>
        /// Every dependency is required, and a null argument throws ArgumentNullException; repo is
        /// also handed to the base constructor, which runs before these checks.
        /// </summary>
        public InventoryApiDal(IInventoryApiRepository repo, IJalvanorUnitOfWork uow, ICurrentUser currentUser, IGoodsBatchRepositoryService goodsBatchRepo) : base(repo)
        {
            Repository = repo ?? throw new ArgumentNullException(nameof(repo));
            Uow = uow ?? throw new ArgumentNullException(nameof(uow));
            CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
            GoodsBatchRepo = goodsBatchRepo ?? throw new ArgumentNullException(nameof(goodsBatchRepo));
        }

        /// <summary>
        /// Evaluated on each access: if FreeSqlUnitOfWork is null the result is null, otherwise
        /// FreeSql returns the unit of work's current transaction or begins one.
        /// </summary>
        private DbTransaction ActiveTransaction => Uow?.FreeSqlUnitOfWork?.GetOrBeginTransaction();
    }
}
