/*
 * Creates a recount child inventory order from an existing parent order, with every query scoped
 * to the input's tenant. It loads the parent and numbers the child from the parent's order number,
 * its round and how many children already exist. It then inserts the child header and copies
 * selected parent detail lines into it as pending lines. Finally it marks the parent completed and
 * reads the child back as a DTO. Every read and write goes through the unit of work's FreeSql
 * instance, in that order.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Entites.Base;
using Jalvanor.Erp.Models.Params;
using FreeSql;
using Jalvanor.Erp.Models.Common.Interfaces;
using Mapster;
using System;
using System.Linq;
using System.Threading.Tasks;
namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 进销存调整单dal类
    /// </summary>
    public partial class TradeInventoryDal : BaseDal<TradeInventoryMainEntity>
    {
        /// <summary>
        /// 手工复盘：从原单生成复盘子单
        /// </summary>
        public async Task<Models.Dtos.InventoryMainDto> RecountAsync(
            Models.Params.RecountOptions input)
        {
            var freeSql = Uow.FreeSqlUnitOfWork.Orm;

            // The parent is looked up by id under the tenant filter, and a missing parent throws
            // before anything is written.
            var parent = await freeSql.Select<TradeInventoryMainEntity>().UseTenant(input).Where(m => m.Id == input.ParentId).FirstAsync();
            if (parent == null)
            {
                throw new Exception($"未找到父盘点单: {input.ParentId}");
            }

            // The child id is generated up front so the same id can be used to read the header
            // back at the end.
            var childId = Guid.NewGuid();
            var parentIdText = parent.Id.ToString();
            // Siblings are counted by the parent id in text form because ParentInventoryId stores
            // the Guid as a string. For example, parent "PD001" at round 1 with no children gives
            // "PD001-R2", and with two existing children gives "PD001-R2-3".
            var siblingCount = await freeSql.Select<TradeInventoryMainEntity>().UseTenant(input).Where(m => m.ParentInventoryId == parentIdText).CountAsync();
            var childOrderNo = siblingCount == 0
                ? $"{parent.OrderNo}-R{parent.InventoryRound + 1}"
                : $"{parent.OrderNo}-R{parent.InventoryRound + 1}-{siblingCount + 1}";

            // 1. 创建复盘子单
            var childMain = new TradeInventoryMainEntity
            {
                Id = childId,
                OrderNo = childOrderNo,
                OrderTime = DateTime.Now,
                OrderType = OrderType.InventoryAdd,
                InventoryType = parent.InventoryType,
                InventoryStatus = InventoryStatus.InProgress,
                ParentInventoryId = parent.Id.ToString(),
                InventoryRound = parent.InventoryRound + 1,
                IsBlindMode = parent.IsBlindMode,
                RecountBy = input.ScopeRule,
                ResponsiblePersonId = input.RecountOwnerId ?? parent.ResponsiblePersonId,
                Remark = $"手工复盘: {input.ScopeRule}"
            };
            await freeSql.Insert(childMain).ExecuteAffrowsAsync();

            // 2. 查询需要复盘的行
            var detailQuery = freeSql.Select<TradeInventoryDetailEntity>().UseTenant(input)
                .Where(d => d.OrderNo == parent.OrderNo);

            // The Manual rule applies only when ids are supplied. An empty id list falls through
            // to the default rule below instead of selecting nothing.
            if (input.ScopeRule == "Manual" && input.ManualDetailIds.Count > 0)
            {
                detailQuery = detailQuery.Where(d => input.ManualDetailIds.Contains(d.Id));
            }
            else if (input.ScopeRule == "DiffOverValue" && input.AmountThreshold.HasValue)
            {
                var threshold = input.AmountThreshold.Value;
                // Both directions of the difference are tested, so in effect the absolute
                // difference times cost is compared with the threshold. With pre 10, after 7, cost
                // 5 and threshold 12, the first test gives -15 and fails, and the second gives 15
                // and passes. A DiffOverValue rule without a threshold also uses the default rule.
                detailQuery = detailQuery.Where(d =>
                    d.CountStatus == CountStatus.Counted &&
                    ((d.AfterQuantity - d.PreQuantity) * d.CostPrice >= threshold ||
                     (d.PreQuantity - d.AfterQuantity) * d.CostPrice >= threshold));
            }
            else
            {
                // 默认：已盘点且盘点数与账面数不一致的行
                detailQuery = detailQuery.Where(d => d.CountStatus == CountStatus.Counted && d.AfterQuantity != d.PreQuantity);
            }

            var toFill = await detailQuery.ToListAsync();
            // Each child line keeps the parent line's location, batch and cost fields. It takes
            // the parent's counted quantity as its new book quantity and starts at zero counted,
            // Pending, with cost calculation status reset.
            var childDetails = toFill.Select(d => new TradeInventoryDetailEntity
            {
                Id = Guid.NewGuid(),
                OrderNo = childOrderNo,
                StockInfoId = d.StockInfoId,
                WarehouseId = d.WarehouseId,
                WarehouseLocationId = d.WarehouseLocationId,
                SpecificationsId = d.SpecificationsId,
                BatchNo = d.BatchNo,
                ExpirationTime = d.ExpirationTime,
                IsFreeze = d.IsFreeze,
                FreezeTime = d.FreezeTime,
                ProID = d.ProID,
                PreQuantity = d.AfterQuantity,
                AfterQuantity = 0,
                CostPrice = d.CostPrice,
                PreMaterialCode = d.PreMaterialCode,
                ExpectedCostPrice = d.ExpectedCostPrice,
                ExpectedCostAmount = d.ExpectedCostAmount,
                CostCalcStatus = 0,
                ActualSaleOutTime = d.ActualSaleOutTime,
                SaleOutTs = d.SaleOutTs,
                AssignmentDate = d.AssignmentDate,
                CountStatus = CountStatus.Pending
            }).ToList();

            // The insert is skipped when no lines match, which leaves a child header with no
            // detail lines.
            if (childDetails.Count > 0)
            {
                await freeSql.Insert(childDetails).ExecuteAffrowsAsync();
            }

            // 3. 更新父节点等待数
            await freeSql.Update<TradeInventoryMainEntity>().UseTenant(input)
                .Set(m => m.InventoryStatus, InventoryStatus.Completed)
                .Set(m => m.ParentWaitingCount, 1)
                .Where(m => m.Id == input.ParentId)
                .ExecuteAffrowsAsync();

            // By this point the parent has been set to Completed with a waiting count of 1, even
            // if no lines were copied. The child is read back from the database and mapped to the
            // DTO with Mapster.
            var result = await freeSql.Select<TradeInventoryMainEntity>().UseTenant(input).Where(m => m.Id == childId).FirstAsync();
            return result.Adapt<Models.Dtos.InventoryMainDto>();
        }
    }
}
