/*
 * Base service for medical insurance platform calls: the constructor requires a channel of type
 * TChannel plus a set of data-access objects. The methods post requests through that channel and
 * turn the JSON replies into typed results. Methods that take a SiInterfaceParameter by ref report
 * failure by writing its Error text instead of throwing. The GetOutput family checks that Error
 * first, so once one step has failed every later parse returns null. Login reuses a sign-in number
 * saved for the current user on the same calendar day, and otherwise posts 9001 and stores the new
 * number. GetInformationRoute dispatches on para.infno: the directory codes go through the
 * DownloadDirectory130N loop of post, file download, unzip and parse, while the other codes post
 * once and copy the returned list and paging counts into para.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Medical;
using Jalvanor.Erp.Dals.YiBao;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Medical.SiService.Shims;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Jalvanor.Erp.Models.YiBao.SdkDto.OnlinePwd;
using Jalvanor.Erp.Models.YiBao.SdkDto.Standard;
using Jalvanor.Erp.Models.YiBao.SdkDto.Yb1304;
using Jalvanor.Erp.Models.YiBao.SdkDto.Yb1312;
using Jalvanor.Erp.Models.YiBao.SdkDto.Yb1316;
using Jalvanor.Erp.Models.YiBao.SdkDto.Yb1317;
using Jalvanor.Erp.Models.YiBao.SdkDto.Yb1318;
using Jalvanor.Erp.Models.YiBao.SdkDto.Yb1319;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Jalvanor.Erp.Medical.SiService
{
    public abstract partial class MedicalSiService<TChannel> : Jalvanor.Erp.Medical.Abstractions.SDK.IMedicalSiService, ISiInterfaceUtility
        where TChannel : IMedicalSiChannel
    {
        /// <summary>
        /// The channel given to the constructor; the GetYbDictionaryLabel, InitCardBus, SmDecrypt
        /// and Post calls in this class are all made on it.
        /// </summary>
        protected readonly TChannel si;
        protected readonly ICurrentUser CurrentUser;
        protected readonly ISystemContext _systemContext;
        protected readonly YbRxBillLogDal _rxLogDal;
        protected readonly YbDictionaryDal _dictDal;
        protected readonly YbReversalLogDal _reversalLogDal;
        protected readonly YbAttenLogDal _attenLogDal;
        protected readonly GoodsBaseinfoDal _goodsBaseinfoDal;
        protected readonly YbBillLogDal _billLogDal;
        protected readonly YbCallLogDal _callLogDal;
        protected readonly YbLiquidationApplyDal _liquidationDal;
        protected readonly YbSignInDal _signInDal;
        protected readonly Yb1301Dal DirWesternDal;
        protected readonly Yb1302Dal DirYinpianDal;
        protected readonly Yb1306Dal DirConsumablesDal;
        protected readonly Yb1309Dal DirOpspdiseDal;
        protected readonly SYbdirectoryversionDal DirVersionDal;
        /// <summary>
        /// These two format strings are not readonly, so a derived class can replace them; the
        /// methods shown here format dates with their own literals.
        /// </summary>
        protected string DateFormat = "yyyy-MM-dd";
        protected string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Every dependency is mandatory: each argument is checked, and a null one throws
        /// ArgumentNullException naming that parameter, so no readonly field is null after
        /// construction.
        /// </summary>
        protected MedicalSiService(TChannel si, ICurrentUser currentUser, ISystemContext systemContext, YbRxBillLogDal rxLogDal, YbDictionaryDal dictDal, YbReversalLogDal reversalLogDal, YbAttenLogDal attenLogDal, GoodsBaseinfoDal goodsBaseinfoDal, YbBillLogDal billLogDal, YbCallLogDal callLogDal, YbLiquidationApplyDal liquidationDal, YbSignInDal signInDal, Yb1301Dal dirWesternDal, Yb1302Dal dirYinpianDal, Yb1306Dal dirConsumablesDal, Yb1309Dal dirOpspdiseDal, SYbdirectoryversionDal dirVersionDal)
        {
            this.si = si ?? throw new ArgumentNullException(nameof(si));
            CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
            _systemContext = systemContext ?? throw new ArgumentNullException(nameof(systemContext));
            _rxLogDal = rxLogDal ?? throw new ArgumentNullException(nameof(rxLogDal));
            _dictDal = dictDal ?? throw new ArgumentNullException(nameof(dictDal));
            _reversalLogDal = reversalLogDal ?? throw new ArgumentNullException(nameof(reversalLogDal));
            _attenLogDal = attenLogDal ?? throw new ArgumentNullException(nameof(attenLogDal));
            _goodsBaseinfoDal = goodsBaseinfoDal ?? throw new ArgumentNullException(nameof(goodsBaseinfoDal));
            _billLogDal = billLogDal ?? throw new ArgumentNullException(nameof(billLogDal));
            _callLogDal = callLogDal ?? throw new ArgumentNullException(nameof(callLogDal));
            _liquidationDal = liquidationDal ?? throw new ArgumentNullException(nameof(liquidationDal));
            _signInDal = signInDal ?? throw new ArgumentNullException(nameof(signInDal));
            DirWesternDal = dirWesternDal ?? throw new ArgumentNullException(nameof(dirWesternDal));
            DirYinpianDal = dirYinpianDal ?? throw new ArgumentNullException(nameof(dirYinpianDal));
            DirConsumablesDal = dirConsumablesDal ?? throw new ArgumentNullException(nameof(dirConsumablesDal));
            DirOpspdiseDal = dirOpspdiseDal ?? throw new ArgumentNullException(nameof(dirOpspdiseDal));
            DirVersionDal = dirVersionDal ?? throw new ArgumentNullException(nameof(dirVersionDal));
        }

        /// <summary>
        /// Delegates entirely to the channel with no caching or fallback here, so an unknown type
        /// or key yields whatever the channel returns.
        /// </summary>
        public virtual string GetYbDictionaryLabel(string type, string key)
        {
            var medicalChannel = si;
            return medicalChannel.GetYbDictionaryLabel(type, key);
        }

        /// <summary>
        /// Takes the first interface that is up and is neither loopback nor tunnel, in the order
        /// GetAllNetworkInterfaces lists them, so with several active adapters the result depends
        /// on that order; no match, or any exception, gives an empty string.
        /// </summary>
        protected virtual string GetMac()
        {
            try
            {
                var networkInterface = NetworkInterface.GetAllNetworkInterfaces()
                    .FirstOrDefault(n => n.OperationalStatus == OperationalStatus.Up
                                         && n.NetworkInterfaceType != NetworkInterfaceType.Loopback
                                         && n.NetworkInterfaceType != NetworkInterfaceType.Tunnel);
                if (networkInterface == null)
                    return "";

                // BitConverter.ToString writes the bytes as upper-case hex pairs joined by '-',
                // which the return step turns into ':', e.g. bytes 0A 1B 2C 3D 4E 5F become
                // 0A:1B:2C:3D:4E:5F.
                var physicalAddress = networkInterface.GetPhysicalAddress();
                if (physicalAddress == null)
                    return "";

                // 将字节数组转换为带分隔符的字符串
                return BitConverter.ToString(physicalAddress.GetAddressBytes()).Replace('-', ':');
            }
            catch
            {
                return "";
            }
            
        }

        /// <summary>
        /// Resolves the local host name through DNS and takes the first IPv4 address, skipping IPv6
        /// entries; a failed lookup or a list with no IPv4 address gives an empty string.
        /// </summary>
        protected virtual string GetIP()
        {
            // 获取本机ip
            try
            {
                var ipAddress = Dns.GetHostEntry(Dns.GetHostName()).AddressList
         .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                return ipAddress?.ToString() ?? "";
            }
            catch
            {
                return "";
            }
            
        }


        /// <summary>
        /// 处理国家平台的返回值
        /// </summary>
        /// <param name="response"></param>
        /// <param name="para"></param>
        protected virtual JToken? GetOutput(string response, ref SiInterfaceParameter para)
        {
            // An Error already set by an earlier step short-circuits parsing, so a chain of calls
            // keeps the first error instead of overwriting it.
            if (!string.IsNullOrWhiteSpace(para.Error)) return null;
            if (string.IsNullOrWhiteSpace(response))
            {
                para.Error = "调用医保接口异常！";
                return null;
            }
            try
            {
                var json = JObject.Parse(response);
                // A non-zero infcode sets Error only when err_msg is present and non-blank;
                // int.Parse throws on a non-numeric infcode, and the catch below turns that into
                // an Error.
                if (json["infcode"] != null && json["err_msg"] != null && !string.IsNullOrWhiteSpace(json["err_msg"].ToString()) && int.Parse(json["infcode"].ToString()) != 0)
                {
                    para.Error = "医保接口调用异常，接口返回信息： \r\n" + json["err_msg"].ToString();
                }

                // Only infcode 0 returns the output node, e.g. infcode -1 with an err_msg sets
                // Error and falls through to null; a reply without infcode returns null and leaves
                // Error as it was.
                if (json["infcode"] != null && int.Parse(json["infcode"].ToString()) == 0)
                {
                    return json["output"];
                }
            }
            catch (Exception ex)
            {
                para.Error = "医保接口返回信息异常！\r\n" + ex.ToString();
            }
            return null;
        }
        /// <summary>
        /// Typed variant: deserializes into DtoResult&lt;T&gt; with null values ignored, treats any
        /// non-zero infcode as an error whatever err_msg holds, and appends the raw response to the
        /// message.
        /// </summary>
        protected virtual T? GetOutput<T>(string response, ref SiInterfaceParameter para) where T : class, new()
        {
            if (!string.IsNullOrWhiteSpace(para.Error)) return null;
            if (string.IsNullOrWhiteSpace(response))
            {
                para.Error = "调用医保接口异常！";
                return null;
            }

            try
            {
                var settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                };
                var json = JsonConvert.DeserializeObject<Jalvanor.Erp.Models.YiBao.SdkDto.DtoResult<T>>(response, settings);
                if (json == null)
                {
                    para.Error = "医保接口返回信息异常！\r\n" + response;
                    return null;
                }

                if (json.infcode != 0)
                {
                    para.Error = "医保接口调用异常，接口返回信息： \r\n" + json.err_msg + "\r\n详细信息：" + response;
                    return null;
                }

                // With infcode 0 the output can still be null, so callers such as Login check for
                // null separately from Error.
                return json.output;
            }
            catch (Exception ex)
            {
                para.Error = "医保接口返回信息异常！\r\n" + ex.ToString();
            }
            return null;
        }


        /// <summary>
        /// Same flow as the typed GetOutput, but for a reply shaped as
        /// NotcOnlinePwdCheckDtoResult&lt;T&gt;, where success is code 0 and the payload is data
        /// rather than output.
        /// </summary>
        protected virtual T? GetPwdCheckOutput<T>(string response, ref SiInterfaceParameter para) where T : class, new()
        {
            if (!string.IsNullOrWhiteSpace(para.Error)) return null;
            if (string.IsNullOrWhiteSpace(response))
            {
                para.Error = "调用电子凭证线上密码核验接口异常！";
                return null;
            }

            try
            {
                var settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                };
                var json = JsonConvert.DeserializeObject<NotcOnlinePwdCheckDtoResult<T>>(response, settings);
                if (json == null)
                {
                    para.Error = "电子凭证线上密码核验接口返回信息异常！\r\n" + response;
                    return null;
                }

                if (json.code != 0)
                {
                    para.Error = "电子凭证线上密码核验接口调用异常，接口返回信息： \r\n" + json.message + "\r\n详细信息：" + response;
                    return null;
                }

                return json.data;
            }
            catch (Exception ex)
            {
                para.Error = "电子凭证线上密码核验接口返回信息异常！\r\n" + ex.ToString();
            }
            return null;
        }

        /// <summary>
        /// Parses a reply with code, message and encData fields; on success the encrypted payload
        /// is decrypted with the CountryRxAppId and CountryRxAppSecret settings and parsed again as
        /// JSON.
        /// </summary>
        protected virtual JToken? GetRxOutput(string response, ref SiInterfaceParameter para)
        {
            if (!string.IsNullOrWhiteSpace(para.Error)) return null;
            if (string.IsNullOrWhiteSpace(response))
            {
                para.Error = "调用电子处方接口异常！";
                return null;
            }
            try
            {
                var json = JObject.Parse(response);
                if (json == null)
                {
                    para.Error = "调用电子处方接口异常！\r\n" + response;
                    return null;
                }
                // A non-zero code records message as the Error and then falls through to return
                // null.
                if (json["code"] != null && int.Parse(json["code"].ToString()) != 0)
                {
                    para.Error = "调用电子处方接口异常，接口返回信息： \r\n" + json["message"].ToString();
                }

                // Code 0 with a missing or blank encData returns null without setting Error, so
                // callers must handle a null result with an empty Error.
                if (json["code"] != null && int.Parse(json["code"].ToString()) == 0 && json["encData"] != null && !string.IsNullOrWhiteSpace(json["encData"].ToString()))
                {
                    //解密
                    var medicalChannel = si;
                    var sthyJsonData = medicalChannel.SmDecrypt(json["encData"].ToString(), _systemContext.Settings.CountryRxAppId, _systemContext.Settings.CountryRxAppSecret);
                    if (string.IsNullOrWhiteSpace(sthyJsonData))
                    {
                        para.Error = "解密失败！";
                        return null;
                    }
                    ErrorHandler.YBLog("解密后", "", sthyJsonData);
                    // JToken.Parse throws on decrypted text that is not JSON; the catch below
                    // records that as Error.
                    return JToken.Parse(sthyJsonData);
                }
            }
            catch (Exception ex)
            {
                para.Error = "电子处方接口返回信息异常！\r\n" + ex.ToString();
            }
            return null;
        }




        /// <summary>
        /// 登录（获取签到编号）
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        public virtual string Login(ref SiInterfaceParameter para)
        {
            var err = "";
            var medicalChannel = si;
            // A failed initialization ends login before any sign-in lookup; an Error already set
            // by InitCardBus is kept, otherwise the out message is wrapped into a new Error.
            if (!medicalChannel.InitCardBus(ref para, out err))
            {
                if (string.IsNullOrWhiteSpace(para.Error))
                    para.Error = "读卡器初始化异常，需要重新启动读卡程序！\r\n详细信息：" + err;
                return "";
            }

            //判断签到是否有效
            var ubsignInfo = _signInDal.GetUserByCode(CurrentUser.UserCode);
            // A stored sign number is reused only when SignNoUsefulTime parses as a date on
            // today's calendar date, e.g. a value from 23:50 yesterday is rejected and a new 9001
            // call is made.
            if (ubsignInfo != null && !string.IsNullOrWhiteSpace(ubsignInfo.SignNo) && !string.IsNullOrWhiteSpace(ubsignInfo.SignNoUsefulTime) && DateTime.TryParse(ubsignInfo.SignNoUsefulTime, out var signnousertime) && signnousertime.ToString("yyyy-MM-dd") == DateTime.Now.ToString("yyyy-MM-dd"))
            {
                para.sign_no = ubsignInfo.SignNo;
                return ubsignInfo.SignNo;
            }


            // On an error the method returns the Error text itself, while the other failure paths
            // return an empty string, so callers should test para.Error rather than the return
            // value.
            var response = Post_9001(ref para);

            //处理返回值
            var output = GetOutput<DtoResult_9001>(response, ref para);
            if (!string.IsNullOrWhiteSpace(para.Error))
                return para.Error;

            if (output == null)
            {
                para.Error = "医保接口返回信息异常！";
                return "";
            }
            // The new number is set on para and then saved with its sign_time for the current
            // user; that saved time is what the same-day check above reads on the next call.
            para.sign_no = output.signinoutb.sign_no;

            //保存签到时间
            _signInDal.UpdateSignInfo(CurrentUser.UserCode, output.signinoutb.sign_no, output.signinoutb.sign_time);


            return output.signinoutb.sign_no;
        }


        /// <summary>
        /// 签退
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        public virtual void LoginOff(ref SiInterfaceParameter para)
        {

        }





        #region 信息管理




        #region 目录下载相关(1301/1302或者1306/1309)
        /// <summary>
        /// 办理业务路口
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        public virtual string GetInformationRoute(ref SiInterfaceParameter para)
        {
            // Every branch returns an empty string, so results always come back through para:
            // listObject, recordCounts, pages and, for directories, version.
            string response = "";
            // The nine directory codes share one download loop and return at once; its results are
            // left in para.version, para.recordCounts and para.listObject.
            if (para.infno == "1301" || para.infno == "1302" || para.infno == "1303" || para.infno == "1305" || para.infno == "1306" || para.infno == "1307" || para.infno == "1309" || para.infno == "1314" || para.infno == "1315")
            {
                DownloadDirectory130N(ref para);
                return "";
            }
            else if (para.infno == "1304")
            {
                // 1304, 1312 and 1316 to 1319 follow one pattern: post, parse into the matching
                // DtoResult type, then box each data row to object for listObject and copy the
                // paging counts.
                response = Post_1304(ref para);

                var output = GetOutput<DtoResult_1304>(response, ref para);

                if (!string.IsNullOrWhiteSpace(para.Error))
                    return "";
                if (output == null)
                {
                    para.Error = "医保接口返回信息异常！";
                    return "";
                }


                var list = output.data;
                if (list != null)
                {
                    // listObject is replaced only when data is non-null; with a null list it keeps
                    // whatever the caller passed in, while recordCounts and pages are still
                    // overwritten.
                    List<object> o1 = list.ConvertAll(s => (object)s);
                    para.listObject = o1;
                }

                para.recordCounts = output.recordCounts;
                para.pages = output.pages;
            }
            else if (para.infno == "1312")
            {
                response = Post_1312(ref para);

                var output = GetOutput<DtoResult_1312>(response, ref para);

                if (!string.IsNullOrWhiteSpace(para.Error))
                    return "";

                if (output == null)
                {
                    para.Error = "医保接口返回信息异常！";
                    return "";
                }


                var list = output.data;
                if (list != null)
                {
                    List<object> o1 = list.ConvertAll(s => (object)s);
                    para.listObject = o1;
                }

                para.recordCounts = output.recordCounts;
                para.pages = output.pages;
            }


            else if (para.infno == "1316")
            {
                response = Post_1316(ref para);

                var output = GetOutput<DtoResult_1316>(response, ref para);

                if (!string.IsNullOrWhiteSpace(para.Error))
                    return "";

                if (output == null)
                {
                    para.Error = "医保接口返回信息异常！";
                    return "";
                }

                var list = output.data;
                if (list != null)
                {
                    List<object> o1 = list.ConvertAll(s => (object)s);
                    para.listObject = o1;
                }
                para.recordCounts = output.recordCounts;
                para.pages = output.pages;
            }
            else if (para.infno == "1317")
            {
                response = Post_1317(ref para);

                var output = GetOutput<DtoResult_1317>(response, ref para);

                if (!string.IsNullOrWhiteSpace(para.Error))
                    return "";

                if (output == null)
                {
                    para.Error = "医保接口返回信息异常！";
                    return "";
                }

                var list = output.data;
                if (list != null)
                {
                    List<object> o1 = list.ConvertAll(s => (object)s);
                    para.listObject = o1;
                }
                para.recordCounts = output.recordCounts;
                para.pages = output.pages;
            }
            else if (para.infno == "1318")
            {
                response = Post_1318(ref para);

                var output = GetOutput<DtoResult_1318>(response, ref para);

                if (!string.IsNullOrWhiteSpace(para.Error))
                    return "";

                if (output == null)
                {
                    para.Error = "医保接口返回信息异常！";
                    return "";
                }

                var list = output.data;
                if (list != null)
                {
                    List<object> o1 = list.ConvertAll(s => (object)s);
                    para.listObject = o1;
                }
                para.recordCounts = output.recordCounts;
                para.pages = output.pages;
            }
            else if (para.infno == "1319")
            {
                response = Post_1319(ref para);

                var output = GetOutput<DtoResult_1319>(response, ref para);

                if (!string.IsNullOrWhiteSpace(para.Error))
                    return "";

                if (output == null)
                {
                    para.Error = "医保接口返回信息异常！";
                    return "";
                }

                var list = output.data;
                if (list != null)
                {
                    List<object> o1 = list.ConvertAll(s => (object)s);
                    para.listObject = o1;
                }
                para.recordCounts = output.recordCounts;
                para.pages = output.pages;
            }
            else if (para.infno == "100001")
            {
                // The policy items of one settlement, by person, visit and settlement id (YbPage100001).
                var input = new DtoParam_100001 { psn_No = para.PersonalCode, mdtrt_Id = para.HospitalNumber, setl_Id = para.SettlementNumber };
                // Unlike the other branches, this one builds its request inline and posts straight
                // through the channel, passing para.sign_no and para.insuplc_admdvs.
                response = si.Post(new DtoParamInput { data = input }, "100001", para.sign_no, para.insuplc_admdvs, ref para);

                // The reply's output is a bare list with no paging fields, so this branch sets
                // only listObject.
                var output = GetOutput<List<DtoResult_100001>>(response, ref para);

                if (!string.IsNullOrWhiteSpace(para.Error))
                    return "";

                if (output == null)
                {
                    para.Error = "医保接口返回信息异常！";
                    return "";
                }

                para.listObject = output.ConvertAll(s => (object)s);
            }




            // An infno matching no branch reaches here without any call and without touching para.
            return "";
        }

        /// <summary>
        /// Gives the directory name passed to DirVersionDal for reading and updating versions; an
        /// unknown code is returned as is, and null becomes an empty string.
        /// </summary>
        private static string DirectoryTypeText(string infno)
        {
            switch (infno)
            {
                case "1301": return "西药中成药目录下载";
                case "1302": return "中药饮片目录下载";
                case "1303": return "医疗机构制剂目录下载";
                case "1305": return "医疗服务项目目录下载";
                case "1306": return "医用耗材目录下载";
                case "1307": return "疾病与诊断目录下载";
                case "1309": return "门诊慢特病种目录下载";
                case "1314": return "中医疾病目录下载";
                case "1315": return "中医症候目录下载";
                default: return infno ?? "";
            }
        }

        /// <summary>
        /// 1301/1302/1303/1305/1306/1307/1309/1314/1315 统一的下载+解析流程
        ///
        /// 主要流程：先用 `PostDirectory130N` 调用医保接口取文件名 → `Post_9102` 下载 → `GetAllTextFormZip`
        /// 取出文本 → `ParseAndStoreDirectoryPage` 按业务类型解析。1301/1302/1306/1309 基于版本号做增量下载，
        /// 反复拉取，直到没有新数据或连续两次的版本号相同为止，并更新本地目录版本。
        ///
        /// 入参 `para` 的约定（出参与入参复用同一个结构）：
        ///   - 入参：`para.infno` 是目录类型；`para.version` 取自本地目录版本（没有时为 "0"）；
        ///   - 出参：`para.version` 被回写为最后一次返回的版本号；`para.recordCounts` 是累计解析条数；
        ///     其余类型的 `para.listObject` 是收集到的全部明细。
        /// 失败模式：若中途出错且之前已经解析到数据，不向调用方报错（清空 Error 后停止），否则把 `para.Error` 留给调用方。
        /// </summary>
        protected virtual void DownloadDirectory130N(ref SiInterfaceParameter para)
        {
            var infno = para.infno;
            var dirName = DirectoryTypeText(infno);
            // Only these four codes repeat; the do-while runs the other five codes exactly once,
            // since its condition is this flag.
            var isWesternKind = infno == "1301" || infno == "1302" || infno == "1306" || infno == "1309";

            var currentVersion = DirVersionDal.GetDirectoryVersion(dirName);
            para.version = string.IsNullOrWhiteSpace(currentVersion) ? "0" : currentVersion;

            var allItems = new List<object>();          // 1303/1305/1307/1314/1315 需要全部收到后再统一返回
            var cumulative = 0;
            // Caps the loop at 2000 rounds; the 2001st pass breaks before posting anything.
            var loopGuard = 0;
            // Null until the first page is stored, so the same-version check at the end cannot
            // stop the first round.
            string? lastVersion = null;

            do
            {
                if (++loopGuard > 2000) break;

                // Error and Obj are cleared each round so that leftovers from the previous page's
                // download are not read as this round's result.
                para.Error = "";
                para.Obj = null;
                var response = PostDirectory130N(ref para, infno);

                var output = GetOutput<DtoReuslt_130N>(response, ref para);
                if (!string.IsNullOrWhiteSpace(para.Error))
                {
                    // 已经解析到数据（cumulative > 0）或已经攒了部分明细：本轮失败视为部分成功，不向调用方报错
                    if (cumulative <= 0 && allItems.Count <= 0) break;
                    para.Error = "";
                    break;
                }

                if (output == null)
                {
                    // For a null output the same split applies: with nothing parsed yet a generic
                    // Error is set for the caller; otherwise the loop just stops.
                    if (cumulative != 0 || allItems.Count != 0) break;
                    para.Error = "医保接口返回信息异常！";
                    break;
                }

                // The query number and filename are copied onto para for the Post_9102 call that
                // follows.
                para.file_query_no = (output.file_qury_no ?? "") + "";
                para.filename = (output.filename ?? "") + "";
                // A missing or non-integer data_cnt counts as 0, e.g. "1500" gives 1500 and "abc"
                // gives 0.
                para.TotalCount = int.TryParse((output.data_cnt ?? "0") + "", out var tc) ? tc : 0;

                // Stops only when the count is not positive and no filename came back; a filename
                // with a zero count still goes on to download.
                if (para.TotalCount <= 0 && string.IsNullOrWhiteSpace(para.filename)) break;

                Post_9102(ref para);
                if (!string.IsNullOrWhiteSpace(para.Error))
                {
                    if (cumulative <= 0 && allItems.Count <= 0) break;
                    para.Error = "";
                    break;
                }
                // The downloaded file path is taken from para.Obj and opened as a zip in the next
                // step.
                if (para.Obj == null || string.IsNullOrWhiteSpace(para.Obj.ToString()))
                {
                    if (cumulative != 0 || allItems.Count != 0) break;
                    para.Error = "下载返回文件路径为空！";
                    break;
                }

                // An unreadable archive or an empty text ends the loop the same way as a failed
                // call.
                if (!GetAllTextFormZip(ref para, para.Obj.ToString()!, out var allText) || string.IsNullOrWhiteSpace(allText))
                {
                    if (cumulative <= 0 && allItems.Count <= 0) break;
                    para.Error = "";
                    break;
                }
                // Cleared so the parse and version steps below start with no Error.
                para.Error = "";

                // 根据 infno 分派到各自的解析分支
                var page = ParseAndStoreDirectoryPage(infno, isWesternKind, allText, allItems, out var pageFilename, out var pageVersion, out var pageUpdateTime);

                // The running total becomes recordCounts for the looping codes; the other codes
                // overwrite it with the collected item count after the loop.
                cumulative += page;

                // 更新目录版本（仅 1301/1302/1306/1309）
                if (page == 0) break;
                // A round that parsed no rows stops before this, so an empty page never advances
                // the stored version; a blank page version leaves the table alone, and a blank
                // update time becomes the current local time.
                if (isWesternKind && !string.IsNullOrWhiteSpace(pageVersion))
                {
                    DirVersionDal.UpdateDirectoryVersion(pageFilename ?? "", pageVersion, dirName, string.IsNullOrWhiteSpace(pageUpdateTime) ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") : pageUpdateTime);
                }
                if (!string.IsNullOrWhiteSpace(pageVersion))
                {
                    para.version = pageVersion;
                }

                // Stops when a round returns the same version as the round before, e.g. versions
                // 10, 20, 20 give three rounds; the third round's rows are already counted when it
                // stops.
                if (lastVersion != null && lastVersion == para.version) break;
                lastVersion = para.version;

            } while (isWesternKind);

            // For the non-looping codes listObject is replaced with the collected list even when
            // it is empty, and recordCounts becomes that list's count.
            para.recordCounts = cumulative;
            if (!isWesternKind)
            {
                para.listObject = allItems;             // 1303/1305/1307/1314/1315 全部收集完成后统一返回
                para.recordCounts = allItems.Count;
            }
        }

        /// <summary>根据 infno 调用对应的接口（即一次 Post_xxxx 调用）</summary>
        private string PostDirectory130N(ref SiInterfaceParameter para, string infno)
        {
            // Each listed code goes to its own post method and any other code falls back to
            // Post_DirectoryDownAll; from GetInformationRoute only the nine listed codes arrive
            // here.
            return infno switch
            {
                "1301" => Post_1301(ref para),
                "1302" => Post_1302(ref para),
                "1303" => Post_1303(ref para),
                "1305" => Post_1305(ref para),
                "1306" => Post_1306(ref para),
                "1307" => Post_1307(ref para),
                "1309" => Post_1309(ref para),
                "1314" => Post_1314(ref para),
                "1315" => Post_1315(ref para),
                _ => Post_DirectoryDownAll(ref para),
            };
        }
        #endregion
        #endregion
    }
}
