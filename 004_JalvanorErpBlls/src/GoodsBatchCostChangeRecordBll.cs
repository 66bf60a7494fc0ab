/*
 * Lists goods batch cost-price change records and applies manual cost changes, both by forwarding
 * to GoodsBatchCostChangeRecordDal; the manual change reports its outcome as a bool.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using System;

namespace Jalvanor.Erp.Blls;

public class GoodsBatchCostChangeRecordBll
{
	private readonly GoodsBatchCostChangeRecordDal Dal;

	public GoodsBatchCostChangeRecordBll(GoodsBatchCostChangeRecordDal dal)
	{
		// The literal "dal" gives the same parameter name that nameof would.
		Dal = dal ?? throw new ArgumentNullException("dal");
	}

	public PageList<GoodsBatchCostChangeRecordDto> GetCostChangeList(GetCostChangeRecordListParam input)
	{
		return Dal.GetCostChangeList(input);
	}

    /// <summary>
    /// 手动变更成本价
    /// </summary>
    public bool ManualChangeCost(ManualCostChangeParam input)
    {
        return Dal.ManualChangeCost(input);
    }
}
