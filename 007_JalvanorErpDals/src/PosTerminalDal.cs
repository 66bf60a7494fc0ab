/*
 * Reads and writes POS terminal (checkout counter) records, each keyed by a row Id and carrying a
 * PosId counter number, machine and device identifiers, an alias, an enabled flag and activity
 * times. Bind creates a record only after IsPosIdTaken confirms the number is free, and
 * ChangePosId runs the same check while excluding the record being changed. GetNextSuggestedPosId
 * proposes a number for Bind from the PosIds already stored. The update methods each change one
 * record by Id and report whether a row matched.
 */
using Jalvanor.Erp.Models.Entites;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// POS 终端（款台）数据操作。
    /// </summary>
    public class PosTerminalDal : BaseCommonDal<PosTerminalEntity>
    {
        public const string NoneFilter = "__none__";

        /// <summary>
        /// 按机器 GUID 查找（本机当前绑定的款台）。
        /// </summary>
        public PosTerminalEntity GetByMachineGuid(string machineGuid)
        {
            // Blank or whitespace input skips the query entirely.
            if (string.IsNullOrWhiteSpace(machineGuid))
            {
                return null;
            }

            // Only enabled records match, so a disabled counter is not found by its machine GUID.
            return Orm.Select<PosTerminalEntity>()
                .Where(x => x.MachineGuid == machineGuid && x.IsEnabled)
                .First();
        }

        /// <summary>
        /// 按款台编号查找。
        /// </summary>
        public PosTerminalEntity GetByPosId(string posId)
        {
            if (string.IsNullOrWhiteSpace(posId))
            {
                return null;
            }

            // Unlike the machine GUID lookup, this one ignores IsEnabled, so disabled counters are
            // found too.
            return Orm.Select<PosTerminalEntity>()
                .Where(x => x.PosId == posId)
                .First();
        }

        /// <summary>
        /// 获取所有款台，按 PosId 排序。
        /// </summary>
        public List<PosTerminalEntity> GetAll()
        {
            return Orm.Select<PosTerminalEntity>()
                .OrderBy(x => x.PosId)
                .ToList();
        }

        /// <summary>
        /// 取下一个建议编号：从已使用的数字编号最大值 +1，3 位补零。
        /// </summary>
        public string GetNextSuggestedPosId()
        {
            // Only the PosId column is fetched, since only the numbers matter here.
            var list = Orm.Select<PosTerminalEntity>()
                .ToList(x => x.PosId);

            var maxNumber = 0;
            foreach (var item in list)
            {
                // Non-numeric ids such as "A01" fail the parse and are skipped; "007" parses as 7.
                // For ids "001", "005" and "A9" the maximum becomes 5.
                if (int.TryParse(item, out var n) && n > maxNumber)
                {
                    maxNumber = n;
                }
            }

            // D3 pads to at least three digits, so max 5 gives "006" and an empty table gives
            // "001", while 999 gives "1000".
            return (maxNumber + 1).ToString("D3");
        }

        /// <summary>
        /// 判断款台编号是否已被占用（可排除自身 Id）。
        /// </summary>
        public bool IsPosIdTaken(string posId, Guid? excludeId = null)
        {
            // WhereIf adds the Id filter only when excludeId is set, so a record being renamed
            // does not count as a clash with itself.
            var query = Orm.Select<PosTerminalEntity>()
                .Where(x => x.PosId == posId)
                .WhereIf(excludeId.HasValue, x => x.Id != excludeId.Value);

            return query.Any();
        }

        /// <summary>
        /// 绑定本机为指定编号的款台（新建一条记录）。
        /// </summary>
        public PosTerminalEntity Bind(string posId, string machineGuid, string deviceGuid, string machineName, string alias)
        {
            if (string.IsNullOrWhiteSpace(posId))
            {
                throw new InvalidOperationException("款台编号不能为空");
            }

            // No Id is excluded here, so any existing record with this PosId, enabled or disabled,
            // blocks the bind.
            if (IsPosIdTaken(posId))
            {
                throw new InvalidOperationException($"编号 {posId} 已被占用");
            }

            // Null text arguments are stored as empty strings, and the new counter starts enabled
            // and active now.
            var entity = new PosTerminalEntity
            {
                PosId = posId,
                MachineGuid = machineGuid ?? string.Empty,
                DeviceGuid = deviceGuid ?? string.Empty,
                MachineName = machineName ?? string.Empty,
                Alias = alias ?? string.Empty,
                IsEnabled = true,
                LastActiveTime = DateTime.Now
            };

            Orm.Insert<PosTerminalEntity>(entity).ExecuteAffrows();

            // The inserted row is read back by Id so the caller gets it as stored.
            return Orm.Select<PosTerminalEntity>().Where(x => x.Id == entity.Id).First();
        }

        /// <summary>
        /// 修改款台编号（改现有记录的 PosId）。
        /// </summary>
        public bool ChangePosId(Guid id, string newPosId)
        {
            if (string.IsNullOrWhiteSpace(newPosId))
            {
                throw new InvalidOperationException("款台编号不能为空");
            }

            // Passing id excludes this record, so setting a counter to its current number
            // succeeds.
            if (IsPosIdTaken(newPosId, id))
            {
                throw new InvalidOperationException($"编号 {newPosId} 已被占用");
            }

            var affected = Orm.Update<PosTerminalEntity>()
                .Set(x => x.PosId, newPosId)
                .Set(x => x.LastModificationTime, DateTime.Now)
                .Where(x => x.Id == id)
                .ExecuteAffrows();

            // False means no record has that Id.
            return affected > 0;
        }

        /// <summary>
        /// 修改款台别名。
        /// </summary>
        public bool UpdateAlias(Guid id, string alias)
        {
            // A null alias is stored as an empty string.
            var affected = Orm.Update<PosTerminalEntity>()
                .Set(x => x.Alias, alias ?? string.Empty)
                .Set(x => x.LastModificationTime, DateTime.Now)
                .Where(x => x.Id == id)
                .ExecuteAffrows();

            return affected > 0;
        }

        /// <summary>
        /// 设置启用/停用。
        /// </summary>
        public bool SetEnabled(Guid id, bool enabled)
        {
            var affected = Orm.Update<PosTerminalEntity>()
                .Set(x => x.IsEnabled, enabled)
                .Set(x => x.LastModificationTime, DateTime.Now)
                .Where(x => x.Id == id)
                .ExecuteAffrows();

            return affected > 0;
        }

        /// <summary>
        /// 刷新最近活跃时间（用于心跳/在线判断）。
        /// </summary>
        public void TouchActive(Guid id)
        {
            // Only LastActiveTime changes; LastModificationTime is left alone, and no result is
            // returned.
            Orm.Update<PosTerminalEntity>()
                .Set(x => x.LastActiveTime, DateTime.Now)
                .Where(x => x.Id == id)
                .ExecuteAffrows();
        }
    }
}
