/*
 * Records an approval decision on a trade order by updating the order's audit columns and
 * inserting an audit log row through one FreeSql unit of work. The three-argument overload works
 * inside a caller's unit of work and never commits. The two-type overload checks the order exists
 * for the tenant and opens its own unit of work. It then commits or rolls back and reads the order
 * back as TDto.
 */
using System;
using System.Linq.Expressions;
using FreeSql;
using Jalvanor.Erp.Dals.Extensions;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Entites.Base;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Dals.Repository.Trade
{
    /// <summary>
    /// 订单审核记录仓储
    /// </summary>
    public class AuditLogRepository : BaseDal, IAuditLogRepository
    {
        /// <summary>
        /// 单据审核方法
        /// </summary>
        /// <typeparam name="TEntity">主销售单</typeparam>
        /// <param name="uow">工作单元</param>
        /// <param name="input">入参</param>
        /// <param name="order">订单</param>
        /// <param name="auditStatus">审核状态</param>
        public void Audit<TEntity>(FreeSql.IUnitOfWork uow, BaseParam input, TEntity order, AuditStatus auditStatus) where TEntity : BaseTradeMainWithAuditEntity, new()
        {
            // Before writing, the caller's order is normalized in place. Any status but NotAudited
            // with AuditTime at DateTime.MinValue gets DateTime.Now, while a time already set is
            // kept. NotAudited resets AuditTime to MinValue and AuditorId to an empty string.
            if (order?.OrderNo == null) throw new ArgumentNullException($"输入参数无效！");
            //审核时间的审核状态的一致性判断
            if (auditStatus != AuditStatus.NotAudited && order.AuditTime == DateTime.MinValue)
            {
                //如果为非未审核状态但审核时间为空时填充审核时间
                order.AuditTime = DateTime.Now;
            }
            else if (auditStatus == AuditStatus.NotAudited)
            {
                //如果为未审核状态审核时间置空
                order.AuditTime = DateTime.MinValue;
                //审核人清空
                order.AuditorId = "";
            }

            //更新源单审核状态
            uow.Orm.Update<TEntity>().UseTenant(input).UseUpdateModifier(input)
                .Set(it => it.AuditStatus, auditStatus)  //审核状态
                .Set(it => it.AuditorId, order.AuditorId)   //审核人主键
                .Set(it => it.AuditTime, order.AuditTime)    //审核时间
                .Set(it => it.AuditRemark, order.AuditRemark)   //审核备注
                .Where(it => it.OrderNo == order.OrderNo)   //指定单号过滤
                .ExecuteAffrows();

            //提取订单审核记录
            AuditLogEntity auditLog = Create<AuditLogEntity>(input);
            // Copies the normalized values just written, plus AuditorName, which the update leaves
            // alone.
            auditLog.OrderNo = order.OrderNo;
            auditLog.OrderType = order.OrderType;
            auditLog.AuditStatus = auditStatus;
            auditLog.AuditorId = order.AuditorId;
            auditLog.AuditorName = order.AuditorName;
            auditLog.AuditTime = order.AuditTime;
            auditLog.AuditRemark = order.AuditRemark;
            // Uses uow.Orm like the update, so both land or vanish together with the caller's
            // commit or rollback.
            uow.Orm.Insert<AuditLogEntity>(auditLog).ExecuteAffrows();
        }

        /// <summary>
        /// 单据审核方法
        /// </summary>
        /// <typeparam name="TEntity">主销售单</typeparam>
        /// <typeparam name="TDto">返回结果类型</typeparam>
        /// <param name="input">入参</param>
        /// <param name="order">订单</param>
        /// <param name="auditStatus">审核状态</param>
        public TDto Audit<TEntity, TDto>(BaseParam input, TEntity order, AuditStatus auditStatus) where TEntity : BaseTradeMainWithAuditEntity, new()
        {
            if (order?.OrderNo == null) throw new ArgumentNullException($"输入参数无效！");
            //检查订单号的可用性
            if (Orm.Select<TEntity>().UseTenant(input).Any(it => it.OrderNo == order.OrderNo) == false)
            {
                throw new ArgumentNullException($"无效的单据编号 {order.OrderNo }！");
            }

            // Created directly from Orm, separate from JalvanorUnitOfWork, and disposed when the
            // block ends.
            using (IRepositoryUnitOfWork uow = Orm.CreateUnitOfWork())
            {
                try
                {
                    Audit<TEntity>(uow, input, order, auditStatus);
                    uow.Commit();
                }
                catch (Exception ex)
                {
                    // Undoes both writes, then rethrows.
                    uow.Rollback();
                    throw ex;
                }
            }
                // Runs after disposal, so it reads the committed state.
                return Orm.Select<TEntity>().UseTenant(input).Where(it => it.OrderNo == order.OrderNo).ToOne<TDto>();
            
        }
    }
}
