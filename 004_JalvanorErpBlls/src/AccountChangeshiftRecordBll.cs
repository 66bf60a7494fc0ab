/*
 * Exposes shift-change records and shift queries by forwarding each call unchanged to the injected
 * AccountChangeshiftRecordDal. The only check this class adds is refusing a null DAL at
 * construction.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using System;

namespace Jalvanor.Erp.Blls
{
	public class AccountChangeshiftRecordBll
	{
		private readonly AccountChangeshiftRecordDal Dal;

		public AccountChangeshiftRecordBll(AccountChangeshiftRecordDal dal)
		{
			Dal = dal ?? throw new ArgumentNullException(nameof(dal));
		}

		public AccountChangeshiftRecordDto Create(CreateAccountChangeshiftRecordParam input)
		{
			return Dal.Create(input);
		}

		public bool Delete(BaseDeleteParam input)
		{
			// Delete is called through the DAL viewed as
			// BaseCommonDal<AccountChangeshiftRecordEntity>, so the generic base Delete signature
			// is the one bound here.
			return ((BaseCommonDal<AccountChangeshiftRecordEntity>)Dal).Delete(input);
		}

		public PageList<AccountChangeshiftRecordDto> GetAccountChangeshiftRecordList(BaseGetParam input)
		{
			return Dal.GetAccountChangeshiftRecordList(input);
		}

		/// <summary>
		/// Returns a non-nullable DateTime keyed by cashier and register, unlike GetLastShiftTime
		/// below, which is keyed by a user Guid and can return null.
		/// </summary>
		public DateTime GetLastShiftEndTime(int cashierId, int cashRegisterId)
		{
			return Dal.GetLastShiftEndTime(cashierId, cashRegisterId);
		}

		public DateTime? GetLastShiftTime(Guid userId)
		{
			return Dal.GetLastShiftTime(userId);
		}

		public ShiftStatsDto GetShiftStats(DateTime startTime, DateTime endTime, int cashierId)
		{
			return Dal.GetShiftStats(startTime, endTime, cashierId);
		}
	}
}
