/*
 * Turns pages of tab-separated insurance directory downloads into entities, and reads the
 * insurance card to find the balance and the insurance record to use. It also pre-settles an
 * outpatient sale and looks up chronic or special disease filings. Persisted directory codes are
 * upserted through the Dir*Dal classes, and browse-only codes are added to a list the caller
 * passes in. The other methods call Post_xxxx request builders and GetOutput, then report every
 * outcome through the SiInterfaceParameter passed by ref. A non-empty para.Error is the failure
 * signal, and nearly every failure path also sets SbPay to zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvanor.Erp.Dals.YiBao;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Jalvanor.Erp.Models.Common.Interfaces;

namespace Jalvanor.Erp.Medical.SiService
{
    /// <summary>
    ///     医保接口父类
    /// </summary>
    public abstract partial class MedicalSiService<TChannel> : IMedicalSiService, ISiInterfaceUtility
        where TChannel : IMedicalSiChannel
    {
        /// <summary>
        /// 目录解析 + 目录成功写库
        /// </summary>
        /// <param name="infno">接口号</param>
        /// <param name="isPersist">是否持久化（=true=目录下载成功写入本地）</param>
        /// <param name="content">目录内容</param>
        /// <param name="browseRows">入库浏览结果记录</param>
        /// <param name="maxVerNum">版本号</param>
        /// <param name="maxVerName">版本名称</param>
        /// <param name="maxUpdateDate">版本最后更改日期</param>
        /// <returns>返回项目数</returns>
        private int ParseAndStoreDirectoryPage(string infno, bool isPersist, string content, List<object> browseRows,
            out string maxVerNum, out string maxVerName, out string maxUpdateDate)
        {
            // The out values are reset first, so an empty page or an unrecognized code returns 0
            // with all three left null.
            maxVerNum = null;
            maxVerName = null;
            maxUpdateDate = null;

            // This split accepts CRLF, CR and LF line endings, and RemoveEmptyEntries drops blank
            // lines. For example, "a\tb\r\n\r\nc\n" yields two lines, so a trailing newline never
            // becomes a row.
            string[] lines = content.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length == 0)
            {
                return 0;
            }

            // Codes 1301, 1302, 1306 and 1309 build entities, may persist them and report a
            // version. The browse codes in the default branch only collect rows.
            switch (infno)
            {
                case "1301":
                {
                    List<Yb1301Entity> list = new List<Yb1301Entity>();
                    for (int i = 0; i < lines.Length; i++)
                    {
                        string[] cols = lines[i].Split('\t');
                        // A 1301 row needs at least 84 tab-separated columns or it is skipped
                        // without notice. The returned count includes only the rows kept.
                        if (cols.Length < 84)
                        {
                            continue;
                        }
                        // Column positions are fixed by the page layout, and columns that are not
                        // mapped are ignored. Indexes past the end, such as 91 on an 84-column
                        // row, come back from Col as empty strings rather than throwing.
                        list.Add(new Yb1301Entity
                        {
                            med_list_codg = Col(cols, 0),
                            drug_prodname = Col(cols, 1),
                            genname_codg = Col(cols, 2),
                            drug_genname = Col(cols, 3),
                            chemname = Col(cols, 4),
                            alis = Col(cols, 5),
                            reg_name = Col(cols, 7),
                            gbcode = Col(cols, 8),
                            dosform = Col(cols, 9),
                            drug_dosform_name = Col(cols, 10),
                            drug_category = Col(cols, 11),
                            drug_categoryname = Col(cols, 12),
                            spec = Col(cols, 13),
                            each_dos = Col(cols, 18),
                            used_frqu = Col(cols, 19),
                            prodplac_type = Col(cols, 24),
                            prodplac_name = Col(cols, 25),
                            otc_flag = Col(cols, 28),
                            pacmatl = Col(cols, 29),
                            pacspec = Col(cols, 31),
                            pac_cnt = Col(cols, 32),
                            efcc_atd = Col(cols, 33),
                            min_pac_cnt = Col(cols, 41),
                            min_pacunt = Col(cols, 42),
                            min_prepunt = Col(cols, 43),
                            drug_expy = Col(cols, 47),
                            pinyin = Col(cols, 50),
                            factory = Col(cols, 53),
                            aprvno = Col(cols, 61),
                            aprvno_expy = Col(cols, 63),
                            updt_time = Col(cols, 81),
                            ver = Col(cols, 82),
                            ver_name = Col(cols, 83),
                            vali_flag = Col(cols, 78),
                            drug_jytype = Col(cols, 91),
                        });
                    }
                    // Rows are written only when isPersist is true, in batches of 200. Otherwise
                    // the page is parsed and counted but nothing is stored.
                    if (isPersist)
                    {
                        DirWesternDal.UpsertBatch(list, 200);
                    }
                    // The reported version comes from the last line of the page, not from a
                    // maximum across rows. If that line is short, Col gives empty strings for the
                    // version fields.
                    var lastA = lines[lines.Length - 1].Split('\t');
                    // Indexes 82, 83 and 81 are the same ver, ver_name and updt_time columns
                    // mapped into the entity above.
                    SetMaxVersion(lastA, 82, 83, 81, out maxVerNum, out maxVerName, out maxUpdateDate);
                    return list.Count;
                }
                case "1302":
                {
                    List<Yb1302Entity> list = new List<Yb1302Entity>();
                    for (int i = 0; i < lines.Length; i++)
                    {
                        string[] cols = lines[i].Split('\t');
                        // A 1302 row needs 19 columns, but fields are read up to index 20. Col
                        // returns an empty string for any index beyond the row's end.
                        if (cols.Length < 19)
                        {
                            continue;
                        }
                        list.Add(new Yb1302Entity
                        {
                            med_list_codg = Col(cols, 0),
                            drug_prodname = Col(cols, 1),
                            used_mtd = Col(cols, 7),
                            vali_flag = Col(cols, 13),
                            updt_time = Col(cols, 16),
                            ver = Col(cols, 17),
                            ver_name = Col(cols, 18),
                            mlms_name = Col(cols, 19),
                            efcc_atd = Col(cols, 20),
                        });
                    }
                    if (isPersist)
                    {
                        // Entities from 1302 go to a different table than 1301, through
                        // DirYinpianDal, with the same batch size of 200.
                        DirYinpianDal.UpsertBatch(list, 200);
                    }
                    var lastB = lines[lines.Length - 1].Split('\t');
                    SetMaxVersion(lastB, 17, 18, 16, out maxVerNum, out maxVerName, out maxUpdateDate);
                    return list.Count;
                }
                case "1306":
                {
                    List<Yb1306Entity> list = new List<Yb1306Entity>();
                    for (int i = 0; i < lines.Length; i++)
                    {
                        string[] cols = lines[i].Split('\t');
                        if (cols.Length < 71)
                        {
                            continue;
                        }
                        list.Add(new Yb1306Entity
                        {
                            med_list_codg = Col(cols, 0),
                            drug_prodname = Col(cols, 1),
                            drug_genname = Col(cols, 4),
                            product_model = Col(cols, 5),
                            spec = Col(cols, 7),
                            pacspec = Col(cols, 12),
                            pac_cnt = Col(cols, 13),
                            pacunt = Col(cols, 15),
                            prodplac_type = Col(cols, 18),
                            prodplac_name = Col(cols, 19),
                            prod_expy = Col(cols, 21),
                            registno = Col(cols, 50),
                            regist_expy = Col(cols, 57),
                            factory = Col(cols, 59),
                            factory_address = Col(cols, 60),
                            vali_flag = Col(cols, 67),
                            ver = Col(cols, 69),
                            ver_name = Col(cols, 70),
                        });
                    }
                    if (isPersist)
                    {
                        DirConsumablesDal.UpsertBatch(list, 200);
                    }
                    var lastC = lines[lines.Length - 1].Split('\t');
                    // A date index of -1 makes maxUpdateDate null, because the 1306 mapping reads
                    // no update-time column.
                    SetMaxVersion(lastC, 69, 70, -1, out maxVerNum, out maxVerName, out maxUpdateDate);
                    return list.Count;
                }
                case "1309":
                {
                    List<Yb1309Entity> list = new List<Yb1309Entity>();
                    for (int i = 0; i < lines.Length; i++)
                    {
                        string[] cols = lines[i].Split('\t');
                        if (cols.Length < 16)
                        {
                            continue;
                        }
                        list.Add(new Yb1309Entity
                        {
                            opsp_dise_code = Col(cols, 0),
                            opsp_dise_bigname = Col(cols, 1),
                            opsp_dise_smallname = Col(cols, 2),
                            admdvs = Col(cols, 3),
                            vali_flag = Col(cols, 5),
                            updt_time = Col(cols, 8),
                            ver = Col(cols, 9),
                            dise_content = Col(cols, 10),
                            ver_name = Col(cols, 11),
                            opsp_dise_name = Col(cols, 14),
                            opsp_dise_bigcode = Col(cols, 15),
                        });
                    }
                    if (isPersist)
                    {
                        DirOpspdiseDal.UpsertBatch(list, 200);
                    }
                    var lastD = lines[lines.Length - 1].Split('\t');
                    // For 1309 the version is column 9, the version name column 11 and the date
                    // column 8. These are not adjacent, unlike the drug pages.
                    SetMaxVersion(lastD, 9, 11, 8, out maxVerNum, out maxVerName, out maxUpdateDate);
                    return list.Count;
                }
                default:
                {
                    // Browse-only codes add anonymous objects to the caller's browseRows and never
                    // persist, whatever isPersist says. The out values stay null, and browseRows
                    // must not be null for these codes.
                    if (infno == "1303")
                    {
                        int n = 0;
                        for (int i = 0; i < lines.Length; i++)
                        {
                            string[] cols = lines[i].Split('\t');
                            // A row needs only two columns here. Any wider column it lacks becomes
                            // an empty string.
                            if (cols.Length < 2) continue;
                            browseRows.Add(new
                            {
                                code = Col(cols, 0),
                                name = Col(cols, 1),
                                unt = Col(cols, 3),
                                spec = Col(cols, 9),
                                prodplac_name = Col(cols, 13),
                                factory = Col(cols, 53),
                                aprvno = Col(cols, 61),
                                upd_date = Col(cols, 81),
                                vali_flag = Col(cols, 78)
                            });
                            n++;
                        }
                        // n counts only the rows added from this page. browseRows may already hold
                        // rows from earlier pages, so its Count can be larger.
                        return n;
                    }
                    if (infno == "1305")
                    {
                        int n = 0;
                        for (int i = 0; i < lines.Length; i++)
                        {
                            string[] cols = lines[i].Split('\t');
                            if (cols.Length < 2) continue;
                            browseRows.Add(new
                            {
                                code = Col(cols, 0),
                                name = Col(cols, 1),
                                reg = Col(cols, 2),
                                spec = Col(cols, 3),
                                encp_type_name = Col(cols, 4)
                            });
                            n++;
                        }
                        return n;
                    }
                    if (infno == "1307")
                    {
                        int n = 0;
                        for (int i = 0; i < lines.Length; i++)
                        {
                            string[] cols = lines[i].Split('\t');
                            if (cols.Length < 2) continue;
                            browseRows.Add(new
                            {
                                code = Col(cols, 0),
                                name = Col(cols, 1),
                                reg = Col(cols, 2),
                                model = Col(cols, 3),
                                spec = Col(cols, 4),
                                factory_name = Col(cols, 5),
                                country_name = Col(cols, 6)
                            });
                            n++;
                        }
                        return n;
                    }
                    if (infno == "1314")
                    {
                        int n = 0;
                        for (int i = 0; i < lines.Length; i++)
                        {
                            string[] cols = lines[i].Split('\t');
                            if (cols.Length < 2) continue;
                            browseRows.Add(new
                            {
                                atc_code = Col(cols, 0),
                                atc_name = Col(cols, 1),
                                profcn_code = Col(cols, 2),
                                profcn_name = Col(cols, 3),
                                upd_date = Col(cols, 4)
                            });
                            n++;
                        }
                        return n;
                    }
                    if (infno == "1315")
                    {
                        int n = 0;
                        for (int i = 0; i < lines.Length; i++)
                        {
                            string[] cols = lines[i].Split('\t');
                            if (cols.Length < 2) continue;
                            browseRows.Add(new
                            {
                                core_name_code = Col(cols, 0),
                                core_name = Col(cols, 1),
                                chemname = Col(cols, 2),
                                profcn_code = Col(cols, 3),
                                profcn_name = Col(cols, 4)
                            });
                            n++;
                        }
                        return n;
                    }
                    // Any other interface number is ignored: nothing is collected and 0 is
                    // returned.
                    return 0;
                }
            }
        }

        /// <summary>
        /// Col returns an empty string, never null, when the array is null, the index is negative
        /// or out of range, or the element itself is null.
        /// </summary>
        private static string Col(string[] arr, int idx)
        {
            return arr != null && idx >= 0 && idx < arr.Length ? (arr[idx] ?? string.Empty) : string.Empty;
        }

        /// <summary>
        /// SetMaxVersion copies version fields from one row. A negative dateIdx yields a null date
        /// rather than an empty string, so callers can tell "no date column" from "empty date".
        /// </summary>
        private static void SetMaxVersion(string[] lastCols, int verIdx, int verNameIdx, int dateIdx,
            out string maxVerNum, out string maxVerName, out string maxUpdateDate)
        {
            maxVerNum = Col(lastCols, verIdx);
            maxVerName = Col(lastCols, verNameIdx);
            maxUpdateDate = dateIdx >= 0 ? Col(lastCols, dateIdx) : null;
        }

        /// <summary>
        ///     D-上传医保病人信息
        /// </summary>
        public virtual void UploadInformation(ref SiInterfaceParameter para)
        {
            // The parsed result is discarded, so the upload's outcome reaches the caller only
            // through fields GetOutput sets on para, such as Error.
            string PostData = Post_3301(ref para);
            GetOutput(PostData, ref para);
        }

        /// <summary>
        ///     D-读取就诊凭证,查询医保余额信息
        /// </summary>
        public virtual decimal GetRemainAmount(ref SiInterfaceParameter para)
        {
            // GetRemainAmount reads the card through 1101 and returns the chosen record's balance.
            // Every failure path sets Error, sets SbPay to zero and returns 0.
            var PostData = Post_1101(ref para);
            if (!string.IsNullOrWhiteSpace(para.Error))
            {
                para.SbPay = 0.00m;
                return 0.0m;
            }

            // A blank response with no Error set is still treated as a failure.
            if (string.IsNullOrWhiteSpace(PostData))
            {
                para.Error = "医保接口返回信息异常！";
                para.SbPay = 0.00m;
                return 0.0m;
            }

            DtoResult_1101 Output = GetOutput<DtoResult_1101>(PostData, ref para);
            if (Output == null)
            {
                para.Error = "解析医保读卡信息失败！\r\n详细信息：\r\n" + PostData;
                para.SbPay = 0.00m;
                return 0.0m;
            }

            // An Error that GetOutput raised while still returning an object counts as a failure.
            // The message is replaced with the raw response text.
            if (!string.IsNullOrWhiteSpace(para.Error))
            {
                para.Error = "解析医保读卡信息失败！\r\n详细信息：\r\n" + PostData;
                para.SbPay = 0.00m;
                return 0.0m;
            }

            // Identity fields are copied before the insurance list is checked. A card with no
            // insurance records therefore still leaves name, age and certificate data on para.
            para.PsnInfo_Response = PostData;
            para.Name = Output.baseinfo.psn_name;
            para.Age = Output.baseinfo.age;
            para.SsNumber = Output.baseinfo.psn_no;
            para.PersonalCode = Output.baseinfo.psn_no;
            para.Sex = Output.baseinfo.gend; //1男，2女
            para.psn_cert_type = Output.baseinfo.psn_cert_type;
            para.certno = Output.baseinfo.certno;
            para.baseinfo = Output.baseinfo;

            List<insuinfo> insuinfos = Output.insuinfo;
            if (insuinfos == null || insuinfos.Count == 0)
            {
                para.Error = "解析医保读卡信息失败！\r\n详细信息：\r\n" + PostData;
                para.SbPay = 0.00m;
                return 0.0m;
            }

            // When the caller uses its own selection form, all lists are handed back unchanged and
            // 0 is returned with no Error. The caller then picks the record itself.
            if (para.IsUseFrmYBOP)
            {
                para.baseinfo = Output.baseinfo;
                para.insuinfos = Output.insuinfo;
                para.idetinfos = Output.idetinfo;
                para.SbPay = 0.00m;
                return 0.0m;
            }
             
            //参保人列表只有一条 
            if (insuinfos.Count == 1)
            {
                insuinfo insuinfo = insuinfos[0];
                para.insutype = insuinfos[0].insutype;
                para.insutype = insuinfos[0].insutype;
                para.insuplc_admdvs = insuinfos[0].insuplc_admdvs;
                para.PersonCategory = insuinfos[0].psn_type;
                para.insuinfo = insuinfo;

                return insuinfos[0].balc;
            }
            //参保人员不止一条
            if (insuinfos.Count > 1)
            {
                //传参指明了参保类型
                if (!string.IsNullOrWhiteSpace(para.insutype))
                {
                    string chosenInsutype = para.insutype;
                    var userSelection = insuinfos.Find(it => it.insutype == chosenInsutype);
                    if (userSelection != null)
                    {
                        para.insuplc_admdvs = userSelection.insuplc_admdvs;
                        para.PersonCategory = userSelection.psn_type;
                        para.insuinfo = userSelection;
                        return userSelection.balc;
                    }
                }
                para.Output.insuinfos = insuinfos;
                para.Error = "存在多个参保类型，请先在前端选择参保类型后重试。";
                para.SbPay = 0.00m;
                return 0.0m;
            }

            para.Error = "没有找到合适的医保账户类型！";
            para.SbPay = 0.00m;
            return 0.0m;
        }

        /// <summary>
        ///     D-挂号直接退费接口
        /// </summary>
        public virtual void Registration(ref SiInterfaceParameter para)
        {
        }

        /// <summary>
        ///     D-计算医保目录药品金额
        /// </summary>
        public virtual decimal CalcSaleDrugAmountY(ref SiInterfaceParameter para)
        {
            // Project-code checks run only when IsVerifyProjectCode is set. A null or empty sale
            // list is rejected here, and so is any item without a ProjectCode.
            if (para.IsVerifyProjectCode)
            {
                if (para.saleList is not { Count: > 0 })
                {
                    para.Error = "无效的商品列表";
                    para.SbPay = 0.00m;
                    return 0.00m;
                }

                var invalidItems = para.saleList.FindAll(it => string.IsNullOrWhiteSpace(it.ProjectCode));
                if (invalidItems is { Count: > 0 })
                {
                    // Offending items are joined as "code[name]," and the last comma is trimmed.
                    // For example, items A01 and B02 give "A01[nameA],B02[nameB]".
                    string invalidGoods = "";
                    invalidItems.ForEach(it =>
                    {
                        invalidGoods += it.GoodCode + "[" +
                                        it.GoodName + "],";
                    });
                    para.Error = "药品 " + invalidGoods.TrimEnd(',') +
                                 "\r\n未完成医保匹配，或者未上传匹配信息,不能进行医保结算。";
                    para.SbPay = 0.00m;
                    return 0.00m;
                }
            }

            if (!string.IsNullOrWhiteSpace(para.RxSpdInfo))
            {
                // RxSpdInfo is split on '-', and only its last two segments are used. For example,
                // "x-R123-S9" sets HiRxno to "R123" and RxChkBizSn to "S9".
                var rxSpdinfo = para.RxSpdInfo.Split('-');
                var hiRxno = rxSpdinfo[rxSpdinfo.Length - 2];
                var rxChkBizSn = rxSpdinfo[rxSpdinfo.Length - 1];
                para.HiRxno = hiRxno;
                para.RxChkBizSn = rxChkBizSn;
            }

            // The special-drug prescription upload (1225) runs only when the setting is on and
            // RxSpdInfo is present. Any error from it stops settlement before 2101.
            if (_systemContext.Settings.IsUseYbRx)
            {
                if (!string.IsNullOrWhiteSpace(para.RxSpdInfo))
                {
                    RxSelDrugUpld(ref para); //门诊特药处方信息选择上传(1225)
                    if (!string.IsNullOrWhiteSpace(para.Error))
                    {
                        para.SbPay = 0.00m;
                        return 0.0m;
                    }
                }
            }

            // The mixed-settlement setting is copied onto para so that the cash-portion check
            // below and any code reading para see the same value.
            para.IsUseMixedSettle = _systemContext.Settings.IsUseMixedSettle;
            DtoOutput_5301 outPut5301 = null;

            //需要慢病备案
            if (para.IsMtmm)
            {
                //没有传入慢病编码--进入慢病查询

                if (!para.IsUseFrmYBOP || string.IsNullOrWhiteSpace(para.dise_codg) ||
                    string.IsNullOrWhiteSpace(para.dise_name))
                {
                    string PostData = Post_5301(ref para);
                    DtoResult_5301 Output = GetOutput<DtoResult_5301>(PostData, ref para);

                    //查询错误
                    if (!string.IsNullOrWhiteSpace(para.Error))
                    {
                        para.SbPay = 0.00m;
                        return 0.0m;
                    }

                    //查询返回结果空
                    if (Output == null)
                    {
                        para.Error = "查询慢病特病失败，切换到现金支付！";
                        para.SbPay = 0.00m;
                        return 0.0m;
                    }

                    if (Output.feedetail == null || Output.feedetail.Count == 0)
                    {
                        para.Error = $"未查询到人员编号[{para.PersonalCode}]特慢病备案信息！切换到现金支付！";
                        para.SbPay = 0.00m;
                        return 0.0m;
                    }

                    // The query result only confirms that filings exist. The record actually used
                    // is para.feedetail, chosen by the front end. Without that choice, the list is
                    // exposed through para.Output and an error asks for a selection.
                    if (para.feedetail == null)
                    {
                        para.Output.feedetails = Output.feedetail;
                        para.Error = "请先在前端选择慢特病备案记录后重试。";
                        para.SbPay = 0.00m;
                        return 0.0m;
                    }

                    outPut5301 = para.feedetail;

                    if (Output == null || outPut5301 == null)
                    {
                        para.Error = "查询慢病特病失败，切换到现金支付！";
                        para.SbPay = 0.00m;
                        return 0.0m;
                    }
                }
            }

            //慢病编码通过客户端特定接口获取了, feedetail = 客户端选择条目  
            if (para.IsUseFrmYBOP) outPut5301 = para.feedetail;


            //门诊费用明细登记 
            var totalSalePrice = Math.Round(para.saleList.Sum(it => it.SalePrice * (decimal)it.Quantity), 2);
            // Fee registration (2101) receives the chosen filing record, or null when no
            // chronic-disease filing applies.
            var postData2101 = Post_2101(ref para, outPut5301);
            DtoResult_2101 outPut2101 = GetOutput<DtoResult_2101>(postData2101, ref para);

            //返回错误
            if (!string.IsNullOrWhiteSpace(para.Error))
            {
                //返回错误,并且使用了特药审批,回撤
                if (_systemContext.Settings.IsUseYbRx)
                {
                    if (!string.IsNullOrWhiteSpace(para.RxSpdInfo))
                    {
                        var error = para.Error;
                        para.Error = "";
                        RxSelDrugWrif(ref para); //门诊特药处方信息选择取消(1227)
                        para.SbPay = 0.00m;
                        para.Error += error;
                        return 0.0m;
                    }
                }

                para.SbPay = 0.00m;
                return 0.0m;
            }

            if (outPut2101 == null)
            {
                para.Error = "医保接口返回信息异常！";
                para.SbPay = 0.00m;
                return 0.0m;
            }

            // The visit id from 2101 is kept as HospitalNumber, and the full setlinfo is stored
            // for later settlement steps.
            para.HospitalNumber = outPut2101.setlinfo.mdtrt_id.ToString();
            para.insutype = outPut2101.setlinfo.insutype;
            para.insutype = outPut2101.setlinfo.insutype;
            para.setlinfo_2101 = outPut2101.setlinfo;
            // Amounts arrive as strings, and a null amount is read as "0". Convert.ToDecimal
            // throws on text that is not numeric.
            decimal medFeeSumamt = Convert.ToDecimal(outPut2101.setlinfo.medfee_sumamt ?? "0");
            decimal acct_pay = Convert.ToDecimal(outPut2101.setlinfo.acct_pay ?? "0");
            decimal psn_cash_pay = Convert.ToDecimal(outPut2101.setlinfo.psn_cash_pay ?? "0");
            decimal fund_pay_sumamt = Convert.ToDecimal(outPut2101.setlinfo.fund_pay_sumamt ?? "0");
            decimal psn_part_amt = Convert.ToDecimal(outPut2101.setlinfo.psn_part_amt ?? "0");
            para.SbPay = medFeeSumamt;
            para.PerPay = acct_pay;
            para.Output.setlinfo_2101 = outPut2101.setlinfo;
            // Without mixed settlement, any nonzero personal cash portion aborts with SbPay set to
            // zero. PerPay keeps the account-pay value assigned just above.
            if (!para.IsUseMixedSettle && psn_cash_pay != 0.00m)
            {
                para.Error = "医保支付包含须现金结算项目，当前系统版本不支持混合结算，切换到现金支付！";
                para.SbPay = 0.00m;
                return 0.0m;
            }

            // The return value is the insured portion, total fee minus personal cash. For example,
            // medfee_sumamt 120.50 and psn_cash_pay 20.50 give SbPay 100.00, PerPay 20.50 and a
            // return of 100.00.
            para.SbPay = medFeeSumamt - psn_cash_pay;
            //个人自付部分
            para.PerPay = psn_cash_pay;
            return medFeeSumamt - psn_cash_pay;
        }

        /// <summary>
        /// GetDiseInfo queries filings through 5301 and stores them in para.feedetails. An empty
        /// result returns with no Error and leaves dise_codg and dise_name untouched.
        /// </summary>
        public virtual void GetDiseInfo(ref SiInterfaceParameter para)
        {
            var PostData = Post_5301(ref para);
            var outPut5301 = GetOutput<DtoResult_5301>(PostData, ref para);

            //查询错误
            if (!string.IsNullOrWhiteSpace(para.Error))
            {
                return;
            }

            //查询返回结果空
            if (outPut5301 == null)
            {
                para.Error = "查询慢病特病失败，切换到现金支付！";
                return;
            }

            if (outPut5301.feedetail == null || outPut5301.feedetail.Count == 0)
            {
                return;
            }

            para.feedetails = outPut5301.feedetail;
            // A front-end selection in para.feedetail is required. Without one, the list is
            // exposed through para.Output and an error asks the user to choose.
            if (para.feedetail == null)
            {
                para.Output.feedetails = outPut5301.feedetail;
                para.Error = "请先在前端选择慢特病备案记录后重试。";
                return;
            }

            var result = para.feedetail;
            //赋值查询出来的特慢病编码,特慢病名称
            para.dise_codg = result.opsp_dise_code ?? "";
            para.dise_name = result.opsp_dise_name ?? "";
        }
    }
}
