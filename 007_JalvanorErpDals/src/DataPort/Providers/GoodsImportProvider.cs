/*
 * Imports goods master records for the current tenant into the goods table. The base provider is
 * driven by the field metadata declared here (display names, aliases, enum label maps) and by the
 * overridden hooks. PostParseHook trims, checks and zero-pads GoodCode. BuildBusinessKeyFilter
 * finds an existing row by that code for the upsert, and GenerateBusinessKey issues new numeric
 * codes when it is asked for one. GetFilterSkipReason drops rows whose state is not Normal when
 * the OnlyActiveStatus option is on. The code generator keeps per-field counters in two
 * dictionaries on the instance, so its MAX and width queries run once per field for the life of
 * the provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using FreeSql.Internal;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Models.Common.DataPort;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals.DataPort.Providers
{
    /// <summary>
    /// 商品资料导入 Provider（T1.1 试点）—— 接通 T0.6 基础设施的完整链路示例。
    ///
    /// <para><b>接入清单（演示 T0.6 端到端可用）</b></para>
    /// <list type="bullet">
    ///   <item>业务键 GoodCode（租户内唯一）→ Upsert 幂等 + 跨文件行为稳定</item>
    ///   <item>商品类型 / 商品状态两个枚举字段通过 EnumValues 提供中文标签与别名</item>
    ///   <item>GoodCode 自动生成（手工 MAX+1）—— GenerateBusinessKey（R5.8）</item>
    ///   <item>GoodCode 规范化：仅允许数字，不足 6 位左补零 —— PostParseHook</item>
    ///   <item>「仅导入状态为正常」行过滤（R6.1）—— GetFieldMetadata + GetRowFilters + GetFilterSkipReason</item>
    /// </list>
    /// </summary>
    public class GoodsImportProvider : DataImportProviderBase<GoodsBaseinfoEntity>
    {
        /// <summary>
        /// Used only for its TenantId, which scopes every SQL query in GenerateBusinessKey to the
        /// caller's tenant.
        /// </summary>
        private readonly ICurrentUser CurrentUser;

        /// <summary>行过滤器 Key：仅导入状态为「正常」的商品（⚠5）。</summary>
        public const string FilterKeyOnlyActiveStatus = "OnlyActiveStatus";

        // ============================================================
        //   GoodCode 自动生成器（内存增量计数，避免批次内重复）
        //
        //   ⚠ F-1 修复（二轮审计）：字段级缓存 → key=fieldName 的字典缓存
        //   原设计假设 Provider 实例单字段用途（本次会话一次导入），但某 Provider
        //   未来若有多个 AutoGenerate 字段（如 GoodCode + GoodsId）会复用计数器导致污染
        //   当前用 Dictionary<fieldName, long> 切 key 隔离每个字段的增量计数
        // ============================================================
        private readonly Dictionary<string, long> LastUsedAutoGenValue = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Both caches use case-insensitive field-name keys and are filled together on the first
        /// GenerateBusinessKey call for a field. LastUsedAutoGenValue then holds the last code
        /// number handed out, and AutoGenPadLength holds the zero-padding width. Neither is ever
        /// cleared, so a reused instance keeps counting from its last issued value instead of
        /// re-reading the database maximum.
        /// </summary>
        private readonly Dictionary<string, int> AutoGenPadLength = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Repo 由 IoC 注入。</summary>
        public GoodsImportProvider(IRepositoryBase<GoodsBaseinfoEntity> repo, ICurrentUser currentUser) : base(repo)
        {
            // A null user fails here at construction, not later inside code generation.
            CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
        }

        /// <summary>
        /// T1.1 真实路径首接：自动生成商品编码（客户未启用 OriginalCodePattern 时触发）。
        /// <para>算法：从当前租户 max(GoodCode) 递推（保留 6 位左补零格式）；遇冲突继续递推；批内去重。</para>
        /// </summary>
        protected override string GenerateBusinessKey(string fieldName, HashSet<string> reservedInBatch)
        {
            // Only GoodCode can be generated, with the name compared ignoring case; any other
            // field name throws before the database is touched.
            if (!string.Equals(fieldName, nameof(GoodsBaseinfoEntity.GoodCode), StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException($"GoodsImportProvider 不支持字段「{fieldName}」的自动生成");

            // Bound as the tenantId property of an anonymous object in all three queries, so codes
            // belonging to other tenants never block a candidate or raise the starting maximum.
            var tenantId = CurrentUser.TenantId;

            // ⚠ F-2 修复（二轮审计）：
            // - tenantId 通过 ?tenantId 命名参数传递（项目实际使用的格式，与 [Column(SqlParameterName="?tenantId")] 一致）
            // - REGEXP 匹配改用 '^[0-9]+$'（与 OrigCodeIntelligenceService.IsPureNumeric 语义一致，排除空串）
            //   原 '[0-9]' 会让空串 '' 也被匹配，导致 SafeParseTail 返回 0 后撞 MAX 易错误起始点
            if (!LastUsedAutoGenValue.ContainsKey(fieldName))
            {
                // Only codes made purely of digits take part, so a value like "A100" is ignored.
                // CAST to UNSIGNED compares them as numbers, so "000123" counts as 123 and "99"
                // ranks below "100". IFNULL turns an empty match set into 0, which makes the first
                // generated number 1.
                var maxSql = @"SELECT IFNULL(MAX(CAST(GoodCode AS UNSIGNED)), 0)
                               FROM qwx_goods_baseinfo
                               WHERE TenantId = ?tenantId AND GoodCode REGEXP '^[0-9]+$'";
                // Seeds the counter with the tenant's current numeric maximum; the loop below
                // starts one above it.
                LastUsedAutoGenValue[fieldName] = Repo.Orm.Ado.QuerySingle<long>(maxSql, new { tenantId });

                // The width comes from the longest all-digit code, which need not be the code
                // holding the maximum value.
                var padSql = @"SELECT IFNULL(MAX(CHAR_LENGTH(GoodCode)), 0)
                               FROM qwx_goods_baseinfo
                               WHERE TenantId = ?tenantId AND GoodCode REGEXP '^[0-9]+$'";
                int existingPad = Repo.Orm.Ado.QuerySingle<int>(padSql, new { tenantId });
                // The width is at least six. A tenant with no numeric codes, or only shorter ones,
                // gets width 6, so its first code is "000001". If the longest existing code is
                // "10010001", the width is 8 and new codes keep that length.
                AutoGenPadLength[fieldName] = existingPad < 6 ? 6 : existingPad;  // 默认 6 位
            }

            // Example: if the tenant's largest numeric code is 1001 and its longest is six
            // characters, numbering starts here at 1002, giving the candidate "001002".
            long nextIdx = LastUsedAutoGenValue[fieldName] + 1;
            int pad = AutoGenPadLength[fieldName];

            // 1000 次碰撞上限（防 DB 异常场景）
            for (int i = 0; i < 1000; i++)
            {
                // PadLeft only adds zeros and never truncates. Once the number outgrows the width,
                // the candidate is simply longer; for example, width 6 and 1234567 give "1234567".
                string candidate = nextIdx.ToString().PadLeft(pad, '0');
                // 批内去重
                if (reservedInBatch.Contains(candidate)) { nextIdx++; continue; }
                // DB 实时查验（C# 匿名对象字段名 tenantId/code 映射到 SQL 命名参数 ?tenantId/?code）
                var existsSql = @"SELECT COUNT(*) FROM qwx_goods_baseinfo
                                  WHERE TenantId = ?tenantId AND GoodCode = ?code";
                // The existence check compares the exact padded string, so a stored "1002" without
                // leading zeros does not block the candidate "001002".
                int dup = Repo.Orm.Ado.QuerySingle<int>(existsSql, new { tenantId, code = candidate });
                // Only a free candidate ends the loop. A code already reserved in this batch, or
                // already in the table, moves on to the next number.
                if (dup == 0)
                {
                    // Storing the issued number lets the next call start after it without another
                    // MAX query, even before this row is saved. Example: reservedInBatch holds
                    // "001002" and the table has "001003", so the loop tries 1002, then 1003, then
                    // returns "001004" and stores 1004.
                    LastUsedAutoGenValue[fieldName] = nextIdx;  // 成功即写回，下条继续递推
                    // The caller receives the padded string; this method never adds it to
                    // reservedInBatch itself.
                    return candidate;
                }
                // Reached when the candidate already exists in the table; the next iteration tries
                // the following number.
                nextIdx++;
            }

            // Raised after 1000 consecutive numbers were all reserved or taken. The cached counter
            // is left unchanged, so a later call starts again from the same point.
            throw new InvalidOperationException(
                $"商品编码自动生成失败：尝试 1000 次仍冲突，请联系管理员排查");
        }

        // ============================================================
        //   元数据
        // ============================================================

        /// <inheritdoc />
        public override string TargetType => "Goods";

        /// <inheritdoc />
        public override string DisplayName => "商品资料";

        /// <inheritdoc />
        // ⚠ F-4 修复（二轮审计）：原 "DataPortOnly" 等不存在的权限码替换为现有真实码
        public override string ImportPermissionCode => "DataImportGoods";
        /// <inheritdoc />
        public override string ExportPermissionCode => "DataExportGoods";

        /// <summary>业务键：GoodCode（租户内唯一）。</summary>
        protected override Expression<Func<GoodsBaseinfoEntity, bool>> BuildBusinessKeyFilter(GoodsBaseinfoEntity c)
        {
            // 局部变量捕获：让 Lambda 不再引用 c 实例
            string goodCode = c.GoodCode;
            // Matching uses the code after PostParseHook has normalized it, so sheet cells "42"
            // and "000042" resolve to the same existing record.
            return x => x.GoodCode == goodCode;
        }

        /// <summary>
        /// 商品编码规范化：去首尾空白，仅允许数字，不足 6 位左补零。
        /// </summary>
        protected override void PostParseHook(GoodsBaseinfoEntity entity, Dictionary<string, string> rawRow)
        {
            // A missing or whitespace-only code becomes empty and is rejected as RequiredMissing.
            // Surrounding spaces are removed before the digit check, so " 123 " is accepted.
            string code = entity.GoodCode?.Trim() ?? string.Empty;
            if (string.IsNullOrEmpty(code))
                throw new CellParseException("RequiredMissing", "商品编码不能为空");

            // A single non-digit anywhere, such as an inner space or a hyphen, rejects the whole
            // code with a BusinessRule error, and the message quotes the trimmed value.
            foreach (char ch in code)
            {
                if (!char.IsDigit(ch))
                    throw new CellParseException("BusinessRule", $"商品编码「{code}」包含非数字字符，仅允许 0-9");
            }

            // Short codes are padded to six, so "42" becomes "000042". Codes of six or more
            // digits, such as "10010001", are kept unchanged.
            entity.GoodCode = code.Length < 6 ? code.PadLeft(6, '0') : code;
        }

        /// <inheritdoc />
        public override List<ImportFieldMeta> GetFieldMetadata() => new List<ImportFieldMeta>
        {
            new ImportFieldMeta
            {
                // GoodCode is the only field here flagged both as business key and as
                // auto-generatable, which ties it to BuildBusinessKeyFilter and
                // GenerateBusinessKey.
                FieldName = nameof(GoodsBaseinfoEntity.GoodCode),
                DisplayName = "商品编码",
                IsRequired = true,
                IsBusinessKey = true,
                SupportsAutoGenerate = true,
                FieldType = typeof(string),
                Example = "10010001",
                Aliases = new List<string> { "商品编号", "商品代码", "编码" }
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.GoodName),
                DisplayName = "商品名称",
                IsRequired = true,
                FieldType = typeof(string),
                Example = "感冒灵颗粒",
                Aliases = new List<string> { "品名", "名称" }
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.ProductName),
                DisplayName = "通用名",
                FieldType = typeof(string)
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.GoodBarCode),
                DisplayName = "条形码",
                FieldType = typeof(string),
                Aliases = new List<string> { "条码", "国际码" }
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.Spec),
                DisplayName = "规格",
                FieldType = typeof(string),
                Example = "10g*9袋"
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.Unit),
                DisplayName = "主单位",
                IsRequired = true,
                FieldType = typeof(string),
                Example = "盒",
                Aliases = new List<string> { "单位" }
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.PackageQty),
                DisplayName = "包装数量",
                FieldType = typeof(int),
                Example = "9"
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.PackageSpec),
                DisplayName = "包装规格",
                FieldType = typeof(string),
                Example = "9袋/盒"
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.Aprvno),
                DisplayName = "批准文号",
                FieldType = typeof(string),
                Aliases = new List<string> { "国药准字" }
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.Holder),
                DisplayName = "上市许可持有人",
                FieldType = typeof(string)
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.Factory),
                DisplayName = "生产厂家",
                FieldType = typeof(string),
                Aliases = new List<string> { "厂家" }
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.FactoryAddress),
                DisplayName = "生产地址",
                FieldType = typeof(string)
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.DoCode),
                DisplayName = "助记码",
                FieldType = typeof(string),
                Aliases = new List<string> { "拼音码", "快捷码" }
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.Dosform),
                DisplayName = "剂型",
                FieldType = typeof(string)
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.Brand),
                DisplayName = "品牌",
                FieldType = typeof(string)
            },
            new ImportFieldMeta
            {
                FieldName = "GoodType",
                DisplayName = "商品类型",
                FieldType = typeof(GoodsType),
                IsEnum = true,
                EnumFallbackToDefault = true,
                // ⚠ 扩充宽泛别名（客户表头"药品"等）
                Description = "支持精确名称（西药/中成药/中药饮片/中草药/医疗器械/保健品/...）+ 宽泛别名（药品/中药/器械/食品/化妆品 等）；无法识别的值会落为「未分类」",
                EnumValues = new Dictionary<string, int> {
                    // 主类型（数值对应 GoodsType）
                    { "西药", 1 },
                    { "中成药", 2 },
                    { "中药饮片", 3 },
                    { "中草药", 4 },
                    { "医疗器械", 5 },
                    { "保健品", 6 },
                    { "食品", 7 },
                    { "化妆品", 8 },
                    { "医疗服务", 9 },
                    { "消毒用品", 10 },
                    { "其他", 99 },
                    { "未分类", 0 },
                    // ===== 宽泛别名 =====
                    { "药品", 1 },       // 最宽泛的"药"
                    { "药", 1 },
                    { "西药品", 1 },
                    { "处方药", 1 },
                    { "OTC", 1 },
                    { "otc", 1 },
                    { "Rx", 1 },
                    { "rx", 1 },
                    { "中药", 2 },
                    { "中成", 2 },
                    { "饮片", 3 },
                    { "草药", 4 },
                    { "器械", 5 },
                    { "医械", 5 },
                    { "医疗", 5 },
                    { "保健", 6 },
                    { "食", 7 },
                    { "化妆", 8 },
                    { "美妆", 8 },
                    { "消毒", 10 },
                    { "服务", 9 },
                }
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.DrugType),
                DisplayName = "药品分类(0=OTC 1=Rx 2=双轨 3=中药饮片 4=中草药)",
                FieldType = typeof(int),
                Description = "整数：-1 无 / 0 OTC / 1 Rx / 2 双轨 / 3 中药饮片 / 4 中草药"
            },
            // ----- 价格与库存 -----
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.SalePrice),
                DisplayName = "零售价",
                FieldType = typeof(decimal),
                Example = "12.50"
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.MemberPrice),
                DisplayName = "会员价",
                FieldType = typeof(decimal)
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.MinSalePrice),
                DisplayName = "最低售价",
                FieldType = typeof(decimal)
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.LastBuyinPrice),
                DisplayName = "最新进价",
                FieldType = typeof(decimal)
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.LimitQuantity),
                DisplayName = "限购数量",
                FieldType = typeof(int)
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.WarningStockQuantity),
                DisplayName = "预警库存",
                FieldType = typeof(int)
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.MaxStockQuantity),
                DisplayName = "最大库存",
                FieldType = typeof(int)
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.MinStockQuantity),
                DisplayName = "最小库存",
                FieldType = typeof(int)
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.StockQuantity),
                DisplayName = "库存数量",
                FieldType = typeof(int),
                Description = "导入仅用于初始化，不会触发库存流水"
            },
            // ----- 拆零 -----
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.IsAllowChaiLing),
                DisplayName = "是否允许拆零",
                FieldType = typeof(bool),
                Example = "否"
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.ChaiLingUnit),
                DisplayName = "拆零单位",
                FieldType = typeof(string),
                Example = "片"
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.ChaiLingRate),
                DisplayName = "拆零转换比",
                FieldType = typeof(int)
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.ChaiLingSalePrice),
                DisplayName = "拆零零售价",
                FieldType = typeof(decimal)
            },
            // ----- 有效期 -----
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.UsefulTimeLen),
                DisplayName = "有效期时长",
                FieldType = typeof(int),
                Example = "36"
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.UsefulTimeUnit),
                DisplayName = "有效期时间单位",
                FieldType = typeof(string),
                Example = "月"
            },
            // ----- 经营与管理 -----
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.BusinessScope),
                DisplayName = "经营范围",
                FieldType = typeof(string)
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.StorageCondition),
                DisplayName = "储存条件",
                FieldType = typeof(string)
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.ManufacturerLicenseNo),
                DisplayName = "生产企业许可证号",
                FieldType = typeof(string)
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.AprvnoExpiryDate),
                DisplayName = "批准文号有效期至",
                FieldType = typeof(DateTime?)
            },
            // ----- 国标码 -----
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.GbCode),
                DisplayName = "本位码",
                FieldType = typeof(string)
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.StdCode),
                DisplayName = "标准码",
                FieldType = typeof(string)
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.MedicalInsuranceCode),
                DisplayName = "国家医保标准代码",
                FieldType = typeof(string)
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.MedicalInsuranceName),
                DisplayName = "医保品名",
                FieldType = typeof(string)
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.DICode),
                DisplayName = "追溯码标识码",
                FieldType = typeof(string)
            },
            // ----- 行为标志 -----
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.IsImportedDrug),
                DisplayName = "是否进口药品",
                FieldType = typeof(bool)
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.IsAllowPosEditSalePrice),
                DisplayName = "是否允许临时改价",
                FieldType = typeof(bool)
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.IsAllowPosEditDiscount),
                DisplayName = "是否允许调整折扣",
                FieldType = typeof(bool)
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.PointRate),
                DisplayName = "积分系数",
                FieldType = typeof(decimal)
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.IsUseCommission),
                DisplayName = "是否启用提成",
                FieldType = typeof(bool)
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.AbcClsfication),
                DisplayName = "ABC分类",
                FieldType = typeof(string)
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.SpecialGoodsType),
                DisplayName = "特殊商品类型",
                FieldType = typeof(string)
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.State),
                DisplayName = "商品状态",
                FieldType = typeof(GoodsStatus),
                IsEnum = true,
                // 商品状态：未审核/正常/禁用/已删除
                EnumValues = new Dictionary<string, int> {
                    { "未审核", 0 },
                    { "正常", 1 },
                    { "禁用", 2 },
                    { "已删除", -1 },
                }
            },
            // ----- 说明 -----
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.EachDos),
                DisplayName = "用法用量",
                FieldType = typeof(string)
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.EfccAtd),
                DisplayName = "适应症",
                FieldType = typeof(string)
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.ContraindicatedDrugs),
                DisplayName = "禁忌药品",
                FieldType = typeof(string)
            },
            new ImportFieldMeta
            {
                FieldName = nameof(GoodsBaseinfoEntity.Precautions),
                DisplayName = "注意事项",
                FieldType = typeof(string)
            },
        };

        // ============================================================
        //   行过滤器（B.4：R6.1 + ⚠5）
        //   仅迁移状态为「正常」的商品
        // ============================================================

        public override List<ImportRowFilterMeta> GetRowFilters() => new List<ImportRowFilterMeta>
        {
            new ImportRowFilterMeta
            {
                // The public constant keeps this option's key and the IsFilterEnabled lookup in
                // GetFilterSkipReason on the same string. The option is off unless the user turns
                // it on.
                Key = FilterKeyOnlyActiveStatus,
                DisplayName = "仅导入状态为「正常」的商品",
                Description = "勾选时跳过状态为「未审核 / 禁用 / 已删除」的行；未映射「商品状态」列时此选项不生效",
                DefaultEnabled = false
            }
        };

        /// <summary>
        /// Returns null to keep the row, or a message to skip it. The checks run in this order:
        /// option, mapping, then state. The first check that does not apply lets the row through.
        /// </summary>
        protected override string GetFilterSkipReason(
            GoodsBaseinfoEntity entity,
            FieldMapping mapping,
            Dictionary<string, bool> rowFilters)
        {
            // 1) 选项未启用 → 不过滤
            if (!IsFilterEnabled(rowFilters, FilterKeyOnlyActiveStatus)) return null;

            // 2) 校验映射：Excel 必须包含「商品状态」列，否则无法判据
            const string mappingKey = nameof(GoodsBaseinfoEntity.State);
            // A State field with no entry, an empty column name or the "$$AUTO_GENERATE$$" marker
            // counts as unmapped.
            if (!mapping.FieldToColumn.TryGetValue(mappingKey, out string col)
                || string.IsNullOrEmpty(col)
                || string.Equals(col, "$$AUTO_GENERATE$$", StringComparison.Ordinal))
            {
                // In that case the option cannot skip any row, even when it is enabled.
                return null;  // 商品状态列未映射 → 让该行入库（不强制拒绝）
            }

            // 3) 判据：状态必须 = 正常（GoodsStatus.Normal = 1）
            if (entity.State != GoodsStatus.Normal)
            {
                // Any state other than Normal is skipped, including unreviewed, disabled and
                // deleted. The message embeds the enum value's name so the user can see which
                // state caused the skip.
                return $"按导入选项过滤：仅导入状态为「正常」的商品（当前状态={entity.State}）";
            }

            // Rows whose State is Normal are imported normally.
            return null;
        }
    }
}
