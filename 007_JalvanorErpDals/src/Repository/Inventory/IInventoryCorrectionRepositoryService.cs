/*
 * Two-step contract for one tenant: PreviewAsync returns correction rows for the given goods
 * codes, and ApplyAsync takes such rows back with a correction type and returns an int count.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Dals.Repository.Inventory
{
    /// <summary>
    /// 库存校正：预览商品资料与批次库存的差异并应用。
    /// </summary>
    public interface IInventoryCorrectionRepositoryService
    {
        Task<List<InventoryCorrectionPreviewDto>> PreviewAsync(string tenantId, IEnumerable<string> goodCodes);

        Task<int> ApplyAsync(string tenantId, List<InventoryCorrectionPreviewDto> diffs, InventoryCorrectionType type);
    }
}
