/*
 * Turns OCR-read supplier and goods text from a phone photo into a supplier takeover order.
 * MatchSupplier and MatchGoodsSuggestions resolve free text to a supplier id and up to three goods
 * suggestions. CreateTakeoverFromOcrAsync validates the chosen items, gets an order number from
 * the inherited CreateOrderNo, builds one main record plus one detail per item, and passes them to
 * TradeTakeoverDal.SaveTakeoverOrderAsync. Every query is limited to the current user's tenant and
 * skips rows whose IsDeleted is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Dtos.Mobile;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Mapster;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 手机 OCR → 供应商入库(takeover)的 Dal 扩展
    ///
    /// 复用现有供应商入库链路:
    /// 1) 解析名称 → supplierId / goodCode
    /// 2) 复用 CreateOrderNo 生成单号 (入库类型 Takeover)
    /// 3) 复用 TakeoverDal.SaveTakeoverOrderAsync 落库
    /// </summary>
    public class MobileOcrDal : BaseDal
    {
        /// <summary>
        /// Supplies the tenant id for every query and the handler, takeover and creator identity
        /// written onto new orders.
        /// </summary>
        private readonly ICurrentUser CurrentUser;
        /// <summary>
        /// Persists the assembled main record and details.
        /// </summary>
        private readonly TradeTakeoverDal TakeoverDal;

        public MobileOcrDal(ICurrentUser currentUser, TradeTakeoverDal takeoverDal)
        {
            CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
            TakeoverDal = takeoverDal ?? throw new ArgumentNullException(nameof(takeoverDal));
        }

        /// <summary>
        /// Tries an exact match on SupplierName or CompanyName first. If none is found, it falls
        /// back to a substring match on SupplierName, CompanyName or SupplierDoCode and takes the
        /// first by SupplierName. For example, keyword "Acme" with no exact hit and suppliers "Acme
        /// North" and "Acme East" returns "Acme East". Returns (null, null) for blank input or when
        /// nothing matches.
        /// </summary>
        public (string supplierId, string supplierName) MatchSupplier(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return (null, null);
            // Trimming keeps stray OCR spaces from defeating the exact-equality branch.
            var keyword = name.Trim();
            var tenantId = CurrentUser.TenantId;

            var exact = Orm.Select<SupplierEntity>()
                .Where(s => s.TenantId == tenantId && s.IsDeleted == false)
                .Where(s => s.SupplierName == keyword || s.CompanyName == keyword)
                .First();
            if (exact != null)
            {
                return (exact.Id.ToString(), exact.SupplierName);
            }

            var fuzzy = Orm.Select<SupplierEntity>()
                .Where(s => s.TenantId == tenantId && s.IsDeleted == false)
                .Where(s => s.SupplierName.Contains(keyword) || s.CompanyName.Contains(keyword)
                    || s.SupplierDoCode.Contains(keyword))
                .OrderBy(s => s.SupplierName)
                .First();
            if (fuzzy != null)
            {
                return (fuzzy.Id.ToString(), fuzzy.SupplierName);
            }

            return (null, null);
        }

        public List<OcrGoodsSuggestionDto> MatchGoodsSuggestions(string goodsName, string specification)
        {
            if (string.IsNullOrWhiteSpace(goodsName))
            {
                return new List<OcrGoodsSuggestionDto>();
            }

            var name = goodsName.Trim();
            var tenantId = CurrentUser.TenantId;

            // Candidates are enabled goods whose GoodName or ProductName contains the name, or
            // whose DoCode contains the upper-cased name. Only the first 20 by GoodCode are kept,
            // so a closer match beyond those 20 is never ranked.
            var candidates = Orm.Select<GoodsBaseinfoEntity>()
                .Where(g => g.TenantId == tenantId && g.IsDeleted == false && g.State == Models.Common.Enums.CommonState.Enabled)
                .Where(g => g.GoodName.Contains(name) || g.ProductName.Contains(name) || g.DoCode.Contains(name.ToUpper()))
                .OrderBy(g => g.GoodCode)
                .Take(20)
                .ToList();

            if (candidates.Count == 0)
            {
                return new List<OcrGoodsSuggestionDto>();
            }

            // 简单排序: 名称精确 > 规格匹配 > 名称前缀匹配
            var specKey = (specification ?? string.Empty).Trim();
            var specKeyUpper = specKey.ToUpperInvariant();
            // Scores act as sort tiers: a case-insensitive exact name comes first, then a
            // specification match, then a name prefix; ties keep GoodCode order. For name
            // "Aspirin" and spec "100mg", "Aspirin" with spec "100MG*10" ranks above "Aspirin
            // Plus" with spec "100mg". Only the top three are returned.
            var ranked = candidates
                .OrderByDescending(g => string.Equals(g.GoodName, name, StringComparison.OrdinalIgnoreCase) ? 3 : 0)
                .ThenByDescending(g =>
                {
                    // An empty spec on either side scores 0, because an empty string is contained
                    // in every string and would otherwise always match.
                    if (string.IsNullOrEmpty(specKey) || string.IsNullOrEmpty(g.Spec)) return 0;
                    var spec = g.Spec.ToUpperInvariant();
                    // Containment is checked in both directions, so "100MG" matches both
                    // "100MG*10" and "10".
                    if (!spec.Contains(specKeyUpper) && !specKeyUpper.Contains(spec)) return 0;
                    return 2;
                })
                .ThenByDescending(g => g.GoodName != null && g.GoodName.StartsWith(name, StringComparison.OrdinalIgnoreCase) ? 1 : 0)
                .Take(3)
                .ToList();

            // Null codes, names and specs become empty strings; Unit and PurchasePrice, taken from
            // LastBuyinPrice, pass through unchanged.
            return ranked.Select(g => new OcrGoodsSuggestionDto
            {
                GoodCode = g.GoodCode ?? string.Empty,
                GoodName = g.GoodName ?? string.Empty,
                Specification = g.Spec ?? string.Empty,
                Unit = g.Unit,
                PurchasePrice = g.LastBuyinPrice
            }).ToList();
        }

        /// <summary>
        /// Unlike the suggestion query, this does not filter on State, so disabled goods are still
        /// found. Returns null for a blank code or when nothing matches.
        /// </summary>
        public GoodsBaseinfoEntity GetGoodsByCode(string goodCode)
        {
            if (string.IsNullOrWhiteSpace(goodCode)) return null;
            var tenantId = CurrentUser.TenantId;
            return Orm.Select<GoodsBaseinfoEntity>()
                .Where(g => g.TenantId == tenantId && g.IsDeleted == false && g.GoodCode == goodCode)
                .First();
        }

        /// <summary>
        /// 创建入库单草稿, 返回生成的 orderNo
        /// </summary>
        public async Task<string> CreateTakeoverFromOcrAsync(CreateTakeoverFromOcrParam input)
        {
            // All validation happens before CreateOrderNo is called, so bad input never reaches
            // order-number generation.
            if (input == null) throw new ArgumentNullException(nameof(input));
            if (string.IsNullOrWhiteSpace(input.SupplierId)) throw new ArgumentException("请选择供应商", nameof(input.SupplierId));
            if (input.Items == null || input.Items.Count == 0) throw new ArgumentException("明细不能为空", nameof(input.Items));

            // Each item needs a GoodCode and a positive quantity; the first item that fails throws
            // an exception naming that good.
            foreach (var item in input.Items)
            {
                if (string.IsNullOrWhiteSpace(item.GoodCode))
                {
                    throw new ArgumentException("存在未关联商品档案的明细, 请先选择商品: " + item.GoodName);
                }
                if (item.Quantity <= 0)
                {
                    throw new ArgumentException($"商品【{item.GoodName}】数量必须大于 0");
                }
            }

            var tenantId = CurrentUser.TenantId;
            // A single timestamp is used for the default order time, the manufacture date and the
            // default useful date.
            var now = DateTime.Now;

            var orderNoParam = new CreateOrdernoParam
            {
                TenantId = tenantId,
                OrderType = Models.Common.Enums.OrderType.Takeover
            };
            var orderNo = CreateOrderNo(orderNoParam);

            // TotalAmt is the sum of the item Amount values as supplied, not recomputed from price
            // times quantity. The current user is recorded as both handler and takeover person.
            var mainDto = new TakeoverMainDto
            {
                Id = Guid.NewGuid(),
                TenantId = tenantId,
                OrderNo = orderNo,
                OrderTime = input.DeliveryDate ?? now,
                OrderType = Models.Common.Enums.OrderType.Takeover,
                SupplierId = input.SupplierId,
                SupplierName = input.SupplierName ?? string.Empty,
                TotalAmt = input.Items.Sum(i => i.Amount),
                AuditStatus = Models.Common.Enums.AuditStatus.审核中,
                Remark = BuildRemark(input),
                DaoHuoTime = input.DeliveryDate,
                HandlerId = CurrentUser.Id?.ToString() ?? string.Empty,
                HandlerName = CurrentUser.UserName ?? string.Empty,
                TakeoverId = CurrentUser.Id?.ToString() ?? string.Empty,
                TakeoverName = CurrentUser.UserName ?? string.Empty
            };

            var detailDtos = new List<TakeoverListDto>();
            foreach (var item in input.Items)
            {
                // Runs one query per item.
                var goods = GetGoodsByCode(item.GoodCode);
                // When UsefulDate is missing it defaults to today's date plus two years, and
                // MftDate is always today. Qualified, received and purchase quantities all take
                // the item quantity.
                var dto = new TakeoverListDto
                {
                    Id = Guid.NewGuid(),
                    TenantId = tenantId,
                    OrderNo = orderNo,
                    OrderTime = input.DeliveryDate ?? now,
                    SupplierId = input.SupplierId,
                    GoodCode = item.GoodCode,
                    BatchNo = item.BatchNo ?? string.Empty,
                    UsefulDate = item.UsefulDate ?? now.Date.AddYears(2),
                    MftDate = now.Date,
                    Price = item.UnitPrice,
                    TotalAmt = item.Amount,
                    QualifiedQuantity = item.Quantity,
                    RecvQuantity = item.Quantity,
                    PurchaseQuantity = item.Quantity,
                    TradingUnit = item.Unit ?? string.Empty,
                };

                // For an unknown code, a minimal entity carrying only the code and name is built
                // so the mapping below still runs.
                if (goods == null)
                {
                    goods = new GoodsBaseinfoEntity { GoodCode = item.GoodCode, GoodName = item.GoodName ?? string.Empty };
                }
                // Mapster copies every same-named property from the goods entity onto the already
                // populated dto, so those properties take the entity's values instead of the ones
                // set in the initializer.
                goods.Adapt(dto);

                detailDtos.Add(dto);
            }

            var saveParam = new CreateTakeoverParam
            {
                TenantId = tenantId,
                CreatorId = CurrentUser.Id?.ToString() ?? string.Empty,
                CreatorName = CurrentUser.UserName ?? string.Empty,
                Info = new TakeoverInfoDto
                {
                    Main = mainDto,
                    Details = detailDtos
                }
            };

            var saved = await TakeoverDal.SaveTakeoverOrderAsync(saveParam);
            // Prefers the order number returned by the save. It falls back to the locally
            // generated one when the result or its Main is null.
            return saved?.Main?.OrderNo ?? orderNo;
        }

        /// <summary>
        /// Joins the parts with " | " and skips blank ones, but always includes the source tag. For
        /// example, OrderNumber "A1" and Remark "urgent" give "外部单号: A1 | 来源: 手机 OCR 拍照建单 |
        /// urgent".
        /// </summary>
        private static string BuildRemark(CreateTakeoverFromOcrParam input)
        {
            var parts = new List<string>();
            if (!string.IsNullOrWhiteSpace(input.OrderNumber))
            {
                parts.Add($"外部单号: {input.OrderNumber}");
            }
            parts.Add("来源: 手机 OCR 拍照建单");
            if (!string.IsNullOrWhiteSpace(input.Remark))
            {
                parts.Add(input.Remark);
            }
            return string.Join(" | ", parts);
        }
    }
}
