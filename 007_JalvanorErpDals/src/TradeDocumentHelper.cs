using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Models.Params.Common;
using System;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 单据 DAL（采购、收货、入库、拒收、退货、询价）共用：审计字段与事务包装
    /// </summary>
    public static class TradeDocumentHelper
    {
        /// <summary>Fills the tenant and creator fields of a document row from the request.</summary>
        public static void Stamp(Models.Entites.Base.BaseEntity e, BaseParam input)
        {
            e.TenantId = input.TenantId;
            if (string.IsNullOrEmpty(e.CreatorId)) { e.CreatorId = input.CreatorId; e.CreatorName = input.CreatorName; }
            if (e.CreationTime == default) e.CreationTime = DateTime.Now;
            e.LastModifierId = input.CreatorId;
        }

        /// <summary>Runs work in the unit of work's transaction: committed when it returns, rolled back when it throws.</summary>
        public static async Task InTransactionAsync(IJalvanorUnitOfWork uow, Func<Task> work)
        {
            await uow.BeginTransactionAsync();
            try
            {
                await work();
                await uow.CommitAsync();
            }
            catch
            {
                await uow.RollbackAsync();
                throw;
            }
        }
    }
}
