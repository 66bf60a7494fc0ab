/*
 * Reads and writes Yb1301Entity rows. GetList filters them by a keyword across four text columns
 * and by a day range on the string column updt_time. It returns the total match count together
 * with either one page or all rows, newest first. UpsertBatch writes a list in fixed-size chunks
 * and sums the affected-row counts.
 */
using System;
using System.Collections.Generic;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.YiBao.SdkDto;

namespace Jalvanor.Erp.Dals.YiBao;

public class Yb1301Dal : BaseDal
{
    /// <summary>
    /// 获取同步数据
    /// </summary>
    public (List<Yb1301Entity> List, long Count) GetList(string? keyword, DateTime? startTime,
	    DateTime? endTime, PagerInfo pagerInfo)
    {
	    var query = Orm.Select<Yb1301Entity>();

	    if (!string.IsNullOrWhiteSpace(keyword))
	    {
		    query = query.Where(x =>
			    x.med_list_codg.Contains(keyword)             ||
			    x.drug_prodname.Contains(keyword) ||
			    x.drug_genname.Contains(keyword)             ||
			    x.pinyin.Contains(keyword));
	    }

	    // updt_time 为字符串列，使用 CompareTo 按字符串比较日期
	    if (startTime.HasValue)
	    {
		    // Comparing as strings only orders correctly when updt_time is stored with a leading
		    // yyyy-MM-dd date. The start day is inclusive, because any value on that day sorts at
		    // or after its bare date.
		    var s = startTime.Value.ToString("yyyy-MM-dd");
		    query = query.Where(x => x.updt_time.CompareTo(s) >= 0);
	    }

	    if (endTime.HasValue)
	    {
		    // The bound is the next day's date, compared with "less than". Every updt_time on the
		    // end day, including values with a time suffix, falls inside the range.
		    var e = endTime.Value.AddDays(1).ToString("yyyy-MM-dd");
		    query = query.Where(x => x.updt_time.CompareTo(e) < 0);
	    }

	    // The count is taken before paging, so it covers every matching row.
	    var count = query.Count();

	    List<Yb1301Entity> list;
	    if (pagerInfo is not null)
	    {
		    list = query.OrderByDescending(x => x.updt_time).Page(pagerInfo.PageIndex, pagerInfo.PageSize)
		                .ToList();
	    }
	    else
	    {
		    list = query.OrderByDescending(x => x.updt_time).ToList();
	    }

	    return (list, count);
	}

	/// <summary>
	/// 批量 UPSERT 数据
	/// </summary>
	public int UpsertBatch(List<Yb1301Entity> list, int batchSize = 200)
	{
		if (list is null || list.Count == 0) return 0;

		var affected = 0;
		// Rows are split into consecutive chunks. For example, 450 rows with batchSize 200 are
		// sent as 200, 200 and 50.
		for (var i = 0; i < list.Count; i += batchSize)
		{
			var batch = list.GetRange(i, Math.Min(batchSize, list.Count - i));
			affected += Orm.InsertOrUpdate<Yb1301Entity>()
			               .SetSource(batch)
			               .ExecuteAffrows();
		}

		return affected;
	}
}
