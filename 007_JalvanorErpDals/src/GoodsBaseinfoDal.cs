/*
 * Reads and writes the goods master table for a multi-tenant store, along with its attachment,
 * trace-code mapping, batch and medical-insurance tables. Most work goes through FreeSql builders,
 * with a few raw MySQL statements. Tenant scope comes either from UseTenant with the request
 * parameter or from CurrentUser.TenantId, and a few queries filter by neither. Writes that pass
 * ActiveTransaction join the injected unit of work's transaction, while the two DICode batch
 * updates open and commit their own unit of work. Pure-digit goods codes are a shared rule:
 * CreateGoodCode produces them, and ValidateGoodCode enforces them before SaveGoodsBaseinfo,
 * CreateGoodsBaseinfoEntity and UpdateGoodsBaseinfoEntity write anything.
 */
using FreeSql;
using Jalvanor.Erp.CommonUtils;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Dals.Repository.Goods;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Mapster;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 描 述：qwx_goods_baseinfo数据操作层
    /// </summary>
    public class GoodsBaseinfoDal : BaseCommonDal<GoodsBaseinfoEntity, GoodsBaseinfoDto>
    {
        /// <summary>
        /// Only used to reach its FreeSql instance through Orm. No query in this class calls a
        /// repository method directly.
        /// </summary>
        private readonly IGoodsBaseinfoRepository Repository;
        /// <summary>
        /// Its FreeSql unit of work supplies the transaction returned by ActiveTransaction. Reading
        /// that property calls GetOrBeginTransaction, so the first write that passes it begins a
        /// transaction when none is open yet.
        /// </summary>
        private readonly Jalvanor.Erp.Dals.Repository.IJalvanorUnitOfWork Uow;
        /// <summary>
        /// Supplies TenantId to the methods whose parameters carry no tenant, such as the ABC
        /// counts, the search methods and the medical-insurance operations.
        /// </summary>
        private readonly Jalvanor.Erp.Models.Common.Interfaces.ICurrentUser CurrentUser;
        /// <summary>
        /// Every select, update, insert and raw ADO call below goes through this single FreeSql
        /// instance.
        /// </summary>
        private IFreeSql Orm => this.Repository.Orm;

        public GoodsBaseinfoDal(
            IGoodsBaseinfoRepository repo,
            Jalvanor.Erp.Dals.Repository.IJalvanorUnitOfWork uow,
            Jalvanor.Erp.Models.Common.Interfaces.ICurrentUser currentUser)
        {
            // All three dependencies are required, so construction fails fast. Because Uow is
            // never null afterwards, the null-conditional in ActiveTransaction can only
            // short-circuit on a missing FreeSqlUnitOfWork.
            this.Repository = repo ?? throw new ArgumentNullException(nameof(repo));
            this.Uow = uow ?? throw new ArgumentNullException(nameof(uow));
            this.CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
        }

        /// <summary>
        /// 当前工作单元的事务（无工作单元时为 null），供 WithTransaction 使用。
        /// </summary>
        private System.Data.Common.DbTransaction ActiveTransaction => this.Uow?.FreeSqlUnitOfWork?.GetOrBeginTransaction();

        /// <summary>
        /// 生成下一个可用的商品自编号（纯数字 + 前补零，每次按 MAX 递增）。
        /// 规则：
        ///   - 取当前纯数字 GoodCode 的最大值 + 1，长度保持为现有最大长度（不足 6 位按 6 位补零）
        ///   - 当前最大为 NULL（空库/初始化）→ 默认 000001（6 位 pad）
        /// </summary>
        public string CreateGoodCode(CreateGoodCodeParam input)
        {
            // A null parameter stops here, before any of the three queries run.
            if (input == null) throw new ArgumentNullException(nameof(input));
            var tenantId = input.TenantId;

            // 取当前 MAX（纯数字部分）+ 对应长度，反查一次维持 pad 尺寸一致
            var sqlMax = @"SELECT IFNULL(MAX(CAST(GoodCode AS UNSIGNED)), 0)
                           FROM qwx_goods_baseinfo
                           WHERE TenantId = ?tenantId AND GoodCode REGEXP '^[0-9]+$'";
            // Takes the largest GoodCode made only of digits, read as a number, within the tenant.
            // Non-numeric codes are ignored, and an empty set gives 0. For example, codes 000041,
            // 000007 and A12 give maxNum 41.
            var maxNum = this.Orm.Ado.QuerySingle<long>(sqlMax, new { tenantId = (string)tenantId });

            var sqlLen = @"SELECT IFNULL(MAX(CHAR_LENGTH(GoodCode)), 0)
                           FROM qwx_goods_baseinfo
                           WHERE TenantId = ?tenantId AND GoodCode REGEXP '^[0-9]+$'";
            // Longest pure-digit code length in the same tenant, so a new code keeps the widest
            // existing width. If the tenant holds 0000041 (7 chars), the width is 7 even though
            // the numeric maximum is the same.
            var maxLen = this.Orm.Ado.QuerySingle<int>(sqlLen, new { tenantId = (string)tenantId });
            // Clamps the width to at least 6. With no numeric codes at all, maxNum is 0 and maxLen
            // is 0, so the first code becomes 000001.
            if (maxLen < 6) maxLen = 6; // 空库 / 全空编码时 → 6 位零填充

            // 循环保护：理论上 MAX 本身保证下一号不冲突；多并发场景下仍可能 race，
            // 兜底逐步递增直到不冲突（上限 1000 防极端情况下无限循环）。
            var nextNum = maxNum + 1;
            // nextNum is larger than every stored numeric code when the queries run. A stored
            // match can therefore only come from a row written in between, and each loop pass
            // moves one number higher. The loop tries at most 1000 candidates.
            for (var attempt = 0; attempt < 1000; attempt++)
            {
                // Zero-pads to the chosen width. maxNum 41 with width 6 gives 000042. When the
                // number outgrows the width, PadLeft leaves it unchanged, so 999999 + 1 becomes
                // 1000000.
                var candidate = nextNum.ToString().PadLeft(maxLen, '0');
                var sqlCheck = @"SELECT COUNT(*) FROM qwx_goods_baseinfo
                                  WHERE TenantId = ?tenantId AND GoodCode = ?goodCode";
                // Exact string match on the padded candidate within the tenant, so 42 and 000042
                // count as different codes here.
                var exists = this.Orm.Ado.QuerySingle<int>(sqlCheck, new { tenantId = (string)tenantId, goodCode = candidate });
                // Only checks existence; nothing is reserved. A caller must still insert the code,
                // and the insert paths repeat their own duplicate check.
                if (exists == 0) return candidate;
                nextNum++;
            }

            // Reached only after 1000 consecutive candidates were all taken.
            throw new Exception("商品编码生成失败：尝试 1000 次仍冲突，请联系管理员排查重复数据");
        }

        public GoodsBaseinfoEntity SaveGoodsBaseinfo(CreateGoodsBaseinfoParam input)
        {
            // Both the parameter and its GoodsBaseinfo payload are required.
            if (input?.GoodsBaseinfo == null)
            {
                throw new ArgumentNullException("商品信息不能为空");
            }

            // Runs before mapping or any query, so a blank or non-digit code fails without
            // touching the database.
            ValidateGoodCode(input.GoodsBaseinfo.GoodCode);

            // Mapster copies the DTO into a new entity. Its Id, as supplied by the caller, decides
            // between the update and insert branches below.
            var entity = input.GoodsBaseinfo.Adapt<GoodsBaseinfoEntity>();
            // Existence is checked within the tenant that UseTenant applies for this input.
            if (Orm.Select<GoodsBaseinfoEntity>().UseTenant(input).Any(it => it.Id == entity.Id))
            {
                // Writes every column of the mapped entity onto the row with the same Id. The code
                // and spec-combination duplicate checks apply only to the insert branch, not here.
                Orm.Update<GoodsBaseinfoEntity>()
                    .UseTenant(input)
                    .SetSource(entity)
                    .Where(it => it.Id == entity.Id)
                    .WithTransaction(this.ActiveTransaction)
                    .ExecuteAffrows();
            }
            else
            {
                // Rejects a new goods whose code already exists in the tenant. No deletion flag is
                // checked, so a soft-deleted row still blocks the code.
                var result = Orm.Select<GoodsBaseinfoEntity>()
                    .UseTenant(input)
                    .Any(it => it.GoodCode == entity.GoodCode);
                if (result)
                {
                    throw new Exception($"商品编码【{entity.GoodCode}】已存在，请更换商品编码！");
                }

                // A second uniqueness rule for inserts covers the combination of Spec, Dosform,
                // Aprvno and PackageQty. GoodName is not part of it, so two differently named
                // goods with the same four values are still rejected.
                var result1 = Orm.Select<GoodsBaseinfoEntity>()
                    .UseTenant(input)
                    .Any(it => it.Spec == entity.Spec
                            && it.Dosform == entity.Dosform
                            && it.Aprvno == entity.Aprvno
                            && it.PackageQty == entity.PackageQty);
                if (result1)
                {
                    throw new Exception($"商品【{entity.GoodName}】：批准文号：{entity.Aprvno},包装数量：{entity.PackageQty}，已存在，禁止重复导入！");
                }
                // The insert joins the unit-of-work transaction. Note that the existence checks
                // above were plain reads issued before it.
                Orm.Insert<GoodsBaseinfoEntity>(entity)
                    .WithTransaction(this.ActiveTransaction)
                    .ExecuteAffrows();
            }

            // 处理图片附件：如果 Image 路径不为空，创建或更新对应的 AttachmentEntity
            if (!string.IsNullOrWhiteSpace(input.GoodsBaseinfo?.Image))
            {
                // The attachment is linked to the goods by the goods Id in text form in BusiId.
                // GetGoodsBaseinfoListWithImage joins on the same link.
                var attEntity = this.Create<AttachmentEntity>(input);
                attEntity.BusiId = entity.Id.ToString();
                // The lookup uses BusiId alone, without a tenant condition.
                if (Orm.Select<AttachmentEntity>().Any(it => it.BusiId == entity.Id.ToString()))
                {
                    // When an attachment already exists, attEntity is discarded and only
                    // LocalFileName is rewritten, to the goods code.
                    Orm.Update<AttachmentEntity>()
                        .Set(it => it.LocalFileName, entity.GoodCode)
                        .Where(it => it.BusiId == entity.Id.ToString())
                        .WithTransaction(this.ActiveTransaction)
                        .ExecuteAffrows();
                }
                else
                {
                    Orm.Insert<AttachmentEntity>(attEntity)
                        .WithTransaction(this.ActiveTransaction)
                        .ExecuteAffrows();
                }
            }

            // Returns the mapped entity, whose Id is the one from the input in both branches.
            return entity;
        }


        public string GetDICodeByGoodsId(string tenantId, Guid goodsId)
        {
            // First projects the single DICode column. A missing row or a null column both come
            // back as an empty string.
            return Orm.Select<GoodsBaseinfoEntity>()
                .Where(it => it.TenantId == tenantId && it.Id == goodsId)
                .First(it => it.DICode) ?? string.Empty;
        }

        public void UpdateDICodeColumn(string tenantId, Guid goodsId, string joinedDICode)
        {
            // Null is stored as an empty string. This update has no WithTransaction, so it does
            // not take part in the unit-of-work transaction.
            Orm.Update<GoodsBaseinfoEntity>()
                .Set(it => it.DICode, joinedDICode ?? string.Empty)
                .Where(it => it.TenantId == tenantId && it.Id == goodsId)
                .ExecuteAffrows();
        }
        /// <summary>
        /// 按 ABC 分类统计商品数（租户隔离）
        /// </summary>
        public async Task<int> CountGoodsByAbcAsync(string abc)
        {
            // A blank class returns 0 without querying, so blank never matches rows whose class is
            // empty. CountGoodsWithoutAbcAsync counts those instead.
            if (string.IsNullOrWhiteSpace(abc)) return 0;
            var cnt = await Orm.Select<GoodsBaseinfoEntity>()
                .Where(it => it.TenantId == CurrentUser.TenantId && !it.IsDeleted && it.AbcClsfication == abc)
                .CountAsync();
            // CountAsync yields a long; the cast to int assumes the count fits in an int.
            return (int)cnt;
        }

        /// <summary>
        /// 统计「未分类 ABC」的商品数（租户隔离）
        /// </summary>
        public async Task<int> CountGoodsWithoutAbcAsync()
        {
            // Treats both NULL and the empty string as unclassified, and excludes soft-deleted
            // rows, the same as the ABC count.
            var cnt = await Orm.Select<GoodsBaseinfoEntity>()
                .Where(it => it.TenantId == CurrentUser.TenantId && !it.IsDeleted
                    && (it.AbcClsfication == null || it.AbcClsfication == ""))
                .CountAsync();
            return (int)cnt;
        }

        /// <summary>
        /// 批量按 ABC 分类设置商品参数（动态 SET：只更新本次传入的项）。
        /// 返回受影响行数（租户隔离 + 未删除）。
        /// </summary>
        [Transaction]
        public virtual async Task<int> UpdateGoodsSettingsByAbcAsync(UpdateGoodsSettingsByAbcParam param)
        {
            // The class is required because it is the only condition selecting which goods change.
            // A blank class throws instead of silently matching nothing.
            if (param == null) throw new ArgumentNullException(nameof(param));
            if (string.IsNullOrWhiteSpace(param.Abc)) throw new ArgumentException("ABC 分类不能为空");

            // The Where is fixed first. Each supplied setting then appends one Set clause to the
            // same update.
            IUpdate<GoodsBaseinfoEntity> update = Orm.Update<GoodsBaseinfoEntity>()
                .Where(it => it.TenantId == CurrentUser.TenantId && !it.IsDeleted && it.AbcClsfication == param.Abc);

            // Records whether any Set was added, because an update with no SET clause must not be
            // executed.
            bool hasAny = false;
            // Each nullable setting is applied only when it has a value. For example, only
            // IsUseCommission = true yields a single SET of that column on all undeleted goods of
            // class A in the tenant, leaving the other five columns untouched.
            if (param.IsAllowPosEditSalePrice.HasValue) { update = update.Set(it => it.IsAllowPosEditSalePrice, param.IsAllowPosEditSalePrice.Value); hasAny = true; }
            if (param.IsAllowPosEditDiscount.HasValue) { update = update.Set(it => it.IsAllowPosEditDiscount, param.IsAllowPosEditDiscount.Value); hasAny = true; }
            if (param.IsUseCommission.HasValue) { update = update.Set(it => it.IsUseCommission, param.IsUseCommission.Value); hasAny = true; }
            if (param.CommissionType.HasValue) { update = update.Set(it => it.CommissionType, param.CommissionType.Value); hasAny = true; }
            if (param.CommissionSalesPriceRate.HasValue) { update = update.Set(it => it.CommissionSalesPriceRate, param.CommissionSalesPriceRate.Value); hasAny = true; }
            if (param.CommissionProfitRate.HasValue) { update = update.Set(it => it.CommissionProfitRate, param.CommissionProfitRate.Value); hasAny = true; }

            // Nothing to change, so it returns 0 affected rows without a database call.
            if (!hasAny) return 0;

            // Runs inside the ActiveTransaction. The returned count is the number of goods in that
            // tenant and class that matched.
            return await update.WithTransaction(this.ActiveTransaction).ExecuteAffrowsAsync();
        }
        /// <summary>
        /// 更新商品追溯码信息
        /// </summary>
        public List<GoodsBaseinfoDto> UpdateGoodBaseinfoDICode(UpdateGoodBaseinfoDICodeParam input)
        {
            // Details is required; an empty list passes and only performs the final reselect.
            if (input?.Details == null)
            {
                throw new ArgumentNullException("参数信息不能为空");
            }

            // This method uses its own FreeSql unit of work instead of the injected Uow, so its
            // updates commit independently of ActiveTransaction.
            using (var uow = Orm.CreateUnitOfWork())
            {
                foreach (var item in input.Details)
                {
                    // Writes each detail's DICode onto the goods with that Id within the input's
                    // tenant. A null DICode is written as given.
                    var rowsAffected = uow.Orm.Update<GoodsBaseinfoEntity>()
                        .UseTenant(input)
                        .Set(it => it.DICode, item.DICode)
                     .Where(it => it.Id == item.Id)
                     .ExecuteAffrows();

                }
                // A single commit after the whole loop, so an exception from any row leaves the
                // using block before Commit is reached.
                uow.Commit();
            }

            // Ids are joined into one comma-separated string. The following Where keeps rows whose
            // Id text occurs inside that string.
            var ids = string.Join(",", input.Details.Select(it => it.Id));
            // The reselect runs outside the unit of work after the commit, so it reads the stored
            // values and maps them to DTOs.
            return Orm.Select<GoodsBaseinfoEntity>()
                .UseTenant(input)
                .Where(it => ids.Contains(it.Id.ToString())).ToList<GoodsBaseinfoDto>();
        }
        public List<GoodsBaseinfoDto> UpdateGoodBaseinfoDICodeAndRemoveOther(UpdateGoodBaseinfoDICodeParam input)
        {
            if (input?.Details == null)
            {
                throw new ArgumentNullException("参数信息不能为空");
            }

            using (var uow = Orm.CreateUnitOfWork())
            {
                foreach (var item in input.Details)
                {
                    // Codes of 7 or more characters first blank the DICode on every goods in the
                    // tenant whose DICode begins with the new code, including the target row. For
                    // example, new code 1234567 clears 12345678901234 on another goods. Shorter or
                    // blank codes skip this step.
                    if(!string.IsNullOrWhiteSpace( item.DICode)&& item.DICode.Length >= 7)
                    {
                        var rowsAffected1 = uow.Orm.Update<GoodsBaseinfoEntity>()
                       .UseTenant(input)
                       .Set(it => it.DICode, "")
                       .Where(it => it.DICode.StartsWith(item.DICode))
                       .ExecuteAffrows();
                    }
                    
                    // Runs after the clearing step in the same unit of work, so the target ends up
                    // holding the new code even though the prefix rule just cleared it.
                    var rowsAffected = uow.Orm.Update<GoodsBaseinfoEntity>()
                        .UseTenant(input)
                        .Set(it => it.DICode, item.DICode)
                        .Where(it => it.Id == item.Id)
                        .ExecuteAffrows();

                }
                // Both the clearing and the assignment for every detail are committed together
                // here.
                uow.Commit();
            }

            // Same reselect as UpdateGoodBaseinfoDICode, by Id text within the comma-joined
            // string.
            var ids = string.Join(",", input.Details.Select(it => it.Id));
            return Orm.Select<GoodsBaseinfoEntity>()
                .UseTenant(input)
                .Where(it => ids.Contains(it.Id.ToString())).ToList<GoodsBaseinfoDto>();
        }
        /// <summary>
        /// 获取商品基础信息列表（分页）
        /// </summary>
        public PageList<GoodsBaseinfoDto> GetGoodsBaseinfoListNoImage(GetGoodsBaseinfoListParam input)
        {
            try
            {
                // UsePage fills count with the total before paging. Rows are then ordered by
                // UseOrderBy, then by MySQL FIELD on State (0, 1, 2, -1 in that sequence; any
                // other value yields 0 and sorts ahead of them), and then by GoodCode.
                long count = 0;
                if (input == null)
                {
                    // A null parameter throws here, inside the try, and the catch rethrows it.
                    throw new ArgumentNullException("接口异常，传入参数异常！");
                }
                // Soft-deleted goods never appear, whatever other filters are set.
                var query = Orm.Select<GoodsBaseinfoEntity>().UseTenant(input)
            .Where(gb => gb.IsDeleted == false);

                // 关键词搜索
                if (!string.IsNullOrWhiteSpace(input.Keyword))
                {
                    // Code, name and DoCode are compared upper-cased on both sides. Barcode,
                    // Aprvno, ProductName and DICode use the keyword as typed, so their case
                    // handling depends on the column collation.
                    var kwUpper = input.Keyword.ToUpper();
                    query = query.Where(gb => gb.GoodCode.ToUpper().Contains(kwUpper)
                        || gb.GoodName.ToUpper().Contains(kwUpper)
                        || gb.DoCode.ToUpper().Contains(kwUpper)
                        || gb.GoodBarCode.Contains(input.Keyword)
                        || gb.Aprvno.Contains(input.Keyword)
                        || gb.ProductName.Contains(input.Keyword)
                        || gb.DICode.Contains(input.Keyword));
                }

                // 商品编码搜索
                if (!string.IsNullOrWhiteSpace(input.GoodCode))
                {
                    // Each of the following text filters is a case-folded contains match, combined
                    // with AND with the keyword filter.
                    query = query.Where(gb => gb.GoodCode.ToUpper().Contains(input.GoodCode.ToUpper()));
                }

                // 批准文号搜索
                if (!string.IsNullOrWhiteSpace(input.Aprvno))
                {
                    query = query.Where(gb => gb.Aprvno.ToUpper().Contains(input.Aprvno.ToUpper()));
                }

                // 生产厂家搜索
                if (!string.IsNullOrWhiteSpace(input.Factory))
                {
                    query = query.Where(gb => gb.Factory.ToUpper().Contains(input.Factory.ToUpper()));
                }
                ///给0库存的药品不列出来
                if (!input.ContainsZeroStock)
                {
                    // Unless zero stock is requested, a goods stays only if either StockQuantity
                    // or ChaiLingStockQuantity is positive. A goods with 0 and 5 is kept.
                    query = query.Where(gb => (gb.StockQuantity > 0 || gb.ChaiLingStockQuantity > 0));
                }
                // 药品类型筛选 - 只有不是全部分类，并且选择了未分类，进入这里筛选 全部分类时不筛选
                if (!input.IsAllGoodsCategory && input.GoodType != Jalvanor.Erp.Models.Common.Enums.GoodsType.All)
                {
                    // Reached only when IsAllGoodsCategory is false and GoodType is not All.
                    // IsNoneGoodsCategory selects type None. Otherwise a concrete type filters to
                    // that type, and GoodType None without the flag adds no type condition.
                    if (input.IsNoneGoodsCategory)
                    {
                        query = query.Where(gb => (int)gb.GoodType == (int)Jalvanor.Erp.Models.Common.Enums.GoodsType.None);
                    }
                    else if (input.GoodType != Jalvanor.Erp.Models.Common.Enums.GoodsType.None)
                    {
                        query = query.Where(gb => (int)gb.GoodType == (int)input.GoodType);
                    }
                }
                // 中医专用筛选（只显示中成药、中药饮片、中草药）
                if (input.ChineseHerbOnly)
                {
                    // Adds an OR of the three Chinese medicine types, combined with AND with any
                    // type filter above. A concrete non-herb GoodType together with this flag
                    // therefore returns no rows.
                    query = query.Where(gb => (int)gb.GoodType == (int)GoodsType.ChineseMedicine 
                        || (int)gb.GoodType == (int)GoodsType.HerbalMedicine 
                        || (int)gb.GoodType == (int)GoodsType.ChineseHerbMedicine);
                }

                // 状态筛选（传入了才过滤）
                if (input.GoodsStatus != null && input.GoodsStatus.Length > 0)
                {
                    // The status array is translated to an IN list. A null or empty array means
                    // every state.
                    query = query.Where(gb => input.GoodsStatus.Contains(gb.State));
                }


                // 执行分页查询（返回列表 + 总记录数）
                return new PageList<GoodsBaseinfoDto>(query.UsePage(input, out count).UseOrderBy(input)
                        .OrderBy(" FIELD(State,0,1,2,-1) ")
                        .OrderBy(gb => gb.GoodCode)
                        .ToList<GoodsBaseinfoDto>(), input)
                {
                    TotalCount = count
                };
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 聚合查询：列表 + 按商品类型分组统计
        /// 参数说明：
        /// - Keyword: 关键词搜索，匹配商品编码、名称、助记码、条形码、批准文号、通用名或追溯码
        /// - GoodCode: 按商品编码模糊搜索
        /// - Aprvno: 按批准文号模糊搜索
        /// - Factory: 按生产厂家模糊搜索
        /// - ContainsZeroStock: 是否包含0库存的药品
        /// - IsAllGoodsCategory: 是否全部分类
        /// - GoodType: 按药品类型筛选
        /// - IsNoneGoodsCategory: 是否只显示未分类药品
        /// - ChineseHerbOnly: 是否只显示中医药相关类型
        /// </summary>
        public GoodsBaseinfoListResultDto GetGoodsBaseinfoListWithStats(GetGoodsBaseinfoListParam input)
        {
            if (input == null)
            {
                // Unlike the list method, this throws before calling the list query, with the
                // parameter name set.
                throw new ArgumentNullException(nameof(input), "接口异常，传入参数异常！");
            }

            // 1. 复用原有列表查询逻辑
            var page = GetGoodsBaseinfoListNoImage(input);

            // 2. 构建统计聚合查询（条件与列表查询一致）
            var query = Orm.Select<GoodsBaseinfoEntity>().UseTenant(input)
                .Where(gb => gb.IsDeleted == false);

            // 关键词搜索
            if (!string.IsNullOrWhiteSpace(input.Keyword))
            {
                // The stats query copies every list filter except GoodType, IsNoneGoodsCategory
                // and ChineseHerbOnly, so each type's count ignores the selected type tab. A
                // filter changed in GetGoodsBaseinfoListNoImage needs the same change here, or the
                // tab counts and the list disagree.
                var kwUpper = input.Keyword.ToUpper();
                query = query.Where(gb => gb.GoodCode.ToUpper().Contains(kwUpper)
                    || gb.GoodName.ToUpper().Contains(kwUpper)
                    || gb.DoCode.ToUpper().Contains(kwUpper)
                    || gb.GoodBarCode.Contains(input.Keyword)
                    || gb.Aprvno.Contains(input.Keyword)
                    || gb.ProductName.Contains(input.Keyword)
                    || gb.DICode.Contains(input.Keyword));
            }

            // 商品编码搜索
            if (!string.IsNullOrWhiteSpace(input.GoodCode))
            {
                query = query.Where(gb => gb.GoodCode.ToUpper().Contains(input.GoodCode.ToUpper()));
            }

            // 批准文号搜索
            if (!string.IsNullOrWhiteSpace(input.Aprvno))
            {
                query = query.Where(gb => gb.Aprvno.ToUpper().Contains(input.Aprvno.ToUpper()));
            }

            // 生产厂家搜索
            if (!string.IsNullOrWhiteSpace(input.Factory))
            {
                query = query.Where(gb => gb.Factory.ToUpper().Contains(input.Factory.ToUpper()));
            }

            // 0库存筛选
            if (!input.ContainsZeroStock)
            {
                // Same stock rule as the list: either stock quantity positive.
                query = query.Where(gb => (gb.StockQuantity > 0 || gb.ChaiLingStockQuantity > 0));
            }

            // 状态筛选
            if (input.GoodsStatus != null && input.GoodsStatus.Length > 0)
            {
                // Same status IN filter as the list.
                query = query.Where(gb => input.GoodsStatus.Contains(gb.State));
            }

            // 3. 按 GoodType 分组统计
            var grouped = query.GroupBy(gb => gb.GoodType)
                .ToList(g => new { Type = g.Key, Count = g.Count() });

            // A type with no rows has no group, so it reports 0 instead of being left out of the
            // result.
            int TotalOf(GoodsType t) => grouped.FirstOrDefault(x => x.Type == t)?.Count ?? 0;
            // Sums every returned group, not just the listed entries, so the all count includes
            // rows of any type that has no entry of its own.
            int allTotal = grouped.Sum(x => x.Count);

            // 4. 装配统计结果
            var typeStats = new List<GoodsTypeStatItem>
            {
                new GoodsTypeStatItem { Type = "all", Name = "全部", Count = allTotal },
                new GoodsTypeStatItem { Type = GoodsType.Pharmacy.ToString(), Name = "西药", Count = TotalOf(GoodsType.Pharmacy) },
                new GoodsTypeStatItem { Type = GoodsType.ChineseMedicine.ToString(), Name = "中成药", Count = TotalOf(GoodsType.ChineseMedicine) },
                new GoodsTypeStatItem { Type = GoodsType.HerbalMedicine.ToString(), Name = "中药饮片", Count = TotalOf(GoodsType.HerbalMedicine) },
                new GoodsTypeStatItem { Type = GoodsType.ChineseHerbMedicine.ToString(), Name = "中草药", Count = TotalOf(GoodsType.ChineseHerbMedicine) },
                new GoodsTypeStatItem { Type = GoodsType.MedicalDevice.ToString(), Name = "医疗器械", Count = TotalOf(GoodsType.MedicalDevice) },
                new GoodsTypeStatItem { Type = GoodsType.HealthProduct.ToString(), Name = "保健品", Count = TotalOf(GoodsType.HealthProduct) },
                new GoodsTypeStatItem { Type = GoodsType.Food.ToString(), Name = "食品", Count = TotalOf(GoodsType.Food) },
                new GoodsTypeStatItem { Type = GoodsType.Cosmetic.ToString(), Name = "化妆品", Count = TotalOf(GoodsType.Cosmetic) },
                new GoodsTypeStatItem { Type = GoodsType.MedicalService.ToString(), Name = "医疗服务", Count = TotalOf(GoodsType.MedicalService) },
                new GoodsTypeStatItem { Type = GoodsType.Sterilisationproducts.ToString(), Name = "消毒用品", Count = TotalOf(GoodsType.Sterilisationproducts) },
                new GoodsTypeStatItem { Type = GoodsType.Others.ToString(), Name = "其他", Count = TotalOf(GoodsType.Others) },
                new GoodsTypeStatItem { Type = "none", Name = "未分类", Count = TotalOf(GoodsType.None) },
            };

            // Page carries the filtered, paged list, while TypeStats is built from the same
            // filters without paging or type narrowing.
            return new GoodsBaseinfoListResultDto
            {
                Page = page,
                TypeStats = typeStats
            };
        }

        /// <summary>
        /// 获取商品基础信息列表（分页）
        /// </summary>
        public PageList<GoodsBaseinfoDto> GetGoodsBaseinfoListWithImage(GetGoodsBaseinfoListParam input)
        {
            // Filled by UsePage with the row count before paging.
            long count = 0;
            // Left-joins attachments on the goods Id text equal to BusiId, the link
            // SaveGoodsBaseinfo writes. Goods without an attachment still appear, and only State 1
            // and undeleted goods are kept.
            var query = Orm.Select<Jalvanor.Erp.Models.Entites.GoodsBaseinfoEntity>()
                .UseTenant(input)
                .From<AttachmentEntity>(null)
            .LeftJoin((gb, att) => gb.Id.ToString() == att.BusiId)
            .Where((gb, att) => (int)gb.State == 1 && gb.IsDeleted == false);
            // 关键词搜索
            if (!string.IsNullOrWhiteSpace(input.Keyword))
            {
                // Contains match on code, name, DoCode and barcode as typed. No upper-casing is
                // applied here, unlike the non-image list.
                query = query.Where((gb, att) => gb.GoodCode.Contains(input.Keyword)
                || gb.GoodName.Contains(input.Keyword)
                || gb.DoCode.Contains(input.Keyword)
                || gb.GoodBarCode.Contains(input.Keyword));
            }

            // 执行分页查询（返回列表 + 总记录数）
            return new PageList<GoodsBaseinfoDto>(query.UsePage(input, out count).UseOrderBy(input)
                .OrderBy((gb, att) => gb.GoodCode)
                .ToList<GoodsBaseinfoDto>(), input)
            {
                // Total before paging, paired with the page of rows ordered by UseOrderBy and then
                // by GoodCode.
                TotalCount = count
            };
        }

        /// <summary>
        /// 通过药品类型获取药品实体列表（性能优化）
        /// </summary>
        /// <param name="types">药品类型列表</param>
        /// <returns>药品实体列表</returns>
        public List<GoodsBaseinfoEntity> GetGoodsEntitiesByTypes(IEnumerable<Jalvanor.Erp.Models.Common.Enums.GoodsType> types)
        {
            // Duplicate types are removed, and a null argument is treated as an empty list.
            var typeList = types?.Distinct().ToList() ?? new List<Jalvanor.Erp.Models.Common.Enums.GoodsType>();

            // No types means no rows, returned without building an empty IN query.
            if (!typeList.Any()) return new List<GoodsBaseinfoEntity>();

            // Filters only on the deletion flag and the type list; no tenant or state condition is
            // added.
            var query = Orm.Select<GoodsBaseinfoEntity>()
                .Where(x => x.IsDeleted == false)
                .Where(x => typeList.Contains(x.GoodType));

            return query.ToList();
        }

        public List<GoodsBaseinfoEntity> GetListGoods(SearchGoodsBaseinfoParam model)
        {
            // Only Approved goods. Each optional field adds its own match style: exact code,
            // barcode contains, DoCode ends-with, and factory contains. Blank fields add nothing.
            var query = this.Orm.Select<GoodsBaseinfoEntity>()
                .Where(x => x.State == Jalvanor.Erp.Models.Common.Enums.GoodsStatus.Approved)
                .WhereIf(!string.IsNullOrWhiteSpace(model.GoodCode), x => x.GoodCode == model.GoodCode)
                .WhereIf(!string.IsNullOrWhiteSpace(model.GoodBarCode), x => x.GoodBarCode.Contains(model.GoodBarCode))
                .WhereIf(!string.IsNullOrWhiteSpace(model.DoCode), x => x.DoCode.EndsWith(model.DoCode))
                .WhereIf(!string.IsNullOrWhiteSpace(model.Factory), x => x.Factory.Contains(model.Factory));

            return query.ToList();
        }

        /// <summary>
        /// 搜索商品智库
        /// </summary>
        public List<GoodIntelligence> GetIntelligenceList(SearchGoodsBaseinfoParam model)
        {
            // Reads the separate GoodIntelligence table. Without a code, every row is returned.
            var query = this.Orm.Select<GoodIntelligence>()
                .WhereIf(!string.IsNullOrWhiteSpace(model.GoodCode), x => x.GoodCode == model.GoodCode);

            return query.ToList();
        }

        /// <summary>
        /// 根据追溯码获取商品基础信息
        /// </summary>
        public List<GoodsBaseinfoDto> GetGoodsBaseinfoByTraceCode(GetGoodsBaseinfoParam input)
        {
            // Both lookups below need a DICode, so a blank one throws before any query runs.
            if (string.IsNullOrWhiteSpace(input.DICode))
            {
                throw new Exception("传入的追溯码信息不能为空");
            }

            // 优先从映射表查询
            var mappingQuery = Orm.Select<GoodsTraceCodeMappingEntity>()
                .Where(x => x.TenantId == input.TenantId && x.DICode == input.DICode);

            // 如果指定了包装等级，则进一步筛选
            if (input.PackageLevel != null && input.PackageLevel > 0)
            {
                // The builder is reused without reassignment, so this condition joins the tenant
                // and DICode filter on the same query. A null or non-positive level adds nothing.
                mappingQuery.Where(x => x.PackageLevel == input.PackageLevel.Value);
            }

            // Mapping rows are exact DICode matches in the caller's tenant.
            var mappings = mappingQuery.ToList();

            // Any mapping hit decides the answer, and the DICode prefix search below is then never
            // run.
            if (mappings.Any())
            {
                // 获取匹配的商品信息
                var goodsIds = mappings.Select(m => m.GoodsId).ToList();
                // GoodsId in the mapping table is text, so goods are matched by their Id converted
                // to a string.
                var goods = Orm.Select<GoodsBaseinfoEntity>()
                    .UseTenant(input)
                    .Where(g => goodsIds.Contains(g.Id.ToString()))
                    .ToList<GoodsBaseinfoDto>();

                // 将包装等级和数量信息附加到商品对象中
                foreach (var good in goods)
                {
                    // When several mappings point to the same goods, the first one in list order
                    // supplies the level and quantity.
                    var mapping = mappings.FirstOrDefault(m => m.GoodsId == good.Id.ToString());
                    if (mapping != null)
                    {
                        good.MatchedPackageLevel = mapping.PackageLevel;
                        good.MatchedPackageQty = mapping.PackageQty;
                    }
                }

                return goods;
            }

            // 如果映射表中没有，则从商品表的DICode字段查询
            var result = Orm.Select<GoodsBaseinfoEntity>()
                .UseTenant(input)
                .Where(it => it.DICode.StartsWith(input.DICode))
                .ToList<GoodsBaseinfoDto>();

            // 设置默认包装等级
            foreach (var item in result)
            {
                // Goods found through their own DICode column get level 1 and quantity 1. Matching
                // is by prefix, so input ABC123 finds a stored ABC1234567.
                item.MatchedPackageLevel = 1;
                item.MatchedPackageQty = 1;
            }

            return result;
        }

        public List<GoodsBaseinfoDto> GetGoodsBaseinfoByGoodsinfo(GetGoodsBaseinfoParam input)
        {
            // The builder is reused without reassignment, so each supplied field adds an
            // exact-equality condition to this query. With no fields supplied, every goods in the
            // tenant is returned, deleted ones included.
            var query = Orm.Select<GoodsBaseinfoEntity>()
                .UseTenant(input);

            if (!string.IsNullOrWhiteSpace(input.GoodName))
                query.Where(it => it.GoodName == input.GoodName);

            if (!string.IsNullOrWhiteSpace(input.ProductName))
                query.Where(it => it.ProductName == input.ProductName);

            if (!string.IsNullOrWhiteSpace(input.Aprvno))
                query.Where(it => it.Aprvno == input.Aprvno);

            if (!string.IsNullOrWhiteSpace(input.Unit))
                query.Where(it => it.Unit == input.Unit);

            if (!string.IsNullOrWhiteSpace(input.MinPrepUnit))
                query.Where(it => it.MinPrepUnit == input.MinPrepUnit);

            // A quantity of 0 or less means the quantity is not filtered.
            if (input.PackageQty > 0)
                query.Where(it => it.PackageQty == input.PackageQty);

            if (!string.IsNullOrWhiteSpace(input.PackageSpec))
                query.Where(it => it.PackageSpec == input.PackageSpec);

            // Every supplied field must match exactly; none of these are partial matches.
            return query.ToList<GoodsBaseinfoDto>();
        }

        public List<GoodsBaseinfoDto> GetGoodsBaseinfoByAprvno(GetGoodsBaseinfoParam input)
        {
            // A blank approval number yields an empty list without a query.
            if (string.IsNullOrWhiteSpace(input.Aprvno))
                return new List<GoodsBaseinfoDto>();

            return Orm.Select<GoodsBaseinfoEntity>()
                .UseTenant(input)
                .Where(it => it.Aprvno == input.Aprvno)
                .ToList<GoodsBaseinfoDto>();
        }

        public List<GoodsBaseinfoDto> GetGoodsBaseinfoCacheList(BaseGetParam input)
        {
            // Returns the whole tenant's goods with no deletion or state filter.
            return Orm.Select<GoodsBaseinfoEntity>()
                .UseTenant(input)
                .ToList<GoodsBaseinfoDto>();
        }

        /// <summary>
        /// 根据ID获取商品基础信息实体
        /// </summary>
        /// <param name="id">商品ID</param>
        /// <returns>商品基础信息实体</returns>
        public GoodsBaseinfoEntity GetGoodsBaseinfoById(Guid id)
        {
            // FreeSql First yields null when no undeleted or deleted row of that Id exists in the
            // current tenant; no deletion filter is applied.
            return Orm.Select<GoodsBaseinfoEntity>()
                .Where(x => x.Id == id && x.TenantId == CurrentUser.TenantId)
                .First();
        }

        /// <summary>
        /// 检查商品编码是否已存在
        /// </summary>
        /// <param name="goodCode">商品编码</param>
        /// <returns>是否存在</returns>
        public bool IsGoodCodeExists(string goodCode)
        {
            // Blank codes report false rather than querying.
            if (string.IsNullOrWhiteSpace(goodCode))
                return false;

            // Counts rows in the current tenant regardless of the deletion flag, so a soft-deleted
            // goods keeps its code taken.
            return Orm.Select<GoodsBaseinfoEntity>()
                .Where(x => x.TenantId == CurrentUser.TenantId)
                .Where(x => x.GoodCode == goodCode)
                .Any();
        }

        /// <summary>
        /// 创建商品基础信息实体
        /// </summary>
        public void CreateGoodsBaseinfoEntity(GoodsBaseinfoEntity entity)
        {
            // Format is checked before uniqueness, so a non-digit code fails without a query.
            ValidateGoodCode(entity.GoodCode);

            // Uniqueness covers the current tenant, including soft-deleted rows, as
            // IsGoodCodeExists does.
            if (IsGoodCodeExists(entity.GoodCode))
            {
                throw new Exception($"商品编码【{entity.GoodCode}】已存在，请更换商品编码");
            }

            // Tenant and creation time are overwritten from the current user and the local clock,
            // whatever the caller set.
            entity.TenantId = CurrentUser.TenantId;
            entity.CreationTime = DateTime.Now;

            // Inserts inside the unit-of-work transaction after the checks have passed.
            Orm.Insert<GoodsBaseinfoEntity>(entity)
                .WithTransaction(this.ActiveTransaction)
                .ExecuteAffrows();
        }

        /// <summary>
        /// 更新商品基础信息实体
        /// </summary>
        public void UpdateGoodsBaseinfoEntity(GoodsBaseinfoEntity entity)
        {
            // Even an update must keep a pure-digit code.
            ValidateGoodCode(entity.GoodCode);

            // Set on the passed entity itself, so the caller sees the new modification time.
            entity.LastModificationTime = DateTime.Now;

            // SetSource takes the primary key as the condition and writes every column except the
            // three ignored ones. Creation time, creator and tenant keep their stored values even
            // if the entity carries others.
            Orm.Update<GoodsBaseinfoEntity>()
                .SetSource(entity)
                .IgnoreColumns(x => new { x.CreationTime, x.CreatorId, x.TenantId })
                .WithTransaction(this.ActiveTransaction)
                .ExecuteAffrows();
        }

        /// <summary>
        /// 校验新增药品编码必须为纯数字（与导入时编码推导口径对齐）。
        /// 设计意图：纯数字编码便于作为 16 位追溯码/DI 的 sub-key 比对，
        /// 且与系统「按编码排序」的统一口径一致，避免混入字母/符号导致检索与对账困难。
        /// </summary>
        private static void ValidateGoodCode(string goodCode)
        {
            // A blank or whitespace code is rejected before the digit check.
            if (string.IsNullOrWhiteSpace(goodCode))
            {
                throw new Exception("商品编码不能为空");
            }

            // char.IsDigit accepts any Unicode decimal digit, not only ASCII 0 to 9, while
            // CreateGoodCode only counts codes matching [0-9].
            if (!goodCode.All(char.IsDigit))
            {
                throw new Exception($"商品编码【{goodCode}】只允许数字，请修改为纯数字编码");
            }
        }

        /// <summary>
        /// 软删除商品基础信息（含关联校验）
        /// </summary>
        public void SoftDeleteGoodsBaseinfo(Guid id)
        {
            // Captured once so the lookup, the three reference checks and the update all use the
            // same tenant.
            var tenantId = CurrentUser.TenantId;
            // Only an undeleted row in the current tenant qualifies, so deleting twice reports not
            // found.
            var entity = Orm.Select<GoodsBaseinfoEntity>()
                .Where(x => x.Id == id && x.TenantId == tenantId && x.IsDeleted == false)
                .First();


            if (entity == null)
            {
                throw new Exception("商品不存在或已被删除");
            }

            // The batch, purchase and sale checks link by goods code, not by Id.
            var goodCode = entity.GoodCode;

            // 校验是否存在关联的批次记录
            if (Orm.Select<GoodsBatchEntity>().Where(x => x.TenantId == tenantId && x.GoodCode == goodCode).Any())
            {
                // Each check throws on the first related table with rows, in the order batch,
                // purchase line, sale line. The message names that table.
                throw new Exception($"商品「{entity.GoodName}」存在库存批次记录，无法删除");
            }

            // 校验是否存在关联的进货记录
            if (Orm.Select<TradeBuyinListEntity>().Where(x => x.TenantId == tenantId && x.GoodCode == goodCode).Any())
            {
                throw new Exception($"商品「{entity.GoodName}」存在进货明细记录，无法删除");
            }

            // 校验是否存在关联的销售记录
            if (Orm.Select<TradeSaleListEntity>().Where(x => x.TenantId == tenantId && x.GoodCode == goodCode).Any())
            {
                throw new Exception($"商品「{entity.GoodName}」存在销售明细记录，无法删除");
            }

            // Sets the flag only; the row stays, and IsGoodCodeExists will still see its code.
            Orm.Update<GoodsBaseinfoEntity>()
                .Set(x => x.IsDeleted, true)
                .Where(x => x.Id == id && x.TenantId == tenantId)
                .WithTransaction(this.ActiveTransaction)
                .ExecuteAffrows();
        }

        /// <summary>
        /// 根据关键词搜索商品基础信息
        /// </summary>
        /// <param name="keyword">搜索关键词</param>
        /// <returns>商品列表</returns>
        public List<GoodsBaseinfoEntity> SearchGoodsBaseinfo(string keyword)
        {
            // Contains match on name, code or barcode among undeleted goods of the tenant, newest
            // 20 first.
            return Orm.Select<GoodsBaseinfoEntity>()
                .Where(x => x.TenantId == CurrentUser.TenantId && x.IsDeleted == false)
                .Where(x => x.GoodName.Contains(keyword) || x.GoodCode.Contains(keyword) || x.GoodBarCode.Contains(keyword))
                .OrderByDescending(x => x.CreationTime)
                .Take(20)
                .ToList();
        }

        /// <summary>
        /// 商品搜索（租户隔离 + 已审核状态过滤 + 按业务优先级逐级查询）。
        /// 查询顺序：1) 条码完全匹配 -> 2) 编码完全匹配 -> 3) 纯数字且长度≥7 时按 DICode 前缀匹配 -> 4) 按关键词类型模糊匹配 -> 5) 兜底模糊匹配。
        /// 说明：
        ///   - 条码/编码精确匹配优先，适配扫码枪/录入直接命中 SKU
        ///   - DICode 匹配取关键词前 14 位，商品的 DICode 为其前缀即命中
        ///   - 数字关键词只搜编码相关：商品编码前缀 + 条形码
        ///   - 字母数字关键词（ASCII）：助记码(DoCode)前缀 + 编码前缀 + 通用名 / 商品名
        ///   - 中文关键词只走：通用名 / 商品名 / 生产厂家
        /// </summary>
        public async Task<List<GoodsBaseinfoEntity>> SearchGoodsForInventoryAsync(string keyword, int limit = 20)
        {
            // Blank input returns an empty list before any query.
            if (string.IsNullOrWhiteSpace(keyword))
                return new List<GoodsBaseinfoEntity>();

            keyword = keyword.Trim();
            // Limit is clamped: 0 or less becomes 20, and anything above 50 becomes 50.
            if (limit <= 0) limit = 20;
            if (limit > 50) limit = 50;

            var upperKeyword = keyword.ToUpper();
            var tenantId = CurrentUser.TenantId;
            // isDigits is checked before isAscii later. The ASCII branch therefore only sees
            // keywords that contain at least one letter.
            var isDigits = System.Text.RegularExpressions.Regex.IsMatch(keyword, @"^\d+$");
            var isAscii = System.Text.RegularExpressions.Regex.IsMatch(keyword, @"^[A-Za-z0-9]+$");

            // ============================================================
            // 优先级 1：条码完全匹配 → 立即返回
            // ============================================================
            var byBarCode = await Orm.Select<GoodsBaseinfoEntity>()
                .Where(x => x.TenantId == tenantId && x.IsDeleted == false && x.State == GoodsStatus.Approved)
                .Where(x => x.GoodBarCode == keyword)
                .OrderBy(x => x.GoodCode)
                .Take(limit)
                .ToListAsync();

            // Every stage applies the same base filter (tenant, undeleted, Approved) and returns
            // at the first stage with rows. A barcode hit ends the search.
            if (byBarCode.Count > 0) return byBarCode;

            // ============================================================
            // 优先级 2：商品编码完全匹配
            // ============================================================
            var byGoodCode = await Orm.Select<GoodsBaseinfoEntity>()
                .Where(x => x.TenantId == tenantId && x.IsDeleted == false && x.State == GoodsStatus.Approved)
                .Where(x => x.GoodCode == keyword)
                .OrderBy(x => x.GoodCode)
                .Take(limit)
                .ToListAsync();

            // An exact code hit ends the search before any DICode or fuzzy matching.
            if (byGoodCode.Count > 0) return byGoodCode;

            // ============================================================
            // 优先级 3：纯数字关键词（长度≥7）按 DICode 前缀匹配
            // ============================================================
            if (isDigits && keyword.Length >= 7)
            {
                // Only digit keywords of at least 7 chars reach here, and at most their first 14
                // digits are used.
                var diPrefix = keyword.Substring(0, Math.Min(keyword.Length, 14));
                // 只取前 14 位做匹配
                var diMatch = await Orm.Select<GoodsBaseinfoEntity>()
                    .Where(x => x.TenantId == tenantId && x.IsDeleted == false && x.State == GoodsStatus.Approved)
                    .Where(x => x.DICode != null && x.DICode != "" &&
                                diPrefix.StartsWith(x.DICode))  // 商品 DICode 为关键词前缀即命中
                    .OrderBy(x => x.GoodCode)
                    .Take(limit)
                    .ToListAsync();

                if (diMatch.Count > 0) return diMatch;
            }

            // ============================================================
            // 优先级 4：按关键词类型模糊匹配
            // ============================================================
            // 数字：只搜编码相关（商品编码前缀 + 条形码）
            var q = Orm.Select<GoodsBaseinfoEntity>()
                .Where(x => x.TenantId == tenantId && x.IsDeleted == false && x.State == GoodsStatus.Approved);

            // Digit keywords search only codes and barcodes, and code matches are prefix matches.
            if (isDigits)
            {
                q = q.Where(x => x.GoodCode.StartsWith(keyword) || x.GoodBarCode.Contains(keyword));
            }
            else if (isAscii)
            {
                // ASCII字母数字：助记码前缀 + 编码前缀 + 通用名/商品名
                q = q.Where(x => x.DoCode.StartsWith(upperKeyword)
                    || x.GoodCode.StartsWith(keyword)
                    || x.GoodName.Contains(keyword)
                    || x.ProductName.Contains(keyword));
            }
            else
            {
                // 中文：只走可读维度
                q = q.Where(x => x.GoodName.Contains(keyword)
                    || x.ProductName.Contains(keyword)
                    || x.Factory.Contains(keyword));
            }

            // Ordered by code and limited, like the earlier stages.
            var fuzzy = await q.OrderBy(x => x.GoodCode).Take(limit).ToListAsync();

            // The broad contains match on all five columns runs only when the type-specific fuzzy
            // stage found nothing.
            if (fuzzy.Count == 0)
            {
                // 兜底：宽松模糊（只在前面所有维度均未命中时启用）
                fuzzy = await Orm.Select<GoodsBaseinfoEntity>()
                    .Where(x => x.TenantId == tenantId && x.IsDeleted == false && x.State == GoodsStatus.Approved)
                    .Where(x => x.GoodName.Contains(keyword)
                        || x.GoodCode.Contains(keyword)
                        || x.GoodBarCode.Contains(keyword)
                        || x.DoCode.Contains(upperKeyword)
                        || x.ProductName.Contains(keyword))
                    .OrderBy(x => x.GoodCode)
                    .Take(limit)
                    .ToListAsync();
            }

            return fuzzy;
        }

        /// <summary>
        /// 统计近效期药品种类数（用于销售页面右上角提示卡片）
        /// 口径：租户内、已审批、库存>0、非拆零批次、UsefulDate 处于 (Now, threshold] 区间的不同药品数（按 GoodCode 去重）。
        /// 同一药品若有多个近效期批次仍计 1 种。
        /// </summary>
        public int CountNearExpiryGoods(string tenantId, int withinDays)
        {
            // Midnight today, so a batch expiring earlier today is excluded.
            var now = DateTime.Now.Date;
            // Window is (today, today plus withinDays]. With withinDays 30, batches expiring
            // tomorrow through day 30 count; 0 or a negative value gives an empty window and 0.
            var threshold = now.AddDays(withinDays);
            // Raw MySQL over the batch table: positive stock, Status 1, IsChaiLing 0, counted once
            // per GoodCode however many batches qualify.
            var sql = @"SELECT COUNT(DISTINCT GoodCode) FROM qwx_goods_batch WHERE TenantId = ?tenantId AND StockQuantity > 0 AND Status = 1 AND IsChaiLing = 0 AND UsefulDate > ?now AND UsefulDate <= ?threshold";
            return Orm.Ado.QuerySingle<int>(sql, new { tenantId, now, threshold });
        }

        /// <summary>
        /// 一品多规审核通过：将 IsFirstApvRegistered 设置为 true
        /// </summary>
        public void FirstApprovalApprove(Guid id)
        {
            // Approval only sets IsFirstApvRegistered and the modification time; State is left as
            // it is.
            Orm.Update<GoodsBaseinfoEntity>()
                .Set(x => x.IsFirstApvRegistered, true)
                .Set(x => x.LastModificationTime, DateTime.Now)
                .Where(x => x.Id == id && x.TenantId == CurrentUser.TenantId)
                .WithTransaction(this.ActiveTransaction)
                .ExecuteAffrows();
        }

        /// <summary>
        /// 一品多规审核拒绝：将 State 设置为 Rejected
        /// </summary>
        public void FirstApprovalReject(Guid id)
        {
            // Rejection sets State to Rejected and leaves IsFirstApvRegistered unchanged.
            Orm.Update<GoodsBaseinfoEntity>()
                .Set(x => x.State, GoodsStatus.Rejected)
                .Set(x => x.LastModificationTime, DateTime.Now)
                .Where(x => x.Id == id && x.TenantId == CurrentUser.TenantId)
                .WithTransaction(this.ActiveTransaction)
                .ExecuteAffrows();
        }
        /// <summary>
        /// 导入商品资料
        /// </summary>
        /// <param name="list">商品列表</param>
        /// <param name="errorcount">错误数量（输出）</param>
        /// <returns>成功导入数量</returns>
        public int ImportGoodBaseinfoList(List<GoodsBaseinfoEntity> list, out int errorcount)
        {
            // Counts items that did not throw, including those skipped because the code already
            // existed.
            int result = 0;
            errorcount = 0;
            foreach (var item in list)
            {
                try
                {
                    // An item is inserted only if its own TenantId has no row with that code. No
                    // format check is made, so non-digit codes from an import are accepted.
                    if (!Orm.Select<GoodsBaseinfoEntity>().Any(it => it.TenantId == item.TenantId && it.GoodCode == item.GoodCode))
                    {
                        Orm.Insert<GoodsBaseinfoEntity>(item).WithTransaction(this.ActiveTransaction).ExecuteAffrows();
                    }
                    // Incremented for both inserted and already-present items.
                    result++;
                }
                catch (Exception)
                {
                    // A failing item is counted and the loop moves on. Inserts before and after it
                    // are not undone by this method.
                    errorcount++;
                    continue;
                }
            }
            return result;
        }

        /// <summary>
        /// 获取医保对照列表
        /// </summary>
        public (List<GoodsBaseinfoEntity> Data, long Total) GetComparisonList(
            string keyword, string factory, string aprvNo, bool? mappedStatus, int page, int pageSize)
        {
            // Single tenant value used for both the goods filter and the join condition.
            var tenantId = CurrentUser.TenantId;
            
            // 使用左连接，关联医保信息表
            var query = Orm.Select<GoodsBaseinfoEntity, GoodsBaseinfoYibaoEntity>()
                .LeftJoin((g, y) => g.GoodCode == y.GoodCode && g.TenantId == y.TenantId)
                .Where((g, y) => g.TenantId == tenantId && g.IsDeleted == false);

            // 关键词搜索（商品名称、商品编码）
            if (!string.IsNullOrEmpty(keyword))
            {
                // The keyword matches name or code as contains. IsNullOrEmpty lets a
                // whitespace-only keyword through as a filter.
                query = query.Where((g, y) => g.GoodName.Contains(keyword) || g.GoodCode.Contains(keyword));
            }

            // 生产厂家搜索
            if (!string.IsNullOrEmpty(factory))
            {
                query = query.Where((g, y) => g.Factory.Contains(factory));
            }

            // 批准文号搜索
            if (!string.IsNullOrEmpty(aprvNo))
            {
                query = query.Where((g, y) => g.Aprvno.Contains(aprvNo));
            }

            // 对照状态筛选
            if (mappedStatus.HasValue)
            {
                // true keeps only rows whose insurance record is flagged mapped. false keeps
                // flagged-unmapped rows and goods with no insurance record, detected by the null
                // joined GoodCode.
                if (mappedStatus.Value)
                {
                    // 已对照：医保表存在且 IsMedicalInsuranceMapped = true
                    query = query.Where((g, y) => y.IsMedicalInsuranceMapped == true);
                }
                else
                {
                    // 未对照：医保表不存在或 IsMedicalInsuranceMapped = false
                    query = query.Where((g, y) => y.IsMedicalInsuranceMapped == false || y.GoodCode == null);
                }
            }

            // Counted before paging, with all filters applied.
            var total = query.Count();

            // 分页查询
            var data = query
                .OrderByDescending((g, y) => g.GoodCode)
                .Page(page, pageSize)
                .ToList((g, y) => new GoodsBaseinfoEntity
                {
                    Id = g.Id,
                    GoodCode = g.GoodCode,
                    GoodName = g.GoodName,
                    ProductName = g.ProductName,
                    Spec = g.Spec,
                    Unit = g.Unit,
                    Factory = g.Factory,
                    Aprvno = g.Aprvno,
                    GoodType = g.GoodType,
                    Dosform = g.Dosform,
                    TenantId = g.TenantId,
                    // 关联的医保字段
                    MedicalInsuranceCode = y.MedicalInsuranceCode ?? string.Empty,
                    ProjectCode = y.ProjectCode ?? string.Empty,
                    IsMedicalInsuranceMapped = y.GoodCode == null ? false : y.IsMedicalInsuranceMapped
                });

            return (data, total);
        }

        /// <summary>
        /// 单个商品对照
        /// </summary>
        public int MatchOneMedicalCode(string goodCode)
        {
            // Works only on the insurance row; the goods table is not touched.
            var tenantId = CurrentUser.TenantId;
            
            // 获取医保信息
            var yibaoInfo = Orm.Select<GoodsBaseinfoYibaoEntity>()
                .Where(y => y.GoodCode == goodCode && y.TenantId == tenantId)
                .First();
            
            // No insurance row, or one with an empty insurance code, returns 0 without an update.
            if (yibaoInfo == null || string.IsNullOrEmpty(yibaoInfo.MedicalInsuranceCode))
            {
                return 0;
            }
            
            // 将商品医保码赋值到编码同步字段（供上传接口使用）
            return Orm.Update<GoodsBaseinfoYibaoEntity>()
                .Set(y => y.ProjectCode, yibaoInfo.MedicalInsuranceCode)
                .Set(y => y.IsMedicalInsuranceMapped, true)
                .Where(y => y.GoodCode == goodCode && y.TenantId == tenantId)
                .WithTransaction(this.ActiveTransaction)
                .ExecuteAffrows();
        }

        /// <summary>
        /// 全部商品对照
        /// </summary>
        public int MatchAllMedicalCodes()
        {
            // Raw SQL over the whole tenant: only unmapped rows that have a non-empty insurance
            // code are copied and flagged. Rows already mapped keep their ProjectCode.
            var tenantId = CurrentUser.TenantId;
            
            // 更新医保信息中的ProjectCode和匹配状态
            return Orm.Ado.ExecuteNonQuery(@"UPDATE qwx_goods_baseinfo_yibao
                  SET ProjectCode = MedicalInsuranceCode,
                      IsMedicalInsuranceMapped = 1
                  WHERE TenantId = ?tenantId
                    AND IFNULL(MedicalInsuranceCode, '') <> ''
                    AND IsMedicalInsuranceMapped = 0", new { tenantId });
        }

        /// <summary>
        /// 单个商品取消对照
        /// </summary>
        public int UnmatchOneMedicalCode(string goodCode)
        {
            var tenantId = CurrentUser.TenantId;
            
            // Clears ProjectCode to an empty string rather than null and resets the flag, so later
            // matching treats the row as pending.
            return Orm.Update<GoodsBaseinfoYibaoEntity>()
                .Set(y => y.ProjectCode, "")
                .Set(y => y.IsMedicalInsuranceMapped, false)
                .Where(y => y.GoodCode == goodCode && y.TenantId == tenantId)
                .WithTransaction(this.ActiveTransaction)
                .ExecuteAffrows();
        }

        /// <summary>
        /// 获取待上传列表（有医保码但未标记对照的商品）
        /// </summary>
        public List<GoodsBaseinfoEntity> GetPendingUploadList()
        {
            // Inner join, so goods without an insurance row never appear.
            var tenantId = CurrentUser.TenantId;
            
            // Pending means flagged unmapped with a non-empty insurance code. The projected
            // ProjectCode falls back to the insurance code when empty, but only in the returned
            // objects; nothing is written.
            return Orm.Select<GoodsBaseinfoEntity, GoodsBaseinfoYibaoEntity>()
                .InnerJoin((g, y) => g.GoodCode == y.GoodCode && g.TenantId == y.TenantId)
                .Where((g, y) => g.TenantId == tenantId && g.IsDeleted == false)
                .Where((g, y) => y.IsMedicalInsuranceMapped == false)
                .Where((g, y) => !string.IsNullOrEmpty(y.MedicalInsuranceCode))
                .ToList((g, y) => new GoodsBaseinfoEntity
                {
                    Id = g.Id,
                    GoodCode = g.GoodCode,
                    GoodName = g.GoodName,
                    ProductName = g.ProductName,
                    Spec = g.Spec,
                    Unit = g.Unit,
                    Factory = g.Factory,
                    Aprvno = g.Aprvno,
                    GoodType = g.GoodType,
                    Dosform = g.Dosform,
                    TenantId = g.TenantId,
                    MedicalInsuranceCode = y.MedicalInsuranceCode ?? string.Empty,
                    ProjectCode = string.IsNullOrEmpty(y.ProjectCode) ? y.MedicalInsuranceCode ?? string.Empty : y.ProjectCode,
                    IsMedicalInsuranceMapped = false
                });
        }

        /// <summary>
        /// 根据商品编码获取实体（含医保信息）
        /// </summary>
        public GoodsBaseinfoEntity GetEntityByGoodCode(string goodCode)
        {
            var tenantId = CurrentUser.TenantId;
            
            // Returns null when the goods is missing or soft-deleted in the tenant. Without an
            // insurance row, the insurance fields come back empty and the flag false.
            return Orm.Select<GoodsBaseinfoEntity, GoodsBaseinfoYibaoEntity>()
                .LeftJoin((g, y) => g.GoodCode == y.GoodCode && g.TenantId == y.TenantId)
                .Where((g, y) => g.GoodCode == goodCode && g.TenantId == tenantId && g.IsDeleted == false)
                .First((g, y) => new GoodsBaseinfoEntity
                {
                    Id = g.Id,
                    GoodCode = g.GoodCode,
                    GoodName = g.GoodName,
                    ProductName = g.ProductName,
                    Spec = g.Spec,
                    Unit = g.Unit,
                    Factory = g.Factory,
                    Aprvno = g.Aprvno,
                    GoodType = g.GoodType,
                    Dosform = g.Dosform,
                    TenantId = g.TenantId,
                    MedicalInsuranceCode = y.MedicalInsuranceCode ?? string.Empty,
                    ProjectCode = y.ProjectCode ?? string.Empty,
                    IsMedicalInsuranceMapped = y.GoodCode == null ? false : y.IsMedicalInsuranceMapped
                });
        }

        /// <summary>
        /// 标记医保上传成功
        /// </summary>
        public int MarkMedicalUploadSuccess(string goodCode)
        {
            var tenantId = CurrentUser.TenantId;

            // 将商品医保码赋值到编码同步字段
            var yibaoInfo = Orm.Select<GoodsBaseinfoYibaoEntity>()
                .Where(y => y.GoodCode == goodCode && y.TenantId == tenantId)
                .First();

            // Only a missing insurance row returns 0. Unlike MatchOneMedicalCode, an empty
            // insurance code still gets flagged.
            if (yibaoInfo == null)
            {
                return 0;
            }

            // An existing ProjectCode is kept; an empty one is replaced by the insurance code.
            var projectCode = string.IsNullOrEmpty(yibaoInfo.ProjectCode)
                ? yibaoInfo.MedicalInsuranceCode
                : yibaoInfo.ProjectCode;

            return Orm.Update<GoodsBaseinfoYibaoEntity>()
                .Set(y => y.ProjectCode, projectCode)
                .Set(y => y.IsMedicalInsuranceMapped, true)
                .Where(y => y.GoodCode == goodCode && y.TenantId == tenantId)
                .WithTransaction(this.ActiveTransaction)
                .ExecuteAffrows();
        }

        public int MarkMedicalUploadSuccessBatch(IEnumerable<string> goodCodes)
        {
            var tenantId = CurrentUser.TenantId;
            // Duplicate codes are removed, and a null sequence counts as empty. The first update
            // only fills ProjectCode where it is null or empty; the second flags every listed row.
            // The returned count comes from the second step, so it includes rows whose ProjectCode
            // was already set.
            var codes = goodCodes?.Distinct().ToList() ?? new List<string>();
            if (codes.Count == 0)
            {
                return 0;
            }

            // 第一步：ProjectCode 为空时用 MedicalInsuranceCode 回填
            Orm.Update<GoodsBaseinfoYibaoEntity>()
                .SetRaw("ProjectCode = MedicalInsuranceCode")
                .Where(y => codes.Contains(y.GoodCode) && y.TenantId == tenantId)
                .Where("IFNULL(ProjectCode, '') = ''")          // 已有 ProjectCode 的不覆盖
                .WithTransaction(this.ActiveTransaction)
                .ExecuteAffrows();

            // 第二步：标记上传成功
            return Orm.Update<GoodsBaseinfoYibaoEntity>()
                .Set(y => y.IsMedicalInsuranceMapped, true)
                .Where(y => codes.Contains(y.GoodCode) && y.TenantId == tenantId)
                .WithTransaction(this.ActiveTransaction)
                .ExecuteAffrows();
        }
        #region 商品影像登记

        /// <summary>
        /// 分页获取商品列表（用于影像登记，支持按登记状态过滤）
        /// </summary>
        public (List<GoodsBaseinfoEntity> Items, long Total) GetGoodsPagedForImageRegister(
            string keyword, int filterMode, HashSet<string> registeredCodes, int page, int pageSize)
        {
            // Filtered to undeleted goods of the current tenant.
            var tenantId = CurrentUser.TenantId;
            var query = Orm.Select<GoodsBaseinfoEntity>()
                .Where(x => x.TenantId == tenantId && x.IsDeleted == false);

            // IsNullOrEmpty lets a whitespace-only keyword become a contains filter on name, code
            // and barcode.
            if (!string.IsNullOrEmpty(keyword))
            {
                query = query.Where(x => x.GoodName.Contains(keyword) || x.GoodCode.Contains(keyword) || x.GoodBarCode.Contains(keyword));
            }

            // 登记状态过滤需要在内存完成
            if (filterMode == 1 || filterMode == 2) 
            {
                // Loads every matching row of the tenant, newest first, before filtering.
                var all = query.OrderByDescending(x => x.CreationTime).ToList();
                // Mode 1 keeps codes present in registeredCodes, and mode 2 keeps codes absent
                // from it.
                var filtered = filterMode == 1
                    ? all.Where(x => registeredCodes.Contains(x.GoodCode)).ToList()
                    : all.Where(x => !registeredCodes.Contains(x.GoodCode)).ToList();
                var total = filtered.Count;
                // Page is 1-based: page 3 with size 20 skips 40 rows and takes the next 20. Total
                // is the filtered count before paging.
                var items = filtered.Skip((page - 1) * pageSize).Take(pageSize).ToList();
                return (items, total);
            }

            long actualTotal;
            // Counts first, then fetches one page ordered by newest creation.
            var itemsResult = query.OrderByDescending(x => x.CreationTime)
                .Count(out actualTotal)
                .Page(page, pageSize)
                .ToList();
            return (itemsResult, actualTotal);
        }

        #endregion

        /// <summary>
        /// 缺货登记「选品」专用分页查询。
        /// 不按租户或操作人过滤，只取已审核商品，可按药品类型与关键词筛选。
        /// </summary>
        public (List<GoodsBaseinfoEntity> Items, long Total) GetGoodsPagedForShortagePicker(
            GoodsType? type, string keyword, int page, int pageSize)
        {
            // 分页参数兜底校验
            if (page <= 0) page = 1;
            // A non-positive size falls back to 20.
            if (pageSize <= 0) pageSize = 20;
            if (pageSize > 100) pageSize = 100; // 防止单次拉取过多数据

            // Only the Approved state is checked here; neither deletion flag nor tenant is
            // filtered.
            var query = Orm.Select<GoodsBaseinfoEntity>()
                .Where(x => x.State == GoodsStatus.Approved);      // 只取已审核商品，不按租户过滤

            if (type.HasValue)
            {
                var t = type.Value;
                // Copies the value into a local and compares as int.
                query = query.Where(x => (int)x.GoodType == (int)t);
            }

            if (!string.IsNullOrWhiteSpace(keyword))
            {
                // The keyword is trimmed, then matched with contains on name, code or barcode.
                var kw = keyword.Trim();
                query = query.Where(x => x.GoodName.Contains(kw) || x.GoodCode.Contains(kw) || x.GoodBarCode.Contains(kw));
            }

            long total;
            // Total is counted before paging; rows are ordered by code.
            var items = query.OrderBy(x => x.GoodCode)
                .Count(out total)
                .Page(page, pageSize)
                .ToList();
            return (items, total);
        }

        /// <summary>
        /// 关单兜底查询：在同类型在售且有库存的商品中按库存降序取前 top 个作为推荐
        /// </summary>
        /// <param name="goodType">药品类型</param>
        /// <param name="excludeGoodCodes">要排除的商品编码列表</param>
        /// <returns>推荐商品列表</returns>
        public List<GoodsBaseinfoEntity> GetRelatedGoods(GoodsType goodType, List<string> excludeGoodCodes, int top = 3)
        {
            // A null exclusion list is replaced with an empty one, so the NOT IN condition below
            // can be built.
            if (excludeGoodCodes == null)
            {
                excludeGoodCodes = new List<string>();
            }

            // Candidates are undeleted, Approved goods of the same type in the current tenant with
            // positive StockQuantity, ChaiLingStockQuantity not considered. They are ordered by
            // stock descending and limited to top, which defaults to 3.
            return Orm.Select<GoodsBaseinfoEntity>()
                .Where(x => x.TenantId == CurrentUser.TenantId
                    && x.IsDeleted == false
                    && x.State == GoodsStatus.Approved
                    && (int)x.GoodType == (int)goodType
                    && !excludeGoodCodes.Contains(x.GoodCode)
                    && x.StockQuantity > 0)
                .OrderByDescending(x => x.StockQuantity)
                .Take(top)
                .ToList();
        }

        /// <summary>
        /// 获取药品类型统计数据（用于前端显示各类型数量）
        /// </summary>
        /// <returns>统计结果列表，包含类型和数量</returns>
        public List<GoodsTypeStatItem> GetGoodsTypeStats()
        {
            // Issues eleven count queries in all: one total, one per listed type, and one for
            // None.
            var result = new List<GoodsTypeStatItem>();

            // 1. 统计全部数量
            var totalCount = Orm.Select<GoodsBaseinfoEntity>()
                .Where(x => x.TenantId == CurrentUser.TenantId)
                .Where(x => x.IsDeleted == false)
                .Count();
            // The count is a long and is cast to int.
            result.Add(new GoodsTypeStatItem { Type = "all", Name = "全部", Count = (int)totalCount });

            // 2. 统计各类药品数量（西药、中成药、中药饮片、医疗器械、保健品、食品、化妆品、消毒用品、其他）
            var goodTypeStats = new[] { 
                (GoodsType.Pharmacy, "西药"),
                (GoodsType.ChineseMedicine, "中成药"),
                (GoodsType.HerbalMedicine, "中药饮片"),
                (GoodsType.MedicalDevice, "医疗器械"),
                (GoodsType.HealthProduct, "保健品"),
                (GoodsType.Food, "食品"),
                (GoodsType.Cosmetic, "化妆品"),
                (GoodsType.Sterilisationproducts, "消毒用品"),
                (GoodsType.Others, "其他")
            };

            foreach (var (type, name) in goodTypeStats)
            {
                // Each type gets its own query, with the same tenant and deletion filters as the
                // total.
                var count = Orm.Select<GoodsBaseinfoEntity>()
                    .Where(x => x.TenantId == CurrentUser.TenantId)
                    .Where(x => x.IsDeleted == false)
                    .Where(x => (int)x.GoodType == (int)type)
                    .Count();
                result.Add(new GoodsTypeStatItem { Type = type.ToString(), Name = name, Count = (int)count });
            }

            // 3. 统计"未分类"（GoodType 为 None=0）
            var noneCount = Orm.Select<GoodsBaseinfoEntity>()
                .Where(x => x.TenantId == CurrentUser.TenantId)
                .Where(x => x.IsDeleted == false)
                .Where(x => (int?)x.GoodType == 0 || x.GoodType == GoodsType.None)
                .Count();
            // Unclassified is counted with its own query, using the None condition above, and
            // added last.
            result.Add(new GoodsTypeStatItem { Type = "none", Name = "未分类", Count = (int)noneCount });

            return result;
        }
        #region 商品对账中心 - 根据药品编码精确查询商品

        /// <summary>
        /// 根据药品编码精确匹配查询商品（对账中心用）
        /// </summary>
        public GoodsBaseinfoEntity GetByGoodCode(string goodCode)
        {
            // A blank code returns null without querying.
            if (string.IsNullOrWhiteSpace(goodCode))
                return null;

            // Exact code match in the current tenant. The deletion flag is not checked, so a
            // soft-deleted goods is returned too.
            return Orm.Select<GoodsBaseinfoEntity>()
                .Where(x => x.TenantId == CurrentUser.TenantId)
                .Where(x => x.GoodCode == goodCode)
                .First();
        }

        #endregion
    }
}
