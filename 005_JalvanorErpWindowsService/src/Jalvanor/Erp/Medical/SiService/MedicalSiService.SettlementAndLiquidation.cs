/*
 * Runs the settlement side of a medical-insurance channel: it settles a sale and undoes it,
 * queries and downloads reconciliation data, and files or revokes clearing applications. Each
 * public method takes the shared SiInterfaceParameter by ref, sends one request through a Post_
 * method and parses the reply with GetOutput. Most methods report failure by filling para.Error;
 * the settlement undo throws instead. Results are kept through _billLogDal, _callLogDal and
 * _liquidationDal, and outputs such as settlement ids, print data or para.Obj are left on the same
 * parameter. Later steps read what earlier ones left there, such as the settlement and visit
 * numbers used by the undo and the bill logs merged during reconciliation.
 */
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Medical.SiService.Shims;
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Newtonsoft.Json;
using Jalvanor.Erp.Dals.Medical;

namespace Jalvanor.Erp.Medical.SiService
{
    public abstract partial class MedicalSiService<TChannel> : IMedicalSiService, ISiInterfaceUtility where TChannel : IMedicalSiChannel
    {
        /// <summary>
        /// Returns the fund-paid part of a sale after settling it, computed as the reply's total
        /// fee minus the personal cash share. It returns 0 with para.Error set when any step fails,
        /// or when the fee is zero and mixed settlement is off. On success it also fills print
        /// data, settlement ids and person details on para, writes one bill log row flagged as not
        /// refunded, and marks the call log handled before printing the receipt.
        /// </summary>
        public virtual decimal CalcSaleDrugAmount(ref SiInterfaceParameter para)
        {
            // This is rounded to two places with banker's rounding, the decimal default: a line of
            // 3 at 1.335 gives 4.005, which rounds to 4.00.
            var forceTotalAmt = Math.Round(para.saleList.Sum(it => it.SalePrice * it.Quantity), 2);
            // The overridable pre-check runs first, and any Error it leaves stops the sale before
            // the request is posted.
            PreCalcSaleDrugAmount(ref para);
            if (!String.IsNullOrWhiteSpace(para.Error))
            {
                para.SbPay = 0;
                return 0;
            }
            var res = Post_2102(ref para);

            // The raw reply is parsed a second time only to read infcode, so a failing code flags
            // the call log under the request's MSGID before GetOutput runs. A reply that parses to
            // null skips this.
            var res_dtoresult = JsonConvert.DeserializeObject<DtoResult>(res);
            if (res_dtoresult != null)
            {
                if (res_dtoresult.infcode != 0)//错误就把日志的处理标记为 2
                {
                    _callLogDal.UpdateState(para.MSGID, 2);
                }
            }

            var re = GetOutput<DtoResult_2102>(res, ref para);
            if (!String.IsNullOrWhiteSpace(para.Error))
            {
                // When prescription use is on and prescription data is present, the settlement
                // error is set aside so RxSelDrugWrif starts with an empty Error. The original
                // error is appended after any text that call adds.
                if (_systemContext.Settings.IsUseYbRx && !string.IsNullOrWhiteSpace(para.RxSpdInfo))
                {
                    var currentError = para.Error;
                    para.Error = "";
                    RxSelDrugWrif(ref para);
                    para.SbPay = 0;
                    para.Error += currentError;
                    return 0;
                }
                else
                {
                    para.SbPay = 0;
                    return 0;
                }
            }
            // GetOutput can return null without setting Error, so this is the second failure exit.
            // SbPay is cleared on every exit that returns 0.
            if (re == null)
            {
                para.Error = "医保接口返回信息异常！";
                para.SbPay = 0;
                return 0;
            }
            para.PrintModel.BusiNumber = re.setlinfo.medins_setl_id;         //业务单号
            para.PrintModel.Xm = re.setlinfo.psn_name;                       //姓名
            para.PrintModel.Xb = re.setlinfo.gend;                           //性别
            para.PrintModel.PersonalCode = re.setlinfo.psn_no;               //医保编号
            // A missing balance is read as zero. acct_pay on the next line is read the same way.
            para.PrintModel.Zhye = Convert.ToDecimal((re.setlinfo.balc ?? "0").ToString());                                   //账户余额
            para.PrintModel.Grzhzf = Convert.ToDecimal((re.setlinfo.acct_pay ?? "0").ToString());                   //账户支付

            para.SettlementNumber = re.setlinfo.setl_id.ToString();
            para.HospitalNumber = re.setlinfo.mdtrt_id.ToString();

            para.insutype = re.setlinfo.insutype;
            para.insutype = re.setlinfo.insutype;
            para.PersonCategoryName = re.setlinfo.psn_cert_type;
            para.INumber = re.setlinfo.certno;
            para.mdtrt_cert_type = re.setlinfo.mdtrt_cert_type;
            para.PersonalCode = re.setlinfo.psn_no;
            para.ClrType = re.setlinfo.clr_type;
            // MSGID is replaced by the institution settlement id, so the later MarkHandled call
            // targets that id rather than the request id used when flagging an error above.
            para.MSGID = re.setlinfo.medins_setl_id;
            para.SetlTime = re.setlinfo.setl_time;
            // Amounts arrive as strings. A null becomes 0, but a non-numeric string makes
            // Convert.ToDecimal throw.
            var xzfzf = Convert.ToDecimal(re.setlinfo.medfee_sumamt ?? "0");    //现在单边摘要需要减去现金支付
            var zhzf = Convert.ToDecimal(re.setlinfo.acct_pay ?? "0");             //账户支付
            var rwf = Convert.ToDecimal(re.setlinfo.psn_cash_pay ?? "0");           //员工与自费
            // SbPay and PerPay hold the total fee and the account pay only until the zero check
            // below. On success they are overwritten with the fund and cash split.
            para.SbPay = xzfzf;
            para.PerPay = zhzf;
            para.setlinfo = re.setlinfo;
            para.setldetail = re.setldetail;
            var l = new List<print_detlcutinfo_2102>();
            // One print row is built per returned detail item. A missing or empty list leaves
            // detlcutinfo as an empty list, not null.
            if (re.detlcutinfo != null && re.detlcutinfo.Count > 0)
            {
                foreach (var item in re.detlcutinfo)
                {
                    // Goods details are copied from the first sale line whose Id text contains
                    // feedetl_sn. With no match, the row keeps only the converted reply fields.
                    var print_detlcut = ConvertTransformHelper.InputToOutput<detlcutinfo_2102, print_detlcutinfo_2102>(item);
                    //再填写商品信息
                    var goods = para.saleList.Find(x => x.Id.ToString().Contains(item.feedetl_sn));
                    if (goods != null)
                    {
                        print_detlcut.goodcode = goods.GoodCode;
                        print_detlcut.goodname = goods.GoodName;
                        print_detlcut.goodstyle = goods.Spec;
                        print_detlcut.batchno = goods.BatchNo;
                        print_detlcut.factory = goods.Factory;
                        print_detlcut.aprvno = goods.Aprvno;
                        print_detlcut.factoryaddr = goods.FactoryAddress;
                        print_detlcut.usefuldate = goods.UsefulDateEx;
                    }
                    l.Add(print_detlcut);
                }
            }

            // The institution id and name on the receipt come from settings, not from the reply.
            para.detlcutinfo = l;
            var print_entinfo = new print_entinfo();
            print_entinfo.MedicalInstitutionID = _systemContext.Settings.MedicalInstitutionID;
            print_entinfo.MedicalInstitutionName = _systemContext.Settings.CountryYbMedicalInstitutionName;
            para.print_entinfo = print_entinfo;
            //把执行结果写入日志
            if (_systemContext.Settings.IsUseSettleTimeLog)
            {
                ErrorHandler.LogError("MedicalSiService", " 开始准备Insert qwx_trd_ybbilllog！", null, false);
            }
            // The row records the raw reply and the setlinfo amounts with refd_setl_flag 0. The
            // undo path writes a matching row flagged 1 and looks this one up by sale number and
            // settlement number.
            var ybBillLog = new YbBillLog()
            {
                SaleNo = para.SaleNo,
                SettlementNumber = para.SettlementNumber,
                Response = res,
                PsnInfo_Response = para.PsnInfo_Response,
                insuplc_admdvs = para.insuplc_admdvs ?? "",
                setl_time = re.setlinfo.setl_time ?? "",
                setl_id = re.setlinfo.setl_id,
                mdtrt_id = re.setlinfo.mdtrt_id,
                psn_no = re.setlinfo.psn_no,
                medfee_sumamt = re.setlinfo.medfee_sumamt,
                fund_pay_sumamt = re.setlinfo.fund_pay_sumamt,
                acct_pay = re.setlinfo.acct_pay,
                medins_setl_id = re.setlinfo.medins_setl_id,
                cash_payamt = re.setlinfo.psn_cash_pay,
                insutype = re.setlinfo.insutype,
                clr_type = re.setlinfo.clr_type,
                clr_optins = re.setlinfo.clr_optins,
                refd_setl_flag = 0,
                dise_codg = para.dise_codg ?? "",
                dise_name = para.dise_name ?? "",
                med_type = re.setlinfo.med_type ?? "",
                psn_type = re.setlinfo.psn_type ?? "",
                psn_name = re.setlinfo.psn_name ?? "",
                cert_no = re.setlinfo.certno ?? "",
                pool_prop_selfpay = re.setlinfo.pool_prop_selfpay ?? "",
                cvlserv_pay = re.setlinfo.cvlserv_pay ?? "",
                hifes_pay = re.setlinfo.hifes_pay ?? "",
                hifmi_pay = re.setlinfo.hifmi_pay ?? "",
                hifob_pay = re.setlinfo.hifob_pay ?? "",
                maf_pay = re.setlinfo.maf_pay ?? "",
                oth_pay = re.setlinfo.oth_pay ?? "",
                psn_part_amt = re.setlinfo.psn_part_amt ?? "",
                psn_cash_pay = re.setlinfo.psn_cash_pay ?? "",
                acct_mulaid_pay = re.setlinfo.acct_mulaid_pay ?? "",
                hifdm_pay = re.setlinfo.hifdm_pay ?? "",
                balc = re.setlinfo.balc ?? "",
                clr_way = re.setlinfo.clr_way ?? "",
                mdtrt_cert_type = re.setlinfo.mdtrt_cert_type,
                SecreKey = _systemContext.Settings.CountryYbAppSecret,
                hifp_pay = re.setlinfo.hifp_pay ?? ""
            };
            // prebalc holds the balance that was loaded before settlement, when person insurance
            // info is present; otherwise it stays unset.
            if (para.insuinfo != null)
            {
                ybBillLog.prebalc = para.insuinfo.balc.ToString();
            }
            _billLogDal.Insert(ybBillLog);
            if (_systemContext.Settings.IsUseSettleTimeLog)
            {
                ErrorHandler.LogError("StandarSiInterfaceUtility", " 结束Insert qwx_trd_ybbilllog！", null, false);
            }
            //把日志的处理标记为 1
            _callLogDal.MarkHandled(para.MSGID);

            // The prescription log is linked to this sale when prescription use is on and a
            // prescription number is set.
            if (_systemContext.Settings.IsUseYbRx && para.HiRxno != "")
            {
                _rxLogDal.UpdateSaleNo(para.HiRxno, para.SaleNo);
            }
            // This check runs after the bill log is written and the call log is marked handled. A
            // zero-fee settlement therefore still leaves those records while the caller receives 0
            // and an Error.
            if (!para.IsUseMixedSettle && para.SbPay == 0)
            {
                para.Error = "医保基金支付金额为0，切换到现金支付！";
                para.SbPay = 0;
                return 0;
            }
            // Example: medfee_sumamt 100.00 and psn_cash_pay 30.00 give SbPay 70.00 and PerPay
            // 30.00, and 70.00 is returned after the receipt is printed.
            para.SbPay = xzfzf - rwf;//医保卡结算，现在需要把员工自费单列
            para.PerPay = rwf;//医保卡结算，现在需要把员工自费单列
            //写入小票
            Print(ref para);
            return xzfzf - rwf;
        }

