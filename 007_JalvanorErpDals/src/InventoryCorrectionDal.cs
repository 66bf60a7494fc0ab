/*
 * Serves inventory correction records, and every operation is scoped to the tenant of the injected
 * current user. Preview and apply pass that tenant id and the caller's data straight to the
 * correction repository service, and apply carries the Transaction attribute so its work runs as
 * one transaction. The record list does not use that service: it queries the ORM directly,
 * filtering by tenant, non-deleted rows and optional keyword, time and type criteria. It then
 * pages the rows newest first and maps them to DTOs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Dals.Repository.Inventory;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;

namespace Jalvanor.Erp.Dals;

/// <summary>
/// 库存校正记录数据访问层
/// </summary>
public class InventoryCorrectionDal : BaseDal<InventoryCorrectionRecordEntity>
{
    private readonly IInventoryCorrectionRepositoryService CorrectionRepo;
    private readonly ICurrentUser CurrentUser;

    /// <summary>
    /// 构造函数 —— 由 DI 容器注入依赖
    /// </summary>
    public InventoryCorrectionDal(
        IRepositoryBase<InventoryCorrectionRecordEntity> repo,
        IInventoryCorrectionRepositoryService correctionRepo,
        ICurrentUser currentUser)
        : base(repo)
    {
        // Null dependencies fail at construction, so later calls never dereference a missing
        // repository service or user.
        CorrectionRepo = correctionRepo ?? throw new ArgumentNullException(nameof(correctionRepo));
        CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
    }

    /// <summary>
    /// 预览校正：查每个商品在批次表的库存合计（全量 goodCodes，含无批次/差异为 0 的商品）；
    /// </summary>
    /// <param name="goodCodes">商品编码集合</param>
    /// <returns>商品校正预览 DTO 列表</returns>
    public Task<List<InventoryCorrectionPreviewDto>> PreviewAsync(IEnumerable<string> goodCodes)
    {
        // The tenant always comes from the current user, never from the caller.
        return CorrectionRepo.PreviewAsync(CurrentUser.TenantId, goodCodes);
    }

    /// <summary>
    /// 应用校正。
    /// 标记 <see cref="TransactionAttribute"/> 启用事务支持。
    /// </summary>
    /// <param name="diffs">商品调整列表</param>
    /// <param name="type">校正来源类型</param>
    /// <returns>校正结果数量</returns>
    [Transaction]
    public virtual Task<int> ApplyAsync(List<InventoryCorrectionPreviewDto> diffs, InventoryCorrectionType type)
    {
        return CorrectionRepo.ApplyAsync(CurrentUser.TenantId, diffs, type);
    }

    /// <summary>
    /// 分页查询校正记录列表。
    /// </summary>
    public PageList<InventoryCorrectionRecordDto> GetRecordList(Jalvanor.Erp.Models.Params.GetInventoryCorrectionRecordParam input)
    {
        // A null parameter becomes an empty one, so every optional filter below is skipped and
        // only the tenant and deletion filters apply.
        input=input==null? new Jalvanor.Erp.Models.Params.GetInventoryCorrectionRecordParam():input;
        var tenantId = CurrentUser.TenantId;

        // These two conditions are applied on every call, so soft-deleted rows and other tenants'
        // rows never reach the result.
        var query = Orm.Select<InventoryCorrectionRecordEntity>()
            .Where(x => x.TenantId == tenantId && x.IsDeleted == false);

        // 按关键字（商品编码/名称）筛选
        if (!string.IsNullOrWhiteSpace(input.Keyword))
        {
            // Trimming means " A12 " matches any code or name containing "A12"; matching on either
            // field widens the result.
            var kw = input.Keyword.Trim();
            query = query.Where(x =>
                x.GoodCode.Contains(kw) ||
                x.GoodName.Contains(kw));
        }

        if (input.StartTime.HasValue)
        {
            // Both time bounds are inclusive. An EndTime at midnight excludes records created
            // later that same day.
            query = query.Where(x => x.CreationTime >= input.StartTime);
        }
        if (input.EndTime.HasValue)
        {
            query = query.Where(x => x.CreationTime <= input.EndTime);
        }
        if (input.CorrectionType.HasValue)
        {
            // The enum is copied to a local so the query expression compares against a plain
            // value.
            var ct = input.CorrectionType.Value;
            query = query.Where(x => x.CorrectionType == ct);
        }


        // UsePage reads paging from input and returns the count of the whole filtered set in
        // total. Null text columns become empty strings in the DTO.
        var rows = query
            .UsePage(input, out var total)
            .OrderByDescending(x => x.CreationTime)
            .ToList(x => new InventoryCorrectionRecordDto
            {
                Id = x.Id,
                BatchId = x.BatchId ?? string.Empty,
                CorrectionType = x.CorrectionType,
                GoodCode = x.GoodCode ?? string.Empty,
                GoodName = x.GoodName ?? string.Empty,
                Spec = x.Spec ?? string.Empty,
                Unit = x.Unit ?? string.Empty,
                PreStockQuantity = x.PreStockQuantity,
                AfterStockQuantity = x.AfterStockQuantity,
                PreChaiLingStockQuantity = x.PreChaiLingStockQuantity,
                AfterChaiLingStockQuantity = x.AfterChaiLingStockQuantity,
                BatchCount = x.BatchCount,
                Remark = x.Remark ?? string.Empty,
                CreatorId = x.CreatorId ?? string.Empty,
                CreatorName = x.CreatorName ?? string.Empty,
                CreationTime = x.CreationTime,
            });

        // The page index and size echoed back fall back to 1 and 20 when PagerInfo is null.
        return new PageList<InventoryCorrectionRecordDto>
        {
            Values = rows,
            TotalCount = total,
            PageIndex = input.PagerInfo?.PageIndex ?? 1,
            PageSize = input.PagerInfo?.PageSize ?? 20,
        };
    }
}
