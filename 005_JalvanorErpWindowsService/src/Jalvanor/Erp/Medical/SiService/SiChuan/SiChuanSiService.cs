/*
 * Connects the sale and billing flow to a regional medical-insurance channel. It builds request
 * payloads for registration (1101), pre-settlement (2101A), settlement (2102A), reversal (2103),
 * reconciliation (S3501, S3203, S3204) and the online password checks (S3401, S3402). It sends
 * them through the channel's Post and unpacks each reply with GetOutput. One SiInterfaceParameter
 * carries state from call to call: reading the card fills DzybCode, pre-settlement fills
 * HospitalNumber and setlinfo_2101, and settlement fills SettlementNumber and MSGID, which
 * reversal and logging read back. The billing paths report failure by setting para.Error and
 * zeroing para.SbPay, while the reversal paths throw. Settlements and reversals are stored as
 * YbBillLog rows, which reconciliation later totals and marks.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Medical;
using Jalvanor.Erp.Dals.YiBao;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Jalvanor.Erp.Models.YiBao.SdkDto.OnlinePwd;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using Jalvanor.Erp.Medical.SiService.Shims;

namespace Jalvanor.Erp.Medical.SiService.SiChuan
{
    /// <summary>
    /// Works only through members it inherits: the channel si, _systemContext, and the DAL fields
    /// such as _billLogDal, _callLogDal, _rxLogDal, _goodsBaseinfoDal and _liquidationDal. It
    /// declares no fields of its own, so all per-transaction state lives in the
    /// SiInterfaceParameter passed by ref.
    /// </summary>
    public class SiChuanSiService : MedicalSiService<IMedicalSiChannel>
    {
        /// <summary>
        /// Passes every dependency to the base constructor unchanged and adds no setup of its own.
        /// </summary>
        public SiChuanSiService(
            IMedicalSiChannel si, ICurrentUser currentUser, ISystemContext systemContext, YbRxBillLogDal rxLogDal, YbDictionaryDal dictDal,
            YbReversalLogDal reversalLogDal, YbAttenLogDal attenLogDal, GoodsBaseinfoDal goodsBaseinfoDal, YbBillLogDal billLogDal, YbCallLogDal callLogDal,
            YbLiquidationApplyDal liquidationDal, YbSignInDal signInDal, Yb1301Dal dirWesternDal, Yb1302Dal dirYinpianDal, Yb1306Dal dirConsumablesDal,
            Yb1309Dal dirOpspdiseDal, SYbdirectoryversionDal dirVersionDal) : base(si, currentUser, systemContext, rxLogDal, dictDal, reversalLogDal, attenLogDal, goodsBaseinfoDal, billLogDal, callLogDal, liquidationDal, signInDal, dirWesternDal,
                    dirYinpianDal, dirConsumablesDal, dirOpspdiseDal, dirVersionDal)
        {
        }

        /// <summary>
        /// 解析医保接口返回报文，加密接口先行解密。
        /// </summary>
        protected override T GetOutput<T>(string response, ref SiInterfaceParameter para)
        {
            // An error already in para.Error takes precedence and is kept as it is. A failed Post
            // therefore surfaces with its own message, and this method returns default without
            // reading the response.
            if (!string.IsNullOrWhiteSpace(para.Error))
            {
                return default;
            }
            else if (string.IsNullOrWhiteSpace(response))
            {
                // A blank response with no earlier error is treated as a transport failure, and a
                // generic message is written.
                para.Error = "调用医保接口异常！";
                return default;
            }
            try
            {
                // The reply is first read as the common envelope to get infcode, err_msg and
                // output. The business payload sits inside output and is only parsed once the
                // envelope checks pass.
                DtoResult resultO = JsonConvert.DeserializeObject<DtoResult>(response);
                if (resultO == null)
                {
                    para.Error = $"医保接口返回信息异常！\r\n{response}";
                    return default;
                }
                // Any infcode other than 0 counts as failure. The message keeps both err_msg and
                // the full raw response so the cause can be traced.
                if (resultO.infcode != 0)
                {
                    para.Error = $"医保接口调用异常，接口返回信息： \r\n{resultO.err_msg}\r\n详细信息：{response}";
                    return default;
                }
                // A successful infcode with no output body is still an error, because there would
                // be nothing to deserialize into T.
                if (resultO.output == null)
                {
                    para.Error = $"医保接口返回信息异常！\r\n{response}";
                    return default;
                }

                // The nested payload as JSON text, taken either from decryption or straight from
                // the envelope.
                string output = "";

                // 判断是否为加密接口
                if (si.IsEncryption(para.infno))
                {
                    // For transaction numbers the channel marks as encrypted, output holds
                    // ciphertext that Sm4Decrypt turns into JSON. A blank result, or any Error set
                    // during decryption, is replaced with one generic decryption-failure message
                    // that points to the error log.
                    output = si.Sm4Decrypt(resultO.output.ToString(), ref para);
                    if (string.IsNullOrWhiteSpace(output) || !string.IsNullOrWhiteSpace(para.Error))
                    {
                        para.Error = $"医保接口连接失败，解密失败，请检查错误日志";
                        return default;
                    }
                }
                else
                {
                    // For plain transactions, the text form of the output value is parsed directly
                    // as JSON.
                    output = resultO.output.ToString();
                }


                // Ignoring nulls means a JSON null leaves the target member at its default or
                // initializer value instead of overwriting it.
                JsonSerializerSettings settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore // 忽略 null 值
                };
                // T is whatever reply shape the caller expects, such as DtoResult_2101 or
                // DtoResult_S3401. A null result is reported with the raw response.
                T result = JsonConvert.DeserializeObject<T>(output, settings);
                if (result == null)
                {
                    para.Error = $"医保接口返回信息异常！\r\n{response}";
                    return default;
                }
                return result;
            }
            catch (Exception ex)
            {
                // Any exception from parsing is turned into para.Error with the exception text.
                // Callers therefore always get default(T) with an error, never a thrown exception.
                para.Error = $"医保接口返回信息异常！\r\n{ex.ToString()}";
                return default;
            }
        }


        /// <summary>
        /// Clears the no-card, PIN-change and password-change permissions on para before the base
        /// login runs, so logins through this channel always start with those three flags false.
        /// </summary>
        public override string Login(ref SiInterfaceParameter para)
        {
            para.IsAllowNocard = false;
            para.IsAllowChangePIN = false;
            para.IsAllowChangePass = false;
            return base.Login(ref para);
        }

        #region 医保登记

        /// <summary>
        /// Registration: the card must be read first, because its ecToken becomes the card_token
        /// that this request and the later 2101, 2102, 2103, S3401 and S3402 requests send.
        /// </summary>
        protected override string Post_1101(ref SiInterfaceParameter para)
        {
            //接口调用前置检测
            ReadYBCardResult? output = null;
            string msg = "";
            // ReadYBCard reports in three ways: a bool result, an output object, and possibly
            // para.Error. An Error is checked first, so its text wins over msg.
            var rzt = si.ReadYBCard(ref para, out output, out msg);
            if (!string.IsNullOrWhiteSpace(para.Error))
            {
                // 自定义逻辑：验证失败时返回错误响应
                para.SbPay = 0;
                return "";
            }
            // A false result or a missing output is reported with the reader's own msg. SbPay is
            // zeroed so the caller does not go on to insurance billing.
            if (!rzt || output == null)
            {
                para.Error = $"读取参保人信息失败！\r\n{msg}";
                para.SbPay = 0;
                return "";
            }
            // A missing ecToken becomes an empty string, so DzybCode and card_token are never
            // null.
            para.DzybCode = output.ecToken ?? "";

            ExpContent expContent = new ExpContent();
            expContent.card_token = para.DzybCode;
            // 构造主体结构
            var mainData = new DtoParam_1101_SiChuan
            {
                mdtrt_cert_type = para.mdtrt_cert_type,
                mdtrt_cert_no = para.mdtrt_cert_no,
                psn_cert_type = para.psn_cert_type,
                certno = para.certno,
                card_sn = para.card_sn,
                psn_name = para.Name,
                expContent = expContent
            };
            // Only for certificate type "01" is the medical certificate number also copied into
            // NotcToken.
            if (para.mdtrt_cert_type == "01")
            {
                para.NotcToken = para.mdtrt_cert_no;
            }

            // 构造最终载荷
            var payload = new DtoParamInput { data = mainData };

            // A null insured-place code is sent as an empty string in this request.
            return si.Post(payload, "1101", para.sign_no, para.insuplc_admdvs ?? "", ref para);
        }

        #endregion

        #region 门特门慢鉴定

        /// <summary>
        /// Pre-settlement. With a 5301 filing record, its disease code and name are sent and
        /// med_type comes from med_type_mtmm. Without one, the disease fields are cleared and
        /// med_type comes from med_type_ydgy.
        /// </summary>
        protected override string Post_2101(ref SiInterfaceParameter para, DtoOutput_5301 feedetail = null)
        {
            decimal fee = 0;
            para.dise_codg = "";
            para.dise_name = "";
            para.med_type = para.med_type_ydgy;
            if (feedetail != null)
            {
                para.dise_codg = feedetail.opsp_dise_code ?? "";
                para.dise_name = feedetail.opsp_dise_name ?? "";
                para.med_type = para.med_type_mtmm;
            }
            //四川巴中人社特例
            string para5 = _systemContext.Settings.CountryMdtrtareaAdmvs ?? "";

            // Two later overrides force med_type to "11" whatever was chosen above. The first
            // applies when insutype is "390" and the configured area code starts with "5117". The
            // second applies whenever IsPtmz is set.
            if (para.insutype == "390" && para5.StartsWith("5117"))
            {
                para.med_type = "11";
            }

            //自主选择普通门诊专项模式。
            if(para.IsPtmz)
            {
                para.med_type = "11";
            }

            // The card token read during registration goes into expContent, so DzybCode must
            // already be filled.
            ExpContent expContent = new ExpContent();
            expContent.card_token = para.DzybCode;
            // 构造最终载荷中的 druginfo 主体结构
            var mainData = new DtoParam_2101_Main_SiChuan
            {
                psn_no = para.PersonalCode,
                mdtrt_cert_type = para.mdtrt_cert_type,
                mdtrt_cert_no = para.mdtrt_cert_no,
                begntime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                insutype = para.insutype,
                dise_codg = para.dise_codg,
                dise_name = para.dise_name,
                acct_used_flag = "1", ///< 账户使用标志 
                med_type = para.med_type,
                expContent = expContent
            };
            //注意1：兼容四川要求：除了这两个诊种编码，不需要其他业务参数。
            var feedetailList = new List<feedetail_SiChuan>();
            // 构造明细
            var detail = new List<DtoParam_2101_Detail>();
            // detailno counts sale lines from 1 and serves as the per-line sequence number.
            int detailno = 0;
            // Each sale line yields two entries that share one feedetl_sn: a drug detail with
            // price and quantity, and a fee detail with the approval flag. Both lists are sent
            // together.
            foreach (var drug in para.saleList)
            {
                detailno++;
                var m = new DtoParam_2101_Detail();
                var feedetailItem = new feedetail_SiChuan();
                // 医保规则：其字段值一般为在医院 HIS 传给医保的 结算单据的id字段（如：HIS结算单据、结算编号、结算流水号等）后面拼7位随机数补足30位即可
                m.feedetl_sn = drug.Id.ToString().Substring(0, 30) ?? detailno.ToString();
                //处方流转交由SDK指定。
                if (!string.IsNullOrWhiteSpace(para.RxSpdInfo))
                {
                    // RxSpdInfo is split on '-', and its last two segments are taken as the
                    // prescription number and the business serial. For example, "A-RX1-SN9" gives
                    // rxno "RX1" and bizSn "SN9". The value must contain at least one '-'.
                    var rxinfos = para.RxSpdInfo.Split('-');
                    var rxno = rxinfos[rxinfos.Length - 2];
                    var bizSn = rxinfos[rxinfos.Length - 1];
                    m.rxno = rxno;
                    m.rx_circ_flag = "1";
                    // These are written back to para so the settlement and the prescription log
                    // update can use the same prescription number and serial.
                    para.HiRxno = rxno;
                    para.RxChkBizSn = bizSn;
                }
                else if (para.rx_circ_flag == "1" && !string.IsNullOrWhiteSpace(para.HiRxno)) //有效的外配处方号
                {
                    // Without SDK prescription info, an earlier circulation flag of "1" together
                    // with a stored HiRxno still marks the line as an external prescription.
                    m.rxno = para.HiRxno;
                    m.rx_circ_flag = "1";
                }
                else
                {
                    // Otherwise the sale number stands as the prescription number and the
                    // circulation flag is "0".
                    m.rxno = para.SaleNo; // 处方号，对于无纸化处方， 原处方处方编号或处方签名、调剂处方处方编号或处方签名、门 诊挂号的处方编号等 
                    m.rx_circ_flag = "0"; ///< 外配处方标志 (非外配处方) ; 1 外配处方
                }
                m.fee_ocur_time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"); /// <费用发生时间 

                m.med_list_codg = drug.ProjectCode;  // 项目编码 
                m.medins_list_codg = drug.GoodCode;  // 医疗机构目录编码 
                // For IsChaiLing lines, count is Quantity divided by ChaiLingRate, rounded to 4
                // places, and the unit price comes from the catalogue entry for GoodCode. For
                // example, Quantity 3, ChaiLingRate 10 and a catalogue price of 25.5 give cnt 0.3
                // and a line total of 7.65.
                if (drug.IsChaiLing)
                {
                    var baseinfo = _goodsBaseinfoDal.GetByGoodCode(drug.GoodCode);
                    var cnt = Convert.ToDecimal(drug.Quantity) / Convert.ToDecimal(drug.ChaiLingRate); //数量 
                    var pric = drug.SalePrice / cnt; //单价
                    m.cnt = Math.Round(cnt, 4); // 数量(有一定剂型的医疗服务项目，数量以实际销售金额处以单价计算，记录到4位小数) 
                    m.pric = Math.Round(baseinfo.SalePrice, 6); //单价
                    m.det_item_fee_sumamt = Math.Round(m.cnt * m.pric, 2); // 明细项目费用总额 
                }
                else
                {
                    // For other lines, Quantity is used as it is and SalePrice is rounded to 6
                    // places. The total is rounded to 2 places, so 2 × 12.345 gives 24.69.
                    m.cnt = (decimal)drug.Quantity; // 数量 
                    m.pric = Math.Round(drug.SalePrice, 6); //单价
                    m.det_item_fee_sumamt = Math.Round(m.cnt * m.pric, 2); // 明细项目费用总额 
                }
                // Dosage, frequency, period, route and doctor fields are always sent blank or zero
                // from this path.
                m.sin_dos_dscr = ""; /// <使用剂量描述 
                m.used_frqu_dscr = ""; /// <使用频次描述 
                m.prd_days = 0; /// <周期天数 
                m.medc_way_dscr = ""; /// <用药途径描述
                m.bilg_dr_codg = "";
                m.bilg_dr_name = "";
                m.tcmdrug_used_way = "";

                // fee adds up the line totals after rounding. The header amount is therefore the
                // sum of the 2-decimal line amounts, e.g. 7.65 + 24.69 = 32.34.
                detail.Add(m);
                //计算总金额
                fee = fee + m.det_item_fee_sumamt;

                feedetailItem.feedetl_sn = drug.Id.ToString().Substring(0, 30) ?? detailno.ToString(); // 费用明细流水号，HIS系统中此费用明细的唯一号
                // The approval text is mapped to "0", "1" or "2". Any other text, including null,
                // leaves hosp_appr_flag at its default value.
                if (drug.hosp_appr_flag == "无需审批")
                {
                    feedetailItem.hosp_appr_flag = "0";
                }
                else if (drug.hosp_appr_flag == "审批通过")
                {
                    feedetailItem.hosp_appr_flag = "1";
                }
                else if (drug.hosp_appr_flag == "审批不通过")
                {
                    feedetailItem.hosp_appr_flag = "2";
                }
                feedetailList.Add(feedetailItem);
            }
            // The header total can only be set after the loop, because it depends on every line.
            mainData.medfee_sumamt = fee;
            // 构造最终载荷
            var payload = new DtoParamInput
            {
                druginfo = mainData,
                drugdetail = detail,
                feedetail = feedetailList,
            };

            // Sent as transaction "2101A". The reply is parsed by CalcSaleDrugAmountY as
            // DtoResult_2101.
            return si.Post(payload, "2101A", para.sign_no, para.insuplc_admdvs, ref para);
        }

        #endregion

        #region 门诊挂号、门特结算

        /// <summary>
        /// Settlement. The details are built exactly as in Post_2101, but disease and med_type are
        /// taken from para as pre-settlement left them, psn_name is added, and the card reader must
        /// initialise and verify the holder before anything is sent.
        /// </summary>
        protected override string Post_2102(ref SiInterfaceParameter para)
        {
            decimal fee = 0;
            string msg = "";
            // 先读卡（与甘肃保持一致：身份核验前先读卡）
            if (!si.InitCardBus(ref para, out msg))
            {
                // If the reader cannot be initialised, settlement stops with SbPay 0, before any
                // payload is built.
                para.Error = $"读卡器初始化异常，需要重新启动读卡程序！\r\n详细信息：{msg}";
                para.SbPay = 0;
                return "";
            }
            // 根据证件类型进行校验（社保卡/AI身份证 → 密码；外部慢病 → PIN；其他类型不校验）
            if (para.mdtrt_cert_type == "01")
            {
            }
            else if (para.mdtrt_cert_type == "02")
            {
                // Type "02" requires VerifyPass and type "03" requires VerifyPIN. Type "01" and
                // any other type go on without a reader check.
                if (!si.VerifyPass(ref para, out msg))
                {
                    para.Error = $"读卡器验证密码失败！\r\n读卡器返回信息：{msg}。";
                    para.SbPay = 0;
                    return "";
                }
            }
            else if (para.mdtrt_cert_type == "03")
            {
                if (!si.VerifyPIN(ref para, out msg))
                {
                    para.Error = $"读卡器验证密码失败！\r\n读卡器返回信息：{msg}。";
                    para.SbPay = 0;
                    return "";
                }
            }
            // Reuses the DzybCode card token stored by registration.
            ExpContent expContent = new ExpContent();
            expContent.card_token = para.DzybCode;
            // 构造最终载荷中的 druginfo 主体结构
            var mainData = new DtoParam_2102_Main_SiChuan
            {
                psn_no = para.PersonalCode,
                mdtrt_cert_type = para.mdtrt_cert_type,
                mdtrt_cert_no = para.mdtrt_cert_no,
                begntime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                insutype = para.insutype,
                dise_codg = para.dise_codg,
                dise_name = para.dise_name,
                acct_used_flag = "1", ///< 账户使用标志 
                med_type = para.med_type,
                psn_name = para.Name,
                expContent = expContent
            };
            //注意1：兼容四川要求：除了这两个诊种编码，不需要其他业务参数。
            var feedetail = new List<feedetail_SiChuan>();
            // 构造明细
            var detail = new List<DtoParam_2101_Detail>();
            // The numbering, prescription branches, price rules and approval mapping below match
            // Post_2101. A change to one usually has to be made in both for the pre-settlement and
            // settlement amounts to agree.
            int detailno = 0;
            foreach (var drug in para.saleList)
            {
                detailno++;
                var feedetailItem = new feedetail_SiChuan();
                var m = new DtoParam_2101_Detail();
                // 医保规则：其字段值一般为在医院 HIS 传给医保的 结算单据的id字段（如：HIS结算单据、结算编号、结算流水号等）后面拼7位随机数补足30位即可
                m.feedetl_sn = drug.Id.ToString().Substring(0, 30) ?? detailno.ToString();
                //处方流转交由SDK指定。
                if (!string.IsNullOrWhiteSpace(para.RxSpdInfo))
                {
                    var rxinfos = para.RxSpdInfo.Split('-');
                    var rxno = rxinfos[rxinfos.Length - 2];
                    var bizSn = rxinfos[rxinfos.Length - 1];
                    m.rxno = rxno;
                    m.rx_circ_flag = "1";
                    para.HiRxno = rxno;
                    para.RxChkBizSn = bizSn;
                }
                else if (para.rx_circ_flag == "1" && !string.IsNullOrWhiteSpace(para.HiRxno)) //有效的外配处方号
                {
                    m.rxno = para.HiRxno;
                    m.rx_circ_flag = "1";
                }
                else
                {
                    m.rxno = para.SaleNo; // 处方号，对于无纸化处方， 原处方处方编号或处方签名、调剂处方处方编号或处方签名、门 诊挂号的处方编号等 
                    m.rx_circ_flag = "0"; ///< 外配处方标志 (非外配处方) ; 1 外配处方
                }
                m.fee_ocur_time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"); /// <费用发生时间 

                m.med_list_codg = drug.ProjectCode;  // 项目编码 
                m.medins_list_codg = drug.GoodCode;  // 医疗机构目录编码 
                // Same split-sale pricing as pre-settlement, so the total here matches what 2101A
                // was quoted.
                if (drug.IsChaiLing)
                {
                    var baseinfo = _goodsBaseinfoDal.GetByGoodCode(drug.GoodCode);
                    var cnt = Convert.ToDecimal(drug.Quantity) / Convert.ToDecimal(drug.ChaiLingRate); //数量 
                    var pric = drug.SalePrice / cnt; //单价
                    m.cnt = Math.Round(cnt, 4); // 数量(有一定剂型的医疗服务项目，数量以实际销售金额处以单价计算，记录到4位小数) 
                    m.pric = Math.Round(baseinfo.SalePrice, 6); //单价
                    m.det_item_fee_sumamt = Math.Round(m.cnt * m.pric, 2); // 明细项目费用总额 
                }
                else
                {
                    m.cnt = (decimal)drug.Quantity; // 数量 
                    m.pric = Math.Round(drug.SalePrice, 6); //单价
                    m.det_item_fee_sumamt = Math.Round(m.cnt * m.pric, 2); // 明细项目费用总额 
                }
                m.sin_dos_dscr = ""; /// <使用剂量描述 
                m.used_frqu_dscr = ""; /// <使用频次描述 
                m.prd_days = 0; /// <周期天数 
                m.medc_way_dscr = ""; /// <用药途径描述
                m.bilg_dr_codg = "";
                m.bilg_dr_name = "";
                m.tcmdrug_used_way = "";
                // The running total again uses the rounded line totals, like pre-settlement.
                detail.Add(m);
                //计算总金额
                fee = fee + m.det_item_fee_sumamt;

                feedetailItem.feedetl_sn = drug.Id.ToString().Substring(0, 30) ?? detailno.ToString(); // 费用明细流水号，HIS系统中此费用明细的唯一号
                if (drug.hosp_appr_flag == "无需审批")
                {
                    feedetailItem.hosp_appr_flag = "0";
                }
                else if (drug.hosp_appr_flag == "审批通过")
                {
                    feedetailItem.hosp_appr_flag = "1";
                }
                else if (drug.hosp_appr_flag == "审批不通过")
                {
                    feedetailItem.hosp_appr_flag = "2";
                }
                feedetail.Add(feedetailItem);
            }
            // Assigned after the loop, once every line has been added.
            mainData.medfee_sumamt = fee;
            // 构造最终载荷
            var payload = new DtoParamInput
            {
                druginfo = mainData,
                drugdetail = detail,
                feedetail = feedetail,
            };

            // When IsUseSettleTimeLog is on, the start and end of the request are written through
            // the error log, so the request's duration can be measured.
            if (_systemContext.Settings.IsUseSettleTimeLog)
            {
                ErrorHandler.LogError("SiChuanSiService 2102A", $" 开始Post请求！", null, false);
            }

            // Sent as "2102A". The raw reply is returned unparsed, because CalcSaleDrugAmount
            // needs the raw text both for its envelope check and for the bill log.
            var rzt = si.Post(payload, "2102A", para.sign_no, para.insuplc_admdvs, ref para);

            if (_systemContext.Settings.IsUseSettleTimeLog)
            {
                ErrorHandler.LogError("SiChuanSiService 2102A", $" 结束Post请求！", null, false);
            }

            return rzt;
        }

        #endregion

        #region 门诊挂号撤销、门特结算撤销
        /// <summary>
        /// Reversal. It reads the card, re-sends 1101 to refresh the insured person's data, checks
        /// that reply, and then sends 2103. Every failure throws an exception whose message starts
        /// with the reversal-failed prefix, rather than returning an empty string.
        /// </summary>
        protected override string Post_2103(ref SiInterfaceParameter para)
        {
            //撤销前的读卡操作
            ReadYBCardResult output = null;
            string msg = "";
            var rzt = si.ReadYBCard(ref para, out output, out msg);
            if (!string.IsNullOrWhiteSpace(para.Error))
            {
                throw new Exception($"撤销医保订单失败！\r\n{para.Error}");
            }
            if (!rzt || output == null)
            {
                para.Error = $"读取参保人信息失败！\r\n{msg}";
                throw new Exception($"撤销医保订单失败！\r\n{para.Error}");
            }
            // The token from this fresh read replaces any earlier DzybCode and is sent as
            // card_token in both the 1101 and 2103 requests.
            para.DzybCode = output.ecToken ?? "";

            ExpContent expContent = new ExpContent();
            expContent.card_token = para.DzybCode;
            // 构造最终载荷中的 druginfo 主体结构
            var readData = new DtoParam_1101_SiChuan
            {
                mdtrt_cert_type = para.mdtrt_cert_type,
                mdtrt_cert_no = para.mdtrt_cert_no,
                psn_cert_type = para.psn_cert_type,
                certno = para.certno,
                card_sn = para.card_sn,
                psn_name = para.Name,
                expContent = expContent
            };
            // 构造最终载荷
            var readPayload = new DtoParamInput { data = readData };
            // The raw 1101 reply is kept in PsnInfo_Response. CalcSaleDrugAmountUnDo later stores
            // it in the reversal bill row.
            para.PsnInfo_Response = si.Post(readPayload, "1101", para.sign_no, para.insuplc_admdvs, ref para);
            if (!string.IsNullOrWhiteSpace(para.Error))
            {
                throw new Exception($"撤销医保订单失败！\r\n{para.Error}");
            }
            if (string.IsNullOrWhiteSpace(para.PsnInfo_Response))
            {
                para.Error = "医保接口返回信息异常！";
                throw new Exception($"撤销医保订单失败！\r\n{para.Error}");
            }
            // The parsed 1101 result is used only to check that the reply is valid. None of its
            // fields are copied.
            var result = GetOutput<DtoResult_1101>(para.PsnInfo_Response, ref para);
            if (result == null || !string.IsNullOrWhiteSpace(para.Error))
            {
                para.Error = $"解析医保读卡信息失败！\r\n详细信息：\r\n{para.PsnInfo_Response}";
                throw new Exception($"撤销医保订单失败！\r\n{para.Error}");
            }

            // setl_id and mdtrt_id come from para, so the caller must load SettlementNumber and
            // HospitalNumber from the original settlement.
            var mainData = new DtoParam_2103_SiChuan
            {
                setl_id = para.SettlementNumber,
                mdtrt_id = para.HospitalNumber,
                psn_no = para.PersonalCode,
                expContent = expContent
            };

            // 构造最终载荷
            var payload = new DtoParamInput { data = mainData };

            // The raw 2103 reply is returned for CalcSaleDrugAmountUnDo to parse.
            return si.Post(payload, "2103", para.sign_no, para.insuplc_admdvs, ref para);
        }
        #endregion

        #region 划价计算
        /// <summary>
        /// Pre-settlement quote. It checks the sale lines, optionally uploads prescription drugs,
        /// resolves a special-disease filing, then runs 2101A. It returns the amount billed to
        /// insurance, or 0 with para.Error set.
        /// </summary>
        public override decimal CalcSaleDrugAmountY(ref SiInterfaceParameter para)
        {
            #region 检测待结算数据完整性

            //检测项目编码是否存在
            if (para.IsVerifyProjectCode)
            {
                // The list check runs only when IsVerifyProjectCode is on. With it off, an empty
                // or null list goes straight on.
                if (para.saleList == null || para.saleList.Count == 0)
                {
                    para.Error = "无效的商品列表";
                    para.SbPay = 0;
                    return 0;
                }
                // Lines without a ProjectCode are listed as "GoodCode[GoodName]", separated by
                // commas. For example, two unmatched lines give "A1[X],B2[Y]" in the message.
                var drugInfo = para.saleList.FindAll(it => string.IsNullOrWhiteSpace(it.ProjectCode));
                if (drugInfo != null && drugInfo.Count > 0)
                {
                    string codes = "";
                    drugInfo.ForEach(it =>
                    {
                        codes = codes + it.GoodCode + "[" + it.GoodName + "],";
                    });
                    para.Error = $"药品 {codes.TrimEnd(',')}\r\n未完成医保匹配，或者未上传匹配信息,不能进行医保结算。";
                    para.SbPay = 0;
                    return 0;
                }
            }


            // RxSpdInfo is split here regardless of IsUseYbRx, so HiRxno and RxChkBizSn are set
            // before any upload or request uses them.
            if (!string.IsNullOrWhiteSpace(para.RxSpdInfo))
            {
                var rxinfos = para.RxSpdInfo.Split('-');
                var rxno = rxinfos[rxinfos.Length - 2];
                var bizSn = rxinfos[rxinfos.Length - 1];
                para.HiRxno = rxno;
                para.RxChkBizSn = bizSn;
            }
            if (_systemContext.Settings.IsUseYbRx && !string.IsNullOrWhiteSpace(para.RxSpdInfo))
            {
                // With prescription circulation on, RxSelDrugUpld runs before pre-settlement. Any
                // error it sets stops the quote.
                RxSelDrugUpld(ref para);
                if (!string.IsNullOrWhiteSpace(para.Error))
                {
                    para.SbPay = 0;
                    return 0;
                }
            }
            #endregion
            // Copied from settings so that CalcSaleDrugAmount later sees the same mixed-settlement
            // choice.
            para.IsUseMixedSettle = _systemContext.Settings.IsUseMixedSettle;
            // Stays null unless a special-disease filing is chosen, in which case Post_2101 takes
            // the non-special med_type path.
            DtoOutput_5301 feedetail = null;
            //读取特病备案记录
            if (para.IsMtmm)
            {
                ///如果选择自动对特慢病进行备案，并且获取到了备案数据，则进入常规业务流程
                if (para.IsUseFrmYBOP && !string.IsNullOrWhiteSpace(para.dise_codg) && !string.IsNullOrWhiteSpace(para.dise_name))
                {
                }
                else
                {
                    // Without a filing supplied from outside, the 5301 query lists the person's
                    // special-disease filings.
                    var outputQuery = Post_5301(ref para);
                    var rztQuery = GetOutput<DtoResult_5301>(outputQuery, ref para);
                    if (!string.IsNullOrWhiteSpace(para.Error))
                    {
                        para.SbPay = 0;
                        return 0;
                    }
                    if (rztQuery == null)
                    {
                        para.Error = "查询慢病特病失败，切换到现金支付！";
                        para.SbPay = 0;
                        return 0;
                    }
                    // An empty filing list ends the quote with a message naming the person's
                    // PersonalCode.
                    if (rztQuery.feedetail == null || rztQuery.feedetail.Count == 0)
                    {
                        para.Error = $"未查询到人员编号[{para.PersonalCode}]特慢病备案信息！切换到现金支付！";
                        para.SbPay = 0;
                        return 0;
                    }
                    // This is a two-pass flow. On the first call the filing list is returned in
                    // para.Output.feedetails together with an error asking for a choice. The
                    // caller sets para.feedetail and calls again to proceed.
                    if (para.feedetail == null)
                    {
                        para.Output.feedetails = rztQuery.feedetail;
                        para.Error = "请先在前端选择慢特病备案记录后重试。";
                        para.SbPay = 0;
                        return 0;
                    }

                    // The chosen filing is passed to Post_2101, so its disease code, name and
                    // med_type_mtmm are sent.
                    feedetail = para.feedetail;

                    if (feedetail == null)
                    {
                        para.Error = "查询慢病特病失败，切换到现金支付！";
                        para.SbPay = 0;
                        return 0;
                    }
                }
            }

            //门特备案使用外部传入的值
            if (para.IsUseFrmYBOP)
            {
                // When IsUseFrmYBOP is set, para.feedetail is used even if IsMtmm is false, and it
                // replaces whatever the branch above chose.
                feedetail = para.feedetail;
            }

            // The 2101A reply is parsed as DtoResult_2101. Any failure is reported through
            // para.Error.
            var output = Post_2101(ref para, feedetail);
            var rzt = GetOutput<DtoResult_2101>(output, ref para);
            if (!string.IsNullOrWhiteSpace(para.Error))
            {
                // On failure with prescription circulation, Error is cleared so RxSelDrugWrif runs
                // without a leftover error. The original error is then appended after anything
                // RxSelDrugWrif wrote.
                if (_systemContext.Settings.IsUseYbRx && !string.IsNullOrWhiteSpace(para.RxSpdInfo))
                {
                    var err = para.Error;
                    para.Error = "";
                    RxSelDrugWrif(ref para);
                    para.SbPay = 0;
                    para.Error += err;
                    return 0;
                }
                para.SbPay = 0;
                return 0;
            }
            if (rzt == null)
            {
                para.Error = "医保接口返回信息异常！";
                para.SbPay = 0;
                return 0;
            }
            // mdtrt_id, insutype and the whole setlinfo are kept so that settlement and the
            // FrmYbBilling side can use the quoted values.
            para.HospitalNumber = rzt.setlinfo.mdtrt_id.ToString(); //医疗机构发放的就诊ID
            para.insutype = rzt.setlinfo.insutype;
            para.setlinfo_2101 = rzt.setlinfo;
            // 分别解析相关金额
            decimal medfee_sumamt = Convert.ToDecimal(rzt.setlinfo.medfee_sumamt ?? "0");
            // Missing amounts count as 0.
            decimal sbPay = Convert.ToDecimal(rzt.setlinfo.acct_pay ?? "0");
            decimal perPay = Convert.ToDecimal(rzt.setlinfo.psn_cash_pay ?? "0");

            //先赋值一下，确保FrmYbBilling中进程处理四川自费部分的需求
            para.SbPay = medfee_sumamt;
            // These temporary values are replaced at the end unless the mixed-settlement check
            // returns first.
            para.PerPay = sbPay;
            para.Output.setlinfo_2101 = rzt.setlinfo;

            // 混合结算不启用，或病人挑选项目过多时出现问题，无法处理医保支付和现金支付金额。
            if (para.IsUseMixedSettle == false && perPay != 0)
            {
                // Without mixed settlement, any cash share at all makes the whole sale fall back
                // to cash, and SbPay is 0.
                para.Error = "医保支付包含须现金结算项目，当前系统版本不支持混合结算，切换到现金支付！";
                para.SbPay = 0;
                return 0;
            }

            // Returns the total minus the cash share. For example, a total of 100 with 30 cash
            // gives SbPay 70, PerPay 30 and a return value of 70.
            para.SbPay = medfee_sumamt - perPay; //需要自费金额以及基金支付金额
            para.PerPay = perPay;
            return medfee_sumamt - perPay;
        }

        #endregion

        #region 实际医保结算操作
        /// <summary>
        /// 参保人医药费用结算
        /// </summary>
        /// <param name="para">医保信息</param>
        /// <returns>医保返回报文</returns>
        public override decimal CalcSaleDrugAmount(ref SiInterfaceParameter para)
        {
            // PreCalcSaleDrugAmount runs before anything is sent. An error from it stops
            // settlement with SbPay 0.
            PreCalcSaleDrugAmount(ref para);

            if (!string.IsNullOrWhiteSpace(para.Error))
            {
                para.SbPay = 0;
                return 0;
            }

            //待结算信息发送医保
            var output = Post_2102(ref para);
            // The envelope is read separately so that a failing infcode marks the call log entry
            // for MSGID with state 2 before GetOutput runs.
            var rsp = Newtonsoft.Json.JsonConvert.DeserializeObject<DtoResult>(output);
            if (rsp != null && rsp.infcode != 0)
            {
                _callLogDal.UpdateState(para.MSGID, 2);
            }

            // Parsed as DtoResult_2102, with the usual GetOutput error handling.
            var rzt = GetOutput<DtoResult_2102>(output, ref para);

            if (!string.IsNullOrWhiteSpace(para.Error))
            {
                // Same recovery as pre-settlement: RxSelDrugWrif runs with Error cleared, then the
                // settlement error is appended back.
                if (_systemContext.Settings.IsUseYbRx && !string.IsNullOrWhiteSpace(para.RxSpdInfo))
                {
                    var err = para.Error;
                    para.Error = "";
                    RxSelDrugWrif(ref para);
                    para.SbPay = 0;
                    para.Error += err;
                    return 0;
                }
                para.SbPay = 0;
                return 0;
            }
            if (rzt == null)
            {
                para.Error = "医保接口返回信息异常！";
                para.SbPay = 0;
                return 0;
            }

            //为打印表单赋值
            para.PrintModel.BusiNumber = rzt.setlinfo.medins_setl_id;  //业务流水号  
            // Print fields come straight from the reply's setlinfo, and a missing balance falls
            // back to 0.
            para.PrintModel.Xm = rzt.setlinfo.psn_name;  //姓名 
            para.PrintModel.Xb = rzt.setlinfo.gend;  //性别 
            para.PrintModel.PersonalCode = rzt.setlinfo.psn_no;  //人员编号
            para.PrintModel.Zhye = Convert.ToDecimal((rzt.setlinfo.balc ?? "0").ToString());  //个人账户余额
            // Like balc, a missing acct_pay falls back to 0.
            para.PrintModel.Grzhzf = Convert.ToDecimal((rzt.setlinfo.acct_pay ?? "0").ToString());  //个人账户金额
            // SettlementNumber and HospitalNumber are what Post_2103 sends and what
            // CalcSaleDrugAmountUnDo uses to find this bill log row.
            para.SettlementNumber = rzt.setlinfo.setl_id.ToString();
            para.HospitalNumber = rzt.setlinfo.mdtrt_id.ToString(); //医疗机构发放的就诊ID
            para.insutype = rzt.setlinfo.insutype;
            para.PersonCategoryName = rzt.setlinfo.psn_cert_type;
            para.INumber = rzt.setlinfo.certno;
            para.mdtrt_cert_type = rzt.setlinfo.mdtrt_cert_type;
            para.PersonalCode = rzt.setlinfo.psn_no;

            para.ClrType = rzt.setlinfo.clr_type;
            // MSGID is replaced by medins_setl_id, and that is the key MarkHandled uses further
            // down.
            para.MSGID = rzt.setlinfo.medins_setl_id;
            para.SetlTime = rzt.setlinfo.setl_time;

            // 分别解析相关金额
            decimal medfee_sumamt = Convert.ToDecimal(rzt.setlinfo.medfee_sumamt ?? "0");
            decimal sbPay = Convert.ToDecimal(rzt.setlinfo.acct_pay ?? "0");
            decimal perPay = Convert.ToDecimal(rzt.setlinfo.psn_cash_pay ?? "0");

            //先赋值一下，确保FrmYbBilling中进程处理四川自费部分的需求
            para.SbPay = medfee_sumamt;
            // These temporary values are replaced once the mixed-settlement check passes.
            para.PerPay = sbPay;
            para.setlinfo = rzt.setlinfo;
            para.setldetail = rzt.setldetail;
            //结算详细信息
            var detlcutinfo = new List<print_detlcutinfo_2102>();
            // Each deduction row is copied into a print row. It is then enriched from the first
            // sale line whose Id text contains the row's feedetl_sn. If no line matches, the goods
            // fields stay unset.
            if (rzt.detlcutinfo != null && rzt.detlcutinfo.Count > 0)
            {
                foreach (var item in rzt.detlcutinfo)
                {
                    var info = ConvertTransformHelper.InputToOutput<detlcutinfo_2102, print_detlcutinfo_2102>(item);

                    var drug = para.saleList.Find(x => x.Id.ToString().Contains(item.feedetl_sn));
                    if (drug != null)
                    {
                        info.goodcode = drug.GoodCode;
                        info.goodname = drug.GoodName;
                        info.goodstyle = drug.Spec;
                        info.batchno = drug.BatchNo;
                        info.factory = drug.Factory;
                    }
                    detlcutinfo.Add(info);
                }
            }
            para.detlcutinfo = detlcutinfo;

            ///打印用药机构信息
            var print_entinfo = new print_entinfo();
            // The institution ID and name printed on the settlement slip come from settings.
            print_entinfo.MedicalInstitutionID = _systemContext.Settings.MedicalInstitutionID;
            print_entinfo.MedicalInstitutionName = _systemContext.Settings.CountryYbMedicalInstitutionName;
            para.print_entinfo = print_entinfo;

            //药品结算记录落地
            if (_systemContext.Settings.IsUseSettleTimeLog)
            {
                ErrorHandler.LogError("SiChuanSiService", $" 开始准备Insert qwx_trd_ybbilllog！", null, false);
            }

            // The settlement row has refd_setl_flag 0. Reconciliation turns 0 into trns_type "1"
            // and any other value into "-1".
            var ybBillLog = new YbBillLog();
            ybBillLog.SaleNo = para.SaleNo;
            ybBillLog.SettlementNumber = para.SettlementNumber;
            ybBillLog.Response = output;
            ybBillLog.PsnInfo_Response = para.PsnInfo_Response;
            ybBillLog.insuplc_admdvs = para.insuplc_admdvs ?? "";

            ybBillLog.setl_time = rzt.setlinfo.setl_time ?? "";
            ybBillLog.setl_id = rzt.setlinfo.setl_id;
            ybBillLog.mdtrt_id = rzt.setlinfo.mdtrt_id;
            ybBillLog.psn_no = rzt.setlinfo.psn_no;
            ybBillLog.medfee_sumamt = rzt.setlinfo.medfee_sumamt;
            ybBillLog.fund_pay_sumamt = rzt.setlinfo.fund_pay_sumamt;
            ybBillLog.acct_pay = rzt.setlinfo.acct_pay;
            ybBillLog.medins_setl_id = rzt.setlinfo.medins_setl_id;
            ybBillLog.cash_payamt = rzt.setlinfo.psn_cash_pay;
            ybBillLog.insutype = rzt.setlinfo.insutype;
            ybBillLog.clr_type = rzt.setlinfo.clr_type;
            ybBillLog.clr_optins = rzt.setlinfo.clr_optins;
            ybBillLog.refd_setl_flag = 0;
            ybBillLog.dise_codg = para.dise_codg ?? "";
            ybBillLog.dise_name = para.dise_name ?? "";
            ybBillLog.med_type = rzt.setlinfo.med_type ?? "";
            ybBillLog.psn_type = rzt.setlinfo.psn_type ?? "";
            ybBillLog.psn_name = rzt.setlinfo.psn_name ?? "";
            ybBillLog.cert_no = rzt.setlinfo.certno ?? "";
            ybBillLog.pool_prop_selfpay = rzt.setlinfo.pool_prop_selfpay ?? "";
            ybBillLog.cvlserv_pay = rzt.setlinfo.cvlserv_pay ?? "";
            ybBillLog.hifes_pay = rzt.setlinfo.hifes_pay ?? "";
            ybBillLog.hifmi_pay = rzt.setlinfo.hifmi_pay ?? "";
            ybBillLog.hifob_pay = rzt.setlinfo.hifob_pay ?? "";
            ybBillLog.maf_pay = rzt.setlinfo.maf_pay ?? "";
            ybBillLog.oth_pay = rzt.setlinfo.oth_pay ?? "";
            ybBillLog.psn_part_amt = rzt.setlinfo.psn_part_amt ?? "";
            ybBillLog.psn_cash_pay = rzt.setlinfo.psn_cash_pay ?? "";
            ybBillLog.acct_mulaid_pay = rzt.setlinfo.acct_mulaid_pay ?? "";
            ybBillLog.hifdm_pay = rzt.setlinfo.hifdm_pay ?? "";
            ybBillLog.balc = rzt.setlinfo.balc ?? "";
            ybBillLog.clr_way = rzt.setlinfo.clr_way ?? "";
            ybBillLog.mdtrt_cert_type = rzt.setlinfo.mdtrt_cert_type;
            ybBillLog.SecreKey = _systemContext.Settings.CountryYbAppSecret;
            ybBillLog.hifp_pay = rzt.setlinfo.hifp_pay ?? "";

            // prebalc records the account balance from before settlement, when insuinfo is
            // present.
            if (para.insuinfo != null) { ybBillLog.prebalc = para.insuinfo.balc.ToString(); }
            // Insurance has already settled at this point, so the row is written before any later
            // check can stop the method.
            _billLogDal.Insert(ybBillLog);

            if (_systemContext.Settings.IsUseSettleTimeLog)
            {
                ErrorHandler.LogError("SiChuanSiService", $" 结束Insert qwx_trd_ybbilllog！", null, false);
            }

            // The call log entry is marked handled only after the bill row is stored.
            _callLogDal.MarkHandled(para.MSGID);

            if (_systemContext.Settings.IsUseYbRx && para.HiRxno != "")
            {
                // Links the circulated prescription log to this sale number.
                _rxLogDal.UpdateSaleNo(para.HiRxno, para.SaleNo);
            }
            //保险成功给用户警告为自费
            // 启用混合结算时，进程对比 sbpay 金额大于 0 可继续执行
            // 不启用混合结算时，必须医保基金支付金额大于 0 才可进行，否则报错中断流程且结算金额为 0
            if (!para.IsUseMixedSettle && para.SbPay == 0)
            {
                // At this point SbPay still holds medfee_sumamt, so without mixed settlement a
                // zero total falls back to cash with a return value of 0.
                para.Error = "医保基金支付金额为0，切换到现金支付！";
                para.SbPay = 0;
                return 0;
            }
            else
            {
                // Same split as pre-settlement: insurance covers the total minus the cash share.
                // The slip is printed only on this path.
                para.SbPay = medfee_sumamt - perPay; //需要自费金额以及基金支付金额
                para.PerPay = perPay;
                Print(ref para);
                return medfee_sumamt - perPay; //需要自费金额以及基金支付金额
            }
        }

        /// <summary>
        /// 取消参保人医药费用结算
        /// </summary>
        /// <param name="para">医保信息</param>
        /// <returns>医保返回报文</returns>
        public override void CalcSaleDrugAmountUnDo(ref SiInterfaceParameter para)
        {
            //待结算信息发送医保
            var output = Post_2103(ref para);
            // The call log entry is marked handled when MSGID is present, before the reply is
            // checked.
            if (!string.IsNullOrWhiteSpace(para.MSGID))
            {
                _callLogDal.MarkHandled(para.MSGID);
            }
            // A failed or empty 2103 reply throws, and no reversal row is written.
            var rzt = GetOutput<DtoResult_2103>(output, ref para);
            if (!string.IsNullOrWhiteSpace(para.Error))
            {
                throw new Exception($"撤销医保订单失败！\r\n{para.Error}");
            }
            if (rzt == null)
            {
                para.Error = "医保接口返回信息异常！";
                throw new Exception($"撤销医保订单失败！\r\n{para.Error}");
            }
            //处理冲正日志的医保结算数据
            var log = _billLogDal.Get(para.SaleNo, para.SettlementNumber);

            // The reversal row has refd_setl_flag 1 and takes its amounts from the 2103 reply.
            var ybBillLog = new YbBillLog();
            ybBillLog.SaleNo = para.SaleNo;
            ybBillLog.SettlementNumber = para.SettlementNumber;
            ybBillLog.Response = output;
            ybBillLog.PsnInfo_Response = para.PsnInfo_Response;
            ybBillLog.insuplc_admdvs = para.insuplc_admdvs ?? "";

            ybBillLog.setl_time = rzt.setlinfo.setl_time ?? "";
            ybBillLog.setl_id = rzt.setlinfo.setl_id;
            ybBillLog.mdtrt_id = rzt.setlinfo.mdtrt_id;
            ybBillLog.psn_no = rzt.setlinfo.psn_no;
            ybBillLog.medfee_sumamt = rzt.setlinfo.medfee_sumamt;
            ybBillLog.fund_pay_sumamt = rzt.setlinfo.fund_pay_sumamt;
            ybBillLog.acct_pay = rzt.setlinfo.acct_pay;
            ybBillLog.medins_setl_id = rzt.setlinfo.medins_setl_id;
            ybBillLog.cash_payamt = rzt.setlinfo.psn_cash_pay;
            ybBillLog.insutype = rzt.setlinfo.insutype;
            ybBillLog.clr_type = rzt.setlinfo.clr_type;
            ybBillLog.clr_optins = rzt.setlinfo.clr_optins;
            ybBillLog.refd_setl_flag = 1;
            ybBillLog.dise_codg = para.dise_codg ?? "";
            ybBillLog.dise_name = para.dise_name ?? "";
            ybBillLog.med_type = rzt.setlinfo.med_type ?? "";

            if (log == null)
            { //如果根据购药单号和医保结算号匹配不到结算记录，则根据医保结算号和医保机构匹配
                // If no row matches both the sale number and the settlement number, the lookup
                // falls back to the settlement number and HospitalNumber.
                log = _billLogDal.GetBySetlid(para.SettlementNumber, para.HospitalNumber, 0);
            }
            // The person and type fields are taken from the original settlement row, so the values
            // set from the reply above are replaced. If no row is found, they become empty
            // strings.
            ybBillLog.insutype = log == null ? "" : log.insutype;
            ybBillLog.clr_type = log == null ? "" : log.clr_type;
            ybBillLog.psn_no = log == null ? "" : log.psn_no;
            ybBillLog.psn_type = log == null ? "" : log.psn_type;
            ybBillLog.psn_name = log == null ? "" : log.psn_name;
            ybBillLog.cert_no = log == null ? "" : log.cert_no;

            _billLogDal.Insert(ybBillLog);

            //打印退药函
            para.PrintSaleReturnInfo = rzt;
            // The reversal reply and the original row, which may be null, are handed to
            // PrintSaleReturn.
            para.PrintSaleReturnYbBillLog = log;
            PrintSaleReturn(ref para);
        }

        #endregion

        #region 对账操作
        //获取详细结算明细
        public override void GetDetailItem(ref SiInterfaceParameter para)
        {
            // Sets IsSign_9102 before the base detail query runs.
            para.IsSign_9102 = true;
            base.GetDetailItem(ref para);
        }
        /// <summary>
        /// Sends every local bill row to S3501 for reconciliation, then writes the per-row result
        /// back into para.YbBillLog. Errors go to para.Error.
        /// </summary>
        public virtual void GetDetailItemYD(ref SiInterfaceParameter para) //获取详细结算明细 
        {
            if (para.YbBillLog == null || para.YbBillLog.Count == 0)
            {
                para.Error = "无效的对账列表。";
                return;
            }
            var input = new List<DtoParamInput_3202_SichuanYD>();
            foreach (var bill in para.YbBillLog)
            {
                var _bill = new DtoParamInput_3202_SichuanYD();
                _bill.psn_no = bill.psn_no; //人员编号
                _bill.medfee_sumamt = bill.medfee_sumamt;
                // optins_pay_sumamt is fund plus account payment. For example, "50.5" and "20"
                // give "70.5". A null amount is read as 0.
                _bill.optins_pay_sumamt = (Convert.ToDecimal(bill.fund_pay_sumamt) + Convert.ToDecimal(bill.acct_pay)).ToString();
                // setl_time is re-formatted to yyyyMMddHHmmss, so it must be text that
                // Convert.ToDateTime can read.
                _bill.mdtrt_setl_time = Convert.ToDateTime(bill.setl_time).ToString("yyyyMMddHHmmss");
                //1 结算 ，-1 撤销
                _bill.trns_type = bill.refd_setl_flag == 0 ? "1" : "-1";

                _bill.mdtrt_id = bill.mdtrt_id; //医疗机构发放的就诊ID
                _bill.setl_id = bill.setl_id;
                _bill.msgid = bill.medins_setl_id;
                input.Add(_bill);
            }
            var dtoinput = new DtoParamInput_SichuanYd();
            dtoinput.data = input;
            dtoinput.tran_no = "S3501";
            dtoinput.tran_time = DateTime.Now.ToString("yyyyMMddHHmmss");
            // The reconciliation requests S3501, S3203 and S3204 are sent with an empty
            // insured-place code and their own tran_no and tran_time wrapper.
            var output = si.Post(dtoinput, "S3501", para.sign_no, "", ref para);

            var rzt = GetOutput<DtoResult_3202_SichuanYD>(output, ref para);
            if (!string.IsNullOrWhiteSpace(para.Error))
            {
                para.Error = $"获取详细对账单信息失败！\r\n详细信息：{para.Error}";
                return;
            }
            if (rzt == null)
            {
                para.Error = $"获取详细对账单信息失败！\r\n详细信息：{output}";
                return;
            }
            if (rzt.result == null || rzt.result.Count == 0)
            {
                para.Error = $"获取详细对账单信息失败！\r\n详细信息：{output}";
                return;
            }
            foreach (var result in rzt.result)
            {
                var psn_no = result.psn_no;
                var mdtrt_id = result.mdtrt_id;
                var setl_id = result.setl_id;
                var succ_flag = result.succ_flag;
                var prmmsg = result.prmmsg;
                // Reply rows are matched to local rows by setl_id. The first local row with that
                // id receives the result.
                var qrn_result = para.YbBillLog.FirstOrDefault(it => it.setl_id == setl_id);
                if (qrn_result != null)
                {
                    qrn_result.setl_id = setl_id;
                    qrn_result.mdtrt_id = mdtrt_id;
                    qrn_result.psn_no = psn_no;
                    qrn_result.stmt_rslt = succ_flag;
                    qrn_result.memo = prmmsg;
                    // succ_flag "0" marks the row as reconciled (YbProofState 1) both in the
                    // database and in memory.
                    if (succ_flag == "0")
                    {
                        _billLogDal.UpdateYbProofStateById(qrn_result.ID ?? "");
                        qrn_result.YbProofState = 1;
                    }
                }
                else
                {
                    // A reply row with no local match is added to the list with "-" amounts and
                    // YbProofState 9, so it still shows in the reconciliation view.
                    var _bill = new YbBillLog();
                    _bill.medfee_sumamt = "-";
                    _bill.fund_pay_sumamt = "-";
                    _bill.acct_pay = "-";
                    _bill.setl_id = setl_id;
                    _bill.mdtrt_id = mdtrt_id;
                    _bill.psn_no = psn_no;
                    _bill.stmt_rslt = succ_flag;
                    _bill.memo = prmmsg;
                    _bill.YbProofState = 9;
                    para.YbBillLog.Add(_bill);
                }
            }
        }
        /// <summary>
        /// Builds the S3203 totals from para.YbBillLog, which must not be null here. The count
        /// comes from recordCounts, not from the list size.
        /// </summary>
        protected override string Post_S3203(ref SiInterfaceParameter para)
        {
            var input = new DtoParam_S3203();
            input.clr_type = para.ClrType;
            input.mon_setl_cnt = para.recordCounts.ToString();
            // Missing amounts count as 0. For example, rows of 100 and 50 give 150.
            input.medfee_sumamt = para.YbBillLog.Sum(x => Convert.ToDecimal(x.medfee_sumamt ?? "0"));
            input.optins_pay_sumamt = para.YbBillLog.Sum(x => Convert.ToDecimal(x.acct_pay ?? "0")) + para.YbBillLog.Sum(x => Convert.ToDecimal(x.fund_pay_sumamt ?? "0"));

            // Only the dates of StartTime and EndTime are sent; the time of day is dropped.
            input.begndate = para.StartTime.ToString("yyyy-MM-dd");
            input.enddate = para.EndTime.ToString("yyyy-MM-dd");


            var dtoInput = new DtoParamInput_SichuanYd();
            dtoInput.data = input;
            dtoInput.tran_no = "S3203";
            dtoInput.tran_time = DateTime.Now.ToString("yyyyMMddHHmmss");
            var output = si.Post(dtoInput, "S3203", para.sign_no, "", ref para);

            return output;
        }
        /// <summary>
        /// Revokes the application using the event ID and year-month that LiquidationApplicationYD
        /// stored in para.
        /// </summary>
        protected override string Post_S3204(ref SiInterfaceParameter para)
        {
            var _bill = new DtoParam_S3204();
            _bill.mon_setl_eid = para.clr_appy_evt_id;
            _bill.data_ym = para.YearMonth;
            var dtoinput = new DtoParamInput_SichuanYd();
            dtoinput.data = _bill;
            dtoinput.tran_no = "S3204";
            dtoinput.tran_time = DateTime.Now.ToString("yyyyMMddHHmmss");
            var output = si.Post(dtoinput, "S3204", para.sign_no, "", ref para);

            return output;
        }

        /// <summary>
        /// Sends S3203 and then records a local application row. It returns para.Error on failure
        /// and an empty string on success.
        /// </summary>
        public override string LiquidationApplicationYD(ref SiInterfaceParameter para)
        {
            //对账申请步骤1：获取医保对账申请Id
            var outputApply = Post_S3203(ref para);
            var rztApply = GetOutput<DtoResult_S3203>(outputApply, ref para);

            if (!string.IsNullOrWhiteSpace(para.Error))
            {
                return para.Error;
            }
            if (rztApply == null)
            {
                para.Error = "清算申请返回信息异常！";
                return para.Error;
            }
            // A reply without a result leaves the event ID and year-month empty, and the local row
            // is still written with them.
            para.clr_appy_evt_id = rztApply.result == null ? "" : rztApply.result.mon_setl_eid;
            para.YearMonth = rztApply.result == null ? "" : rztApply.result.data_ym;

            //本地应用添加一条对账记录
            var apply = new YbLiquidationApply();
            apply.begndate = para.StartTime.ToString("yyyy-MM-dd");
            apply.enddate = para.EndTime.ToString("yyyy-MM-dd");
            apply.clr_type = para.ClrType;
            apply.clr_appy_evt_id = para.clr_appy_evt_id;
            apply.ID = Guid.NewGuid().ToString("N");
            apply.is_undo = false;
            apply.setlym = para.YearMonth;
            apply.applytime = System.DateTime.Now;
            apply.is_YD = true;
            // The local totals use the same sums as the request, plus separate fund, account and
            // cash totals. optins_pay_sumamt is fund plus account.
            if (para.YbBillLog != null)
            {
                apply.medfee_sumamt = para.YbBillLog.Sum(x => Convert.ToDecimal(x.medfee_sumamt ?? "0"));
                apply.med_sumfee = apply.medfee_sumamt;
                apply.fund_appy_sum = para.YbBillLog.Sum(x => Convert.ToDecimal(x.fund_pay_sumamt ?? "0"));
                apply.acct_pay = para.YbBillLog.Sum(x => Convert.ToDecimal(x.acct_pay ?? "0"));
                apply.cash_payamt = para.YbBillLog.Sum(x => Convert.ToDecimal(x.cash_payamt ?? "0"));
                apply.psntime = para.recordCounts;
                apply.optins_pay_sumamt = apply.fund_appy_sum + apply.acct_pay;
            }
            // para.Obj is set only if the insert succeeds. The undo path reuses it when it is
            // present.
            if (_liquidationDal.Insert(apply))
            {
                para.Obj = apply;
            }
            return "";
        }

        public override void LiquidationApplicationUndoYD(ref SiInterfaceParameter para)
        {
            var outputApply = Post_S3204(ref para);
            // The reply body is not kept. Parsing it only sets para.Error when the reply is a
            // failure.
            GetOutput(outputApply, ref para);

            if (!string.IsNullOrWhiteSpace(para.Error))
            {
                return;
            }

            //添加对账记录
            var apply = para.Obj == null ? new YbLiquidationApply() : (YbLiquidationApply)para.Obj;
            apply.clr_appy_evt_id = para.clr_appy_evt_id;
            apply.is_undo = true;
            apply.setlym = para.YearMonth;
            apply.is_YD = true;
            apply.ID = para.clr_appy_record_id;
            _liquidationDal.UpdateRevoke(apply);
        }
        #endregion

        #region NOTC线上免密 当前仅验证

        /// <summary>
        /// 电子凭证线上免密判断
        /// </summary>
        /// <param name="para"></param>
        public override string NotcTokenPwdCheckOnline(ref SiInterfaceParameter para)
        {
            // Error is cleared first because GetOutput returns default whenever Error is already
            // set, which would hide the S3401 result.
            para.Error = "";
            var output = Post_PwdCheckOnline(ref para);
            var rzt = GetOutput<DtoResult_S3401>(output, ref para);

            if (!string.IsNullOrWhiteSpace(para.Error))
            {

                return "";
            }
            if (rzt == null)
            {
                para.Error = "医保接口返回信息异常！";
                return "";
            }
            // Returns the reply's notc_flag, or an empty string with Error set.
            return rzt.notc_flag;
        }

        protected override string Post_PwdCheckOnline(ref SiInterfaceParameter para)
        {
            // The amount is SbPay plus PerPay, so this assumes a quote has already filled both.
            // For example, 70 + 30 sends 100.
            var input = new DtoParam_S3401
            {
                card_token = para.DzybCode,
                mdtrt_cert_no = para.mdtrt_cert_no,
                mdtrt_cert_type = para.mdtrt_cert_type,
                medfee_sumamt = para.SbPay + para.PerPay
            };

            // 构造最终载荷
            var payload = new DtoParamInput { data = input };

            return si.Post(payload, "S3401", para.sign_no, para.insuplc_admdvs, ref para);
        }

        /// <summary>
        /// 查询线上校验状态
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        public override string NotcPwdStasOnline(ref SiInterfaceParameter para)
        {
            // Error is not cleared here, so a message left in para makes this return an empty
            // string.
            var output = Post_PwdStasOnline(ref para);
            var rzt = GetOutput<DtoResult_S3402>(output, ref para);
            if (!string.IsNullOrWhiteSpace(para.Error))
            {
                return "";
            }
            if (rzt == null)
            {
                para.Error = "医保接口返回信息异常！";
                return "";
            }
            return rzt.check_stas;
        }

        protected override string Post_PwdStasOnline(ref SiInterfaceParameter para)
        {
            // Same fields as the S3401 check, so both describe the same token and amount.
            var input = new DtoParam_S3402
            {
                card_token = para.DzybCode,
                mdtrt_cert_no = para.mdtrt_cert_no,
                mdtrt_cert_type = para.mdtrt_cert_type,
                medfee_sumamt = para.SbPay + para.PerPay
            };

            // 构造最终载荷
            var payload = new DtoParamInput { data = input };
            return si.Post(payload, "S3402", para.sign_no, para.insuplc_admdvs, ref para);
        }

        /// <summary>
        /// NOTC扫码解析
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        public override bool NotcDecoding(ref SiInterfaceParameter para)
        {
            // Reads the electronic certificate without sending any request. It fills DzybCode,
            // Name and certno from the read and returns whether the read worked.
            ReadYBCardResult? output = null;
            string msg = "";
            var rzt = si.ReadYBCard(ref para, out output, out msg);
            if (!string.IsNullOrWhiteSpace(para.Error))
            {
                // 自定义逻辑：验证失败时返回错误响应
                return false;
            }
            if (!rzt || output == null)
            {
                para.Error = $"电子凭证扫码失败！\r\n{msg}";
                return false;
            }
            para.DzybCode = output.ecToken ?? "";
            para.Name = output.psn_name;
            para.certno = output.certno;
            // As in registration, only type "01" copies the certificate number into NotcToken.
            if (para.mdtrt_cert_type == "01")
            {
                para.NotcToken = para.mdtrt_cert_no;
            }

            return true;
        }
        #endregion
    }
}
