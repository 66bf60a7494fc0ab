/*
 * Reads and writes supplier entities through a generic repository: keyword search, lookup by Guid,
 * and create and delete methods marked with TransactionAttribute. CreateAsync rejects a null
 * entity and a blank SupplierCode before inserting. No other method checks its input. The unit of
 * work is injected alongside the repository and kept in a field.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Blls
{
    public class SupplierRepositoryBll
    {
        private readonly IRepositoryBase<SupplierEntity> Repo;
        private readonly IJalvanorUnitOfWork Uow;

        /// <summary>
        /// Neither argument is null-checked, so a null repository is stored as-is and only surfaces
        /// when a method first uses it.
        /// </summary>
        public SupplierRepositoryBll(
            IRepositoryBase<SupplierEntity> repo,
            IJalvanorUnitOfWork uow)
        {
            Repo = repo;
            Uow = uow;
        }

        public async Task<List<SupplierEntity>> GetListAsync(string keyword)
        {
            // A null, empty or whitespace-only keyword skips filtering and returns every supplier.
            if (string.IsNullOrWhiteSpace(keyword))
            {
                return await Repo.GetListAsync();
            }

            // Substring match on either field, e.g. keyword "01" returns a supplier with code
            // "S010" even if its name has no "01"; a null SupplierName or SupplierCode on a row
            // would make Contains throw if the predicate runs in memory.
            return await Repo.GetListAsync(s =>
                   s.SupplierName.Contains(keyword)
                || s.SupplierCode.Contains(keyword));
        }

        public async Task<SupplierEntity> GetByIdAsync(Guid id)
        {
            // The result for an id with no row is whatever Repo.GetAsync returns; no exception is
            // raised here.
            return await Repo.GetAsync(id);
        }

        [TransactionAttribute]
        public virtual async Task<int> CreateAsync(SupplierEntity entity)
        {
            // The checks run in order: a null entity throws ArgumentNullException first, then a
            // blank code throws ArgumentException, so InsertAsync is reached with neither.
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            if (string.IsNullOrWhiteSpace(entity.SupplierCode))
            {
                throw new ArgumentException(
                    "供货商编码不能为空", nameof(entity));
            }

            // Returns the repository's int result without interpreting it.
            return await Repo.InsertAsync(entity);
        }

        [TransactionAttribute]
        public virtual async Task<int> DeleteAsync(Guid id)
        {
            // Deletes by id with no existence check here; the int result is the repository's.
            return await Repo.DeleteAsync(id);
        }
    }
}
