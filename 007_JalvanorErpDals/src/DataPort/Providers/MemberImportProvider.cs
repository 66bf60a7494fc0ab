/*
 * Supplies the member import and export definition: a target key and display name, permission
 * codes, the column list with types, aliases and enum labels, a filter that matches on MemberCode
 * alone, and generation of numeric member codes. GenerateBusinessKey keeps a per-field last value
 * and pad width in two instance dictionaries. These are filled from the database on the first call
 * and then advanced in memory, so a new provider instance starts again from the database maximum.
 * Each candidate is still checked against codes reserved earlier in the batch and against the
 * table before it is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Models.Common.DataPort;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals.DataPort.Providers
{
    public class MemberImportProvider : DataImportProviderBase<MemberEntity>
    {
        private readonly ICurrentUser CurrentUser;

        public MemberImportProvider(IRepositoryBase<MemberEntity> repo, ICurrentUser currentUser)
            : base(repo)
        {
            // A null user is rejected here, so the later TenantId reads that scope every SQL query
            // below need no null check.
            CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
        }

        public override string TargetType => "Member";
        public override string DisplayName => "会员资料";

        // 基础资料类：写整模块权限
        public override string ImportPermissionCode => "DataImportMember";
        public override string ExportPermissionCode => "DataExportMember";

        protected override Expression<Func<MemberEntity, bool>> BuildBusinessKeyFilter(MemberEntity c)
        {
            // Copying the code into a local makes the expression capture that string value rather
            // than the entity, so later changes to c do not alter the filter.
            var code = c.MemberCode;
            return x => x.MemberCode == code;
        }

        /// <summary>
        /// Null, empty and whitespace-only codes all count as missing.
        /// </summary>
        protected override bool IsBusinessKeyEmpty(MemberEntity c) =>
            string.IsNullOrWhiteSpace(c.MemberCode);

        // ────────── M7-a 编号自动生成 ──────────

        /// <summary>
        /// 自动生成执行时每字段的最后一个号码状态。
        /// 同一次导入执行中复用：第一次扫描 DB 拿 max，之后纯内存 +1。
        /// Key 同时包含字段名（避免 MemberCode/Phone 等不同字段互相串号）。
        /// </summary>
        private readonly Dictionary<string, long> LastUsedAutoGenValue =
            new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);

        /// <summary>每字段左补零长度：取现有最大长度（最少 8 位）。</summary>
        private readonly Dictionary<string, int> AutoGenPadLength =
            new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Returns the next free all-digit MemberCode, left-padded with zeros. Example: all-digit
        /// codes "00000123" and "45" in the table give a cached max of 123 and a width of 8, so the
        /// first call yields "00000124". If the batch already reserved that value, the loop moves
        /// on to "00000125". reservedInBatch is only read here and is never added to.
        /// </summary>
        protected override string GenerateBusinessKey(string fieldName, HashSet<string> reservedInBatch)
        {
            // 当前只支持 MemberCode 字段自动生成
            if (!string.Equals(fieldName, "MemberCode", StringComparison.OrdinalIgnoreCase))
            {
                // Only MemberCode is handled, matching the single SupportsAutoGenerate entry in
                // GetFieldMetadata. The comparison ignores case, so "membercode" is accepted and
                // shares the same cache entry.
                throw new NotSupportedException($"MemberImportProvider 不支持字段「{fieldName}」的自动生成");
            }

            var tenantId = CurrentUser.TenantId;

            // 第一次：扫 DB 取当前 max(数字 MemberCode) + 左补零长度，缓存到两个字典
            if (!LastUsedAutoGenValue.ContainsKey(fieldName))
            {
                // Only codes made entirely of digits take part, so a code like the "M0001"
                // template example is ignored. Because MAX is taken over the numeric cast, an
                // unpadded "124" still pushes the next value to 125. An empty result yields 0, so
                // numbering starts at 1.
                const string sqlMax = @"SELECT IFNULL(MAX(CAST(MemberCode AS UNSIGNED)), 0)
                               FROM qwx_base_memeber
                               WHERE TenantId = ?tenantId AND MemberCode REGEXP '^[0-9]+$'";
                LastUsedAutoGenValue[fieldName] = Repo.Orm.Ado.QuerySingle<long>(sqlMax, new { tenantId });

                const string sqlPad = @"SELECT IFNULL(MAX(CHAR_LENGTH(MemberCode)), 0)
                               FROM qwx_base_memeber
                               WHERE TenantId = ?tenantId AND MemberCode REGEXP '^[0-9]+$'";
                int dbPad = Repo.Orm.Ado.QuerySingle<int>(sqlPad, new { tenantId });
                // Floors the width at 8, so an empty table (0) or only short codes still produce
                // eight-digit codes such as "00000001". The width comes from the longest all-digit
                // code, not from the one holding the maximum value.
                AutoGenPadLength[fieldName] = dbPad < 8 ? 8 : dbPad;
            }

            // The cached value is the last code handed out, so each call starts one past it
            // without rereading the maximum.
            long next = LastUsedAutoGenValue[fieldName] + 1;
            int pad = AutoGenPadLength[fieldName];

            // 防御循环：理想路径“max+1”一般不撞，留上限 1000 兜底
            for (int i = 0; i < 1000; i++)
            {
                // PadLeft never truncates, so once next has more digits than pad, the code simply
                // grows longer.
                string candidate = next.ToString().PadLeft(pad, '0');

                // 已经被本批次前面行用过了，直接 +1 继续
                if (reservedInBatch.Contains(candidate))
                {
                    next++;
                    continue;
                }

                // DB 再校验一次：可能刚被并发用户占用 / 跳过的号码里已有同名
                const string sql = @"SELECT COUNT(*) FROM qwx_base_memeber
                                  WHERE TenantId = ?tenantId AND MemberCode = ?code";
                // Checks the exact padded string against the table, which catches codes stored
                // since the maximum was first read.
                int dbConflict = Repo.Orm.Ado.QuerySingle<int>(sql, new { tenantId, code = candidate });
                if (dbConflict == 0)
                {
                    // Only a returned value is cached. Skipped candidates just advance next, and
                    // the cache then jumps past all of them in one step.
                    LastUsedAutoGenValue[fieldName] = next;
                    return candidate;
                }
                next++;
            }

            // Reached after 1000 candidates that were each either reserved in the batch or already
            // in the table. The cache keeps its previous value.
            throw new InvalidOperationException($"会员编号自动生成失败：尝试 1000 次仍冲突，请联系管理员排查");
        }

        /// <summary>
        /// MemberName and MemberCode are the only required columns, and MemberCode is the sole
        /// business key and the sole auto-generatable field. CertType maps five labels to enum
        /// values 0 to 4. Sex and MemberLevel are plain ints whose codes appear only in their
        /// display names.
        /// </summary>
        public override List<ImportFieldMeta> GetFieldMetadata()
        {
            return new List<ImportFieldMeta>
            {
                new ImportFieldMeta { FieldName = "MemberName",     DisplayName = "会员姓名", IsRequired = true, FieldType = typeof(string), Example = "张三", Aliases = new List<string> { "姓名" } },
                new ImportFieldMeta { FieldName = "MemberCode",     DisplayName = "会员编号", IsRequired = true, IsBusinessKey = true, SupportsAutoGenerate = true, FieldType = typeof(string), Example = "M0001", Aliases = new List<string> { "会员编码", "编号" } },
                new ImportFieldMeta { FieldName = "Phone",          DisplayName = "联系电话", FieldType = typeof(string), Example = "13800138000", Aliases = new List<string> { "手机号", "电话" }, Description = "可选" },
                new ImportFieldMeta { FieldName = "MemberDoCode",   DisplayName = "会员快捷码", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "Sex",            DisplayName = "性别(0=未知 1=男 2=女)", FieldType = typeof(int), Description = "整数: 0=未知 / 1=男 / 2=女" },
                new ImportFieldMeta { FieldName = "Birthday",       DisplayName = "生日", FieldType = typeof(DateTime), Example = "1990-01-15" },
                new ImportFieldMeta { FieldName = "CertType",       DisplayName = "证件类型", FieldType = typeof(CertType), IsEnum = true,
                    EnumValues = new Dictionary<string, int> { ["居民身份证"] = 0, ["社会保障卡"] = 1, ["护照"] = 2, ["军官证"] = 3, ["其他证件"] = 4 } },
                new ImportFieldMeta { FieldName = "CertNo",         DisplayName = "证件号码", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "Address",        DisplayName = "地址", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "CardNo",         DisplayName = "卡号", FieldType = typeof(string), Aliases = new List<string> { "会员卡号" } },
                new ImportFieldMeta { FieldName = "Balance",        DisplayName = "充值余额", FieldType = typeof(decimal) },
                new ImportFieldMeta { FieldName = "GiftBalance",    DisplayName = "赠送余额", FieldType = typeof(decimal) },
                new ImportFieldMeta { FieldName = "DiscountRate",   DisplayName = "打折比率", FieldType = typeof(decimal), Description = "0~1 之间，0.9 表示 9 折" },
                new ImportFieldMeta { FieldName = "InitialIntegral", DisplayName = "初始积分", FieldType = typeof(decimal) },
                new ImportFieldMeta { FieldName = "TotalIntegral",  DisplayName = "累计积分", FieldType = typeof(decimal) },
                new ImportFieldMeta { FieldName = "UsedIntegral",   DisplayName = "已兑积分", FieldType = typeof(decimal) },
                new ImportFieldMeta { FieldName = "CurrIntegral",   DisplayName = "现有积分", FieldType = typeof(decimal) },
                new ImportFieldMeta { FieldName = "MemberLevel",    DisplayName = "会员等级(0普通 1银卡 2金卡 3铂金)", FieldType = typeof(int) },
                new ImportFieldMeta { FieldName = "TotalConsumeAmt", DisplayName = "累计消费金额", FieldType = typeof(decimal) },
                new ImportFieldMeta { FieldName = "ConsumeCount",    DisplayName = "消费次数", FieldType = typeof(int) },
                new ImportFieldMeta { FieldName = "LastBuyTime",     DisplayName = "最近消费时间", FieldType = typeof(DateTime?) },
                new ImportFieldMeta { FieldName = "LastRechargeTime", DisplayName = "最近充值时间", FieldType = typeof(DateTime?) },
                new ImportFieldMeta { FieldName = "LastConversionTime", DisplayName = "最近兑奖时间", FieldType = typeof(DateTime?) },
                new ImportFieldMeta { FieldName = "RegisterStore",  DisplayName = "注册门店", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "ReferrerName",   DisplayName = "推荐人", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "Tags",           DisplayName = "会员标签", FieldType = typeof(string), Description = "逗号分隔" },
                new ImportFieldMeta { FieldName = "PassWord",       DisplayName = "会员密码", FieldType = typeof(string), Description = "导入明文，建议导入后再修改" },
                new ImportFieldMeta { FieldName = "Remark",         DisplayName = "备注", FieldType = typeof(string) },
            };
        }
    }
}
