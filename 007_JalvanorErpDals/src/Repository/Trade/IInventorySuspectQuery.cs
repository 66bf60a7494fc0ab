/*
 * One asynchronous query over a time window for an inventory id and order number, limited to the
 * given goods codes, that returns SuspectTxnDto rows.
 */
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Dals.Repository.Trade
{
    /// <summary>
    /// 盘点期间的可疑业务流水查询。
    /// </summary>
    public interface IInventorySuspectQuery
    {
        Task<List<SuspectTxnDto>> ProbeAsync(Guid inventoryId, string orderNo, DateTime from, DateTime to, List<string> goodCodes, BaseParam input);
    }
}
