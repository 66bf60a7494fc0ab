/*
 * Adapts the shared medical-insurance service for Gansu. Login fixes the card and password flags
 * before the base login. 1101 first initialises the card reader. It then either performs a PIN or
 * password change and returns, or fills a 1101 request from an electronic voucher, ID card,
 * social-security card or typed-in data, and copies the credential fields back to para. 2101 fills
 * default disease values for ordinary outpatients. When pre-settlement is enabled,
 * PreCalcSaleDrugAmount posts a 3102 in-process review built by Post_3101_3102 from the sale list
 * and turns any returned rule hits into para.Error.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Medical;
using Jalvanor.Erp.Dals.YiBao;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.YiBao.SdkDto;

namespace Jalvanor.Erp.Medical.SiService.Gansu;

/// <summary>
/// 甘肃省医保服务实现
/// </summary>
public class GansuSiService : MedicalSiService<IMedicalSiChannel>
{
    public GansuSiService(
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
    /// 甘肃省登录处理
    /// <para>1. 不允许无卡登录</para>
    /// <para>2. 允许修改PIN码</para>
    /// <para>3. 允许修改密码</para>
    /// </summary>
    public override string Login(ref SiInterfaceParameter para)
    {
        // 设置登录参数默认值
        para.IsAllowNocard = false;
        // These are written onto para before base.Login runs: no-card login is refused, and both
        // PIN and password changes are allowed.
        para.IsAllowChangePIN = true;
        para.IsAllowChangePass = true;

        // 调用基类的登录流程
        return base.Login(ref para);
    }

    /// <summary>
    /// 甘肃省 1101 病人基本信息及参保信息获取 重写
    /// </summary>
    protected override string Post_1101(ref SiInterfaceParameter para)
    {
        bool ret = false;
        string error = "";

        // The reader is initialised before any branch, so even the PIN, password and typed-in
        // paths stop here if initialisation fails. Every early exit in this method sets SbPay to 0
        // and returns an empty string.
        ret = si.InitCardBus(ref para, out error);
        //创建IC读卡器也是必须
        if (!ret)
        {
            para.Error = "读卡器初始化失败！\r\n" + error;
            para.SbPay = 0;
            return "";
        }

        // Unless IsUseFrmYBOP is true, the method stops with a message asking the front end to
        // choose OpCardType first.
        if (!para.IsUseFrmYBOP)
        {
            para.Error = "请先在前端选择读卡方式（para.OpCardType）并置 IsUseFrmYBOP=true 后重试。";
            para.SbPay = 0;
            return "";
        }

        // OpCardType selects the branch below; any type not handled falls to the final else and is
        // reported as unimplemented.
        var type = para.OpCardType;

        var input = new DtoParam_1101();

        // 0-身份证，1-个人社保，2-电子凭证，3-手工录入身份证/社保号 ，可选

        if (type == OperType.IssueYBCardNumberQRcode)//修改PIN码
        {
            string errorPinCode = "";
            // The PIN-change path is taken for OperType.IssueYBCardNumberQRcode. No person
            // information is queried, and the method returns after reporting the result. On
            // failure, the channel's error text is appended when it is not blank.
            var isChangePinCodeSuccess = si.ChangePIN(ref para, out errorPinCode);//设置PIN码，不用获取人员信息

            if (!isChangePinCodeSuccess && !string.IsNullOrWhiteSpace(errorPinCode))
            { para.Error = $"修改社保卡PIN码失败！{errorPinCode}"; }
            else if (!isChangePinCodeSuccess)
            { para.Error = $"修改社保卡PIN码失败！"; }
            if (isChangePinCodeSuccess)
            {
                para.Output.Message = "修改社保卡PIN码成功。";
                para.Error = "修改密码完成。";
            }

            para.SbPay = 0;
            return "";
        }
        if (type == OperType.ChangePass)//修改密码
        {
            string errorPin = "";
            // Same pattern as the PIN branch, but calling ChangePass; no 1101 request is sent.
            var isChangePinSuccess = si.ChangePass(ref para, out errorPin);//设置密码，不用获取人员信息

            if (!isChangePinSuccess && !string.IsNullOrWhiteSpace(errorPin))
            { para.Error = $"修改密码失败！{errorPin}"; }
            else if (!isChangePinSuccess)
            { para.Error = $"修改密码失败！"; }
            if (isChangePinSuccess)
            {
                para.Output.Message = "修改密码成功。";
                para.Error = "修改密码完成。";
            }
            para.SbPay = 0;
            return "";
        }

        // 电子凭证
        if (type == OperType.QrcodeECode)
        {
            var dto = new ReadQrCodeResult();
            // After each reader call, a non-blank para.Error is checked first because the channel
            // may report through para. A false return or a null result then gives a
            // reader-specific message with the out error text appended.
            ret = si.ReadQRCode(ref para, out dto, out error);
            if (!string.IsNullOrWhiteSpace(para.Error))
            {
                para.SbPay = 0;
                return "";
            }
            if (!ret || dto == null)
            {
                para.Error = "读取电子凭证失败！\r\n" + error;
                para.SbPay = 0;
                return "";
            }
            // An electronic voucher is sent as certificate type "01" with its ecToken as the
            // number. Its insuOrg becomes para.insuplc_admdvs, which is later passed as the area
            // argument of the post.
            input.mdtrt_cert_type = "01";//电子凭证
            input.mdtrt_cert_no = dto.ecToken;
            input.psn_cert_type = dto.psn_cert_type;
            input.certno = dto.certno;
            input.card_sn = dto.card_sn;//甘肃唯一码
            input.psn_name = dto.psn_name;//姓名

            para.insuplc_admdvs = dto.insuOrg;
        }
        // 身份证二代
        else if (type == OperType.IdCard)
        {
            var dto = new ReadIDCardResult();
            ret = si.ReadIDCard(ref para, out dto, out error);
            if (!string.IsNullOrWhiteSpace(para.Error))
            {
                para.SbPay = 0;
                return "";
            }
            if (!ret || dto == null)
            {
                para.Error = "读取身份证信息失败！\r\n" + error;
                para.SbPay = 0;
                return "";
            }
            // An ID card is sent as type "02" with its certificate number, and para.INumber is
            // overwritten with the number read from the card.
            input.mdtrt_cert_type = "02";//身份证
            input.mdtrt_cert_no = dto.certno;
            input.psn_cert_type = dto.psn_cert_type;
            input.certno = dto.certno;
            input.card_sn = dto.card_sn;//甘肃唯一码
            input.psn_name = dto.psn_name;//姓名
            para.INumber = dto.certno;
        }
        // 社保卡
        else if (type == OperType.InsuranceCard)
        {
            var dto = new ReadYBCardResult();
            ret = si.ReadYBCard(ref para, out dto, out error);
            if (!string.IsNullOrWhiteSpace(para.Error))
            {
                para.SbPay = 0;
                return "";
            }
            if (!ret || dto == null)
            {
                para.Error = "读取社保卡信息失败！\r\n" + error;
                para.SbPay = 0;
                return "";
            }
            // A social-security card is also sent as type "02" with the card's certno, but
            // para.INumber is not updated on this path.
            input.mdtrt_cert_type = "02";//身份证
            input.mdtrt_cert_no = dto.certno;
            input.psn_cert_type = dto.psn_cert_type;
            input.certno = dto.certno;
            input.card_sn = dto.card_sn;//甘肃唯一码
            input.psn_name = dto.psn_name;//姓名
        }
        // 手工录入
        else if (type == OperType.Input)
        {
            // Manual entry takes the number and name from para, uses person certificate type "1"
            // and sends an empty card_sn.
            input.mdtrt_cert_type = "02";//身份证
            input.mdtrt_cert_no = para.INumber;//身份证
            input.psn_cert_type = "1";
            input.certno = para.INumber;
            input.psn_name = para.Name;
            input.card_sn = "";
        }
        else
        {
            para.Error = "未实现的读卡类型";
            para.SbPay = 0;
            return "";
        }

        // The credential type, number and card serial chosen above are copied onto para, so they
        // stay available after this call.
        para.mdtrt_cert_type = input.mdtrt_cert_type;
        para.mdtrt_cert_no = input.mdtrt_cert_no;
        para.card_sn = input.card_sn;

        var param = new DtoParamInput();
        param.data = input;
        // A null insured area becomes an empty string. On the ID-card, social-security and manual
        // paths it is whatever para already held.
        return si.Post(param, "1101", para.sign_no, para.insuplc_admdvs ?? "", ref para);
    }

    /// <summary>
    /// 甘肃省 2101 人员基本计算 重写（执行父类，代码功能与全国省中心相同）
    /// </summary>
    protected override string Post_2101(ref SiInterfaceParameter para, DtoOutput_5301? feedetail = null)
    {
        // Ordinary outpatient visits get med_type_ydgy "11", and a blank disease code or name
        // defaults to "0000" / "普通病种". Non-blank values are kept.
        if (para.IsPtmz)
        {
            para.med_type_ydgy = "11";
            if (string.IsNullOrWhiteSpace(para.dise_codg)) { para.dise_codg = "0000"; }
            if (string.IsNullOrWhiteSpace(para.dise_name)) { para.dise_name = "普通病种"; }
        }
        return base.Post_2101(ref para, feedetail);
    }

    /// <summary>
    /// 甘肃省逻辑：启用预结算时调用3102事中审核
    /// </summary>
    public override void PreCalcSaleDrugAmount(ref SiInterfaceParameter para)
    {
        // Nothing is posted when pre-settlement is disabled or para already carries an error, so
        // an earlier failure message is not replaced.
        if (!_systemContext.Settings.IsUsePreSettle)
        {
            return;
        }

        if (!string.IsNullOrWhiteSpace(para.Error))
        {
            return;
        }

        // The 3102 response is parsed with GetOutput. If an error was set, it is prefixed with a
        // review-failure header.
        var ret = Post_3101_3102(ref para, "3102");
        var output = GetOutput<DtoResult_3101_3102>(ret, ref para);
        if (!string.IsNullOrWhiteSpace(para.Error))
        {
            para.Error = "调用事中审核失败！\r\n" + para.Error;
        }
        // Any entry in result counts, including warning-level hits like the personal-limit
        // example. para.Error is then replaced rather than appended, with a header plus one line
        // per rule giving its name and violation content.
        if (output != null && output.result != null && output.result.Count > 0) //综合出错
        {
            para.Error = $"事中审核失败：\r\n";
            foreach (var it in output.result)//费用级违规
            {
                para.Error += $"规则名称：{it.rule_name}，违规内容：{it.vola_cont}\r\n";
            }
        }
    }

    /// <summary>
    /// 甘肃省3101/3102出参示例
    /// <para>正确：{"result":[],"success":true}</para>
    /// <para>错误：{"result":[{"setl_elig_flag":"0","vola_cont":"医嘱信息表/个人累计支付限额信息:经系统处理，您本年度剩余限额为-42.0元","rule_type":"1","vola_list":[{},{}],
    /// "rule_id":"dealWarn","rule_name":"甘肃省警告级-个人累计支付限额规则","rule_result":"该项医嘱信息超过个人累计支付限额但不体现在结算清单中，请您知悉"}],"success":true}</para>
    /// </summary>
    /// <param name="infno">3101/3102</param>
    protected override string Post_3101_3102(ref SiInterfaceParameter para, string infno)
    {
        // The total is the sum of price × quantity over all sale lines, rounded to 2 places with
        // Math.Round's default to-even rule. For example, 12.5×2 plus 3.333×3 gives 34.999, which
        // becomes 35.00.
        var mdtrt_id = para.HospitalNumber;
        decimal sumamt = 0;
        foreach (var it in para.saleList)
        {
            sumamt += (it.SalePrice * it.Quantity);
        }

        sumamt = Math.Round(sumamt, 2);
        var input3101_3102 = new Input_3101_3102();
        input3101_3102.syscode = _systemContext.Settings.CountryRecerSysCode;

        // baseinfo and insuinfo are read with null-conditional access, so if either is missing
        // those patient fields are sent as null instead of throwing.
        var p0 = new patient_dto();//病人基本信息
        p0.patn_id = para.baseinfo?.psn_no;//个人编号
        p0.patn_name = para.baseinfo?.psn_name;//姓名
        p0.gend = para.baseinfo?.gend;//性别
        p0.brdy = para.baseinfo?.brdy;//出生日期
        p0.poolarea = para.insuinfo?.insuplc_admdvs;//参保地
        p0.curr_mdtrt_id = mdtrt_id;

        var e0 = new List<fsi_encounter_dto>();//就诊信息

        var encounter = new fsi_encounter_dto();
        encounter.mdtrt_id = mdtrt_id;
        encounter.medins_id = _systemContext.Settings.MedicalInstitutionID;
        encounter.medins_name = _systemContext.Settings.CountryYbMedicalInstitutionName;
        encounter.medins_admdvs = _systemContext.Settings.CountryMdtrtareaAdmvs;
        // Institution type and level are fixed values, and admission and discharge dates are both
        // set to the current time.
        encounter.medins_type = "P939";//一级网络零售药房
        encounter.medins_lv = "11";//一级
        encounter.adm_date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        encounter.dscg_date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        // A blank disease code or name is sent as "1", both here and in the single main diagnosis
        // below.
        encounter.dscg_main_dise_codg = string.IsNullOrWhiteSpace(para.dise_codg) ? "1" : para.dise_codg; //疾病编码
        encounter.dscg_main_dise_name = string.IsNullOrWhiteSpace(para.dise_name) ? "1" : para.dise_name;  //疾病名称

        var di0 = new List<fsi_diagnose_dto>();//诊断信息集合
        di0.Add(new fsi_diagnose_dto
        {
            dise_id = mdtrt_id,
            inout_dise_type = "1",
            dias_srt_no = "1",
            maindise_flag = "1",
            dise_codg = string.IsNullOrWhiteSpace(para.dise_codg) ? "1" : para.dise_codg,//疾病编码
            dise_name = string.IsNullOrWhiteSpace(para.dise_name) ? "1" : para.dise_name,  //疾病名称
            dise_date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),//诊断日期
        });
        encounter.fsi_diagnose_dtos = di0;

        encounter.dr_codg = "1";//1
        encounter.adm_dept_codg = "1";
        encounter.adm_dept_name = "1";
        encounter.dscg_dept_codg = "1";
        encounter.dscg_dept_name = "1";
        encounter.med_mdtrt_type = "1";//一旦该值为null，导致number类型转换失败
        encounter.med_type = para.med_type;

        var o0 = new List<fsi_order_dto>();//医嘱信息
        // i numbers the orders from 1 and becomes rx_id; for example, the third sale line gets
        // "3".
        int i = 0;
        foreach (var sale in para.saleList)
        {
            i++;
            var order = new fsi_order_dto();
            string hilist_type = "";
            if (sale.GoodType == Models.Common.Enums.GoodsType.Medicine || sale.GoodType == Models.Common.Enums.GoodsType.Western)
            {
                //甘肃判断是否是敏感药品，根据3301返回结果
                if (para.IsZcySensitive)
                {
                    // For Medicine or Western goods with the sensitive flag on, a project code
                    // starting with X (case-insensitive) gives 101 and one starting with Z gives
                    // 102. Any other code leaves hilist_type empty.
                    if (!string.IsNullOrWhiteSpace(sale.ProjectCode) && sale.ProjectCode.ToUpper().StartsWith("X"))
                    {
                        hilist_type = "101";//自费
                    }
                    else if (!string.IsNullOrWhiteSpace(sale.ProjectCode) && sale.ProjectCode.ToUpper().StartsWith("Z"))
                    {
                        hilist_type = "102";//医保
                    }
                }
                else
                {
                    // When the sensitive flag is off, the Western list type from para is used, or
                    // "101" if it is blank. Herbal goods fall back to "103", consumables always
                    // get "301", and other goods types leave it empty.
                    hilist_type = string.IsNullOrWhiteSpace(para.YbListTypeXY) ? "101" : para.YbListTypeXY;//敏感药非敏感药
                }
            }
            else if (sale.GoodType == Models.Common.Enums.GoodsType.Herbal)
            {
                hilist_type = string.IsNullOrWhiteSpace(para.YbListTypeZYYP) ? "103" : para.YbListTypeZYYP;
            }
            else if (sale.GoodType == Models.Common.Enums.GoodsType.Consumables)
            {
                hilist_type = "301";//医疗耗材处方医嘱
            }
            order.hilist_type = hilist_type;
            order.rx_id = i.ToString();
            order.rxno = "";
            order.long_drord_flag = "0";
            order.chrg_type = "";
            order.drord_bhvr = "";

            order.hilist_code = sale.ProjectCode;
            order.hilist_name = sale.GoodName;
            order.hilist_lv = "1";
            order.hilist_pric = "0";
            order.hosplist_code = sale.GoodCode;
            order.hosplist_name = sale.GoodName;
            order.drord_begn_date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");//不能为空
            order.drord_stop_date = "";
            order.drord_dept_codg = "1";
            order.drord_dept_name = "1";
            order.drord_dr_codg = "1";
            order.drord_dr_name = "1";
            order.drord_dr_profttl = "1";
            order.curr_drord_flag = "1";
            order.cnt = sale.Quantity;
            order.pric = sale.SalePrice;//售价
            // Per-line amounts are sent unrounded; only the encounter total below is rounded.
            order.sumamt = sale.Quantity * sale.SalePrice;
            order.ownpay_amt = 0;
            order.selfpay_amt = 0;
            order.spec = sale.Spec;
            order.spec_unt = sale.Unit;

            o0.Add(order);
        }
        encounter.fsi_order_dtos = o0;

        encounter.matn_stas = "0";
        // The rounded total is reported as the medical-fee total and as both own-pay and self-pay
        // amounts, and the settlement count is fixed at 1.
        encounter.medfee_sumamt = sumamt;
        encounter.ownpay_amt = sumamt;
        encounter.selfpay_amt = sumamt;
        encounter.setl_totlnum = 1;
        encounter.insutype = para.insuinfo?.insutype;
        encounter.reim_flag = "0";
        encounter.out_setl_flag = "0";


        e0.Add(encounter);

        p0.fsi_encounter_dtos = e0;

        // The request carries exactly one patient with one encounter that holds all order lines.
        input3101_3102.patient_dtos = new List<patient_dto>();
        input3101_3102.trig_scen = "10";//10-门诊收费前、30-住院预出院后
        input3101_3102.patient_dtos.Add(p0);

        var param = new DtoParamInput();
        param.data = input3101_3102;

        // infno is passed through unchanged, so the same body serves both 3101 and 3102.
        return si.Post(param, infno, para.sign_no, para.insuplc_admdvs, ref para);

    }
}
