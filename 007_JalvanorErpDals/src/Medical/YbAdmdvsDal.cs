/*
 * Reads the medical-insurance administrative division table through the shared OrmDb.Instance.Fsql
 * instance. SearchPaged and CountBy apply the same optional name and code-prefix filters, so a
 * caller can pair a page of rows with the matching total. Every list is ordered by ADMDVS.
 */
using FreeSql;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using System.Collections.Generic;
using System.Linq;

namespace Jalvanor.Erp.Dals.Medical
{
    /// <summary>
    /// 医保行政区划数据访问 (复用 OrmDb.Instance.Fsql)
    /// </summary>
    public class YbAdmdvsDal
    {
        /// <summary>查询所有行政区划(按 ADMDVS 升序)</summary>
        public List<YbAdmdvsEntity> ListAll()
        {
            // No filter is applied, so every row in the table is loaded at once.
            return OrmDb.Instance.Fsql.Select<YbAdmdvsEntity>()
                .OrderBy(x => x.ADMDVS)
                .ToList();
        }

        /// <summary>按关键词(ADMDVS)模糊查询</summary>
        public List<YbAdmdvsEntity> SearchByAdmdvs(string keyword)
        {
            // Only null or "" falls back to the full list; a whitespace-only keyword still becomes
            // a Contains filter.
            if (string.IsNullOrEmpty(keyword))
            {
                return ListAll();
            }
            return OrmDb.Instance.Fsql.Select<YbAdmdvsEntity>()
                .Where(x => x.ADMDVS.Contains(keyword))
                .OrderBy(x => x.ADMDVS)
                .ToList();
        }

        /// <summary>分页查询医保行政区划(ADMDVS + ADMDVS_NAME)</summary>
        public List<YbAdmdvsEntity> SearchPaged(string admdvsName, string admdvsPrefix, int pageIndex, int pageSize)
        {
            var query = OrmDb.Instance.Fsql.Select<YbAdmdvsEntity>();
            // Each filter is skipped when blank, and filters that are present are combined with
            // AND.
            if (!string.IsNullOrWhiteSpace(admdvsName))
            {
                query = query.Where(x => x.ADMDVS_NAME.Contains(admdvsName));
            }
            if (!string.IsNullOrWhiteSpace(admdvsPrefix))
            {
                query = query.Where(x => x.ADMDVS.StartsWith(admdvsPrefix));
            }
            // Out-of-range paging is normalized: pageIndex 0 becomes 1 and pageSize 0 becomes 20,
            // so page 3 at size 20 returns rows 41 to 60.
            if (pageIndex < 1)
            {
                pageIndex = 1;
            }
            if (pageSize < 1)
            {
                pageSize = 20;
            }
            // Ordering before Page keeps page boundaries stable between calls.
            return query.OrderBy(x => x.ADMDVS)
                        .Page(pageIndex, pageSize)
                        .ToList();
        }

        /// <summary>医保行政区划计数(用于分页)</summary>
        public int CountBy(string admdvsName, string admdvsPrefix)
        {
            // These filters must stay identical to SearchPaged, or the total will not match the
            // pages.
            var query = OrmDb.Instance.Fsql.Select<YbAdmdvsEntity>();
            if (!string.IsNullOrWhiteSpace(admdvsName))
            {
                query = query.Where(x => x.ADMDVS_NAME.Contains(admdvsName));
            }
            if (!string.IsNullOrWhiteSpace(admdvsPrefix))
            {
                query = query.Where(x => x.ADMDVS.StartsWith(admdvsPrefix));
            }
            // Count returns a long, which is narrowed to int here.
            return (int)query.Count();
        }
    }
}
