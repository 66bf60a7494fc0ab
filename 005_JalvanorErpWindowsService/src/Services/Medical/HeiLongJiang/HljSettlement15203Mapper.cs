/*
 * Converts settlement rows between the stored bill-log entity, the 15203 list record and the
 * YbBillLog DTO. Text fields pass through with null turned into an empty string. Money fields are
 * parsed from text into decimals in one direction and written back as two-decimal invariant text
 * in the other, so a stored "12.5" comes back as "12.50".
 */
using System.Globalization;
using Jalvanor.Erp.Models.YiBao;
using Jalvanor.Erp.Models.YiBao.SdkDto;

namespace Jalvanor.Erp.Windows.Service.Services.Medical.HeiLongJiang;

/// <summary>
/// 结算列表 15203 记录与 <see cref="YbBillLogEntity"/> 的双向映射。
/// </summary>
public static class HljSettlement15203Mapper
{
    /// <summary>
    /// Marks the record as local. The entity's insuplc_admdvs lands in insu_optins, a null
    /// refd_setl_flag becomes "0", and each amount that cannot be parsed becomes 0.
    /// </summary>
    public static setlinfo_15203 FromBillLogEntity(YbBillLogEntity e) => new()
    {
        IsLocal = true,
        setl_id = e.setl_id ?? string.Empty,
        mdtrt_id = e.mdtrt_id ?? string.Empty,
        psn_no = e.psn_no ?? string.Empty,
        psn_name = e.psn_name ?? string.Empty,
        certno = e.cert_no ?? string.Empty,
        insutype = e.insutype ?? string.Empty,
        psn_type = e.psn_type ?? string.Empty,
        med_type = e.med_type ?? string.Empty,
        setl_time = e.setl_time ?? string.Empty,
        mdtrt_cert_type = e.mdtrt_cert_type ?? string.Empty,
        clr_type = e.clr_type ?? string.Empty,
        clr_way = e.clr_way ?? string.Empty,
        clr_optins = e.clr_optins ?? string.Empty,
        medins_setl_id = e.medins_setl_id ?? string.Empty,
        refd_setl_flag = e.refd_setl_flag.GetValueOrDefault().ToString(),
        dise_codg = e.dise_codg ?? string.Empty,
        dise_name = e.dise_name ?? string.Empty,
        insu_optins = e.insuplc_admdvs ?? string.Empty,
        medfee_sumamt = ParseDecimal(e.medfee_sumamt),
        fund_pay_sumamt = ParseDecimal(e.fund_pay_sumamt),
        acct_pay = ParseDecimal(e.acct_pay),
        cash_payamt = ParseDecimal(e.cash_payamt),
        psn_cash_pay = ParseDecimal(e.psn_cash_pay),
        balc = ParseDecimal(e.balc),
        hifp_pay = ParseDecimal(e.hifp_pay),
        pool_prop_selfpay = ParseDecimal(e.pool_prop_selfpay),
        cvlserv_pay = ParseDecimal(e.cvlserv_pay),
        hifes_pay = ParseDecimal(e.hifes_pay),
        hifmi_pay = ParseDecimal(e.hifmi_pay),
        hifob_pay = ParseDecimal(e.hifob_pay),
        maf_pay = ParseDecimal(e.maf_pay),
        oth_pay = ParseDecimal(e.oth_pay),
        acct_mulaid_pay = e.acct_mulaid_pay ?? string.Empty,
    };

    /// <summary>
    /// Builds a DTO that has no local sale behind it. SaleNo is "EXT-" plus the settlement id, or
    /// just "EXT-" when the id is null. The response fields are empty and YbProofState starts at 0.
    /// </summary>
    public static YbBillLog ToBillLogDto(setlinfo_15203 r)
    {
        // Stays 0 for a blank flag. int.TryParse also yields 0 for text such as "Y", so any
        // unreadable flag maps to 0, while "1" maps to 1.
        var flag = 0;
        if (!string.IsNullOrWhiteSpace(r.refd_setl_flag))
            int.TryParse(r.refd_setl_flag, out flag);

        return new YbBillLog
        {
            SaleNo = "EXT-" + (r.setl_id ?? string.Empty),
            SettlementNumber = r.setl_id ?? string.Empty,
            Response = string.Empty,
            PsnInfo_Response = string.Empty,
            setl_id = r.setl_id ?? string.Empty,
            mdtrt_id = r.mdtrt_id ?? string.Empty,
            psn_no = r.psn_no ?? string.Empty,
            psn_name = r.psn_name ?? string.Empty,
            cert_no = r.certno ?? string.Empty,
            setl_time = r.setl_time ?? string.Empty,
            mdtrt_cert_type = r.mdtrt_cert_type ?? string.Empty,
            insutype = r.insutype ?? string.Empty,
            psn_type = r.psn_type ?? string.Empty,
            med_type = r.med_type ?? string.Empty,
            clr_type = r.clr_type ?? string.Empty,
            clr_way = r.clr_way ?? string.Empty,
            clr_optins = r.clr_optins ?? string.Empty,
            medins_setl_id = r.medins_setl_id ?? string.Empty,
            refd_setl_flag = flag,
            dise_codg = r.dise_codg ?? string.Empty,
            dise_name = r.dise_name ?? string.Empty,
            insuplc_admdvs = r.insu_optins ?? string.Empty,
            YbProofState = 0,
            medfee_sumamt = FormatDecimal(r.medfee_sumamt),
            fund_pay_sumamt = FormatDecimal(r.fund_pay_sumamt),
            acct_pay = FormatDecimal(r.acct_pay),
            cash_payamt = FormatDecimal(r.cash_payamt),
            psn_cash_pay = FormatDecimal(r.psn_cash_pay),
            balc = FormatDecimal(r.balc),
            hifp_pay = FormatDecimal(r.hifp_pay),
            pool_prop_selfpay = FormatDecimal(r.pool_prop_selfpay),
            cvlserv_pay = FormatDecimal(r.cvlserv_pay),
            hifes_pay = FormatDecimal(r.hifes_pay),
            hifmi_pay = FormatDecimal(r.hifmi_pay),
            hifob_pay = FormatDecimal(r.hifob_pay),
            maf_pay = FormatDecimal(r.maf_pay),
            oth_pay = FormatDecimal(r.oth_pay),
            acct_mulaid_pay = r.acct_mulaid_pay ?? string.Empty,
        };
    }

    /// <summary>
    /// Under the invariant culture this accepts surrounding whitespace, thousands separators, a
    /// sign and exponents, so "1,234.50" gives 1234.50 and "1e2" gives 100. Blank or unreadable
    /// text yields 0 rather than throwing.
    /// </summary>
    private static decimal ParseDecimal(string s)
    {
        if (string.IsNullOrWhiteSpace(s))
            return 0m;
        return decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var d) ? d : 0m;
    }

    /// <summary>
    /// Always writes exactly two decimals with a dot as separator, so 3.456 becomes "3.46" and 7
    /// becomes "7.00".
    /// </summary>
    private static string FormatDecimal(decimal v) => v.ToString("F2", CultureInfo.InvariantCulture);
}
