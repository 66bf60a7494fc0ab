/*
 * Writes insurance liquidation application records for the current tenant, taken from the injected
 * ICurrentUser. Insert stamps the tenant on the record before saving it. UpdateRevoke marks an
 * application as undone with today's date, and for remote (is_YD) applications it also flags the
 * detail rows. The Build methods only render INSERT SQL for detail rows and leave running it to
 * the caller.
 */
using System;
using System.Collections.Generic;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.YiBao;
using Jalvanor.Erp.Models.YiBao.SdkDto;

namespace Jalvanor.Erp.Dals.Medical
{
    /// <summary>
    /// 医保清算申请单 DAL
    /// </summary>
    public class YbLiquidationApplyDal
    {
        private readonly ICurrentUser CurrentUser;

        public YbLiquidationApplyDal(ICurrentUser currentUser)
        {
            // Insert and the Build methods read TenantId from this user, so a null user is
            // rejected at construction.
            CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
        }

        /// <summary>清算申请单插入</summary>
        public bool Insert(YbLiquidationApply model)
        {
            // Overwrites any tenant the caller already set on the model.
            model.TenantId = CurrentUser.TenantId;
            return OrmDb.Instance.Fsql.Insert(model).ExecuteAffrows() > 0;
        }

        /// <summary>更新清算撤销状态（异地清算撤回同时把明细 apply_state 标 -1）</summary>
        public bool UpdateRevoke(YbLiquidationApply model)
        {
            int rows = 0;
            // Remote applications are matched by event ID, settlement month and the is_YD flag.
            // Other applications are matched by event ID alone.
            if (model.is_YD)
            {
                rows = OrmDb.Instance.Fsql.Update<YbLiquidationApplyEntity>()
                    .Set(x => x.is_undo, model.is_undo)
                    .Set(x => x.undotime, DateTime.Now.Date)
                    .Where(x => x.clr_appy_evt_id == model.clr_appy_evt_id && x.setlym == model.setlym && x.is_YD == true)
                    .ExecuteAffrows();
                // Detail rows are touched only when a header row changed. Each one gets
                // apply_state -1 and has its ID prefixed with DEL_, so ID A1 becomes DEL_A1. The
                // returned count does not include this second update.
                if (rows > 0)
                {
                    OrmDb.Instance.Fsql.Update<YbLiquidationApplyMxEntity>()
                        .Set(x => x.apply_state, -1)
                        .Set(x => new YbLiquidationApplyMxEntity { ID = "DEL_" + x.ID })
                        .Where(x => x.clr_appy_evt_id == model.clr_appy_evt_id)
                        .ExecuteAffrows();
                }
            }
            else
            {
                rows = OrmDb.Instance.Fsql.Update<YbLiquidationApplyEntity>()
                    .Set(x => x.is_undo, model.is_undo)
                    .Set(x => x.undotime, DateTime.Now.Date)
                    .Where(x => x.clr_appy_evt_id == model.clr_appy_evt_id)
                    .ExecuteAffrows();
            }
            return rows > 0;
        }

        /// <summary>按当前租户生成明细插入 SQL（不执行）</summary>
        public string BuildInsertApplyYdmxSql(YbBillLog model, string clrAppyEvtId)
        {
            // setl_id and mdtrt_id are both filled from the bill log's ID, and each new row starts
            // with apply_state 1.
            var entity = new YbLiquidationApplyMxEntity
            {
                ID = model.ID,
                setl_id = model.ID,
                mdtrt_id = model.ID,
                clr_appy_evt_id = clrAppyEvtId,
                psn_no = model.psn_no,
                apply_state = 1,
                TenantId = CurrentUser.TenantId
            };
            return OrmDb.Instance.Fsql.Insert<YbLiquidationApplyMxEntity>(entity)
                .ToSql();
        }

        /// <summary>批量生成清算明细插入 SQL 列表（不执行）</summary>
        public List<string> BuildInsertApplyYdmxSqlList(IEnumerable<YbBillLog> list, string clrAppyEvtId)
        {
            var sqlList = new List<string>();
            // One statement is built per item, in input order.
            foreach (var item in list)
            {
                sqlList.Add(BuildInsertApplyYdmxSql(item, clrAppyEvtId));
            }
            return sqlList;
        }
    }
}