        /// <summary>
        /// This empty hook runs before the settlement request; an override can stop the sale by
        /// setting para.Error.
        /// </summary>
        public virtual void PreCalcSaleDrugAmount(ref SiInterfaceParameter para)
        {

        }
        /// <summary>
        /// Reverses a settlement: it posts the undo, writes a bill log row flagged as refunded with
        /// person fields taken from the original row, and prints the return receipt. Unlike
        /// settlement, it throws on failure.
        /// </summary>
        public virtual void CalcSaleDrugAmountUnDo(ref SiInterfaceParameter para)
        {
            var res = Post_2103(ref para);

            // The call log is marked handled before the reply is checked, so it stays marked even
            // when the undo fails below.
            if (!string.IsNullOrWhiteSpace(para.MSGID))
            {
                _callLogDal.MarkHandled(para.MSGID);
            }
            var re = GetOutput<DtoResult_2103>(res, ref para);
            if (!String.IsNullOrWhiteSpace(para.Error))
            {
                throw new Exception("撤销医保订单失败！\r\n" + para.Error);
            }
            if (re == null)
            {
                para.Error = "医保接口返回信息异常！";
                throw new Exception("撤销医保订单失败！\r\n" + para.Error);
            }

            // The original row is looked up by sale number and settlement number with refund flag
            // 0. When that finds nothing, the lookup is retried with the settlement and visit
            // numbers.
            var oldLog = _billLogDal.Get(para.SaleNo, para.SettlementNumber, 0);

            //日志新信息写入
            var ybBillLog = new YbBillLog();
            ybBillLog.SaleNo = para.SaleNo;
            ybBillLog.SettlementNumber = para.SettlementNumber;
            ybBillLog.Response = res;
            ybBillLog.PsnInfo_Response = para.PsnInfo_Response;
            ybBillLog.insuplc_admdvs = para.insuplc_admdvs ?? "";
            ybBillLog.setl_time = re.setlinfo.setl_time ?? "";
            ybBillLog.setl_id = re.setlinfo.setl_id;
            ybBillLog.mdtrt_id = re.setlinfo.mdtrt_id;
            ybBillLog.psn_no = re.setlinfo.psn_no;
            ybBillLog.medfee_sumamt = re.setlinfo.medfee_sumamt;
            ybBillLog.fund_pay_sumamt = re.setlinfo.fund_pay_sumamt;
            ybBillLog.acct_pay = re.setlinfo.acct_pay;
            ybBillLog.medins_setl_id = re.setlinfo.medins_setl_id;
            ybBillLog.cash_payamt = re.setlinfo.psn_cash_pay;
            ybBillLog.insutype = re.setlinfo.insutype;
            ybBillLog.clr_type = re.setlinfo.clr_type;
            ybBillLog.clr_optins = re.setlinfo.clr_optins;
            ybBillLog.refd_setl_flag = 1;
            ybBillLog.dise_codg = para.dise_codg ?? "";
            ybBillLog.dise_name = para.dise_name ?? "";
            ybBillLog.med_type = re.setlinfo.med_type ?? "";

            if (oldLog == null)
            {
                oldLog = _billLogDal.GetBySetlid(para.SettlementNumber, para.HospitalNumber, 0);
            }

            // These lines overwrite the insurance type, clearing type and person number copied
            // from the reply above with the original row's values, or with empty strings when no
            // original row exists. The original row also goes to the return receipt.
            ybBillLog.insutype = oldLog == null ? "" : oldLog.insutype;
            ybBillLog.clr_type = oldLog == null ? "" : oldLog.clr_type;
            ybBillLog.psn_no = oldLog == null ? "" : oldLog.psn_no;
            ybBillLog.psn_type = oldLog == null ? "" : oldLog.psn_type;
            ybBillLog.psn_name = oldLog == null ? "" : oldLog.psn_name;
            ybBillLog.cert_no = oldLog == null ? "" : oldLog.cert_no;
            _billLogDal.Insert(ybBillLog);

            para.PrintSaleReturnInfo = re;
            para.PrintSaleReturnYbBillLog = oldLog;

            //写入小票
            PrintSaleReturn(ref para);
        }

