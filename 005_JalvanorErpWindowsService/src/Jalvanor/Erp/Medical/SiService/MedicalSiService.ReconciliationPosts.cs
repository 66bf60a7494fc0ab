/*
 * Builds reconciliation, catalog-registration, download and query requests for the medical
 * insurance channel from the shared SiInterfaceParameter, and sends them through si.Post,
 * si.UpLoad or si.DownLoad under a fixed transaction code. Each method receives the parameter by
 * ref, so an error written to para.Error by a helper or by the channel call reaches the caller;
 * most failures set para.Error and return an empty string. The 3202 path has an order: flag
 * refunded settlements, write a tab-separated detail file, zip it, upload it via 9101, then send
 * the totals request with the file query number from that upload.
 */
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Medical.SiService.Shims;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Jalvanor.Erp.Models.YiBao.SdkDto.Yb5205;
using Microsoft.AspNetCore.Http;

namespace Jalvanor.Erp.Medical.SiService
{
    public abstract partial class MedicalSiService<TChannel> : IMedicalSiService, ISiInterfaceUtility
        where TChannel : IMedicalSiChannel
    {
        /// <summary>
        /// The detail file is written under a relative "YBUpload" folder, so its location depends
        /// on the process working directory; the folder is created when it does not exist.
        /// </summary>
        protected virtual string Post_3202(ref SiInterfaceParameter para)
        {
            DtoParam_9101 upLoadBase = new DtoParam_9101();
            string directoryPath = "YBUpload";
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            // Must run before the lines are built, because it updates refd_setl_flag on the
            // YbBillLog rows in place and that flag is the last column of each line.
            SetRefdSetlFlag(ref para);

            //生成对账文件
            string fileName = _systemContext.Settings.MedicalInstitutionID + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt";
            string filePath = Path.Combine(directoryPath, fileName);
            List<string> list = new List<string>();

            // Each row becomes one line of seven tab-separated fields; an empty YbBillLog still
            // produces an empty file, which is zipped and uploaded.
            foreach (var item in para.YbBillLog)
            {
                decimal acct_mulaid_pay = 0;
                if (_systemContext.Settings.Iscydz_acct_mulaid_pay)
                {
                    acct_mulaid_pay = Convert.ToDecimal(item.acct_mulaid_pay ?? "0");//#1330
                }
                // With the setting on, acct_pay "10.5" and acct_mulaid_pay "2" give 12.5; with it
                // off the column is 10.5. Null fields count as 0, while a non-numeric string makes
                // Convert.ToDecimal throw out of this method.
                decimal acct_pay = Convert.ToDecimal(item.acct_pay ?? "0") + acct_mulaid_pay;

                // medfee_sumamt and fund_pay_sumamt are written as their stored strings, while the
                // account column is the recomputed decimal.
                string line = item.setl_id + "\t"
                    + item.mdtrt_id + "\t"
                    + item.psn_no + "\t"
                    + item.medfee_sumamt + "\t"
                    + item.fund_pay_sumamt + "\t"
                    + acct_pay + "\t"
                    + item.refd_setl_flag;
                list.Add(line);
            }
            File.WriteAllLines(filePath, list);

            string message = "";
            string zipfile = filePath + ".zip";
            // The zip helper's message is checked before its return value, so a reported message
            // becomes para.Error even when result is true; only a silent false gets the generic
            // text.
            bool result = FileZIP.ZipFile(filePath, zipfile, out message);
            if (!string.IsNullOrWhiteSpace(message))
            {
                para.Error = message;
                return "";
            }

            if (!result)
            {
                para.Error = "压缩上传对账明细失败！";
                return "";
            }

            // The upload body is the zip's bytes as an sbyte array, not a path.
            var val = GetZipBytes(ref para, zipfile);//压缩文件转成sbyte

            upLoadBase.@in = val;
            // Strips the folder name and any slashes so only the bare zip name is sent; with
            // filePath "YBUpload/abc.txt" this yields "abc.txt.zip".
            upLoadBase.filename = zipfile.Replace(directoryPath, "").Replace("\\", "").Replace("/", "");
            upLoadBase.fixmedins_code = _systemContext.Settings.MedicalInstitutionID;

            DtoParamInput paramInput = new();
            paramInput.fsUploadIn = upLoadBase;

            DtoResult_9101? dtoResult_9101 = new DtoResult_9101();
            // UpLoad reports in three ways, checked in this order: an error text written into
            // para, a false return, and a null out result. The instance created just above is
            // replaced by the out value.
            bool up_res = si.UpLoad(paramInput, "9101", para.sign_no, para.insuplc_admdvs, ref para, out dtoResult_9101);
            if (!string.IsNullOrWhiteSpace(para.Error))
            {
                return "";
            }
            if (up_res == false)
            {
                para.Error = "上传交易记录失败";
                return "";
            }
            if (dtoResult_9101 == null)
            {
                para.Error = "未能获取上传交易记录返回信息";
                return "";
            }
            string file_qury_no = "";

            // The query number from the 9101 response is what ties the uploaded detail file to the
            // 3202 request below.
            file_qury_no = dtoResult_9101.file_qury_no;


            #region 获取所有明细数据


            //获取所有的结算明细数据进行转换

            //将所有数据添加到DtoParam_3202对账对象

            var modle = new DtoParam_3202();
            modle.setl_optins = para.SBJBJG;
            modle.file_qury_no = file_qury_no;//第一次上传文件获取的查询标识
            modle.stmt_begndate = para.StartTime.ToString("yyyy-MM-dd");
            modle.stmt_enddate = para.EndTime.ToString("yyyy-MM-dd");
            // Totals run over every row, refunds included; if a refund row stores "-100" against
            // an original "100", the pair contributes 0.
            modle.medfee_sumamt = para.YbBillLog.Sum(x => Convert.ToDecimal(x.medfee_sumamt ?? "0"));
            modle.fund_pay_sumamt = para.YbBillLog.Sum(x => Convert.ToDecimal(x.fund_pay_sumamt ?? "0"));
            modle.cash_payamt = para.YbBillLog.Sum(x => Convert.ToDecimal(x.cash_payamt ?? "0"));
            // The count is every row in YbBillLog, so an original settlement and its refund count
            // as two.
            modle.fixmedins_setl_cnt = para.YbBillLog.Count;
            modle.clr_type = para.ClrType;//1-医疗待遇清算 2-生育待遇清算

            #endregion

            DtoParamInput dtoParam = new();
            dtoParam.data = modle;
            // 3202 passes an empty area code, whereas the 9101 upload above passed insuplc_admdvs.
            return this.si.Post(dtoParam, "3202", para.sign_no, "", ref para);


        }

        /// <summary>
        /// Sends the aggregate totals for the period; the settlement month is taken from StartTime
        /// alone.
        /// </summary>
        protected virtual string Post_3203(ref SiInterfaceParameter para)
        {
            var modle = new DtoParam_3203();
            modle.clr_type = para.ClrType;
            modle.clr_way = para.ClrWay;
            modle.setlym = para.StartTime.ToString("yyyyMM");
            // The person-time count comes from para.recordCounts, not from the number of rows in
            // YbBillLog.
            modle.psntime = para.recordCounts;
            modle.medfee_sumamt = para.YbBillLog.Sum(x => Convert.ToDecimal(x.medfee_sumamt ?? "0"));
            // Total fee and medical fee total are sent as the same value.
            modle.med_sumfee = modle.medfee_sumamt;
            modle.fund_appy_sum = para.YbBillLog.Sum(x => Convert.ToDecimal(x.fund_pay_sumamt ?? "0"));
            // Unlike the 3202 file, this account total never adds acct_mulaid_pay, whatever the
            // setting.
            modle.acct_pay = para.YbBillLog.Sum(x => Convert.ToDecimal(x.acct_pay ?? "0"));
            modle.cash_payamt = para.YbBillLog.Sum(x => Convert.ToDecimal(x.cash_payamt ?? "0"));
            modle.begndate = para.StartTime.ToString("yyyy-MM-dd");
            modle.enddate = para.EndTime.ToString("yyyy-MM-dd");
            DtoParamInput dtoParam = new();
            dtoParam.data = modle;
            return this.si.Post(dtoParam, "3203", para.sign_no, "", ref para);
        }

        /// <summary>
        /// Needs only the event ID returned by an earlier application call; no totals are sent.
        /// </summary>
        protected virtual string Post_3204(ref SiInterfaceParameter para)
        {
            var modle = new DtoParam_3204();
            modle.clr_appy_evt_id = para.clr_appy_evt_id;//经办机构对账申请事件ID

            DtoParamInput dtoParam = new();
            dtoParam.data = modle;
            return this.si.Post(dtoParam, "3204", para.sign_no, "", ref para);
        }

        /// <summary>
        /// Monthly variant of the totals request; the count is sent as a string.
        /// </summary>
        protected virtual string Post_S3203(ref SiInterfaceParameter para)
        {
            var modle = new DtoParam_S3203();
            modle.clr_type = para.ClrType;
            modle.mon_setl_cnt = para.recordCounts.ToString();
            modle.medfee_sumamt = para.YbBillLog.Sum(x => Convert.ToDecimal(x.medfee_sumamt ?? "0"));
            // Paying-institution total is account plus fund payments, e.g. acct_pay sums of 30 and
            // fund_pay_sumamt sums of 70 give 100.
            modle.optins_pay_sumamt = para.YbBillLog.Sum(x => Convert.ToDecimal(x.acct_pay ?? "0")) + para.YbBillLog.Sum(x => Convert.ToDecimal(x.fund_pay_sumamt ?? "0"));
            modle.begndate = para.StartTime.ToString("yyyy-MM-dd");
            modle.enddate = para.EndTime.ToString("yyyy-MM-dd");
            DtoParamInput dtoParam = new();
            dtoParam.data = modle;
            return this.si.Post(dtoParam, "S3203", para.sign_no, "", ref para);
        }

        protected virtual string Post_S3204(ref SiInterfaceParameter para)
        {
            var modle = new DtoParam_S3204();
            // Reuses clr_appy_evt_id as the event ID field of the S3204 body.
            modle.mon_setl_eid = para.clr_appy_evt_id;//经办机构对账申请事件ID
            modle.data_ym = para.YearMonth;//月份
            DtoParamInput dtoParam = new();
            dtoParam.data = modle;
            return this.si.Post(dtoParam, "S3204", para.sign_no, "", ref para);
        }

        /// <summary>
        /// Returns an empty string without posting and without setting para.Error.
        /// </summary>
        protected virtual string Post_3101_3102(ref SiInterfaceParameter para, string infno)
        {
            return "";
        }

        /// <summary>
        /// 上传对账明细前，将与退款记录对应的原结算记录标记为退款
        /// </summary>
        /// <param name="para"></param>
        protected virtual void SetRefdSetlFlag(ref SiInterfaceParameter para)
        {
            // Null para, null list or empty list leave everything unchanged.
            if (para == null || para.YbBillLog == null || para.YbBillLog.Count == 0) return;

            // Rows already marked 1 are treated as refund records, and their partners are found
            // from them.
            var refunds = para.YbBillLog.FindAll(x => x.refd_setl_flag == 1);
            if (refunds == null || refunds.Count == 0) return;

            // Each refund scans the whole list, so work grows with refunds times rows.
            foreach (var item in refunds)
            {
                //作废以后
                para.YbBillLog.ForEach(x =>
                {
                    // A match needs the same visit and person and an amount equal to the refund
                    // amount with its leading minus removed; the comparison is on strings, so
                    // "-120.00" matches "120.00" but not "120". A refund row with a null
                    // medfee_sumamt throws here.
                    if (x.mdtrt_id == item.mdtrt_id
                    && x.psn_no == item.psn_no
                    && x.medfee_sumamt == item.medfee_sumamt.TrimStart('-'))
                    {
                        // Several rows can match one refund, and all of them get the flag.
                        x.refd_setl_flag = 1;
                    }
                });

            }

        }

        /// <summary>
        /// 压缩文件上传（3202）/下载(9102)
        /// </summary>
        /// <param name="para">入参对象</param>
        /// <param name="zipfile">压缩文件路径</param>
        /// <returns></returns>
        protected virtual object GetZipBytes(ref SiInterfaceParameter para, string zipfile)
        {
            //不管压缩文件是什么格式，哪怕是pdf，只要你把它读出来，转sbyte就行
            var val = File.ReadAllBytes(zipfile).Select(it => (sbyte)it).ToArray();//文件中的字节读出
            // Each byte is cast to sbyte, so values above 127 wrap to negatives, e.g. 0xFF becomes
            // -1; the whole file is read into memory.
            return val;
        }


        /// <summary>
        /// 获取压缩文件中的明细数据
        /// </summary>
        /// <param name="para">入参对象</param>
        /// <param name="zipfile">压缩文件路径</param>
        /// <param name="content">文件中的内容</param>
        /// <returns></returns>
        protected virtual bool GetAllTextFormZip(ref SiInterfaceParameter para, string zipfile, out string content)
        {
            // Returns the first content the helper gives back as text through ToString.
            object fileObj = FileZIP.GetFileFromZIP(zipfile);//没有对文件校验

            // A null result sets para.Error and returns false with an empty content string, so
            // callers must check the bool before using content.
            if (fileObj == null) { content = ""; para.Error = "读取下载压缩文件失败！"; return false; }
            content = fileObj.ToString();

            return true;


        }


        /// <summary>
        /// Registers catalog entries in one request; items that cannot be mapped are skipped rather
        /// than failing the batch.
        /// </summary>
        protected virtual string Post_3301(ref SiInterfaceParameter para)
        {
            // para.Error is cleared first so a stale error from an earlier call is not mistaken
            // for a failure of this one.
            para.Error = "";
            if (para.GoodsBaseinfoList == null || para.GoodsBaseinfoList.Count == 0) { para.Error = "无效的商品列表"; return ""; }
            List<DtoParam_3301> modles = new List<DtoParam_3301>();
            DtoParamInput dtoParam = new();
            foreach (var item in para.GoodsBaseinfoList)
            {
                // A null approval number is replaced with "" on the item itself, which the byte
                // count below needs.
                item.Aprvno = item.Aprvno == null ? "" : item.Aprvno;
                // Where Encoding.Default is UTF-8, as on .NET Core, a ten-character Chinese
                // approval number is 30 bytes and passes while eleven characters (33 bytes) is
                // skipped without an error.
                byte[] fixmedins_hilist_na_bytes_order = System.Text.Encoding.Default.GetBytes(item.Aprvno);
                // Items with neither a goods name nor a product name are skipped.
                if (string.IsNullOrWhiteSpace(item.GoodName) && string.IsNullOrWhiteSpace(item.ProductName)) continue;
                // The 30-byte limit is checked on the approval number, not on the name that is
                // sent.
                if (fixmedins_hilist_na_bytes_order.Length <= 30)
                {
                    var one = new DtoParam_3301();
                    one.aprvno = item.Aprvno;
                    // Validity runs from midnight today to 23:59:59 on the same day sixty years
                    // later.
                    one.begndate = DateTime.Now.ToString("yyyy-MM-dd 00:00:00");
                    one.dosform = item.Dosform;
                    one.enddate = DateTime.Now.AddYears(60).ToString("yyyy-MM-dd 23:59:59");//要求传60年

                    one.exct_cont = ""; //医保的备注保存到exct_cont字段
                    one.fixmedins_hilist_id = item.GoodCode;
                    //医保目录医药机构目录名称长度不允许多于30个bytes
                    if (string.IsNullOrWhiteSpace(item.ProductName))
                    {
                        // The product name is preferred; the goods name is used only when the
                        // product name is blank.
                        one.fixmedins_hilist_name = item.GoodName;
                    }
                    else
                    {
                        one.fixmedins_hilist_name = item.ProductName;
                    }

                    one.item_cont = "";
                    string list_type = "";

                    if (item.GoodType == Models.Common.Enums.GoodsType.药品 || item.GoodType == Models.Common.Enums.GoodsType.院内制剂)
                    {
                        if (para.IsZcySensitive)
                        {
                            // Other prefixes leave list_type empty and the item is still added,
                            // whereas Post_3302 rejects an empty type. A null ProjectCode throws
                            // at ToUpper.
                            if (item.ProjectCode.ToUpper().StartsWith("X") || item.ProjectCode.ToUpper().StartsWith("Z"))
                            {
                                list_type = "101";// 为了能给用户更大的空间将中成药类型统一放置到到西药大类中
                            }
                        }
                        else
                        {
                            // A configured YbListTypeXY overrides the "101" default when the
                            // sensitivity flag is off.
                            if (!string.IsNullOrWhiteSpace(para.YbListTypeXY))
                            {
                                list_type = para.YbListTypeXY;
                            }
                            else
                            {
                                list_type = "101";
                            }
                        }
                    }

                    else if (item.GoodType == Models.Common.Enums.GoodsType.制剂)
                    {
                        if (!string.IsNullOrWhiteSpace(para.YbListTypeZYYP))
                        {
                            list_type = para.YbListTypeZYYP;
                        }
                        else
                        {
                            // When no override is set, 制剂 defaults to "102" here, as in
                            // Post_3302.
                            list_type = "102";
                        }
                    }
                    else if (item.GoodType == Models.Common.Enums.GoodsType.成药)
                    {
                        // This type always gets "301", with no configurable override.
                        list_type = "301";
                    }
                    else
                        continue;

                    // Goods of any other type never reach this point because of the continue
                    // above.
                    one.list_type = list_type;
                    one.med_list_codg = item.ProjectCode;
                    one.memo = "";
                    one.pacspec = "";
                    one.prcunt = "";
                    one.spec = item.Spec;
                    modles.Add(one);
                }

            }
            // Reached when every item was skipped by name, approval-number length or type, so no
            // request is sent.
            if (modles.Count == 0)
            {
                para.Error = "无效的商品列表！请检查商品类型！";
                return "";
            }

            // The body is a list, so all accepted items go in a single 3301 call.
            dtoParam.data = modles;
            return this.si.Post(dtoParam, "3301", para.sign_no, "", ref para);
        }

        /// <summary>
        /// Looks up or registers one catalog item, with the same type mapping as Post_3301 applied
        /// to a single entry.
        /// </summary>
        protected virtual string Post_3302(ref SiInterfaceParameter para)
        {
            para.Error = "";
            // Exactly one item is required; an empty list and a list of several are both rejected.
            if (para.GoodsBaseinfoList == null || para.GoodsBaseinfoList.Count != 1) { para.Error = "无效的商品列表！"; return ""; }
            var modle = new DtoParam_3302();
            modle.fixmedins_code = _systemContext.Settings.MedicalInstitutionID;//机构编码
            modle.fixmedins_hilist_id = para.GoodsBaseinfoList[0].GoodCode;
            string list_type = "";

            var model = para.GoodsBaseinfoList[0];

            if (model.GoodType == Models.Common.Enums.GoodsType.药品 || model.GoodType == Models.Common.Enums.GoodsType.院内制剂)
            {
                // As in 3301, a Z prefix maps to "101" here. Any other prefix leaves list_type
                // empty, and that is caught below.
                if (para.IsZcySensitive)
                {
                    if (para.GoodsBaseinfoList[0].ProjectCode.ToUpper().StartsWith("X"))
                    {
                        list_type = "101";
                    }
                    else if (para.GoodsBaseinfoList[0].ProjectCode.ToUpper().StartsWith("Z"))
                    {
                        list_type = "101";
                    }

                }
                else
                {

                    if (!string.IsNullOrWhiteSpace(para.YbListTypeXY))
                    {
                        list_type = para.YbListTypeXY;
                    }
                    else
                    {
                        list_type = "101";
                    }
                }
            }

            else if (model.GoodType == Models.Common.Enums.GoodsType.制剂)
            {
                if (!string.IsNullOrWhiteSpace(para.YbListTypeZYYP))
                {
                    list_type = para.YbListTypeZYYP;
                }
                else
                {
                    list_type = "102";
                }
            }
            else if (model.GoodType == Models.Common.Enums.GoodsType.成药)
            {
                list_type = "301";
            }
            // Catches unmapped goods types as well as prefixes not matched above, and sends
            // nothing.
            if (string.IsNullOrWhiteSpace(list_type))
            {
                para.Error = "无效的商品列表！请检查商品类型！";
                return "";
            }
            modle.list_type = list_type;
            modle.med_list_codg = para.GoodsBaseinfoList[0].ProjectCode;


            DtoParamInput dtoParam = new();
            dtoParam.data = modle;
            return this.si.Post(dtoParam, "3302", para.sign_no, "", ref para);
        }

        /// <summary>
        /// Returns an empty string without posting and without setting para.Error.
        /// </summary>
        protected virtual string Post_4101(ref SiInterfaceParameter para)
        {
            return "";
        }

        /// <summary>
        /// Returns an empty string without posting and without setting para.Error.
        /// </summary>
        protected virtual string Post_4201(ref SiInterfaceParameter para)
        {
            return "";
        }

        /// <summary>
        /// Returns an empty string without posting and without setting para.Error.
        /// </summary>
        protected virtual string Post_4401(ref SiInterfaceParameter para)
        {
            return "";
        }

        /// <summary>
        /// Returns an empty string without posting and without setting para.Error.
        /// </summary>
        protected virtual string Post_4402(ref SiInterfaceParameter para)
        {
            return "";
        }

        /// <summary>
        /// Returns an empty string; the 9101 upload used by Post_3202 goes through si.UpLoad
        /// directly.
        /// </summary>
        protected virtual string Post_9101(ref SiInterfaceParameter para)
        {
            return "";
        }

        /// <summary>
        /// Downloads a file identified by a query number and file name that an earlier transaction
        /// returned.
        /// </summary>
        protected virtual string Post_9102(ref SiInterfaceParameter para)
        {
            string file_qury_no = para.file_query_no;
            string filename = para.filename;
            var fixmedins_code = "";


            // Uses the institution code only when the originating transaction is 5204 or 3202; any
            // other infno sends the literal "plc".
            if (para.infno == "5204" || para.infno == "3202")
            {
                fixmedins_code = _systemContext.Settings.MedicalInstitutionID;

            }
            else
            {
                fixmedins_code = "plc";
            }



            DtoParam_9102 dtoParam = new DtoParam_9102() { file_qury_no = file_qury_no, filename = filename, fixmedins_code = fixmedins_code };


            string fileobject2 = "";


            DtoParamInput paramInput = new();

            paramInput.fsDownloadIn = dtoParam;

            if (si.DownLoad(paramInput, "9102", para.sign_no, "", ref para, out fileobject2))//sql(下载SQL文件)、query（下载对账文本文件）
            {
                // On success the downloaded content is handed back through para.Obj rather than
                // the return value.
                para.Obj = fileobject2;
                return "文件下载成功! ";
            }
            else
            {
                // Both outcomes return non-empty text, and this method does not set para.Error
                // itself, so callers must tell success from failure by the message or by an error
                // the channel wrote.
                return "文件下载失败";
            }



        }

        /// <summary>
        /// Queries a practitioner by ID number, code, name and category; the certificate type is a
        /// fixed "01".
        /// </summary>
        protected virtual string Post_5102(ref SiInterfaceParameter para)
        {
            var modle = new DtoParam_5102();
            modle.certno = para.INumber;
            modle.prac_psn_code = para.DocNo;
            modle.prac_psn_name = para.DocName;
            modle.prac_psn_type = para.PersonCategory;
            modle.psn_cert_type = "01";

            DtoParamInput dtoParam = new();
            dtoParam.data = modle;
            return this.si.Post(dtoParam, "5102", para.sign_no, para.insuplc_admdvs, ref para);
        }

        /// <summary>
        /// Times are sent with seconds, unlike the date-only fields of the 3202 and 35xx requests.
        /// </summary>
        protected virtual string Post_5201(ref SiInterfaceParameter para)
        {
            var modle = new DtoParam_5201();
            modle.begntime = para.StartTime.ToString("yyyy-MM-dd HH:mm:ss");
            modle.endtime = para.EndTime.ToString("yyyy-MM-dd HH:mm:ss");
            modle.psn_no = para.PersonalCode;
            modle.med_type = para.med_type;
            // mdtrt_id is filled from HospitalNumber here, as in 5202 through 5204.
            modle.mdtrt_id = para.HospitalNumber;
            DtoParamInput dtoParam = new();
            dtoParam.data = modle;

            return this.si.Post(dtoParam, "5201", para.sign_no, para.insuplc_admdvs, ref para);
        }

        /// <summary>
        /// Looks up one visit for one person.
        /// </summary>
        protected virtual string Post_5202(ref SiInterfaceParameter para)
        {
            var modle = new DtoParam_5202();
            modle.mdtrt_id = para.HospitalNumber;
            modle.psn_no = para.PersonalCode;

            DtoParamInput dtoParam = new();
            dtoParam.data = modle;
            return this.si.Post(dtoParam, "5202", para.sign_no, para.insuplc_admdvs, ref para);
        }

        /// <summary>
        /// Same fields as Post_5204, differing only in the transaction code.
        /// </summary>
        protected virtual string Post_5203(ref SiInterfaceParameter para)
        {
            var modle = new DtoParam_5203();
            modle.mdtrt_id = para.HospitalNumber;
            modle.psn_no = para.PersonalCode;
            modle.setl_id = para.SettlementNumber;

            DtoParamInput dtoParam = new();
            dtoParam.data = modle;
            return this.si.Post(dtoParam, "5203", para.sign_no, para.insuplc_admdvs, ref para);
        }

        /// <summary>
        /// Identifies the record by visit, person and settlement number together.
        /// </summary>
        protected virtual string Post_5204(ref SiInterfaceParameter para)
        {
            var modle = new DtoParam_5204();
            modle.mdtrt_id = para.HospitalNumber;
            modle.psn_no = para.PersonalCode;
            modle.setl_id = para.SettlementNumber;

            DtoParamInput dtoParam = new();
            dtoParam.data = modle;
            return this.si.Post(dtoParam, "5204", para.sign_no, para.insuplc_admdvs, ref para);
        }

        /// <summary>
        /// Sends only a start time; no end time or visit is included.
        /// </summary>
        protected virtual string Post_5205(ref SiInterfaceParameter para)
        {
            var modle = new DtoParam_5205();
            modle.psn_no = para.PersonalCode;
            modle.begntime = para.StartTime.ToString("yyyy-MM-dd HH:mm:ss");

            DtoParamInput dtoParam = new();
            dtoParam.data = modle;
            return this.si.Post(dtoParam, "5205", para.sign_no, para.insuplc_admdvs, ref para);
        }

        /// <summary>
        /// The accumulation month is passed through unchanged from para.YearMonth.
        /// </summary>
        protected virtual string Post_5206(ref SiInterfaceParameter para)
        {
            var modle = new DtoParam_5206();
            modle.psn_no = para.PersonalCode;
            modle.cum_ym = para.YearMonth;


            DtoParamInput dtoParam = new();
            dtoParam.data = modle;
            return this.si.Post(dtoParam, "5206", para.sign_no, para.insuplc_admdvs, ref para);
        }

        /// <summary>
        /// Queries by local goods code and national code over a date-only range for this
        /// institution.
        /// </summary>
        protected virtual string Post_3512(ref SiInterfaceParameter para)
        {
            var modle = new DtoParam_3512();
            modle.begntime = para.StartTime.ToString("yyyy-MM-dd");
            modle.endtime = para.EndTime.ToString("yyyy-MM-dd");
            modle.medins_list_codg = para.GoodCode;
            modle.med_list_codg = para.CountryCode;
            modle.fixmedins_code = _systemContext.Settings.MedicalInstitutionID;

            var paramInput = new DtoParamInput();
            paramInput.data = modle;

            return si.Post(paramInput, "3512", para.sign_no, para.insuplc_admdvs, ref para);
        }

        /// <summary>
        /// Same inputs and format as Post_3512, sent under 3513.
        /// </summary>
        protected virtual string Post_3513(ref SiInterfaceParameter para)
        {
            var modle = new DtoParam_3513();
            modle.begntime = para.StartTime.ToString("yyyy-MM-dd");
            modle.endtime = para.EndTime.ToString("yyyy-MM-dd");
            modle.medins_list_codg = para.GoodCode;
            modle.med_list_codg = para.CountryCode;
            modle.fixmedins_code = _systemContext.Settings.MedicalInstitutionID;

            var paramInput = new DtoParamInput();
            paramInput.data = modle;

            return si.Post(paramInput, "3513", para.sign_no, para.insuplc_admdvs, ref para);
        }

        /// <summary>
        /// Same inputs as Post_3512, but this DTO names its range fields begndate and enddate
        /// instead of begntime and endtime.
        /// </summary>
        protected virtual string Post_3508(ref SiInterfaceParameter para)
        {
            var modle = new DtoParam_3508();
            modle.begndate = para.StartTime.ToString("yyyy-MM-dd");
            modle.enddate = para.EndTime.ToString("yyyy-MM-dd");
            modle.medins_list_codg = para.GoodCode;
            modle.med_list_codg = para.CountryCode;
            modle.fixmedins_code = _systemContext.Settings.MedicalInstitutionID;

            var paramInput = new DtoParamInput();
            paramInput.data = modle;

            return si.Post(paramInput, "3508", para.sign_no, para.insuplc_admdvs, ref para);
        }
    }
}
