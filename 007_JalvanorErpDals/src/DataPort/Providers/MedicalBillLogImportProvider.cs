/*
 * Imports historical medical-insurance settlement log rows into the settlement log table. The
 * provider holds no state and generates no keys. It supplies the permission codes, the field
 * metadata, and a business-key filter on setl_id, mdtrt_id and refd_setl_flag that the base
 * provider uses to find an existing row. Its emptiness check looks at setl_id alone. Nearly every
 * settlement amount and time is declared with a string field type, so the metadata sets up no
 * numeric or date conversion for those columns.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Models.Common.DataPort;
using Jalvanor.Erp.Models.YiBao;

namespace Jalvanor.Erp.Dals.DataPort.Providers
{
    /// <summary>
    /// B3 — 医保刷卡记录导入 Provider（qwx_int_ybbilllog）
    ///
    /// <para><b>为什么需要它（Q10-5）</b></para>
    /// <para>
    ///   业务连续性：新系统医保结算成功后会自动落库（<c>YbBillLogService</c>），
    ///   但迁移时点之前的历史数据只能靠此 Provider 从外围挖出 Excel 落库，
    ///   否则退款 / 对账流程拿不到历史流水。
    /// </para>
    ///
    /// <para><b>为什么业务键 = (setl_id, mdtrt_id, refd_setl_flag)，没有用自增 Id</b></para>
    /// <list type="number">
    ///   <item>医保同一笔结算可能被「退款」反冲，正向/退款使用同一个 setl_id，
    ///     只能靠 <c>refd_setl_flag</c> 区分（0=正常 / 1=退款），三字段组合才唯一。</item>
    ///   <item>业务键非空校验见 <see cref="IsBusinessKeyEmpty"/>（setl_id 空白 → 整行被 BusinessRule 拒绝）。</item>
    /// </list>
    /// </summary>
    public class MedicalBillLogImportProvider : DataImportProviderBase<YbBillLogEntity>
    {
        /// <summary>
        /// Takes only the repository. Nothing in this provider reads the current user or a tenant,
        /// and no parse hook or row filter is overridden.
        /// </summary>
        public MedicalBillLogImportProvider(IRepositoryBase<YbBillLogEntity> repo) : base(repo) {}

        /// <inheritdoc />
        public override string TargetType => "MedicalBillLog";

        /// <inheritdoc />
        public override string DisplayName => "医保刷卡记录";

        /// <inheritdoc />
        public override string ImportPermissionCode => "DataImportMedicalBillLog";

        /// <inheritdoc />
        public override string ExportPermissionCode => "DataExportMedicalBillLog";

        /// <summary>
        /// A forward settlement and its refund share setl_id and mdtrt_id but differ in the flag,
        /// for example ("S1","M1",0) and ("S1","M1",1). Importing both therefore yields two records
        /// instead of the refund row replacing the original.
        /// </summary>
        protected override Expression<Func<YbBillLogEntity, bool>> BuildBusinessKeyFilter(YbBillLogEntity c)
        {
            // 局部变量捕获：让 Lambda 不再引用 c 实例
            string setlId = c.setl_id;
            // IsBusinessKeyEmpty does not check mdtrt_id, so a blank or missing value still takes
            // part in the match as it stands.
            string mdtrtId = c.mdtrt_id;
            // Kept nullable to match the entity, so a row with no flag is compared as a missing
            // value, not as 0, by this expression.
            int? refdFlag = c.refd_setl_flag;
            // A match needs all three values to be equal. Changing any one of them in a re-import
            // creates a separate record instead of updating the earlier one.
            return x => x.setl_id == setlId && x.mdtrt_id == mdtrtId && x.refd_setl_flag == refdFlag;
        }

        /// <summary>
        /// Only setl_id decides emptiness, and null, empty or whitespace-only text all count as
        /// empty. The other two key parts may be blank and the row is still accepted.
        /// </summary>
        protected override bool IsBusinessKeyEmpty(YbBillLogEntity c) => string.IsNullOrWhiteSpace(c.setl_id);

        /// <summary>
        /// Setl_id is the only required field. The three key fields come first, followed by sale
        /// and reconciliation fields, and then the settlement detail columns. The raw response
        /// texts Response and PsnInfo_Response are plain string fields like the rest.
        /// </summary>
        public override List<ImportFieldMeta> GetFieldMetadata() => new List<ImportFieldMeta>
        {
            // ===== 业务键（BusinessRule 强制 IsBusinessKeyEmpty） =====
            new ImportFieldMeta
            {
                // Setl_id is both required and part of the key. The fields mdtrt_id and
                // refd_setl_flag are key parts without IsRequired, which matches the single check
                // in IsBusinessKeyEmpty.
                FieldName = nameof(YbBillLogEntity.setl_id),
                DisplayName = "结算ID",
                IsRequired = true, IsBusinessKey = true,
                FieldType = typeof(string),
                Aliases = new List<string> { "结算编号" }
            },
            new ImportFieldMeta
            {
                FieldName = nameof(YbBillLogEntity.mdtrt_id),
                DisplayName = "就诊ID",
                IsBusinessKey = true,
                FieldType = typeof(string),
                Aliases = new List<string> { "就诊编号" }
            },
            new ImportFieldMeta
            {
                FieldName = nameof(YbBillLogEntity.refd_setl_flag),
                DisplayName = "退费结算标志",
                IsBusinessKey = true,
                FieldType = typeof(int),
                // 枚举值落在说明文本里，前端不强解释。0=正常结算 / 1=退费
                Description = "0=正常结算 / 1=退费"
            },
            // ===== 业务字段 =====
            new ImportFieldMeta
            {
                FieldName = nameof(YbBillLogEntity.SaleNo),
                DisplayName = "销售单号",
                FieldType = typeof(string)
            },
            new ImportFieldMeta
            {
                FieldName = nameof(YbBillLogEntity.SettlementNumber),
                DisplayName = "结算流水序号",
                FieldType = typeof(string)
            },
            new ImportFieldMeta
            {
                FieldName = nameof(YbBillLogEntity.medins_setl_id),
                DisplayName = "发送方报文ID",
                FieldType = typeof(string)
            },
            new ImportFieldMeta
            {
                FieldName = nameof(YbBillLogEntity.YbProofState),
                DisplayName = "医保对账状态",
                FieldType = typeof(int)
            },
            // ===== 医保结算明细字段 =====
            new ImportFieldMeta { FieldName = nameof(YbBillLogEntity.psn_no), DisplayName = "人员编号", FieldType = typeof(string) },
            new ImportFieldMeta { FieldName = nameof(YbBillLogEntity.psn_name), DisplayName = "姓名", FieldType = typeof(string) },
            new ImportFieldMeta { FieldName = nameof(YbBillLogEntity.cert_no), DisplayName = "身份证号", FieldType = typeof(string) },
            new ImportFieldMeta { FieldName = nameof(YbBillLogEntity.psn_type), DisplayName = "人员类别", FieldType = typeof(string) },
            new ImportFieldMeta { FieldName = nameof(YbBillLogEntity.mdtrt_cert_type), DisplayName = "就诊凭证类型", FieldType = typeof(string) },
            new ImportFieldMeta { FieldName = nameof(YbBillLogEntity.insutype), DisplayName = "险种类型", FieldType = typeof(string) },
            new ImportFieldMeta { FieldName = nameof(YbBillLogEntity.med_type), DisplayName = "医疗类别", FieldType = typeof(string) },
            new ImportFieldMeta { FieldName = nameof(YbBillLogEntity.insuplc_admdvs), DisplayName = "参保区划", FieldType = typeof(string) },
            new ImportFieldMeta { FieldName = nameof(YbBillLogEntity.dise_codg), DisplayName = "病种编码", FieldType = typeof(string) },
            new ImportFieldMeta { FieldName = nameof(YbBillLogEntity.dise_name), DisplayName = "病种名称", FieldType = typeof(string) },
            new ImportFieldMeta { FieldName = nameof(YbBillLogEntity.setl_time), DisplayName = "医保交易时间", FieldType = typeof(string) },
            new ImportFieldMeta { FieldName = nameof(YbBillLogEntity.clr_type), DisplayName = "清算类别", FieldType = typeof(string) },
            new ImportFieldMeta { FieldName = nameof(YbBillLogEntity.clr_way), DisplayName = "清算方式", FieldType = typeof(string) },
            new ImportFieldMeta { FieldName = nameof(YbBillLogEntity.clr_optins), DisplayName = "清算经办机构", FieldType = typeof(string) },
            new ImportFieldMeta { FieldName = nameof(YbBillLogEntity.medfee_sumamt), DisplayName = "医疗费总额", FieldType = typeof(string) },
            new ImportFieldMeta { FieldName = nameof(YbBillLogEntity.fund_pay_sumamt), DisplayName = "基金支付总额", FieldType = typeof(string) },
            new ImportFieldMeta { FieldName = nameof(YbBillLogEntity.acct_pay), DisplayName = "个人账户支出", FieldType = typeof(string) },
            new ImportFieldMeta { FieldName = nameof(YbBillLogEntity.cash_payamt), DisplayName = "现金支付金额", FieldType = typeof(string) },
            new ImportFieldMeta { FieldName = nameof(YbBillLogEntity.hifp_pay), DisplayName = "统筹基金支出", FieldType = typeof(string) },
            new ImportFieldMeta { FieldName = nameof(YbBillLogEntity.pool_prop_selfpay), DisplayName = "统筹基金支付比例", FieldType = typeof(string) },
            new ImportFieldMeta { FieldName = nameof(YbBillLogEntity.cvlserv_pay), DisplayName = "公务员医疗补助支出", FieldType = typeof(string) },
            new ImportFieldMeta { FieldName = nameof(YbBillLogEntity.hifes_pay), DisplayName = "企业补充医疗保险支出", FieldType = typeof(string) },
            new ImportFieldMeta { FieldName = nameof(YbBillLogEntity.hifmi_pay), DisplayName = "居民大病保险支出", FieldType = typeof(string) },
            new ImportFieldMeta { FieldName = nameof(YbBillLogEntity.hifob_pay), DisplayName = "职工大额医疗补助支出", FieldType = typeof(string) },
            new ImportFieldMeta { FieldName = nameof(YbBillLogEntity.hifdm_pay), DisplayName = "伤残人员医疗保障支出", FieldType = typeof(string) },
            new ImportFieldMeta { FieldName = nameof(YbBillLogEntity.maf_pay), DisplayName = "医疗救助基金支出", FieldType = typeof(string) },
            new ImportFieldMeta { FieldName = nameof(YbBillLogEntity.oth_pay), DisplayName = "其他支出", FieldType = typeof(string) },
            new ImportFieldMeta { FieldName = nameof(YbBillLogEntity.psn_part_amt), DisplayName = "个人负担总金额", FieldType = typeof(string) },
            new ImportFieldMeta { FieldName = nameof(YbBillLogEntity.psn_cash_pay), DisplayName = "个人现金支出", FieldType = typeof(string) },
            new ImportFieldMeta { FieldName = nameof(YbBillLogEntity.acct_mulaid_pay), DisplayName = "个人账户共济支付金额", FieldType = typeof(string) },
            new ImportFieldMeta { FieldName = nameof(YbBillLogEntity.wltpay_amt), DisplayName = "医保钱包支付金额", FieldType = typeof(string) },
            new ImportFieldMeta { FieldName = nameof(YbBillLogEntity.hosp_part_amt), DisplayName = "药店负担金额", FieldType = typeof(string) },
            new ImportFieldMeta { FieldName = nameof(YbBillLogEntity.balc), DisplayName = "余额", FieldType = typeof(string) },
            new ImportFieldMeta { FieldName = nameof(YbBillLogEntity.prebalc), DisplayName = "结算前余额", FieldType = typeof(string) },
            new ImportFieldMeta { FieldName = nameof(YbBillLogEntity.stmt_rslt), DisplayName = "对账结果", FieldType = typeof(string) },
            new ImportFieldMeta { FieldName = nameof(YbBillLogEntity.remark), DisplayName = "说明", FieldType = typeof(string) },
            new ImportFieldMeta { FieldName = nameof(YbBillLogEntity.memo), DisplayName = "对账备注", FieldType = typeof(string) },
            new ImportFieldMeta { FieldName = nameof(YbBillLogEntity.Response), DisplayName = "医保结算信息(报文)", FieldType = typeof(string), Description = "原始结算报文，迁移历史数据时映射" },
            new ImportFieldMeta { FieldName = nameof(YbBillLogEntity.PsnInfo_Response), DisplayName = "人员信息结果(报文)", FieldType = typeof(string) },
            new ImportFieldMeta { FieldName = nameof(YbBillLogEntity.secrekey), DisplayName = "接口秘钥", FieldType = typeof(string) },
        };
    }
}