        /// <summary>
        /// Posts the reconciliation query, places a single statement in para.Obj for the caller and
        /// returns para.TotalAmt unchanged. Every failure, including an exception, yields 0 with
        /// Error set.
        /// </summary>
        public virtual decimal GetReconciliationPrice(ref SiInterfaceParameter para)
        {
            try
            {
                //调用对账明细
                var res = Post_3201(ref para);
                var ou = GetOutput<DtoResult_3201>(res, ref para);
                if (!String.IsNullOrWhiteSpace(para.Error))
                {
                    return 0;
                }
                if (ou == null)
                {
                    para.Error = "医保接口返回信息异常！\r\n" + res;
                    return 0;
                }

                // A missing statement becomes an empty one so its blanks can be filled from para.
                // A reply value is kept whenever it is not empty.
                var stmt = ou.stmtinfo ?? new stmtinfo();

                if (string.IsNullOrEmpty(stmt.clr_type))
                {
                    stmt.clr_type = para.ClrType;
                }

                if (string.IsNullOrEmpty(stmt.insutype))
                {
                    stmt.insutype = para.insutype;
                }


                // The statement dates always come from the requested range and replace anything
                // the reply held.
                stmt.stmt_begndate = para.StartTime.ToString("yyyy-MM-dd HH:mm:ss");
                stmt.stmt_enddate = para.EndTime.ToString("yyyy-MM-dd HH:mm:ss");
                para.Obj = new List<stmtinfo>() { stmt };
                return para.TotalAmt;
            }
            catch (Exception ex)
            {
                para.Error = "医保接口调用失败！\r\n" + ex.ToString();
                return 0;
            }
        }

