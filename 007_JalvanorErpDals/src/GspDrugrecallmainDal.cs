/*
 * Returns one page of drug recall main records, scoped through UseTenant(input). The list is
 * narrowed by an optional DRDate range and a keyword, then mapped straight to DTOs.
 */
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// GSP召回主表数据访问层
    /// </summary>
    public class GspDrugrecallmainDal : BaseCommonDal<GspDrugrecallmainEntity, GspDrugrecallmainDto>
    {
        public PageList<GspDrugrecallmainDto> GetGspDrugrecallmainList(BaseGetParam input)
        {
            long totalCount = 0;
            var exp = Orm.Select<GspDrugrecallmainEntity>()
                .UseTenant(input);
            // The bounds are inclusive and apply independently. Giving only StartTime returns
            // every record whose DRDate is on or after it.
            if (input.StartTime != null)
            {
                exp = exp.Where(x => x.DRDate >= input.StartTime);
            }
            if (input.EndTime != null)
            {
                exp = exp.Where(x => x.DRDate <= input.EndTime);
            }
            if (!string.IsNullOrWhiteSpace(input.Keyword))
            {
                // A record matches when any of DRNo, BatchNo, Factory, GoodName or Reason contains
                // the keyword. Whitespace-only keywords are skipped.
                exp = exp.Where(x => x.DRNo.Contains(input.Keyword) || x.BatchNo.Contains(input.Keyword) || x.Factory.Contains(input.Keyword) || x.GoodName.Contains(input.Keyword) || x.Reason.Contains(input.Keyword));
            }

            var result = new PageList<GspDrugrecallmainDto>(exp.UsePage(input, out totalCount).ToList<GspDrugrecallmainDto>(), input) { TotalCount = totalCount };

            return result;
        }
    }
}
