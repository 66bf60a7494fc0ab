/*
 * Adapts the shared medical-insurance service for ChongQing by overriding a few steps and
 * otherwise deferring to the base class. Login, 3302, 2101 and the drug-amount calculation preset
 * fields on the ref parameter object and then call the base method. 1901 and 2103 build their own
 * request objects and post them through the channel directly. The two zip-file hooks return the
 * file as an sbyte array and as plain text.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Medical;
using Jalvanor.Erp.Dals.YiBao;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.YiBao.SdkDto;

namespace Jalvanor.Erp.Medical.SiService.ChongQing;

/// <summary>
/// 重庆医保服务实现
/// </summary>
public class ChongQingSiService : MedicalSiService<IMedicalSiChannel>
{
    public ChongQingSiService(
        IMedicalSiChannel si,
        ICurrentUser currentUser,
        ISystemContext systemContext,
        YbRxBillLogDal rxLogDal,
        YbDictionaryDal dictDal,
        YbReversalLogDal reversalLogDal,
        YbAttenLogDal attenLogDal,
        GoodsBaseinfoDal goodsBaseinfoDal,
        YbBillLogDal billLogDal,
        YbCallLogDal callLogDal,
        YbLiquidationApplyDal liquidationDal,
        YbSignInDal signInDal,
        Yb1301Dal dirWesternDal,
        Yb1302Dal dirYinpianDal,
        Yb1306Dal dirConsumablesDal,
        Yb1309Dal dirOpspdiseDal,
        SYbdirectoryversionDal dirVersionDal)
        : base(si, currentUser, systemContext, rxLogDal, dictDal, reversalLogDal, attenLogDal, goodsBaseinfoDal, billLogDal, callLogDal, liquidationDal, signInDal, dirWesternDal, dirYinpianDal, dirConsumablesDal, dirOpspdiseDal, dirVersionDal)
    {
    }

    /// <summary>
    /// 重庆医保登录处理
    /// <para>特殊要求：</para>
    /// <para>1. 不允许无卡登录</para>
    /// <para>2. 不允许修改密码（仅允许修改PIN码）</para>
    /// </summary>
    public override string Login(ref SiInterfaceParameter para)
    {
        // 设置登录参数默认值
        para.IsAllowNocard = false;
        // These flags are written onto para before base.Login runs, so they replace whatever the
        // caller passed in: no-card login is refused, a PIN change is allowed and a password
        // change is not.
        para.IsAllowChangePIN = true;
        para.IsAllowChangePass = false;
        // 调用基类的登录流程
        return base.Login(ref para);
    }

    /// <summary>
    /// 重庆省市级字典更新，因为可父参数可以为空
    /// </summary>
    protected override string Post_1901(ref SiInterfaceParameter para)
    {
        // Error is cleared before the request is built, so a message left on the same para by an
        // earlier call does not remain.
        para.Error = "";
        var param = new DtoParam_1901_ChongQing();
        // The area code comes from settings, as in the base 1901, and parentValue is left empty so
        // that all entries of the type are returned.
        param.admdvs = _systemContext.Settings.CountryMdtrtareaAdmvs;
        // The date is the current local time in yyyy-MM-dd HH:mm:ss form.
        param.date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        param.parentValue = "";
        param.type = para.Type;
        param.vali_flag = "1";
        var p = new DtoParamInput();
        p.data = param;
        // 1901 is posted with an empty string as the insured-area argument, unlike 2103, which
        // passes para.insuplc_admdvs.
        return si.Post(p, "1901", para.sign_no, "", ref para);
    }

    /// <summary>
    /// 重庆省敏感药使用3302返回值处理异常，未返回违配项目，先设置默认值101-双通道-乙类自负
    /// </summary>
    protected override string Post_3302(ref SiInterfaceParameter para)
    {
        // These are set before base.Post_3302 runs, so it starts from Western list type 101,
        // herbal-piece list type 102 and the sensitive-drug flag off, whatever para held before.
        para.YbListTypeXY = "101";
        para.YbListTypeZYYP = "102";
        para.IsZcySensitive = false;
        return base.Post_3302(ref para);
    }

    /// <summary>
    /// 重庆省 2101 人员基本计算 重写
    /// </summary>
    protected override string Post_2101(ref SiInterfaceParameter para, DtoOutput_5301? feedetail = null)
    {
        // Only ordinary outpatient visits (IsPtmz) get med_type_ydgy forced to "11"; otherwise the
        // caller's value is passed to the base unchanged.
        if (para.IsPtmz)
        {
            para.med_type_ydgy = "11";
        }
        return base.Post_2101(ref para, feedetail);
    }

    /// <summary>
    /// 重庆省结算处理
    /// </summary>
    protected override string Post_2103(ref SiInterfaceParameter para)
    {
        var input = new DtoParam_2103();
        input.setl_id = para.SettlementNumber;// （必填)
        input.mdtrt_id = para.HospitalNumber;//(必填)
        input.psn_no = para.PersonalCode;//(必填)
        // If para has no insured area, the bill log is looked up by settlement id, visit id, 0 and
        // person number. The value is copied only when a log exists and its area is not blank;
        // otherwise the blank or null value is posted as it is.
        if (string.IsNullOrWhiteSpace(para.insuplc_admdvs))
        {
            var ybBillLog = _billLogDal.Get(input.setl_id, input.mdtrt_id, 0, input.psn_no);
            if (ybBillLog != null && !string.IsNullOrWhiteSpace(ybBillLog.insuplc_admdvs))
            {
                para.insuplc_admdvs = ybBillLog.insuplc_admdvs;
            }
        }
        var p = new DtoParamInput();
        p.data = input;
        return si.Post(p, "2103", para.sign_no, para.insuplc_admdvs, ref para);
    }

    /// <summary>
    /// 重庆省逻辑，调用全国
    /// </summary>
    public override decimal CalcSaleDrugAmountY(ref SiInterfaceParameter para)
    {
        // IsUseMixedSettle is copied from settings on every call, so the base calculation always
        // sees the current setting.
        para.IsUseMixedSettle = _systemContext.Settings.IsUseMixedSettle;
        return base.CalcSaleDrugAmountY(ref para);
    }

    /// <summary>
    /// 重庆省将文件读成sbyte
    /// </summary>
    protected override object GetZipBytes(ref SiInterfaceParameter para, string zipfile)
    {
        // The whole file is read into memory and each byte is cast to sbyte. Values 0–127 stay the
        // same and 128–255 wrap to negatives; for example, 200 becomes -56.
        return File.ReadAllBytes(zipfile).Select(it => (sbyte)it).ToArray();
    }

    /// <summary>
    /// 重庆省直接读取文件中的文本
    /// </summary>
    protected override bool GetAllTextFormZip(ref SiInterfaceParameter para, string zipfile, out string content)
    {
        // The file is read as text with File.ReadAllText rather than opened as an archive, and the
        // method returns true whenever the read does not throw.
        content = File.ReadAllText(zipfile);
        return true;
    }
}