        public virtual void GetMedicalInformation(ref SiInterfaceParameter para)
        {

        }
        /// <summary>
        /// 获取详细对账单信息
        /// </summary>
        /// <param name="para"></param>
        public virtual void GetDetailItem(ref SiInterfaceParameter para)
        {
            //调用对账下载
            var res3202 = Post_3202(ref para);
            // The detailed reconciliation is fetched in four steps: a query for the file
            // reference, a download of the file, unpacking of its text, and a merge of its lines
            // into para.YbBillLog. Each step stops with its own Error text on failure, so
            // para.YbBillLog is touched only after all earlier steps succeed.
            DtoResult_3202 t3202 = GetOutput<DtoResult_3202>(res3202, ref para);
            if (!String.IsNullOrWhiteSpace(para.Error))
            {
                para.Error = "获取详细对账单信息失败！\r\n详细信息：" + para.Error;
                return;
            }
            if (t3202 == null)
            {
                para.Error = "获取详细对账单信息失败！\r\n详细信息：" + res3202;
                return;
            }
            if (t3202.fileinfo == null)
            {
                para.Error = "获取详细对账单信息失败！\r\n详细信息：" + res3202;
                return;
            }
            // The download request names the file from the query reply and takes this
            // institution's id from settings.
            var rp = new DtoParam_9102();
            rp.file_qury_no = t3202.fileinfo.file_qury_no;
            rp.filename = t3202.fileinfo.filename;
            rp.fixmedins_code = _systemContext.Settings.MedicalInstitutionID;
            var input = new DtoParamInput();
            input.fsDownloadIn = rp;
            string responseStr = "";
            // A false result and a null response string both end the call with the same Error.
            var res = si.DownLoad(input, "9102", para.sign_no, "", ref para, out responseStr);
            if (!res)
            {
                para.Error = "下载明细对账单失败！";
                return;
            }
            if (responseStr == null)
            {
                para.Error = "下载明细对账单失败！";
                return;
            }
            var zipcontext = responseStr;
            string str = "";
            // GetAllTextFormZip can report failure through Error or through its return value. Both
            // are checked, Error first, so its text is kept.
            res = this.GetAllTextFormZip(ref para, zipcontext, out str);
            if (!string.IsNullOrWhiteSpace(para.Error))
            {
                return;
            }
            if (!res)
            {
                para.Error = "读取下载压缩文件失败！";
                return;
            }
            GetDetailList(ref para, str);
        }

