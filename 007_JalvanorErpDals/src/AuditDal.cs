/*
 * Records an approval or withdrawal on a trade document. Each overload checks that the document
 * number exists for the tenant, writes the audit fields onto the document row, inserts an audit
 * log row built from the same values, and reads the document back as a DTO. The first overload
 * runs its own unit of work, committing both writes together or rolling them back. The second
 * writes through the caller's unit of work and leaves commit and rollback to the caller.
 */
using FreeSql;
using Jalvanor.Erp.Dals.Extensions;
using Jalvanor.Erp.Models.Entites.Base;
using Jalvanor.Erp.Models.Params.Common;
using System;
using System.Linq;
using System.Linq.Expressions;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Common.Enums;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 审核接口
    /// </summary>
    public class AuditDal : BaseDal
    {

        /// <summary>
        /// 审核
        /// </summary>
        public Dto Audit<Entity, Dto>(BaseParam input, Entity order, AuditStatus auditstatus) where Entity : BaseTradeMainWithAuditEntity, new()
        {
            // A null order and a null OrderNo both throw here, but an empty OrderNo goes on to the
            // existence check.
            if (order?.OrderNo == null)
                throw new ArgumentNullException("输入参数无效！");

            // The existence check is limited to the caller's tenant and runs on Orm, outside the
            // unit of work opened below.
            if (!Orm.Select<Entity>()
                .UseTenant(input)
                .Any(it => it.OrderNo == order.OrderNo))
                throw new ArgumentNullException("无效的单据编号 " + order.OrderNo + "！");

            using (var uow = Orm.CreateUnitOfWork())
            {
                try
                {
                    // Only a first approval gets the current time. A withdrawal falls to the else
                    // branch; an approval whose AuditTime is already set keeps its values.
                    if (auditstatus != AuditStatus.UnAudit && order.AuditTime == DateTime.MinValue)
                        order.AuditTime = DateTime.Now;
                    else if (auditstatus == AuditStatus.UnAudit)
                    {
                        // These resets change the caller's order object too, and MinValue makes
                        // the next approval count as a first one.
                        order.AuditTime = DateTime.MinValue;
                        order.AuditorId = "";
                    }

                    // The update matches by OrderNo within the tenant, and the number of affected
                    // rows is not checked.
                    uow.Orm.Update<Entity>()
                           .UseTenant(input)
                           .UseUpdateModifier(input)
                           .Set(it => it.AuditStatus, auditstatus)
                           .Set(it => it.AuditorId, order.AuditorId)
                           .Set(it => it.AuditTime, order.AuditTime)
                           .Set(it => it.AuditRemark, order.AuditRemark)
                           .Where(it => it.OrderNo == order.OrderNo)
                           .ExecuteAffrows();

                    // The log takes the values after the reset above, so a withdrawal is logged
                    // with MinValue and an empty auditor id while AuditorName stays as the order
                    // had it.
                    var log = Create<AuditLogEntity>(input);
                    log.OrderNo = order.OrderNo;
                    log.OrderType = order.OrderType;
                    log.AuditStatus = auditstatus;
                    log.AuditorId = order.AuditorId;
                    log.AuditorName = order.AuditorName;
                    log.AuditTime = order.AuditTime;
                    log.AuditRemark = order.AuditRemark;
                    uow.Orm.Insert(log).ExecuteAffrows();

                    uow.Commit();
                }
                catch (Exception ex)
                {
                    // Rolling back undoes both the update and the log insert before the exception
                    // is thrown again.
                    uow.Rollback();
                    throw ex;
                }
            }

            return Orm.Select<Entity>()
                      .UseTenant(input)
                      .Where(it => it.OrderNo == order.OrderNo)
                      .ToOne<Dto>();
        }

        /// <summary>
        /// 审核
        /// </summary>
        public Dto Audit<Entity, Dto>(IUnitOfWork uow, BaseParam input, Entity order, AuditStatus auditstatus) where Entity : BaseTradeMainWithAuditEntity, new()
        {
            if (order?.OrderNo == null)
                throw new ArgumentNullException("输入参数无效！");

            if (!Orm.Select<Entity>()
                .UseTenant(input)
                .Any(it => it.OrderNo == order.OrderNo))
                throw new ArgumentNullException("无效的单据编号 " + order.OrderNo + "！");

            // This overload applies no time or auditor defaulting, so AuditTime and AuditorId are
            // stored exactly as the caller set them.
            uow.Orm.Update<Entity>()
                .UseTenant(input)
                .UseUpdateModifier(input)
                .Set(it => it.AuditStatus, auditstatus)
                .Set(it => it.AuditorId, order.AuditorId)
                .Set(it => it.AuditTime, order.AuditTime)
                .Set(it => it.AuditRemark, order.AuditRemark)
                .Where(it => it.OrderNo == order.OrderNo)
                .ExecuteAffrows();

            var log = Create<AuditLogEntity>(input);
            log.OrderNo = order.OrderNo;
            log.OrderType = order.OrderType;
            log.AuditStatus = auditstatus;
            log.AuditorId = order.AuditorId;
            log.AuditorName = order.AuditorName;
            log.AuditTime = order.AuditTime;
            log.AuditRemark = order.AuditRemark;
            uow.Orm.Insert(log).ExecuteAffrows();

            // This read goes through uow.Orm, in the caller's unit of work, where the first
            // overload reads through Orm after its unit of work is done.
            return uow.Orm.Select<Entity>()
                      .UseTenant(input)
                      .Where(it => it.OrderNo == order.OrderNo)
                      .ToOne<Dto>();
        }
    }
}
