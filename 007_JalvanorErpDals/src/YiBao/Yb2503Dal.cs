/*
 * Reads and changes Yb2503Entity records through the Orm inherited from BaseDal. GetList filters
 * by keyword, counts the result, and returns it ordered by begndate descending. Insert adds one
 * record and DeleteById removes records by ID, each returning affected rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvanor.Erp.Dals.YiBao
{
    /// <summary>
    /// 慢特病病种备案记录数据访问
    /// </summary>
    public class Yb2503Dal : BaseDal
    {
        /// <summary>
        /// 分页查询备案记录
        /// </summary>
        /// <param name="keyword">关键词：个人编号 / 病种名称 / 病种编码</param>
        /// <param name="pagerInfo">分页参数</param>
        /// <returns>列表及总数</returns>
        public (List<Models.YiBao.SdkDto.Yb2503Entity> Items, long Total) GetList(
            string keyword, Models.PagerInfo pagerInfo)
        {
            var s = Orm.Select<Models.YiBao.SdkDto.Yb2503Entity>();

            // A blank keyword adds no filter. Otherwise psn_no, the disease name or the disease
            // code has to contain it.
            if (!string.IsNullOrWhiteSpace(keyword))
            {
                s = s.Where(x =>
                    x.psn_no.Contains(keyword) ||
                    x.opsp_dise_name.Contains(keyword) ||
                    x.opsp_dise_code.Contains(keyword));
            }

            // Counted before paging, so Total covers every match.
            long total = s.Count();

            List<Models.YiBao.SdkDto.Yb2503Entity> list;
            if (pagerInfo != null)
            {
                list = s.OrderByDescending(x => x.begndate)
                       .Page(pagerInfo.PageIndex, pagerInfo.PageSize)
                       .ToList();
            }
            else
            {
                // A null pagerInfo returns all matches, latest begndate first.
                list = s.OrderByDescending(x => x.begndate).ToList();
            }

            return (list, total);
        }

        /// <summary>
        /// 新增备案记录
        /// </summary>
        /// <param name="entity">备案记录</param>
        /// <returns>影响行数</returns>
        public int Insert(Models.YiBao.SdkDto.Yb2503Entity entity)
        {
            return Orm.Insert(entity).ExecuteAffrows();
        }

        /// <summary>
        /// 按 ID 删除备案记录
        /// </summary>
        /// <param name="id">记录 ID</param>
        /// <returns>影响行数</returns>
        public int DeleteById(string id)
        {
            // An ID that matches nothing returns 0 rather than throwing.
            return Orm.Delete<Models.YiBao.SdkDto.Yb2503Entity>()
                     .Where(x => x.ID == id)
                     .ExecuteAffrows();
        }
    }
}