        /// <summary>
        /// 清算申请
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        public virtual String LiquidationApplication(ref SiInterfaceParameter para)
        {
            // Posts the clearing application and stores a local record keyed by a new GUID with
            // the returned event id. It returns the Error text on failure and an empty string
            // otherwise, even when the local insert fails; in that case para.Obj is not set.
            var res = Post_3203(ref para);
            var ou = GetOutput<DtoResult_3203>(res, ref para);
            if (!String.IsNullOrWhiteSpace(para.Error))
            {
                return para.Error;
            }
            if (ou == null)
            {
                para.Error = "清算申请返回信息异常！";
                return para.Error;
            }
            para.clr_appy_evt_id = ou.result.clr_appy_evt_id;
            var model = new YbLiquidationApply();
            model.begndate = para.StartTime.ToString("yyyy-MM-dd");
            model.enddate = para.EndTime.ToString("yyyy-MM-dd");
            model.clr_type = para.ClrType;
            model.clr_way = para.ClrWay;
            model.clr_type_lv2 = para.ClrType_Lv2;
            model.clr_appy_evt_id = para.clr_appy_evt_id;
            model.ID = Guid.NewGuid().ToString("N");
            model.is_undo = false;
            // The settlement month is the year and month of StartTime, as six digits with no
            // separator.
            model.setlym = para.StartTime.ToString("yyyyMM");
            model.applytime = DateTime.Now;
            model.is_YD = false;
            if (para.YbBillLog != null)
            {
                // The totals come from the bill logs on para, with nulls counted as 0; for
                // example, logs of 100.50 and null give 100.50. Without bill logs, the amounts and
                // the person count stay unset.
                model.medfee_sumamt = para.YbBillLog.Sum(x => Convert.ToDecimal(x.medfee_sumamt ?? "0"));
                model.med_sumfee = model.medfee_sumamt;
                model.fund_appy_sum = para.YbBillLog.Sum(x => Convert.ToDecimal(x.fund_pay_sumamt ?? "0"));
                model.acct_pay = para.YbBillLog.Sum(x => Convert.ToDecimal(x.acct_pay ?? "0"));
                model.cash_payamt = para.YbBillLog.Sum(x => Convert.ToDecimal(x.cash_payamt ?? "0"));
                model.psntime = para.recordCounts;
            }
            if (_liquidationDal.Insert(model))
            {
                para.Obj = model;
            }
            return "";
        }

