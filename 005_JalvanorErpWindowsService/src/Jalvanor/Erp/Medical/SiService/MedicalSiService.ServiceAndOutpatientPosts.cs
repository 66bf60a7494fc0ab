/*
 * Builds request payloads for numbered medical-insurance transactions and hands each one to
 * si.Post along with the transaction code and para.sign_no. Most calls also pass
 * para.insuplc_admdvs as the area code, but 1315, 1901 and 2001 pass an empty string. para is
 * passed by ref through every builder and into si.Post, so values written here or by the post stay
 * on the caller's parameter object. The catalogue and dictionary queries send mostly fixed or
 * empty filters plus paging fields from para. The fee-upload (2101) and card-read (2102) paths
 * turn para.saleList into priced detail lines, and 2102 first initialises the card reader and may
 * verify a password or PIN. Several methods only return an empty string and send nothing, and
 * every method is virtual so the class can be specialised per channel.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Medical.SiService.Shims;
using Jalvanor.Erp.Models.Common.Exceptions;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos.Base;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Jalvanor.Erp.Models.YiBao.SdkDto.Standard;
using Jalvanor.Erp.Models.YiBao.SdkDto.Yb1316;
using Jalvanor.Erp.Models.YiBao.SdkDto.Yb1317;
using Jalvanor.Erp.Models.YiBao.SdkDto.Yb1318;
using Jalvanor.Erp.Models.YiBao.SdkDto.Yb1319;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvanor.Erp.Medical.SiService;

public abstract partial class MedicalSiService<TChannel> : IMedicalSiService, ISiInterfaceUtility where TChannel : IMedicalSiChannel
{
    /// <summary>
    /// Sends only the catalogue version taken from para.version, and passes an empty string rather
    /// than para.insuplc_admdvs as the area argument.
    /// </summary>
    protected virtual string Post_1315(ref SiInterfaceParameter para)
    {
        var input = new DtoParam_130N() { ver = para.version };
        var param = new DtoParamInput() { data = input };

        return si.Post(param, "1315", para.sign_no, "", ref para);
    }
    protected virtual string Post_1316(ref SiInterfaceParameter para)
    {
        // Paged catalogue query: page_num, page_size and updt_time come from para, so the caller
        // decides which page to fetch and from which update time. vali_flag is fixed at "1", the
        // other filters go out as empty strings, and a null hilist_code is sent as "".
        var input = new DtoParam_1316()
        {
            begndate = "",
            hilist_code = para.hilist_code ?? "",
            insu_admdvs = "",
            list_type = "",
            medins_list_codg = "",
            page_num = para.page_num,
            page_size = para.page_size,
            query_date = "",
            updt_time = para.updt_time,
            vali_flag = "1"
        };
        var param = new DtoParamInput() { data = input };

        return si.Post(param, "1316", para.sign_no, para.insuplc_admdvs, ref para);
    }
    protected virtual string Post_1317(ref SiInterfaceParameter para)
    {
        // Same paging pattern as 1316. It also adds this institution's code from settings and the
        // local code and goods name from para, each null replaced by "".
        var input = new DtoParam_1317()
        {
            begndate = "",
            fixmedins_code = _systemContext.Settings.MedicalInstitutionID, // 医药机构编号
            insu_admdvs = "",
            list_type = "",
            med_list_codg = para.hilist_code ?? "",
            medins_list_codg = para.CodeStr ?? "",
            medins_list_name = para.GoodName ?? "",
            page_num = para.page_num,
            page_size = para.page_size,
            query_date = "",
            updt_time = para.updt_time,
            vali_flag = "1"
        };
        var param = new DtoParamInput() { data = input };

        return si.Post(param, "1317", para.sign_no, para.insuplc_admdvs, ref para);
    }
    protected virtual string Post_1318(ref SiInterfaceParameter para)
    {
        // Same paging pattern, with every limit-price filter sent empty so only hilist_code, the
        // paging fields and updt_time narrow the result.
        var param_1318 = new DtoParam_1318()
        {
            begndate = "",
            enddate = "",
            hilist_code = para.hilist_code ?? "",
            hilist_lmtpric_type = "",
            insu_admdvs = "",
            overlmt_dspo_way = "",
            page_num = para.page_num,
            page_size = para.page_size,
            poolarea_no = "",
            query_date = "",
            rid = "",
            tabname = "",
            updt_time = para.updt_time,
            vali_flag = "1"
        };
        var param = new DtoParamInput() { data = param_1318 };
        return si.Post(param, "1318", para.sign_no, para.insuplc_admdvs, ref para);
    }
    protected virtual string Post_1319(ref SiInterfaceParameter para)
    {
        // Same paging pattern for the self-pay ratio list, where the ratio type and person-type
        // filters are sent empty.
        var input = new DtoParam_1319()
        {
            begndate = "",
            enddate = "",
            hilist_code = para.hilist_code ?? "",
            insu_admdvs = "",
            page_num = para.page_num,
            page_size = para.page_size,
            poolarea_no = "",
            query_date = "",
            rid = "",
            selfpay_prop_psn_type = "",
            selfpay_prop_type = "",
            tabname = "",
            updt_time = para.updt_time,
            vali_flag = "1"
        };
        var param = new DtoParamInput() { data = input };

        return si.Post(param, "1319", para.sign_no, para.insuplc_admdvs, ref para);
    }

    #region ==公共信息类==
    /// <summary>
    /// 获取医保目录版本
    /// </summary>
    /// <param name="para"></param>
    /// <returns>医保目录版本</returns>
    protected virtual string Post_1901(ref SiInterfaceParameter para)
    {
        // Clears para.Error first so a message left on the shared para by an earlier call is not
        // mistaken for this call's outcome.
        para.Error = "";
        var input = new DtoParam_1901()
        {
            admdvs = _systemContext.Settings.CountryMdtrtareaAdmvs,
            date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
            parentValue = "",
            type = para.Type,
            valiFlag = "1"
        };
        var param = new DtoParamInput() { data = input };
        return si.Post(param, "1901", para.sign_no, "", ref para);
    }

    #endregion

    #region ==医保服务==
    protected virtual string Post_2001(ref SiInterfaceParameter para)
    {
        para.Error = "";
        // The begin and end times come from para.StartTime and para.EndTime at second precision,
        // while the disease, surgery and maternity filters are sent empty.
        var input = new DtoParam_2001
        {
            begntime = para.StartTime.ToString("yyyy-MM-dd HH:mm:ss"),
            birctrl_type = "",
            dise_code = "",
            dise_name = "",
            endtime = para.EndTime.ToString("yyyy-MM-dd HH:mm:ss"),
            fixmedins_code = _systemContext.Settings.MedicalInstitutionID,
            insutype = para.insutype,// 险种
            matn_type = "",
            med_type = para.med_type,
            oprn_oprt_code = "",
            oprn_oprt_name = "",
            psn_no = para.PersonalCode
        };
        var param = new DtoParamInput() { data = input };
        return si.Post(param, "2001", para.sign_no, "", ref para);
    }
    /// <summary>
    /// 医药费用上传
    /// </summary>
    /// <param name="para"></param>
    /// <param name="feedetail"> 这个字段通过 5301 接口查询YS开的单子得到，（专项病种的单子里有诊断信息，所以用来补充诊断信息）。</param>
    /// <returns></returns>
    protected virtual string Post_2101(ref SiInterfaceParameter para, DtoOutput_5301 feedetail = null)
    {
        // Accumulates the rounded line amounts below; it starts at zero, so an empty saleList
        // uploads a total of 0.
        decimal medfee_sumamt = default;
        // Resets the disease fields and med_type on para before any branch. A value left from an
        // earlier transaction therefore cannot leak into this upload, and because para is by ref
        // the caller sees the reset values.
        para.dise_codg = "";// 专项病种疾病编码
        para.dise_name = ""; // 专项病种疾病名称
        para.med_type = para.med_type_ydgy;// 普通药品,YD药品，GY药品
        // When a 5301 detail record is supplied, its disease code and name (null becoming "")
        // replace the blanks and med_type switches from med_type_ydgy to med_type_mtmm.
        if (feedetail != null)
        {
            para.dise_codg = feedetail.opsp_dise_code ?? "";
            para.dise_name = feedetail.opsp_dise_name ?? "";
            para.med_type = para.med_type_mtmm;// 门诊慢病门特
        }
        // begntime is the current local time. acct_used_flag is fixed at "1", and the disease
        // fields and med_type come from the values just set.
        var infomain = new DtoParam_2101_Main()
        {
            psn_no = para.PersonalCode,
            mdtrt_cert_type = para.mdtrt_cert_type,
            mdtrt_cert_no = para.mdtrt_cert_no,
            begntime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
            insutype = para.insutype,// 险种
            dise_codg = para.dise_codg,
            dise_name = para.dise_name,
            acct_used_flag = "1",
            med_type = para.med_type,
        };
        List<DtoParam_2101_Detail> DetailList = new List<DtoParam_2101_Detail>();
        int i = 0;
        foreach (var om in para.saleList)
        {
            i++;
            // Each sale line becomes one detail record, and feedetl_sn is taken from the first 30
            // characters of the line's Id string.
            var info = new DtoParam_2101_Detail()
            {
                feedetl_sn = om.Id.ToString().Substring(0, 30) ?? i.ToString(),
            };
            // The prescription number is chosen in order of priority. A non-blank RxSpdInfo wins,
            // then an existing HiRxno when rx_circ_flag is "1", and otherwise the sale number with
            // rx_circ_flag "0".
            if (!string.IsNullOrWhiteSpace(para.RxSpdInfo))
            {
                // Id-StockNo-Rxno-RxChkBizSn
                var codeSplit = para.RxSpdInfo.Split('-');
                // The last two dash-separated parts are taken counting from the end. For "A-B-C-D"
                // that gives HiRxno "C" and RxChkBizSn "D", and both are written back to para for
                // later steps.
                var HiRxno = codeSplit[codeSplit.Length - 2];
                var RxChkBizSn = codeSplit[codeSplit.Length - 1];
                info.rxno = HiRxno;
                info.rx_circ_flag = "1";

                para.HiRxno = HiRxno;
                para.RxChkBizSn = RxChkBizSn;
            }
            else if (para.rx_circ_flag == "1" && !string.IsNullOrWhiteSpace(para.HiRxno))
            {
                info.rxno = para.HiRxno;
                info.rx_circ_flag = "1";
            }
            else
            {
                // Without circulated-prescription data, the sale number stands in as rxno and the
                // line is flagged as not circulated.
                info.rxno = para.SaleNo;
                info.rx_circ_flag = "0";
            }
            // Each line gets its own timestamp at the time it is built, so lines in one upload can
            // differ by the loop's run time.
            info.fee_ocur_time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            info.med_list_codg = om.ProjectCode;
            info.medins_list_codg = om.GoodCode;

            // For a split sale the quantity is converted into whole packs and priced at the goods
            // record's SalePrice. For example, quantity 3 with ChaiLingRate 10 gives cnt 0.3, and
            // at a pack price of 25.5 the line amount is 7.65.
            if (om.IsChaiLing)
            {
                var goods = _goodsBaseinfoDal.GetByGoodCode(om.GoodCode);
                decimal temp = System.Convert.ToDecimal(om.Quantity) / System.Convert.ToDecimal(om.ChaiLingRate);
                info.cnt = Math.Round(temp, 4);
                info.pric = Math.Round(goods.SalePrice, 6);
                info.det_item_fee_sumamt = Math.Round(info.cnt * info.pric, 2);
            }
            else
            {
                // For a whole-unit sale the quantity and line price are used as they are. For
                // example, quantity 2 at 12.345678 gives 24.691356, which rounds to a line amount
                // of 24.69.
                info.cnt = om.Quantity;
                info.pric = Math.Round(om.SalePrice, 6);
                info.det_item_fee_sumamt = Math.Round(info.cnt * info.pric, 2);
            }

            // Dosage, frequency, days and route are always sent empty or zero for these lines.
            info.sin_dos_dscr = "";
            info.used_frqu_dscr = "";
            info.prd_days = 0M;
            info.medc_way_dscr = "";

            // The billing doctor is filled only when para.YsNo is non-empty; otherwise both doctor
            // fields go out as empty strings.
            if (!string.IsNullOrEmpty(para.YsNo))
            {
                info.bilg_dr_codg = para.YsNo;
                info.bilg_dr_name = para.YsName;
            }
            else
            {
                info.bilg_dr_codg = "";
                info.bilg_dr_name = "";
            }
            info.tcmdrug_used_way = "";
            DetailList.Add(info);
            // The header total is the sum of the already rounded line amounts, so it matches the
            // uploaded lines exactly instead of being rounded separately.
            medfee_sumamt += info.det_item_fee_sumamt;
        }
        infomain.medfee_sumamt = medfee_sumamt;
        // The header and lines travel in druginfo and drugdetail rather than in data, unlike the
        // single-record calls in this class.
        var param = new DtoParamInput()
        {
            druginfo = infomain,
            drugdetail = DetailList
        };
        return si.Post(param, "2101", para.sign_no, para.insuplc_admdvs, ref para);
    }

    /// <summary>
    /// 医保读卡
    /// </summary>
    /// <param name="para"></param>
    /// <returns></returns>
    protected virtual string Post_2102(ref SiInterfaceParameter para)
    {
        decimal medfee_sumamt = default;// 费用总额
        string strOutParam = "";
        // The card reader must initialise before anything else. On failure the method records the
        // reader's output in para.Error, sets SbPay to 0 and returns "" without posting.
        if (!si.InitCardBus(ref para, out strOutParam))
        {
            para.Error = $"读卡器初始化异常，需要重新启动读卡程序！\r\n详细信息：{strOutParam}";
            para.SbPay = 0;
            return "";
        }
        // Password checks run only when para.IsVerifyPassBeforeReadcard is false. Type "01" needs
        // none, "02" uses VerifyPass and "03" uses VerifyPIN, and any other type continues without
        // a check.
        if (para.IsVerifyPassBeforeReadcard == false)
        {
            if (para.mdtrt_cert_type == "01")// 身份证不验证密码
            {
            }
            else if (para.mdtrt_cert_type == "02")// 01：电子凭证；02：社会保障卡；03：银行电子社保卡；04：个人身份码；99：其他凭据
            {
                // A failed check ends the call the same way as a failed initialisation: para.Error
                // holds the reader output, SbPay is 0 and no request is sent.
                if (!si.VerifyPass(ref para, out strOutParam))
                {
                    para.Error = $"读卡器验证密码失败！\r\n读卡器返回信息：{strOutParam}。";
                    para.SbPay = 0;
                    return "";
                }
            }
            else if (para.mdtrt_cert_type == "03")
            {
                if (!si.VerifyPIN(ref para, out strOutParam))
                {
                    para.Error = $"读卡器验证密码失败！\r\n读卡器返回信息：{strOutParam}。";
                    para.SbPay = 0;
                    return "";
                }
            }
        }
        // Unlike 2101, the disease fields and med_type are taken as para already holds them rather
        // than being reset, and psn_name is added from para.Name.
        var infomain = new DtoParam_2102_Main()
        {
            psn_no = para.PersonalCode,
            mdtrt_cert_type = para.mdtrt_cert_type,
            mdtrt_cert_no = para.mdtrt_cert_no,
            begntime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
            insutype = para.insutype,// 险种
            dise_codg = para.dise_codg,
            dise_name = para.dise_name,
            acct_used_flag = "1",
            med_type = para.med_type,
            psn_name = para.Name
        };
        List<DtoParam_2101_Detail> DetailList = new List<DtoParam_2101_Detail>();
        int i = 0;
        // The detail lines are built exactly as in 2101: same rxno priority, RxSpdInfo write-back
        // to para, split-sale pricing and rounding.
        foreach (var om in para.saleList)
        {
            i++;
            var info = new DtoParam_2101_Detail()
            {
                feedetl_sn = om.Id.ToString().Substring(0, 30) ?? i.ToString(),
            };
            if (!string.IsNullOrWhiteSpace(para.RxSpdInfo))
            {
                // Id-StockNo-Rxno-RxChkBizSn
                var codeSplit = para.RxSpdInfo.Split('-');
                var HiRxno = codeSplit[codeSplit.Length - 2];
                var RxChkBizSn = codeSplit[codeSplit.Length - 1];
                info.rxno = HiRxno;
                info.rx_circ_flag = "1";

                para.HiRxno = HiRxno;
                para.RxChkBizSn = RxChkBizSn;
            }
            else if (para.rx_circ_flag == "1" && !string.IsNullOrWhiteSpace(para.HiRxno))
            {
                info.rxno = para.HiRxno;
                info.rx_circ_flag = "1";
            }
            else
            {
                info.rxno = para.SaleNo;
                info.rx_circ_flag = "0";
            }
            info.fee_ocur_time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            info.med_list_codg = om.ProjectCode;
            info.medins_list_codg = om.GoodCode;

            if (om.IsChaiLing)
            {
                var goods = _goodsBaseinfoDal.GetByGoodCode(om.GoodCode);
                decimal temp = System.Convert.ToDecimal(om.Quantity) / System.Convert.ToDecimal(om.ChaiLingRate);
                info.cnt = Math.Round(temp, 4);
                info.pric = Math.Round(goods.SalePrice, 6);
                info.det_item_fee_sumamt = Math.Round(info.cnt * info.pric, 2);
            }
            else
            {
                info.cnt = om.Quantity;
                info.pric = Math.Round(om.SalePrice, 6);
                info.det_item_fee_sumamt = Math.Round(info.cnt * info.pric, 2);
            }
            info.sin_dos_dscr = "";
            info.used_frqu_dscr = "";
            info.prd_days = 0M;
            info.medc_way_dscr = "";

            if (!string.IsNullOrEmpty(para.YsNo))
            {
                info.bilg_dr_codg = para.YsNo;
                info.bilg_dr_name = para.YsName;
            }
            else
            {
                info.bilg_dr_codg = "";
                info.bilg_dr_name = "";
            }
            info.tcmdrug_used_way = "";
            DetailList.Add(info);
            medfee_sumamt += info.det_item_fee_sumamt;
        }
        // The header total is again the sum of the rounded line amounts.
        infomain.medfee_sumamt = medfee_sumamt;
        var param = new DtoParamInput()
        {
            druginfo = infomain,
            drugdetail = DetailList
        };

        // When IsUseSettleTimeLog is on, entries are logged just before and just after the post,
        // so their timestamps bracket the time spent in si.Post.
        if (_systemContext.Settings.IsUseSettleTimeLog)
        {
            ErrorHandler.LogError($@"{nameof(MedicalSiService<TChannel>)} 2102", $@" 开始Post请求！", null, false);
        }

        var result = si.Post(param, "2102", para.sign_no, para.insuplc_admdvs, ref para);

        if (_systemContext.Settings.IsUseSettleTimeLog)
        {
            ErrorHandler.LogError($@"{nameof(MedicalSiService<TChannel>)} 2102", $@" 结束Post请求！", null, false);
        }
        return result;
    }

    /// <summary>
    /// 门诊预结算
    /// 取消预结算
    /// </summary>
    /// <param name="para"></param>
    /// <returns></returns>
    protected virtual string Post_2103(ref SiInterfaceParameter para)
    {
        // Identifies the settlement through three values from para: SettlementNumber as setl_id,
        // HospitalNumber as mdtrt_id and the personal code.
        var input = new DtoParam_2103()
        {
            setl_id = para.SettlementNumber,
            mdtrt_id = para.HospitalNumber,
            psn_no = para.PersonalCode
        };
        var param = new DtoParamInput() { data = input };
        return si.Post(param, "2103", para.sign_no, para.insuplc_admdvs, ref para);
    }

    /// <summary>
    /// 门诊费用明细查询
    /// </summary>
    /// <param name="para"></param>
    /// <returns></returns>
    protected virtual string Post_2201(ref SiInterfaceParameter para)
    {
        // Sends nothing and returns an empty string; because the method is virtual, a derived
        // channel can supply the real call.
        return "";
    }

    /// <summary>
    /// 交易明细撤销
    /// </summary>
    /// <param name="para"></param>
    /// <returns></returns>
    protected virtual string Post_2202(ref SiInterfaceParameter para)
    {
        return "";
    }

    /// <summary>
    /// 交易状态查询
    /// </summary>
    /// <param name="para"></param>
    /// <returns></returns>
    protected virtual string Post_2203(ref SiInterfaceParameter para)
    {
        return "";
    }

    /// <summary>
    /// 费用信息补传
    /// </summary>
    /// <param name="para"></param>
    /// <returns></returns>
    protected virtual string Post_2203A(ref SiInterfaceParameter para)
    {
        return "";
    }
    /// <summary>
    /// 取消结算
    /// </summary>
    /// <param name="para"></param>
    /// <returns></returns>
    protected virtual string Post_2204(ref SiInterfaceParameter para)
    {
        return "";
    }

    /// <summary>
    /// 门诊自费费用信息上传
    /// </summary>
    /// <param name="para"></param>
    /// <returns></returns>
    protected virtual string Post_2205(ref SiInterfaceParameter para)
    {
        return "";
    }
    /// <summary>
    /// 门诊挂号信息查询
    /// </summary>
    /// <param name="para"></param>
    /// <returns></returns>
    protected virtual string Post_2206(ref SiInterfaceParameter para)
    {
        return "";
    }
    /// <summary>
    /// 门诊挂号信息作废
    /// </summary>
    /// <param name="para"></param>
    /// <returns></returns>
    protected virtual string Post_2207(ref SiInterfaceParameter para)
    {
        return "";
    }
    /// <summary>
    /// 门诊挂号单费用结算信息查询
    /// </summary>
    /// <param name="para"></param>
    /// <returns></returns>
    protected virtual string Post_2208(ref SiInterfaceParameter para)
    {
        return "";
    }
    #endregion

    #region ==门诊业务==
    /// <summary>
    /// 门诊费用明细查询
    /// </summary>
    /// <param name="para"></param>
    /// <returns></returns>
    protected virtual string Post_2301(ref SiInterfaceParameter para)
    {
        // Like the other empty-bodied methods here, it returns "" without contacting si.
        return "";
    }
    /// <summary>
    /// 门诊慢特病待遇资格认证记录查询
    /// </summary>
    /// <param name="para"></param>
    /// <returns></returns>
    protected virtual string Post_2302(ref SiInterfaceParameter para)
    {
        return "";
    }
    /// <summary>
    /// 门诊慢特病待遇资格认证申报接口
    /// </summary>
    /// <param name="para"></param>
    /// <returns></returns>
    protected virtual string Post_2303(ref SiInterfaceParameter para)
    {
        return "";
    }
    /// <summary>
    /// 门诊慢特病待遇资格撤销接口
    /// </summary>
    /// <param name="para"></param>
    /// <returns></returns>
    protected virtual string Post_2304(ref SiInterfaceParameter para)
    {
        return "";
    }
    /// <summary>
    /// 门诊特定病种用药信息上传
    /// </summary>
    /// <param name="para"></param>
    /// <returns></returns>
    protected virtual string Post_2305(ref SiInterfaceParameter para)
    {
        return "";
    }
    #endregion

    #region ==门诊特定病种门诊待遇认定（日照）==
    /// <summary>
    /// 门诊特定病种基础数据同步
    /// </summary>
    /// <param name="para"></param>
    /// <returns></returns>
    protected virtual string Post_2401(ref SiInterfaceParameter para)
    {
        // Returns an empty string without posting.
        return "";
    }

    /// <summary>
    /// 门诊特殊病种就医办理
    /// </summary>
    /// <param name="para"></param>
    /// <returns></returns>
    protected virtual string Post_2402(ref SiInterfaceParameter para)
    {
        return "";
    }

    /// <summary>
    /// 门诊特殊病种办理结果查询
    /// </summary>
    /// <param name="para"></param>
    /// <returns></returns>
    protected virtual string Post_2403(ref SiInterfaceParameter para)
    {
        return "";
    }
    /// <summary>
    /// 门诊特殊病种待遇撤销
    /// </summary>
    /// <param name="para"></param>
    /// <returns></returns>
    protected virtual string Post_2404(ref SiInterfaceParameter para)
    {
        return "";
    }
    /// <summary>
    /// 门诊特殊病种费用信息补传
    /// </summary>
    /// <param name="para"></param>
    /// <returns></returns>
    protected virtual string Post_2405(ref SiInterfaceParameter para)
    {
        return "";
    }

    #endregion

    #region ==出院登记与病案==
    /// <summary>
    /// 出院登记预处理
    /// </summary>
    /// <param name="para"></param>
    /// <returns></returns>
    protected virtual string Post_2501(ref SiInterfaceParameter para)
    {
        // Returns an empty string without posting.
        return "";
    }

    /// <summary>
    /// 出院登记
    /// </summary>
    /// <param name="para"></param>
    /// <returns></returns>
    protected virtual string Post_2502(ref SiInterfaceParameter para)
    {
        return "";
    }

    /// <summary>
    /// 住院登记（日照新增）
    /// </summary>
    /// <param name="para"></param>
    /// <returns></returns>
    protected virtual string Post_2503(ref SiInterfaceParameter para, Yb1309Entity model, string hosp_ide_date, string begndate)
    {
        // The disease comes from the supplied Yb1309 record, the institution number and name from
        // settings, and the diagnosing doctor from para.YsNo and para.YsName. The two dates are
        // passed through exactly as the caller formatted them.
        var info = new DtoParam_2503()
        {
            psn_no = para.PersonalCode,
            insutype = para.insutype,
            opsp_dise_code = model.opsp_dise_code,
            opsp_dise_name = model.opsp_dise_name,
            insu_optins = para.insuplc_admdvs,
            ide_fixmedins_no = _systemContext.Settings.MedicalInstitutionID,
            ide_fixmedins_name = _systemContext.Settings.CountryYbMedicalInstitutionName,
            hosp_ide_date = hosp_ide_date,
            diag_dr_codg = para.YsNo,
            diag_dr_name = para.YsName,
            begndate = begndate,
            tel = "",
            addr = "",
            enddate = ""
        };
        // enddate is sent as an empty string, like the other optional fields, so no fixed end
        // date is attached to the registration.
        var input = new DtoParamInput() { data = info };
        return si.Post(input, "2503", para.sign_no, para.insuplc_admdvs, ref para);
    }

    /// <summary>
    /// 住院登记撤销（日照新增）
    /// </summary>
    /// <param name="para"></param>
    /// <returns></returns>
    protected virtual string Post_2504(ref SiInterfaceParameter para, string trt_dcla_detl_sn)
    {
        // Cancels one registration detail, identified by the serial number the caller passes in,
        // with a fixed memo text.
        var info = new DtoParam_2504()
        {
            psn_no = para.PersonalCode,
            memo = "撤销",
            trt_dcla_detl_sn = trt_dcla_detl_sn
        };
        var input = new DtoParamInput() { data = info };
        return si.Post(input, "2504", para.sign_no, para.insuplc_admdvs, ref para);
    }

    /// <summary>
    /// 出院病案信息核验
    /// </summary>
    /// <param name="para"></param>
    /// <returns></returns>
    protected virtual string Post_2505(ref SiInterfaceParameter para)
    {
        return "";
    }
    /// <summary>
    /// 出院病案信息上传
    /// </summary>
    /// <param name="para"></param>
    /// <returns></returns>
    protected virtual string Post_2506(ref SiInterfaceParameter para)
    {
        return "";
    }
    #endregion

    #region ==消息查询诊核验==
    /// <summary>
    /// 语音展示文字信息查询
    /// </summary>
    /// <param name="para"></param>
    /// <returns></returns>
    protected virtual string Post_2601(ref SiInterfaceParameter para)
    {
        // References an earlier exchange by sending para.infno and para.MSGID as the original
        // transaction code and message id.
        var input = new DtoParam_2601()
        {
            oinfno = para.infno,
            omsgid = para.MSGID,
            psn_no = para.PersonalCode
        };
        var param = new DtoParamInput() { data = input };
        return si.Post(param, "2601", para.sign_no, para.insuplc_admdvs, ref para);
    }
    #endregion

    #region ==医药服务==
    /// <summary>
    /// 制定清分文件
    /// </summary>
    /// <param name="para"></param>
    /// <returns></returns>
    protected virtual string Post_3201(ref SiInterfaceParameter para)
    {
        // Totals the bill log, turning any null amount string into "0" before Convert.ToDecimal.
        // An empty log gives a count of 0 and zero sums, and the statement dates keep only the day
        // part of StartTime and EndTime.
        var input = new DtoParam_3201()
        {
            clr_type = para.ClrType,
            fixmedins_setl_cnt = para.YbBillLog.Count,
            insutype = para.insutype,
            medfee_sumamt = para.YbBillLog.Sum(x => Convert.ToDecimal(x.medfee_sumamt ?? "0")),
            fund_pay_sumamt = para.YbBillLog.Sum(x => Convert.ToDecimal(x.fund_pay_sumamt ?? "0")),
            acct_pay = para.YbBillLog.Sum(x => Convert.ToDecimal(x.acct_pay ?? "0")),
            setl_optins = _systemContext.Settings.CountryMdtrtareaAdmvs,
            stmt_begndate = para.StartTime.ToString("yyyy-MM-dd"),
            stmt_enddate = para.EndTime.ToString("yyyy-MM-dd")
        };
        // When Iscydz_acct_mulaid_pay is set, each log's acct_mulaid_pay is added into acct_pay.
        // For example, acct_pay values "10" and "5" with acct_mulaid_pay "2" and null give 15 + 2
        // = 17.
        var fbzf = 0M;
        if (_systemContext.Settings.Iscydz_acct_mulaid_pay)
        {
            fbzf = para.YbBillLog.Sum(x => Convert.ToDecimal(x.acct_mulaid_pay ?? "0"));
        }
        input.acct_pay += fbzf;

        // The summary is written to para.Output.Message before the post, so it reflects the totals
        // that were sent even if the call then fails.
        para.Output.Message = "清算类别：" + input.clr_type + "\r\n" +
            "交易笔数：" + input.fixmedins_setl_cnt + "\r\n" +
            "险种：" + input.insutype + "\r\n" +
            "医疗费总额：" + input.medfee_sumamt + "\r\n" +
            "基金支付总额：" + input.fund_pay_sumamt + "\r\n" +
            "个人账户支付金额：" + input.acct_pay + "\r\n" +
            "清算机构编号：" + input.setl_optins + "\r\n" +
            "开始时间：" + input.stmt_begndate + "\r\n" +
            "结束时间：" + input.stmt_enddate + "\r\n";

        var param = new DtoParamInput() { data = input };
        // The request goes out with the same totals that were placed in the summary text.
        return si.Post(param, "3201", para.sign_no, para.insuplc_admdvs, ref para);
    }
    #endregion

}
