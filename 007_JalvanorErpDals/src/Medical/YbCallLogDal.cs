/*
 * Stores and queries medical-insurance call log rows through the shared OrmDb FreeSql instance,
 * using the message ID omsgid as the key for later updates. Rows are added either as entities or
 * as SDK DTOs that are mapped field by field. Their State is then changed by message ID. The
 * reversal screen lists rows with State 1, or with State 1 and 2 when showAll is set. Each write
 * counts as a success when at least one row is affected.
 */
using Jalvanor.Erp.Models.YiBao;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using System.Collections.Generic;
using System.Linq;

namespace Jalvanor.Erp.Dals.Medical
{
    /// <summary>
    /// 医保调用日志 DAL
    /// </summary>
    public class YbCallLogDal
    {
        /// <summary>按消息 ID 将 state 置为 0</summary>
        public bool MarkHandled(string omsgid)
        {
            // Every row sharing the message ID is updated. An unknown omsgid returns false rather
            // than throwing.
            return OrmDb.Instance.Fsql.Update<YbcalllogEntity>()
                .Set(x => x.State, 0)
                .Where(x => x.Omsgid == omsgid)
                .ExecuteAffrows() > 0;
        }

        /// <summary>按消息 ID 更新 state</summary>
        public bool UpdateState(string omsgid, int state)
        {
            return OrmDb.Instance.Fsql.Update<YbcalllogEntity>()
                .Set(x => x.State, state)
                .Where(x => x.Omsgid == omsgid)
                .ExecuteAffrows() > 0;
        }

        /// <summary>插入（直接传实体）</summary>
        public bool Insert(YbcalllogEntity entity)
        {
            return OrmDb.Instance.Fsql.Insert(entity).ExecuteAffrows() > 0;
        }

        /// <summary>插入（传 SDK 推来的 DTO，由 DAL 负责转 Entity）</summary>
        public bool Insert(YbcallLog dto)
        {
            // A null DTO is rejected without touching the database. Null string fields become
            // empty strings, while state is copied unchanged.
            if (dto == null) return false;
            var entity = new YbcalllogEntity
            {
                Oinfno  = dto.oinfno  ?? string.Empty,
                Omsgid  = dto.omsgid  ?? string.Empty,
                Pric    = dto.pric    ?? string.Empty,
                PsnNo   = dto.psn_no  ?? string.Empty,
                State   = dto.state,
                Time    = dto.time    ?? string.Empty
            };
            return OrmDb.Instance.Fsql.Insert(entity).ExecuteAffrows() > 0;
        }

        /// <summary>冲正界面列出可冲正的日志（state=1 可冲正 / state=2 已冲正）</summary>
        public List<YbcalllogEntity> ListForReversal(bool showAll)
        {
            var q = OrmDb.Instance.Fsql.Select<YbcalllogEntity>();
            q = showAll
                ? q.Where(x => x.State == 1 || x.State == 2)
                : q.Where(x => x.State == 1);
            // Rows are sorted newest first by the Time text.
            return q.OrderByDescending(x => x.Time).ToList();
        }
    }
}