        /// <summary>
        /// 清算申请撤销
        /// </summary>
        /// <param name="para"></param>
        public virtual void LiquidationApplicationUndo(ref SiInterfaceParameter para)
        {
            // Posts the revocation and, only when no Error results, flags the local record found
            // by clr_appy_record_id as undone. The reply is read for errors only.
            var res = Post_3204(ref para);
            GetOutput(res, ref para);
            if (!String.IsNullOrWhiteSpace(para.Error))
            {
                return;
            }
            var model = new YbLiquidationApply();
            model.clr_appy_evt_id = para.clr_appy_evt_id;
            model.is_undo = true;
            model.ID = para.clr_appy_record_id;
            _liquidationDal.UpdateRevoke(model);
        }

        /// <summary>
        /// 省内门诊清算申请
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        public virtual String LiquidationApplicationYD(ref SiInterfaceParameter para)
        {
            var res = Post_S3203(ref para);
            var ou = GetOutput<DtoResult_S3203>(res, ref para);
            if (!String.IsNullOrWhiteSpace(para.Error))
            {
                return para.Error;
            }
            if (ou == null)
            {
                para.Error = "清算申请返回信息异常！";
                return para.Error;
            }
            // The event id and the settlement month both come from the reply and are empty when it
            // has no result object. The rest of the method matches LiquidationApplication,
            // including the empty return on an insert failure.
            para.clr_appy_evt_id = ou.result == null ? "" : ou.result.mon_setl_eid;
            para.YearMonth = ou.result == null ? "" : ou.result.data_ym;
            var model = new YbLiquidationApply();
            model.begndate = para.StartTime.ToString("yyyy-MM-dd");
            model.enddate = para.EndTime.ToString("yyyy-MM-dd");
            model.clr_type = para.ClrType;
            model.clr_appy_evt_id = para.clr_appy_evt_id;
            model.ID = Guid.NewGuid().ToString("N");
            model.is_undo = false;
            model.setlym = para.YearMonth;
            model.applytime = DateTime.Now;
            model.is_YD = true;
            if (para.YbBillLog != null)
            {
                model.medfee_sumamt = para.YbBillLog.Sum(x => Convert.ToDecimal(x.medfee_sumamt ?? "0"));
                model.med_sumfee = model.medfee_sumamt;
                model.fund_appy_sum = para.YbBillLog.Sum(x => Convert.ToDecimal(x.fund_pay_sumamt ?? "0"));
                model.acct_pay = para.YbBillLog.Sum(x => Convert.ToDecimal(x.acct_pay ?? "0"));
                model.cash_payamt = para.YbBillLog.Sum(x => Convert.ToDecimal(x.cash_payamt ?? "0"));
                model.psntime = para.recordCounts;
                // The combined pay is fund plus account: a fund of 80.00 and an account of 20.00
                // give 100.00.
                model.optins_pay_sumamt = model.fund_appy_sum + model.acct_pay;
            }
            if (_liquidationDal.Insert(model))
            {
                para.Obj = model;
            }
            return "";
        }
        /// <summary>
        /// 省内门诊清算申请撤销
        /// </summary>
        /// <param name="para"></param>
        public virtual void LiquidationApplicationUndoYD(ref SiInterfaceParameter para)
        {
            // Works like LiquidationApplicationUndo but also passes para.YearMonth, where
            // LiquidationApplicationYD stores the month from its reply, to the revoke update.
            var res = Post_S3204(ref para);
            GetOutput(res, ref para);
            if (!String.IsNullOrWhiteSpace(para.Error))
            {
                return;
            }
            var model = new YbLiquidationApply();
            model.clr_appy_evt_id = para.clr_appy_evt_id;
            model.is_undo = true;
            model.setlym = para.YearMonth;
            model.ID = para.clr_appy_record_id;
            _liquidationDal.UpdateRevoke(model);
        }

