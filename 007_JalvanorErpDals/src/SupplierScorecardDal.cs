using Jalvanor.Erp.Models.Dtos;
using Mapster;

namespace Jalvanor.Erp.Dals
{
	/// <summary>
	/// Holds only two constants and an empty constructor; neither constant is read by any member
	/// here.
	/// </summary>
	public class SupplierScorecardDal : BaseDal
	{
		const int EvalMonths = 6;
		const int OnTimeThresholdDays = 7;

		public SupplierScorecardDal()
		{
		}
	}
}
