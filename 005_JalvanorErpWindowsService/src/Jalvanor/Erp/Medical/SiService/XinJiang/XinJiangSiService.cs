/*
 * A regional medical-insurance service that mostly sets fixed values on the shared
 * SiInterfaceParameter and then calls the base implementation. Login, the 3301/3302 posts and the
 * 2101 post each set their fields first. GetRemainAmount and Post_2101 can stop early by setting
 * para.Error and returning a zero or empty result. PreCalcSaleDrugAmount runs an in-process audit
 * through Post_3101_3102 with code "3102" and turns any returned rule violations into para.Error.
 * Post_3101_3102 builds the request body with one patient, one encounter and one order per sale
 * line, using placeholder "1" values where no real data is at hand.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Medical;
using Jalvanor.Erp.Dals.YiBao;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvanor.Erp.Medical.SiService.XinJiang
{
    /// <summary>
    /// 新疆地区医保接口
    /// </summary>
    public class XinJiangSiService : MedicalSiService<IMedicalSiChannel>
    {
        public XinJiangSiService(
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
            SYbdirectoryversionDal dirVersionDal) : base(si,
                currentUser,
                systemContext,
                rxLogDal,
                dictDal,
                reversalLogDal,
                attenLogDal,
                goodsBaseinfoDal,
                billLogDal,
                callLogDal,
                liquidationDal,
                signInDal,
                dirWesternDal,
                dirYinpianDal,
                dirConsumablesDal,
                dirOpspdiseDal,
                dirVersionDal)
        {
        }

        /// <summary>
        /// The three flags are forced off before base.Login runs, so every login through this
        /// service has them false whatever the caller set.
        /// </summary>
        public override string Login(ref SiInterfaceParameter para)
        {
            //不允许无卡登记和修改密码操作
            para.IsAllowNocard = false;
            para.IsAllowChangePIN = false;
            para.IsAllowChangePass = false;
            return base.Login(ref para);
        }

        public override decimal GetRemainAmount(ref SiInterfaceParameter para)
        {
            string errMsg = "";
            // If the card bus fails to start, SbPay is zeroed, the reader's message is appended to
            // Error and 0 is returned without calling the base method.
            if (!si.InitCardBus(ref para, out errMsg))
            {
                para.Error = "读卡器初始化异常，需要重新启动读卡程序！\r\n详细信息：" + errMsg;
                para.SbPay = 0;
                return 0;
            }
            return base.GetRemainAmount(ref para);
        }

        protected override string Post_3301(ref SiInterfaceParameter para)
        {
            // The codes 101 and 102 match the list types that Post_3101_3102 assigns to X- and
            // Z-prefixed project codes.
            para.YbListTypeXY = "101";
            para.YbListTypeZYYP = "102";
            para.IsZcySensitive = false;
            return base.Post_3301(ref para);
        }

        protected override string Post_3302(ref SiInterfaceParameter para)
        {
            para.YbListTypeXY = "101";
            para.YbListTypeZYYP = "102";
            para.IsZcySensitive = false;
            return base.Post_3302(ref para);
        }

        protected override string Post_2101(ref SiInterfaceParameter para, DtoOutput_5301 feedetail = null)
        {
            // For an IsPtmz sale the medical type is set to "11"; otherwise the caller's value is
            // kept.
            if (para.IsPtmz)
            {
                //普通门诊,着重传个11
                para.med_type_ydgy = "11";
            }
            // The pharmacist is looked up by the current user's id as a string. If no record is
            // found, Error is set and an empty string is returned, so base.Post_2101 is never
            // called.
            var phar = _attenLogDal.GetPharmacistInfoByUserId(CurrentUser.Id?.ToString());
            if (phar == null)
            {
                para.Error = "请在用户管理维护药师编码！";
                return "";
            }
            para.YsNo = phar.YBPharmacistCode;
            para.YsName = phar.UserName;
            return base.Post_2101(ref para, feedetail);
        }

        public override void PreCalcSaleDrugAmount(ref SiInterfaceParameter para)
        {
            // When pre-settlement is turned off in settings, or an earlier step has already set
            // Error, no audit request is sent.
            if (!_systemContext.Settings.IsUsePreSettle)
            {
                return;
            }
            if (!string.IsNullOrWhiteSpace(para.Error))
            {
                return;
            }
            var resultStr = Post_3101_3102(ref para, "3102");
            var result = GetOutput<DtoResult_3101_3102>(resultStr, ref para);
            // A transport or parse error keeps its text but gets an audit-failure prefix.
            if (!string.IsNullOrWhiteSpace(para.Error))
            {
                para.Error = "调用事中审核失败！\r\n" + para.Error;
            }
            // A non-empty result list means the audit found violations. Error is replaced by a
            // header plus one line per rule, which overwrites any prefixed error set just above.
            // For example, two violations give three lines.
            if (result != null &&
                result.result != null &&
                result.result.Count > 0)
            {
                para.Error = "事中审核失败：\r\n";
                foreach (var item in result.result)
                {
                    para.Error += "规则名称：" + item.rule_name + "，违规内容：" + item.vola_cont + "\r\n";
                }
            }
        }

        /// <summary>
        /// The request uses the hospital number as the patient's current visit id, the encounter id
        /// and the diagnosis id. The total is rounded with Math.Round's default midpoint-to-even
        /// rule. For example, 3 units at 1.115 give 3.345, which becomes 3.34.
        /// </summary>
        protected override string Post_3101_3102(ref SiInterfaceParameter para, string infno)
        {
            //住院号
            string zyh = para.HospitalNumber;
            //总金额
            var zje = para.saleList.Sum(it => it.SalePrice * (decimal)it.Quantity);
            //保留两位小数
            zje = Math.Round(zje, 2);

            // Both request codes share this body; only the infno passed to si.Post differs.
            var input = new Input_3101_3102();
            input.syscode = _systemContext.Settings.CountryRecerSysCode;
            var patient = new patient_dto();
            patient.patn_id = para.baseinfo.psn_no;
            patient.patn_name = para.baseinfo.psn_name;
            patient.gend = para.baseinfo.gend;
            patient.brdy = para.baseinfo.brdy;
            patient.poolarea = para.insuinfo.insuplc_admdvs;
            patient.curr_mdtrt_id = zyh;

            var fsi_encounter_dtos = new List<fsi_encounter_dto>();
            // Admission and discharge dates are both the current time. An empty diagnosis code or
            // name is sent as "1" here and in the diagnosis entry below.
            var encOne = new fsi_encounter_dto()
            {
                mdtrt_id = zyh,
                medins_id = _systemContext.Settings.MedicalInstitutionID,
                medins_name = _systemContext.Settings.CountryYbMedicalInstitutionName,
                medins_admdvs = _systemContext.Settings.CountryMdtrtareaAdmvs,
                medins_type = "2",
                medins_lv = "11",
                adm_date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                dscg_date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                dscg_main_dise_codg = string.IsNullOrWhiteSpace(para.dise_codg) ? "1" : para.dise_codg,
                dscg_main_dise_name = string.IsNullOrWhiteSpace(para.dise_name) ? "1" : para.dise_name,

                fsi_diagnose_dtos = new List<fsi_diagnose_dto>()
                {
                    new fsi_diagnose_dto()
                    {
                        // The diagnosis id reuses the hospital number instead of a separate value.
                        dise_id = zyh,
                        inout_dise_type = "1",
                        dias_srt_no = "1",
                        maindise_flag = "1",
                        dise_codg = string.IsNullOrWhiteSpace(para.dise_codg) ? "1" : para.dise_codg,
                        dise_name = string.IsNullOrWhiteSpace(para.dise_name) ? "1" : para.dise_name,
                        dise_date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                    }
                },
                dr_codg = "1",
                adm_dept_codg = "1",
                adm_dept_name = "1",
                dscg_dept_codg = "1",
                dscg_dept_name = "1",
                med_mdtrt_type = "3",
                med_type = para.med_type
            };

            var fsi_order_dtos = new List<fsi_order_dto>();
            int xh = 0;
            // xh numbers the orders 1, 2, 3… in sale-list order and becomes each order's rx_id.
            foreach (var item in para.saleList)
            {
                xh++;
                var ordOne = new fsi_order_dto();
                string hilist_type = string.Empty;
                //收费类别
                string chrg_type = string.Empty;
                // Drug lines are classified by the first letter of ProjectCode, ignoring case. "X"
                // gives list type 101 and charge type 09, "Z" gives 102 and 11, and a missing or
                // other prefix leaves both empty.
                if (item.GoodType == GoodsType.西药 ||
                    item.GoodType == GoodsType.中药)
                {
                    if (!string.IsNullOrEmpty(item.ProjectCode) && item.ProjectCode.ToUpper().StartsWith("X"))
                    {
                        hilist_type = "101";
                        chrg_type = "09";
                    }
                    else if (!string.IsNullOrEmpty(item.ProjectCode) && item.ProjectCode.ToUpper().StartsWith("Z"))
                    {
                        hilist_type = "102";
                        chrg_type = "11";
                    }
                    else
                    {
                        hilist_type = "";
                        chrg_type = "";
                    }
                }
                else if (item.GoodType == GoodsType.医疗器械)
                {
                    // Devices are always sent with the material list type "103", whatever
                    // YbListTypeZYYP holds, since that field carries the herbal-pieces type.
                    hilist_type = "103";//普通材料
                    chrg_type = "10";
                }
                else if (item.GoodType == GoodsType.诊疗项目)
                {
                    // 诊疗项目 lines get list type 301 but keep an empty charge type. Goods types not
                    // matched above send both fields empty.
                    hilist_type = "301";
                }

                ordOne.hilist_type = hilist_type;
                ordOne.rx_id = xh.ToString();
                ordOne.rxno = "";
                ordOne.long_drord_flag = "0";
                ordOne.chrg_type = chrg_type;
                ordOne.drord_bhvr = "";
                ordOne.hilist_code = item.ProjectCode;
                ordOne.hilist_name = item.GoodName;
                // 甲, 乙 and 丙 map to levels 1, 2 and 3. Any other category, including null, is sent
                // as level 1.
                switch (item.MedicalInsuranceDrugCategory)
                {
                    case "甲":
                        ordOne.hilist_lv = "1";
                        break;
                    case "乙":
                        ordOne.hilist_lv = "2";
                        break;
                    case "丙":
                        ordOne.hilist_lv = "3";
                        break;
                    default:
                        ordOne.hilist_lv = "1";
                        break;
                }
                ordOne.hilist_pric = "0";
                ordOne.hosplist_code = item.GoodCode;
                ordOne.hosplist_name = item.GoodName;
                ordOne.cnt = item.Quantity;
                ordOne.pric = item.SalePrice;
                // The line amount is not rounded, so the line amounts can differ from the rounded
                // encounter total. For example, a 3.345 line sits under a 3.34 total.
                ordOne.sumamt = (decimal)item.Quantity * item.SalePrice;
                ordOne.ownpay_amt = 0;
                ordOne.selfpay_amt = 0;
                ordOne.spec = item.Spec;
                ordOne.spec_unt = item.Unit;
                ordOne.drord_begn_date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                ordOne.drord_stop_date = "";
                ordOne.drord_dept_codg = "1";
                ordOne.drord_dept_name = "1";
                ordOne.drord_dr_codg = "1";
                ordOne.drord_dr_name = "1";
                ordOne.drord_dr_profttl = "1";
                ordOne.curr_drord_flag = "1";
                fsi_order_dtos.Add(ordOne);
            }
            encOne.fsi_order_dtos = fsi_order_dtos;
            encOne.matn_stas = "0";

            // The medical-fee total, own-pay and self-pay amounts are all set to the same rounded
            // sum, for a single settlement.
            encOne.medfee_sumamt = zje;
            encOne.ownpay_amt = zje;
            encOne.selfpay_amt = zje;
            encOne.setl_totlnum = 1;
            encOne.insutype = para.insuinfo.insutype;
            encOne.reim_flag = "0";
            encOne.out_setl_flag = "0";

            fsi_encounter_dtos.Add(encOne);

            patient.fsi_encounter_dtos = fsi_encounter_dtos;

            input.patient_dtos = new List<patient_dto>();
            // The request carries one patient with trigger scene "10".
            input.trig_scen = "10";
            input.patient_dtos.Add(patient);

            var param = new DtoParamInput
            {
                data = input
            };
            // The infno from the caller picks the interface code, so this body serves both 3101
            // and 3102. The result is returned as the raw response string.
            return si.Post(param, infno, para.sign_no, para.insuplc_admdvs, ref para);
        }
    }
}