        /// <summary>
        /// Merges the downloaded tab-separated lines into para.YbBillLog, which must already hold
        /// the locally logged bills. It also resets para.listObject to an empty list.
        /// </summary>
        protected virtual void GetDetailList(ref SiInterfaceParameter para, string zipcontent)
        {
            // Splitting on each character separately turns every CRLF into a blank entry, which
            // the empty-line check skips.
            var list = zipcontent.Split(new char[] { '\r', '\n' });
            var retList = new List<DtoOuuput_3202>();
            para.listObject = new List<object>();

            foreach (var it in list)
            {
                if (string.IsNullOrWhiteSpace(it.Trim()))
                {
                    continue; //过滤掉空行
                }
                var details = it.Split('\t');
                // A line with fewer than seven fields stops the merge and puts the whole content
                // in Error. Lines before it stay applied, including their database updates.
                if (details.Length < 7)
                {
                    para.Error = "下载的数据格式错误！\r\n" + zipcontent;
                    return;
                }
                // The fields are, in order: person number, visit id, settlement id, institution
                // settlement id, result, refund flag and memo. Fields past the seventh are
                // ignored.
                var psn_no = details[0];
                var mdtrt_id = details[1];
                var setl_id = details[2];
                var medins_setl_id = details[3];
                var stmt_rslt = details[4];
                var refd_setl_flag = details[5];
                var memo = details[6];

                // The first log with the same settlement id is taken as the match.
                var found = para.YbBillLog.FirstOrDefault(it => it.setl_id == setl_id);
                if (found != null)
                {
                    found.setl_id = setl_id;
                    found.mdtrt_id = mdtrt_id;
                    // A non-numeric refund flag is stored as 0.
                    found.refd_setl_flag = int.TryParse(refd_setl_flag, out var outnumber) == true ? outnumber : 0;
                    found.psn_no = psn_no;
                    found.medins_setl_id = medins_setl_id;
                    // A log already in state 1 keeps result 0 whatever this line reports. The
                    // state is read before the update below, so the first result of 0 is stored as
                    // it arrives.
                    if (found.YbProofState == 1)//核销状态时，金额不能为-
                    {
                        found.stmt_rslt = "0";
                    }
                    else
                    {
                        found.stmt_rslt = stmt_rslt;
                    }
                    found.memo = memo;

                    // A result of 0 marks the log in the database by ID, or by an empty string
                    // when ID is null, and sets it to state 1 in memory.
                    if (stmt_rslt == "0")
                    {
                        _billLogDal.UpdateYbProofStateById(found.ID ?? "");
                        found.YbProofState = 1;
                    }
                }
                else
                {


                    //创建一个0的账单
                    var ybbilllog = new YbBillLog
                    {
                        medfee_sumamt = "-",
                        fund_pay_sumamt = "-",
                        acct_pay = "-",
                        setl_id = setl_id,
                        mdtrt_id = mdtrt_id,
                        refd_setl_flag = int.TryParse(refd_setl_flag, out var outnumber1) == true ? outnumber1 : 0,
                        psn_no = psn_no,
                        medins_setl_id = medins_setl_id,
                        stmt_rslt = stmt_rslt,
                        memo = memo,
                        YbProofState = 9,
                    };

                    // A line with no local match is added as a state 9 entry with '-' amounts, so
                    // settlements known only to the remote side still appear in the list.
                    para.YbBillLog.Add(ybbilllog);
                }
            }
        }
    }
}
