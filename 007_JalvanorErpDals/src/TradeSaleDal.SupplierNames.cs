/*
 * Fills in supplier names on sellable-batch DTOs in place: it gathers distinct valid supplier
 * GUIDs, fetches their names in one query, then copies each name onto items whose ID matches.
 */
using FreeSql;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Dals
{
    public partial class TradeSaleDal : BaseDal
    {
        /// <summary>
        /// 按供应商ID批量补充供应商名称
        /// </summary>
        /// <param name="items"></param>
        private static async Task LoadSupplierNamesAsync(List<PosSellableBatchDto> items)
        {
            // Empty or unparseable IDs become Guid.Empty and are dropped before the query.
            var supplierIds = items
                .Where(it => !string.IsNullOrEmpty(it.SupplierId))
                .Select(it => Guid.TryParse(it.SupplierId, out var gid) ? gid : Guid.Empty)
                .Where(gid => gid != Guid.Empty)
                .Distinct()
                .ToList();
            // Returning here skips the database round trip when no item has a usable ID.
            if (supplierIds.Count == 0)
            {
                return;
            }

            var suppliers = await Orm.Select<SupplierEntity>()
                .Where(s => supplierIds.Contains(s.Id))
                .ToListAsync(s => new { s.Id, s.SupplierName });

            // Keys use Guid.ToString()'s lowercase hyphenated form, and ignoring case lets an
            // uppercase item ID still match.
            var nameMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var supplier in suppliers)
            {
                // A null name is stored as an empty string.
                nameMap[supplier.Id.ToString()] = supplier.SupplierName ?? string.Empty;
            }

            foreach (var item in items)
            {
                // Items with no matching supplier keep their current SupplierName.
                if (!string.IsNullOrEmpty(item.SupplierId) && nameMap.TryGetValue(item.SupplierId, out var name))
                {
                    item.SupplierName = name;
                }
            }
        }
    }
}
