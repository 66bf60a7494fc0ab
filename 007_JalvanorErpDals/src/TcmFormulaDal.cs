/*
 * Stores and reads herbal formula records, each a main row plus ordered item rows linked by the
 * main id in string form. SaveFormula writes the main row and swaps out all of its items inside
 * one unit of work, so both parts commit or roll back together. The paged list and the reuse list
 * build filtered queries, map the rows to DTOs and then call FillItemCounts, which loads every
 * item count in one grouped query. MarkFormulaUsed bumps the usage counters that the reuse list
 * sorts by.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Mapster;

namespace Jalvanor.Erp.Dals;
    /// <summary>
    /// 中药处方单
    /// </summary>
    public class TcmFormulaDal : BaseDal
    {
        /// <summary>保存（新建或编辑，含明细整组替换）</summary>
        public string SaveFormula(TcmFormulaDto dto)
        {
            // A null DTO returns an empty string instead of an id, and nothing is written.
            if (dto == null)
            {
                return string.Empty;
            }

            using (var unitOfWork = Orm.CreateUnitOfWork())
            {
                try
                {
                    var main = dto.Adapt<TcmFormulaEntity>();
                    // An empty Id marks a new formula, so it gets a fresh Guid before the
                    // existence check.
                    if (main.Id == Guid.Empty)
                    {
                        main.Id = Guid.NewGuid();
                    }

                    // The check ignores IsDeleted, so a soft-deleted formula with this id is
                    // updated in place rather than inserted.
                    var exists = unitOfWork.Orm.Select<TcmFormulaEntity>().Where(x => x.Id == main.Id).Any();
                    if (exists)
                    {
                        unitOfWork.Orm.Update<TcmFormulaEntity>().SetSource(main).ExecuteAffrows();
                    }
                    else
                    {
                        unitOfWork.Orm.Insert(main).ExecuteAffrows();
                    }

                    // 明细整组替换：先物理删除旧的
                    unitOfWork.Orm.Delete<TcmFormulaItemEntity>()
                        .Where(x => x.FormulaId == main.Id.ToString())
                        .ExecuteAffrows();

                    // The old items are already deleted at this point, so a null or empty Items
                    // list leaves the formula with no items.
                    if (dto.Items != null && dto.Items.Count > 0)
                    {
                        // The counter is captured by the lambda, and ToList runs it once in list
                        // order, so three items get SortIndex 0, 1 and 2.
                        var idx = 0;
                        var items = dto.Items.Select(it =>
                        {
                            var e = it.Adapt<TcmFormulaItemEntity>();
                            // Items get new ids on every save, so item ids do not stay the same
                            // across edits.
                            e.Id = Guid.NewGuid();
                            e.FormulaId = main.Id.ToString();
                            e.SortIndex = idx++;
                            return e;
                        }).ToList();
                        unitOfWork.Orm.Insert(items).ExecuteAffrows();
                    }

                    unitOfWork.Commit();
                    return main.Id.ToString();
                }
                catch (Exception)
                {
                    // Rollback undoes the main write and the item delete together, and the rethrow
                    // passes the original error to the caller.
                    unitOfWork.Rollback();
                    throw;
                }
            }
        }

        /// <summary>分页列表</summary>
        public PageList<TcmFormulaDto> GetFormulaList(GetTcmFormulaParam input)
        {
            long total = 0;
            var query = Orm.Select<TcmFormulaEntity>().UseTenant(input).Where(x => x.IsDeleted == false);
            if (!string.IsNullOrWhiteSpace(input.FormulaName))
            {
                query = query.Where(x => x.FormulaName.Contains(input.FormulaName));
            }
            if (!string.IsNullOrWhiteSpace(input.BuyerName))
            {
                query = query.Where(x => x.BuyerName.Contains(input.BuyerName));
            }
            if (!string.IsNullOrWhiteSpace(input.MemberId))
            {
                query = query.Where(x => x.MemberId == input.MemberId);
            }
            // Keyword is ANDed with the name and member filters above, so all supplied filters
            // must match.
            if (!string.IsNullOrWhiteSpace(input.Keyword))
            {
                query = query.Where(x => x.FormulaName.Contains(input.Keyword) || x.BuyerName.Contains(input.Keyword));
            }
            // DateTime.MinValue is treated the same as an unset bound.
            if (input.StartTime != null && input.StartTime != DateTime.MinValue)
            {
                query = query.Where(x => x.CreationTime >= input.StartTime);
            }
            if (input.EndTime != null && input.EndTime != DateTime.MinValue)
            {
                query = query.Where(x => x.CreationTime <= input.EndTime);
            }

            // Count runs before Page, so total covers every matching row and not just this page;
            // the sort keys apply in the order written.
            var list = query.Count(out total)
                .OrderByDescending(x => x.LastUsedTime)
                .OrderByDescending(x => x.CreationTime)
                .Page(input.PagerInfo.PageIndex, input.PagerInfo.PageSize)
                .ToList()
                .Select(e => e.Adapt<TcmFormulaDto>())
                .ToList();

            FillItemCounts(list);

            return new PageList<TcmFormulaDto>(list, input) { TotalCount = total };
        }

        /// <summary>复用建议列表（按最近使用/使用次数，限 50）</summary>
        public List<TcmFormulaDto> GetReuseList(GetTcmFormulaParam input)
        {
            var query = Orm.Select<TcmFormulaEntity>().UseTenant(input).Where(x => x.IsDeleted == false);
            // 优先匹配关键词（处方名/患者）；其次匹配会员；最后按付款人名
            if (!string.IsNullOrWhiteSpace(input.Keyword))
            {
                query = query.Where(x => x.FormulaName.Contains(input.Keyword) || x.BuyerName.Contains(input.Keyword));
            }
            else if (!string.IsNullOrWhiteSpace(input.MemberId))
            {
                query = query.Where(x => x.MemberId == input.MemberId);
            }
            else if (!string.IsNullOrWhiteSpace(input.BuyerName))
            {
                query = query.Where(x => x.BuyerName.Contains(input.BuyerName));
            }

            // Take(50) caps the result, with no paging or total count.
            var list = query
                .OrderByDescending(x => x.LastUsedTime)
                .OrderByDescending(x => x.UsageCount)
                .OrderByDescending(x => x.CreationTime)
                .Take(50)
                .ToList()
                .Select(e => e.Adapt<TcmFormulaDto>())
                .ToList();

            FillItemCounts(list);
            return list;
        }

        /// <summary>根据 id 拿完整处方（含明细）</summary>
        public TcmFormulaDto GetFormulaDetail(string id)
        {
            // An id that is not a Guid returns null, the same as a missing or deleted formula.
            if (!Guid.TryParse(id, out var gid))
            {
                return null;
            }
            var main = Orm.Select<TcmFormulaEntity>().Where(x => x.Id == gid && x.IsDeleted == false).First();
            if (main == null)
            {
                return null;
            }

            var dto = main.Adapt<TcmFormulaDto>();
            var items = Orm.Select<TcmFormulaItemEntity>()
                .Where(x => x.FormulaId == id && x.IsDeleted == false)
                .OrderBy(x => x.SortIndex)
                .ToList();
            dto.Items = items.Select(e => e.Adapt<TcmFormulaItemDto>()).ToList();
            // The count comes from the loaded items, so FillItemCounts is not needed here.
            dto.ItemCount = dto.Items.Count;
            return dto;
        }

        /// <summary>记录"从复用带回开方"的使用情况（用次 +1，最近使用时间刷新，并保留本次处方单的剂数）</summary>
        public void MarkFormulaUsed(string id, int doseCount)
        {
            if (!Guid.TryParse(id, out var gid))
            {
                return;
            }
            // Counts below 1 are raised to 1, so passing 0 stores 1.
            if (doseCount < 1)
            {
                doseCount = 1;
            }
            // The increment is part of the update itself, so the stored value is raised rather
            // than overwritten with a value read earlier; an unknown id changes no rows and raises
            // no error.
            Orm.Update<TcmFormulaEntity>()
                .Where(x => x.Id == gid)
                .Set(x => x.UsageCount + 1)
                .Set(x => x.LastUsedTime, DateTime.Now)
                .Set(x => x.DefaultDoseCount, doseCount)
                .ExecuteAffrows();
        }

        /// <summary>批量填充主单条目数（避免 N+1）</summary>
        private void FillItemCounts(List<TcmFormulaDto> list)
        {
            if (list == null || list.Count == 0)
            {
                return;
            }
            // The ids are converted to strings because FormulaId holds the main id as text.
            var ids = list.Select(x => x.Id.ToString()).ToList();
            var counts = Orm.Select<TcmFormulaItemEntity>()
                .Where(x => ids.Contains(x.FormulaId) && x.IsDeleted == false)
                .GroupBy(x => x.FormulaId)
                .ToList(g => new
                {
                    Fid = g.Key,
                    Cnt = g.Count()
                });
            // Formulas with no items do not appear in the grouped result, so they fall back to 0.
            foreach (var f in list)
            {
                var fid = f.Id.ToString();
                f.ItemCount = counts.FirstOrDefault(c => c.Fid == fid)?.Cnt ?? 0;
            }
        }
    }
