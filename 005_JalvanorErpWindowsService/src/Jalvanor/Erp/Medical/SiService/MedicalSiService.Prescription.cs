/*
 * Calls the medical-insurance prescription, supervision-code and one-code-pay services for the
 * partial MedicalSiService. Most public methods pair with a protected Post_ builder that fills a
 * request DTO from para and _systemContext.Settings, sends it through si, and returns the raw
 * reply string for GetRxOutput or GetOutput to parse. Results and failures travel back in the ref
 * SiInterfaceParameter, as para.Error, named fields, para.Obj or para.listObject. The prescription
 * calls form a chain through para. NotcDecoding or NotcPwdCheck set NotcToken for RxAuthQuery;
 * RxQrcdDecode sets AuthRxno and EpcToken for RxInfoDld; RxInfoDld sets HiRxno, RxTraceCode and
 * RxFile for RxInfoVerify; RxInfoVerify's RxSignVerifySn feeds RxChkUpld, whose RxChkBizSn feeds
 * RxSelDrugUpld, whose selStooutSn feeds RxSelDrugWrif.
 */
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Jalvanor.Erp.Models.YiBao.SdkDto.OnlinePwd;
using Jalvanor.Erp.Dals.Medical;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace Jalvanor.Erp.Medical.SiService
{
    public abstract partial class MedicalSiService<TChannel> : IMedicalSiService, ISiInterfaceUtility where TChannel : IMedicalSiChannel
    {
        /// <summary>
        /// Builds the password-status query for the online service, sending the patient's
        /// mdtrt_cert_no as the token and the configured institution ID as orgCodg, and returns the
        /// raw reply string from si.NotcOnlinePost under "tokenPwdStas" without parsing it.
        /// </summary>
        protected virtual string Post_PwdStasOnline(ref SiInterfaceParameter para)
        {

            var data = new DtoParam_OnlinePwdStas();
            data.token = para.mdtrt_cert_no;
            data.orgCodg = _systemContext.Settings.MedicalInstitutionID;

            return si.NotcOnlinePost(data, "tokenPwdStas", ref para);
        }

        /// <summary>
        /// Runs the password check through si and, on success, stores the returned ecToken in
        /// para.NotcToken, which Post_7201 later sends as ecToken and the one-code-pay requests
        /// send as token. It overwrites para.mdtrt_cert_type with "02A" before the call, so the
        /// caller's value is lost whether or not the check succeeds.
        /// </summary>
        public virtual bool NotcPwdCheck(ref SiInterfaceParameter para)
        {
            string str = "";
            NationEcTransPwdCheckResult result = new NationEcTransPwdCheckResult();
            para.mdtrt_cert_type = "02A";
            var flag = si.NotcPwdCheck(ref para, out result, out str);
            // para.Error is tested before the flag because si can leave a message there, and the
            // method then returns false even if flag is true.
            if ((!string.IsNullOrWhiteSpace(para.Error)))
                return false;
            if (!(flag && result != null))
                return false;
            para.NotcToken = result.ecToken;

            return flag;
        }

        /// <summary>
        /// Decodes a QR code through si.ReadQRCode and copies the token and the patient's name,
        /// certificate number and certificate type into para, the same identity fields Post_7201
        /// later reads. A non-blank para.Error, a false flag or a null result each return false
        /// before any of these fields is copied.
        /// </summary>
        public virtual bool NotcDecoding(ref SiInterfaceParameter para)
        {
            string str = "";
            ReadQrCodeResult result = new ReadQrCodeResult();

            var flag = si.ReadQRCode(ref para, out result, out str);
            if ((!string.IsNullOrWhiteSpace(para.Error)))
                return false;
            if (!(flag && result != null))
                return false;
            para.NotcToken = result.ecToken;
            para.Name = result.psn_name;
            para.certno = result.certno;
            para.psn_cert_type = result.psn_cert_type;

            return true;
        }

        #region 处方服务

        /// <summary>
        /// Queries offline prescription-circulation authorization. para.Error is cleared first so
        /// the check after GetRxOutput reflects only this call; on success the parsed reply is
        /// handed back whole in para.Obj with no field extracted.
        /// </summary>
        public virtual void RxAuthQuery(ref SiInterfaceParameter para)
        {
            para.Error = "";
            var sipara = Post_7201(ref para);
            // para.Error is checked before jt because GetRxOutput may leave a message there; the
            // null test then catches a reply that produced no output.
            var jt = GetRxOutput(sipara, ref para);
            if ((!string.IsNullOrWhiteSpace(para.Error)))
            {
                return;
            }

            if (jt == null)
            {
                para.Error = "电子处方线下流转授权接口返回信息异常！";
                return;
            }

            para.Obj = jt;
        }


        /// <summary>
        /// 线下处方授权
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        protected virtual string Post_7201(ref SiInterfaceParameter para)
        {
            DtoParam_7201 data = new DtoParam_7201();
            data.fixmedinsCode = _systemContext.Settings.MedicalInstitutionID;
            data.psnName = para.Name;
            data.psnCertType = para.psn_cert_type;
            data.certno = para.certno;
            data.ecToken = para.NotcToken;
            data.ipInfo = GetIP();
            // Guid "N" formatting gives 32 hex digits with no hyphens, and the first 30 are kept;
            // a null user Id becomes Guid.Empty, so opter is then thirty zeros. Post_7203 and
            // Post_7204 build opter the same way.
            data.opter = (CurrentUser.Id ?? Guid.Empty).ToString("N").Substring(0, 30);
            data.opterName = CurrentUser.UserName;
            data.optinsNo = _systemContext.Settings.MedicalInstitutionID;
            // These three are constants, so this request never carries an out-of-pool area or
            // insurance place taken from para.
            data.outFlag = "0";
            data.outPoolareaNo = "";
            data.insuPlcNo = "";
            return si.RxPost(data, "/fixmedins/rxAuthQuery", ref para);
        }

        /// <summary>
        /// 电子处方token查询
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        protected virtual string Post_7202(ref SiInterfaceParameter para)
        {
            return "";
        }

        /// <summary>
        /// Decodes the prescription QR held in para.EpcQrcd and stores authRxno, epcToken and
        /// expiresIn as strings. authRxno and epcToken are the two values Post_7204 sends to
        /// download the prescription, so RxInfoDld has to run after this succeeds.
        /// </summary>
        public virtual void RxQrcdDecode(ref SiInterfaceParameter para)
        {
            para.Error = "";
            var sipara = Post_7203(ref para);
            var jt = GetRxOutput(sipara, ref para);
            if ((!string.IsNullOrWhiteSpace(para.Error)))
            {
                return;
            }

            if (jt == null)
            {
                para.Error = "电子处方二维码解码接口返回信息异常！";
                return;
            }

            // Only a null reply is screened above; these three keys are read directly from
            // whatever object came back.
            para.AuthRxno = jt["authRxno"].ToString();
            para.EpcToken = jt["epcToken"].ToString();
            para.ExpiresIn = jt["expiresIn"].ToString();
            para.Obj = jt;
        }

        /// <summary>
        /// 电子处方二维码解码
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        protected virtual string Post_7203(ref SiInterfaceParameter para)
        {
            DtoParam_7203 data = new DtoParam_7203();
            data.epcQrcd = para.EpcQrcd;
            data.fixmedinsCode = _systemContext.Settings.MedicalInstitutionID;
            data.ipInfo = GetIP();
            // devInfo is filled with the configured institution name rather than a device
            // identifier; Post_7204 does the same.
            data.devInfo = _systemContext.Settings.CountryYbMedicalInstitutionName;
            data.opter = (CurrentUser.Id ?? Guid.Empty).ToString("N").Substring(0, 30);
            data.opterName = CurrentUser.UserName;
            data.optinsNo = _systemContext.Settings.MedicalInstitutionID;
            return si.RxPost(data, "/fixmedins/qrcdDecode", ref para);
        }

        /// <summary>
        /// 电子处方下载
        /// </summary>
        /// <param name="para"></param>
        public virtual void RxInfoDld(ref SiInterfaceParameter para)
        {
            para.Error = "";
            var sipara = Post_7204(ref para);
            var jt = GetRxOutput(sipara, ref para);
            if ((!string.IsNullOrWhiteSpace(para.Error)))
            {
                return;
            }

            if (jt == null)
            {
                para.Error = "电子处方下载接口返回信息异常！";
                return;
            }
            // The reply is deserialized again into DtoResult_7204 for typed access, while para.Obj
            // keeps the untyped jt.
            DtoResult_7204 dto = JsonConvert.DeserializeObject<DtoResult_7204>(jt.ToString());

            // These three fields are exactly what Post_7205 sends for verification, so
            // RxInfoVerify depends on this download having succeeded.
            para.HiRxno = dto.hiRxno;
            para.RxTraceCode = dto.rxTraceCode;
            para.RxFile = dto.rxFile;
            para.Obj = jt;

            // A log row is built for each successful download and inserted at the end; RxChkUpld
            // later updates it by HiRxno, so a download that stops before Insert leaves no row for
            // that update to match.
            var rxlog = new YbRxbillLog();
            rxlog.patnName = para.Name;
            rxlog.patnAge = dto.rxOtpinfo.patnAge.ToString();
            rxlog.gend = dto.rxOtpinfo.gend;
            rxlog.prscTime = dto.prscTime;
            rxlog.rxTraceCode = dto.rxTraceCode;
            rxlog.hiRxno = dto.hiRxno;
            // Joins patient name, hiRxno and the prescription time reformatted to 14 digits with
            // underscores, then the file suffix; for name "P", hiRxno "R1" and suffix "x" the
            // result is "P_R1_" plus 14 digits plus ".x". Convert.ToDateTime throws on an
            // unparseable prscTime, after para has been filled but before the log row is inserted.
            var rxFilePath = para.Name + "_" + dto.hiRxno + "_" + Convert.ToDateTime(dto.prscTime).ToString("yyyyMMddHHmmss") + "." + dto.fileSuffix;
            rxlog.rxFilePath = rxFilePath;
            rxlog.rx_fixmedins_code = dto.fixmedinsCode;
            rxlog.rx_fixmedins_name = dto.fixmedinsName;
            rxlog.medType = dto.rxOtpinfo.medType;
            rxlog.maindiagCode = dto.rxOtpinfo.maindiagCode;
            rxlog.maindiagName = dto.rxOtpinfo.maindiagName;
            rxlog.diseCondDscr = dto.rxOtpinfo.diseCondDscr;
            // rxFile is blanked before serializing so the logged rxResponse omits the file
            // content; para.RxFile still holds it because it was assigned earlier and strings are
            // immutable, and para.Obj (jt) also still contains it.
            dto.rxFile = "";
            var rxResponse = JsonConvert.SerializeObject(dto);
            rxlog.rxResponse = rxResponse;
            _rxLogDal.Insert(rxlog);

        }

        /// <summary>
        /// 电子处方下载
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        protected virtual string Post_7204(ref SiInterfaceParameter para)
        {
            DtoParam_7204 data = new DtoParam_7204();
            // Both values come from the RxQrcdDecode reply.
            data.epcToken = para.EpcToken;
            data.authRxno = para.AuthRxno;
            data.fixmedinsCode = _systemContext.Settings.MedicalInstitutionID;
            data.devInfo = _systemContext.Settings.CountryYbMedicalInstitutionName;
            data.ipInfo = GetIP();

            data.opter = (CurrentUser.Id ?? Guid.Empty).ToString("N").Substring(0, 30);
            data.opterName = CurrentUser.UserName;
            data.optinsNo = _systemContext.Settings.MedicalInstitutionID;
            return si.RxPost(data, "/fixmedins/rxInfoDld", ref para);
        }

        /// <summary>
        /// 电子处方信息核验
        /// </summary>
        /// <param name="para"></param>
        public virtual void RxInfoVerify(ref SiInterfaceParameter para)
        {
            para.Error = "";
            var sipara = Post_7205(ref para);
            var jt = GetRxOutput(sipara, ref para);
            if ((!string.IsNullOrWhiteSpace(para.Error)))
            {
                return;
            }

            if (jt == null)
            {
                para.Error = "电子处方信息核验接口返回信息异常！";
                return;
            }
            // Only a true "flag" lets the three signature values below be stored; RxSignVerifySn
            // is then required by Post_7206 for the review upload.
            var ifSuccess = (bool)jt["flag"];
            if (!ifSuccess)
            {
                para.Error = "电子处方信息核验失败！";
                return;
            }
            para.RxSignVerifySn = jt["rxSignVerifySn"].ToString();
            para.RxSignCertDn = jt["signCertDn"].ToString();
            para.RxSignCertSn = jt["signCertSn"].ToString();
        }

        /// <summary>
        /// 电子处方信息核验
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        protected virtual string Post_7205(ref SiInterfaceParameter para)
        {
            // Sends back what the download returned (hiRxno, rxTraceCode, rxFile) plus the
            // QR-derived epcToken; unlike the neighbouring requests it carries no operator, IP or
            // device fields.
            var data = new DtoParam_7205();
            data.hiRxno = para.HiRxno;
            data.fixmedinsCode = _systemContext.Settings.MedicalInstitutionID;
            data.rxTraceCode = para.RxTraceCode;
            data.rxFile = para.RxFile;
            data.epcToken = para.EpcToken;
            return si.RxPost(data, "/fixmedins/rxInfoVerify", ref para);
        }

        /// <summary>
        /// 电子处方审核信息上传
        /// </summary>
        /// <param name="para"></param>
        public virtual void RxChkUpld(ref SiInterfaceParameter para)
        {
            para.Error = "";
            var sipara = Post_7206(ref para);
            var jt = GetRxOutput(sipara, ref para);
            if ((!string.IsNullOrWhiteSpace(para.Error)))
            {
                return;
            }

            if (jt == null)
            {
                para.Error = "电子处方审核信息上传接口返回信息异常！";
                return;
            }
            // On a true flag the returned review serial is stored and written into the log row
            // that RxInfoDld inserted, together with the pharmacist's name, code and certificate
            // number taken from para.
            var ifSuccess = (bool)jt["flag"];
            if (!ifSuccess)
            {
                para.Error = "电子处方审核信息上传失败！";
                return;
            }
            para.RxChkBizSn = jt["rxChkBizSn"].ToString();
            _rxLogDal.UpdateRxChkBizSn(para.HiRxno, para.RxChkBizSn, para.PharName, para.PharCode, para.PharCertno);
        }

        /// <summary>
        /// Builds the pharmacist review upload. ecToken comes from para.PharEcToken rather than the
        /// patient's NotcToken, the opinion and status codes come from para, and rxChkTime is the
        /// local clock at send time in "yyyy-MM-dd HH:mm:ss" form.
        /// </summary>
        protected virtual string Post_7206(ref SiInterfaceParameter para)
        {
            var data = new DtoParam_7206();
            data.hiRxno = para.HiRxno;
            data.epcToken = para.EpcToken;
            data.ecToken = para.PharEcToken;
            data.fixmedinsCode = _systemContext.Settings.MedicalInstitutionID;
            data.fixmedinsName = _systemContext.Settings.CountryYbMedicalInstitutionName;
            data.pharCertType = para.PharCertType;
            data.pharCertno = para.PharCertno;
            data.pharName = para.PharName;
            data.pharCode = para.PharCode;
            data.rxChkOpnn = para.RxChkOpnn;
            data.rxChkStasCodg = para.RxChkStasCodg;
            data.rxChkTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            data.rxSignVerifySn = para.RxSignVerifySn;

            return si.RxPost(data, "/fixmedins/rxChkUpld", ref para);
        }

        /// <summary>
        /// 药品销售出库明细上传
        /// </summary>
        /// <param name="para"></param>
        public virtual void RxSelDrugUpld(ref SiInterfaceParameter para)
        {
            para.Error = "";
            var sipara = Post_7207(ref para);
            var jt = GetRxOutput(sipara, ref para);
            if ((!string.IsNullOrWhiteSpace(para.Error)))
            {
                return;
            }

            if (jt == null)
            {
                para.Error = "药品销售出库明细上传接口返回信息异常！";
                return;
            }
            var ifSuccess = (bool)jt["flag"];
            if (!ifSuccess)
            {
                para.Error = "药品销售出库明细上传失败";
                return;
            }
            // selStooutSn is the only value a successful upload keeps; Post_7208 sends it back to
            // cancel this upload.
            para.selStooutSn = jt["selStooutSn"].ToString();
        }

        /// <summary>
        /// 药品销售出库明细上传
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        protected virtual string Post_7207(ref SiInterfaceParameter para)
        {
            var data = new DtoParam_7207();
            data.hiRxno = para.HiRxno;
            data.fixmedinsCode = _systemContext.Settings.MedicalInstitutionID;
            data.fixmedinsName = _systemContext.Settings.CountryYbMedicalInstitutionName;
            // The re-check pharmacist and dispenser identity fields are always sent as empty
            // strings.
            data.rchkPharCertType = "";
            data.rchkPharCertno = "";
            data.rchkPharName = "";
            data.dspeerCertType = "";
            data.dspeerCertno = "";
            data.dspeerName = "";
            data.rxChkBizSn = para.RxChkBizSn;

            // hiFeesetlFlag is fixed to "1" here and in Post_7208, and psnCashPay is the caller's
            // PerPay converted with ToString.
            data.hiFeesetlFlag = "1";
            data.psnCashPay = para.PerPay.ToString();

            var list = new List<rxSaleDrugDetl>();
            // One detail row per sale line. Every row shares para.SaleNo as both retail document
            // and stock-out number, and each is stamped with DateTime.Now as it is built, so rows
            // of one sale can differ by a second. A null saleList throws here; an empty one sends
            // an empty detail list.
            foreach (SaleListDto item in para.saleList)
            {
                var salelist = new rxSaleDrugDetl();
                salelist.rtalDocno = para.SaleNo;
                salelist.stooutNo = para.SaleNo;
                salelist.stooutTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                salelist.medListCodg = item.ProjectCode;
                salelist.medinsListCodg = item.GoodCode;
                salelist.drugProdname = item.ProductName;
                salelist.drugGenname = item.GoodName;
                salelist.drugSpec = item.Spec;
                salelist.drugDosform = item.Dosform;
                salelist.prdrName = item.Factory;
                salelist.aprvno = item.Aprvno;
                salelist.manuLotnum = item.BatchNo;
                salelist.drugProdBarc = item.GoodBarCode;
                salelist.shelfLoc = "";
                // Quantity is sent as text with the line's unit, while drugSumamt is always "0"
                // and shelfLoc empty, so no per-drug amount is reported.
                salelist.drugTotlcnt = item.Quantity.ToString();
                salelist.drugTotlcntEmp = item.Unit;
                salelist.drugSumamt = "0";
                list.Add(salelist);
            }
            data.rxSaleDrugDetl = list;

            return si.RxPost(data, "/fixmedins/rxSelDrugUpld", ref para);

        }

        /// <summary>
        /// 药品销售出库明细撤销
        /// </summary>
        /// <param name="para"></param>
        public virtual void RxSelDrugWrif(ref SiInterfaceParameter para)
        {
            para.Error = "";
            var sipara = Post_7208(ref para);
            var jt = GetRxOutput(sipara, ref para);
            if ((!string.IsNullOrWhiteSpace(para.Error)))
            {
                return;
            }

            if (jt == null)
            {
                para.Error = "药品销售出库明细撤销接口返回信息异常！";
                return;
            }
            // Unlike the upload, success stores nothing in para; a false flag only sets
            // para.Error.
            var ifSuccess = (bool)jt["flag"];
            if (!ifSuccess)
            {
                para.Error = "药品销售出库明细撤销失败";
            }
        }

        /// <summary>
        /// 药品销售出库明细撤销
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        protected virtual string Post_7208(ref SiInterfaceParameter para)
        {
            // The cancellation identifies the upload by hiRxno plus selStooutSn, both left in para
            // by the download and upload steps.
            var data = new DtoParam_7208();
            data.hiRxno = para.HiRxno;
            data.fixmedinsCode = _systemContext.Settings.MedicalInstitutionID;

            data.hiFeesetlFlag = "1";
            data.selStooutSn = para.selStooutSn;

            return si.RxPost(data, "/fixmedins/rxSelDrugWrif", ref para);
        }

        /// <summary>
        ///电子处方药物查询
        /// </summary>
        /// <param name="para"></param>
        public virtual void RxcircDrugQuery(ref SiInterfaceParameter para)
        {
            para.Error = "";
            var sipara = Post_7209(ref para);
            var jt = GetRxOutput(sipara, ref para);
            if ((!string.IsNullOrWhiteSpace(para.Error)))
            {
                return;
            }

            if (jt == null)
            {
                para.Error = "电子处方药品目录查询返回信息异常！";
                return;
            }
            // The raw reply goes back in para.Obj; which page it holds is set by para.page_num and
            // para.page_size in Post_7209.
            para.Obj = jt;
        }

        /// <summary>
        /// 电子处方药物查询
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        protected virtual string Post_7209(ref SiInterfaceParameter para)
        {
            var data = new DtoParam_7209();
            data.fixmedinsCode = _systemContext.Settings.MedicalInstitutionID;
            // The list code filter comes from para.hilist_code.
            data.medListCodg = para.hilist_code;
            data.pageNum = para.page_num;
            data.pageSize = para.page_size;

            return si.RxPost(data, "/fixmedins/circDrugQuery", ref para);
        }

        /// <summary>
        /// 电子处方药品库存信息查询
        /// </summary>
        /// <param name="para"></param>
        public virtual void RxdrugInfoListQuery(ref SiInterfaceParameter para)
        {
            para.Error = "";
            var sipara = Post_RxdurgInfo(ref para);
            var jt = GetRxOutput(sipara, ref para);
            if (!string.IsNullOrWhiteSpace(para.Error))
            {
                return;
            }

            if (jt == null)
            {
                para.Error = " 电子处方药品库存信息查询返回信息异常！";
                return;
            }
            // Unlike RxcircDrugQuery, the reply is deserialized into Reuslt_drugInfoList before
            // being placed in para.Obj, so callers receive a typed object.
            Reuslt_drugInfoList dto = JsonConvert.DeserializeObject<Reuslt_drugInfoList>(jt.ToString());
            para.Obj = dto;
        }

        /// <summary>
        /// 电子处方药品库存信息查询
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        protected virtual string Post_RxdurgInfo(ref SiInterfaceParameter para)
        {
            DtoParam_drugInfoList data = new DtoParam_drugInfoList();
            data.fixmedinsCode = _systemContext.Settings.MedicalInstitutionID;
            data.fixmedinsHilistId = para.GoodName;//指定查询的内部平台id
            data.lastUpdtTime = para.updt_time;
            data.medListCodg = para.CountryCode;

            data.pageNum = para.page_num;
            data.pageSize = para.page_size;
            return si.RxPost(data, "/drugInfoListQuery", ref para);
        }
        #endregion 处方服务


        /// <summary>
        /// 设备检查医嘱接收
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        public virtual void FaceHisCallAtten(ref SiInterfaceParameter para)
        {

        }

        /// <summary>
        /// 药品目录批量同步
        /// </summary>
        /// <param name="para"></param>
        public void RxdrugListBatchSync(ref SiInterfaceParameter para)
        {
            // para.Obj is both input and output. Post_drugListBatchSync reads a listspmx from it,
            // and on success it is replaced with the Result_drugListBatchSync; if an error is
            // reported, the input object stays there.
            para.Error = "";
            var sipara = Post_drugListBatchSync(ref para);
            var jt = GetRxOutput(sipara, ref para);
            if (string.IsNullOrWhiteSpace(para.Error))
            {
                if (jt == null)
                {
                    para.Error = "删除平台医保目录关系失败！";
                    return;
                }
                Result_drugListBatchSync dto = JsonConvert.DeserializeObject<Result_drugListBatchSync>(jt.ToString());
                para.Obj = dto;
            }
        }

        /// <summary>
        /// 药品目录批量同步
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        protected virtual string Post_drugListBatchSync(ref SiInterfaceParameter para)
        {
            var data = new DtoParam_drugListBatchSync();
            var list = new List<FixMedinsDrugUpdateDTOList>();
            var druginfo = new FixMedinsDrugUpdateDTOList();
            // The cast throws InvalidCastException if para.Obj holds another type, and a null Obj
            // fails at the first property read. Only this single item is sent, wrapped in a
            // one-element list, with stasCodg, rxFlag and ValiFlag fixed to "0".
            var goods = (listspmx)para.Obj;
            druginfo.fixmedinsCode = goods.fixmedinsCode;
            druginfo.fixmedinsHilistId = goods.fixmedinsHilistId;
            druginfo.medListCodg = goods.medListCodg;
            druginfo.inv = goods.inv;
            druginfo.selPric = goods.selPric;
            druginfo.stasCodg = "0";
            druginfo.rxFlag = "0";
            druginfo.ValiFlag = "0";
            list.Add(druginfo);
            data.fixMedinsDrugUpdateDTOList = list;

            return si.RxPost(data, "/drugListBatchSync", ref para);
        }

        #region 监管码
        /// <summary>
        /// 药品自编码信息备案
        /// </summary>
        /// <param name="para"></param>
        public void MonCodeReport(ref SiInterfaceParameter para)
        {
            // para.Error is not cleared here, unlike the prescription methods, so a message left
            // by an earlier call makes this skip its result handling; the other supervision-code
            // methods below behave the same way. A null data leaves para.Obj as it was.
            var sipara = Post_S3801(ref para);
            var callResult = this.GetOutput<DtoResult_S3801>(sipara, ref para);
            if (string.IsNullOrWhiteSpace(para.Error))
            {
                if (callResult == null)
                {
                    para.Error = "未查询到数据！";
                    return;
                }
                var item = callResult.data;
                if (item != null)
                {
                    para.Obj = item;
                }
            }
        }

        /// <summary>
        /// 取消自编码
        /// </summary>
        /// <param name="para"></param>
        public void MonCodeReportQuit(ref SiInterfaceParameter para)
        {
            var sipara = Post_S3802(ref para);
            var callResult = this.GetOutput<DtoResult_S3802>(sipara, ref para);
            if (string.IsNullOrWhiteSpace(para.Error))
            {
                if (callResult == null)
                {
                    para.Error = "未查询到数据！";
                    return;
                }
                var listItems = callResult.data;
                if (listItems != null)
                {
                    // ConvertAll boxes each typed entry as object so the list fits
                    // para.listObject; a null data list leaves listObject unchanged.
                    var list = listItems.ConvertAll(s =>
                    {
                        return (object)s;
                    });
                    para.listObject = list;
                }
            }
        }

        /// <summary>
        /// 监管码查询电子监管码
        /// </summary>
        /// <param name="para"></param>
        public void MonCodeReportQuery(ref SiInterfaceParameter para)
        {
            var sipara = Post_S3803(ref para);
            var callResult = this.GetOutput<DtoResult_S3803>(sipara, ref para);
            if (string.IsNullOrWhiteSpace(para.Error))
            {
                if (callResult == null)
                {
                    para.Error = "未查询到数据！";
                    return;
                }
                var listItems = callResult.data;
                if (listItems != null)
                {
                    var list = listItems.ConvertAll(s =>
                    {
                        return (object)s;
                    });
                    para.listObject = list;
                }
            }
        }

        /// <summary>
        ///移除规集-S3805
        /// </summary>
        /// <param name="para"></param>
        public void MonCodeRepairQuit(ref SiInterfaceParameter para)
        {
            //按接口文档，这个接口没有返回值，只是成功后返回个S0001，所以不用获取报文延签要处理
            Post_S3805(ref para);
        }


        /// <summary>
        /// 规集查询
        /// </summary>
        /// <param name="para"></param>
        public void MonCodeRepairQuery(ref SiInterfaceParameter para)
        {
            // Same shape as MonCodeReportQuery, reading DtoResult_S3806 from Post_S3806 into
            // para.listObject.
            var sipara = Post_S3806(ref para);
            var callResult = this.GetOutput<DtoResult_S3806>(sipara, ref para);
            if (string.IsNullOrWhiteSpace(para.Error))
            {
                if (callResult == null)
                {
                    para.Error = "未查询到数据！";
                    return;
                }
                var listItems = callResult.data;

                if (listItems != null)
                {
                    var list = listItems.ConvertAll(s =>
                    {
                        return (object)s;
                    });
                    para.listObject = list;
                }
            }
        }
        #endregion 监管码


        #region 一码付

        /// <summary>
        /// 查询用户一码付签约状态
        /// </summary>
        /// <param name="para"></param>
        public virtual void OneCodePaySignedQuery(ref SiInterfaceParameter para)
        {
            para.Error = "";
            var sipara = Post_OneCodeSignedQuery(ref para);
            var callResult = this.GetOutput<DtoResult_OneCodeSignedQuery>(sipara, ref para);
            if (string.IsNullOrWhiteSpace(para.Error))
            {
                if (callResult == null)
                {
                    para.Error = "查询用户一码付状态接口返回信息异常！";
                    return;
                }
                // stasFlag "0" and "2" are rejected, with the service's abnRea reason appended to
                // the message. Any other value, including a missing one, counts as usable, and the
                // payment-channel names are copied into para.
                if (callResult.stasFlag == "0")
                {
                    para.Error = "未签约不可用！" + callResult.abnRea;
                    return;
                }
                if (callResult.stasFlag == "2")
                {
                    para.Error = "已签约不可用！" + callResult.abnRea;
                    return;
                }
                para.PayChnlName = callResult.payChnlName;
                para.PayChnlUserName = callResult.payChnlUserName;
            }
        }

        /// <summary>
        /// 查询用户一码付签约状态
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        protected virtual string Post_OneCodeSignedQuery(ref SiInterfaceParameter para)
        {
            var data = new DtoParam_OneCodeSignedQuery();
            // The token is para.NotcToken from NotcDecoding or NotcPwdCheck; operator ID and name
            // come from settings rather than CurrentUser, and the device is identified by its MAC
            // and IP.
            data.token = para.NotcToken;
            data.orgCodg = _systemContext.Settings.MedicalInstitutionID;
            data.orgName = _systemContext.Settings.CountryYbMedicalInstitutionName;
            data.opterId = _systemContext.Settings.CountryOpter;
            data.opterName = _systemContext.Settings.CountryOpterName;
            var mac = GetMac();
            var ip = GetIP();
            data.devId = mac;
            data.devIP = ip;

            // The DTO is wrapped in DtoParamInput.data and sent with para.sign_no and
            // para.insuplc_admdvs through si.Post, not RxPost.
            var input = new DtoParamInput();
            input.data = data;
            return si.Post(input, "/cfc/api/signedQuery", para.sign_no, para.insuplc_admdvs, ref para);
        }

        /// <summary>
        /// 一码付付款凭据获取
        /// </summary>
        /// <param name="para"></param>
        public virtual void OneCodePayGenPayCert(ref SiInterfaceParameter para)
        {
            para.Error = "";
            var sipara = Post_OneCodeGenPayCert(ref para);
            var callResult = this.GetOutput<DtoResult_OneCodeGenPayCert>(sipara, ref para);
            if (string.IsNullOrWhiteSpace(para.Error))
            {
                if (callResult == null)
                {
                    para.Error = "一码付付款凭据获取接口返回信息异常！";
                    return;
                }
                // On success the returned payCert and both channel names are copied into para.
                para.PayCert = callResult.payCert;
                para.PayChnlName = callResult.payChnlName;
                para.PayChnlUserName = callResult.payChnlUserName;
            }
        }

        /// <summary>
        /// 一码付付款凭据获取
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        protected virtual string Post_OneCodeGenPayCert(ref SiInterfaceParameter para)
        {
            var data = new DtoParam_OneCodeGenPayCert();
            data.token = para.NotcToken;
            data.orgCodg = _systemContext.Settings.MedicalInstitutionID;
            data.orgName = _systemContext.Settings.CountryYbMedicalInstitutionName;
            data.opterId = _systemContext.Settings.CountryOpter;
            data.opterName = _systemContext.Settings.CountryOpterName;
            var mac = GetMac();
            var ip = GetIP();
            data.devId = mac;
            data.devIP = ip;
            // ownPaySetlAmt is para.PerPay as text, the same amount Post_7207 sends as psnCashPay.
            data.ownPaySetlAmt = para.PerPay.ToString();
            // Next(0, 99) yields 0 to 98, padded to three digits, so 7 becomes "007". The serial
            // is the institution ID plus a 14-digit local timestamp plus those three digits, so
            // two requests in the same second are told apart only by the random part.
            var rd = new Random().Next(0, 99).ToString().PadLeft(3, '0');
            data.fixmedinsTrnsSn = _systemContext.Settings.MedicalInstitutionID + DateTime.Now.ToString("yyyyMMddHHmmss") + rd;

            var input = new DtoParamInput();
            input.data = data;
            return si.Post(input, "/cfc/api/signedQuery", para.sign_no, para.insuplc_admdvs, ref para);
        }

        #endregion 一码付
    }
}
