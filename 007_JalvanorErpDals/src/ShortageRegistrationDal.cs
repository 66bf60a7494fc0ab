/*
 * Paged, tenant-scoped listing of shortage registrations. Each filter is added to a single query,
 * which is then paged and projected into DTOs.
 */
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 缺货登记
    /// </summary>
    public class ShortageRegistrationDal : BaseCommonDal<TradeShortageRegistrationEntity, TradeShortageRegistrationDto>
    {
        /// <summary>
        /// Deleted rows are left out; the keyword matches goods code, goods name, requester or
        /// order number, the dates bound RegistrationDate inclusively, newest first.
        /// </summary>
        public PageList<TradeShortageRegistrationDto> GetShortageRegistrationList(BaseGetParam input)
        {
            long totalCount = 0;
            var exp = Orm.Select<TradeShortageRegistrationEntity>().UseTenant(input).Where(x => x.IsDeleted == false);
            if (input.StartTime.HasValue)
            {
                // An EndTime at midnight leaves out registrations later that same day, because the
                // comparison includes only the exact end instant.
                exp = exp.Where(x => x.RegistrationDate >= input.StartTime);
            }
            if (input.EndTime.HasValue)
            {
                exp = exp.Where(x => x.RegistrationDate <= input.EndTime);
            }
            if (!string.IsNullOrWhiteSpace(input.Keyword))
            {
                // Contains becomes a substring match in SQL, so a short keyword can match many
                // rows across the four columns.
                exp = exp.Where(x => x.GoodCode.Contains(input.Keyword) || x.GoodName.Contains(input.Keyword) || x.Requester.Contains(input.Keyword) || x.OrderNo.Contains(input.Keyword));
            }
            exp = exp.OrderByDescending(x => x.RegistrationDate);
            // totalCount is filled by UsePage and copied onto the page list, so callers get it
            // alongside the rows.
            return new PageList<TradeShortageRegistrationDto>(exp.UsePage(input, out totalCount).ToList<TradeShortageRegistrationDto>(), input) { TotalCount = totalCount };
        }
    }
}
