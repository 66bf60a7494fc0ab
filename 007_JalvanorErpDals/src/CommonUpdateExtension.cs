/*
 * Extension methods that add Set clauses to a FreeSql IUpdate, so that a fixed group of columns is
 * written from one entity's values. Each method returns the builder unchanged when the entity is
 * null or its TenantId is blank. Otherwise it chains Set calls and returns the same builder, so
 * callers can add more clauses or run it. SetBaseTradeDetail builds on SetBaseEntity and adds its
 * trade-detail columns to SetBaseEntity's four audit and sync columns.
 */
using System;
using System.Linq;
using FreeSql;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Entites.Base;
using Jalvanor.Erp.Models.Common.Interfaces;

namespace Jalvanor.Erp.Dals
{
    public static class CommonUpdateExtension
    {
        public static IUpdate<TEntity> SetBaseTradeMain<TEntity>(this IUpdate<TEntity> update, TEntity entity)
            where TEntity : BaseTradeMainWithAuditEntity
        {
            // A null entity gives a null TenantId, which the ?? turns into an empty string, so
            // null entities also return here with no columns set.
            if (string.IsNullOrWhiteSpace(entity?.TenantId ?? ""))
            {
                return update;
            }
            if (entity == null)
            {
                return update;
            }

            // Adds twelve columns: the audit and sync fields, the order header fields and the
            // audit result. Other columns are not touched by this method.
            return update.Set(a => a.LastModifierId, entity.LastModifierId)
                .Set(a => a.LastModificationTime, entity.LastModificationTime)
                .Set(a => a.DataSyncStatus, entity.DataSyncStatus)
                .Set(a => a.IsDeleted, entity.IsDeleted)
                .Set(a => a.OrderType, entity.OrderType)
                .Set(a => a.OrderNo, entity.OrderNo)
                .Set(a => a.OrderTime, entity.OrderTime)
                .Set(a => a.SupplierId, entity.SupplierId)
                .Set(a => a.AuditorId, entity.AuditorId)
                .Set(a => a.AuditTime, entity.AuditTime)
                .Set(a => a.AuditRemark, entity.AuditRemark)
                .Set(a => a.AuditStatus, entity.AuditStatus);
        }

        public static IUpdate<TEntity> SetBaseEntity<TEntity>(this IUpdate<TEntity> update, TEntity entity)
            where TEntity : BaseEntity, ITradeGoodsBatchDetail
        {
            if (string.IsNullOrWhiteSpace(entity?.TenantId ?? ""))
            {
                return update;
            }
            if (entity == null)
            {
                return update;
            }

            // Sets only the modifier, modification time, sync status and soft-delete flag.
            return update.Set(a => a.LastModifierId, entity.LastModifierId)
                .Set(a => a.LastModificationTime, entity.LastModificationTime)
                .Set(a => a.DataSyncStatus, entity.DataSyncStatus)
                .Set(a => a.IsDeleted, entity.IsDeleted);
        }

        public static IUpdate<TEntity> SetBaseTradeDetail<TEntity>(this IUpdate<TEntity> update, TEntity entity)
            where TEntity : BaseEntity, ITradeGoodsBatchDetail
        {
            if (string.IsNullOrWhiteSpace(entity?.TenantId ?? ""))
            {
                return update;
            }
            if (entity == null)
            {
                return update;
            }

            // SetBaseEntity checks the tenant again and sets its four columns. This method then
            // adds eleven detail columns, so a full call sets fifteen.
            return update.SetBaseEntity(entity)
                .Set(a => a.OrderNo, entity.OrderNo)
                .Set(a => a.GoodCode, entity.GoodCode)
                .Set(a => a.BatchNo, entity.BatchNo)
                .Set(a => a.IsChaiLing, entity.IsChaiLing)

                .Set(a => a.Price, entity.Price)
                .Set(a => a.TotalAmt, entity.TotalAmt)

                .Set(a => a.Index, entity.Index)
                .Set(a => a.TradingUnit, entity.TradingUnit)
                .Set(a => a.MftDate, entity.MftDate)
                .Set(a => a.UsefulDate, entity.UsefulDate)
                .Set(a => a.SupplierId, entity.SupplierId);
        }
    }
}
