/*
 * Lists goods batch change records created between from and to, both inclusive, leaving out the
 * CheckTPyk order type and optionally limited to the given goods codes. Rows come newest first and
 * are mapped to SuspectTxnDto entries tagged with the inventory id.
 */
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Dals.Repository.Trade
{
    public class InventorySuspectQuery : IInventorySuspectQuery
    {
        public async Task<List<SuspectTxnDto>> ProbeAsync(
            Guid inventoryId,
            string orderNo,
            DateTime from,
            DateTime to,
            List<string> goodCodes,
            BaseParam input)
        {
            var q = OrmDb.Instance.Fsql.Select<GoodsBatchChangeRecordEntity>()
                .UseTenant(input)
                .Where(r => r.CreationTime >= from && r.CreationTime <= to)
                .Where(r => (int)r.OrderType != (int)OrderTypeEnum.CheckTPyk);

            // A null or empty goodCodes list applies no goods filter, so every goods code changed
            // in the window is returned.
            if (goodCodes != null && goodCodes.Count > 0)
            {
                q = q.Where(r => goodCodes.Contains(r.GoodCode));
            }

            var records = await q
                .OrderByDescending(r => r.CreationTime)
                .ToListAsync();

            // GoodName is always empty and Remark null; a null GoodCode or OrderNo becomes an
            // empty string, while BatchNo is copied as is.
            return records.Select(r => new SuspectTxnDto
            {
                InventoryId = inventoryId,
                GoodCode    = r.GoodCode ?? string.Empty,
                GoodName    = string.Empty,
                BatchNo     = r.BatchNo,
                TxnTime     = r.CreationTime,
                TxnType     = r.OrderType.ToString(),
                TxnOrderNo  = r.OrderNo ?? string.Empty,
                Quantity    = r.Quantity,
                Remark      = null
            }).ToList();
        }
    }
}
