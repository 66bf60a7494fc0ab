/*
 * Provides a modal WPF dialog that collects an old password and a new numeric medical-insurance
 * password, and an abstract base class for province-specific insurance channels. The dialog builds
 * its layout in code. It only fills OldPass and NewPass once its OK handler has validated the
 * input and set DialogResult to true. The channel base leaves card reading, posting and password
 * operations abstract, and reads shared connection settings live from
 * ManagementGlobal.ShellContext.Settings. It also gives overridable defaults for printing,
 * dictionary lookup and SM cryptography. Its RxPost method encrypts and signs a request to the
 * electronic prescription service, then decrypts and verifies the response before returning the
 * raw response text.
 */
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Jalvanor.Erp.Windows.Busi.YBAuxiliary.MedicalSiService;
using Jalvanor.Erp.Windows.Busi.YBAuxiliary.MedicalSiService.HeiLongJiang;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using Jalvanor.Erp.Utils;
using System;
using System.Windows;
using Jalvanor.Erp.Models.Common;

namespace Jalvanor.Erp.Windows.Busi.YBAuxiliary
{
    /// <summary>
    /// 修改密码窗口（WPF 版）
    /// </summary>
    public class frmChangePass : System.Windows.Window
    {
        /// <summary>
        /// The three password boxes are created by AddRow in the constructor. Being readonly, they
        /// can only be assigned there.
        /// </summary>
        private readonly System.Windows.Controls.PasswordBox PwdOld;
        private readonly System.Windows.Controls.PasswordBox PwdNew;
        private readonly System.Windows.Controls.PasswordBox PwdNew2;

        /// <summary>
        /// The caller reads these after the dialog returns true, and both hold trimmed text. If the
        /// dialog is cancelled they stay empty.
        /// </summary>
        public string OldPass { get; set; } = string.Empty;
        public string NewPass { get; set; } = string.Empty;

        public frmChangePass()
        {
            Title = "医保密码修改";
            Width = 380;
            Height = 260;
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            ResizeMode = System.Windows.ResizeMode.NoResize;
            ShowInTaskbar = false;
            FontSize = 14;
            // Any exception while looking up the main window is swallowed. Owner then stays unset
            // and the dialog still opens, centred on screen.
            try { Owner = System.Windows.Application.Current?.MainWindow; } catch { }

            var grid = new System.Windows.Controls.Grid
            {
                Margin = new System.Windows.Thickness(20)
            };
            grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = System.Windows.GridLength.Auto });
            grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
            // Rows 0 to 2 size to their content and hold the three password fields. Row 3 takes
            // the remaining height and holds the button panel, aligned to its bottom right.
            for (int i = 0; i < 4; i++)
                grid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = i == 3 ? new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) : System.Windows.GridLength.Auto });

            PwdOld = AddRow(grid, 0, "原密码：");
            PwdNew = AddRow(grid, 1, "新密码：");
            PwdNew2 = AddRow(grid, 2, "确认密码：");

            var btnPanel = new System.Windows.Controls.StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                VerticalAlignment = System.Windows.VerticalAlignment.Bottom
            };
            System.Windows.Controls.Grid.SetRow(btnPanel, 3);
            System.Windows.Controls.Grid.SetColumnSpan(btnPanel, 2);

            // IsDefault lets Enter trigger OK. IsCancel lets Esc close the dialog without
            // DialogResult becoming true.
            var btnOk = new System.Windows.Controls.Button { Content = "确定", Width = 90, Height = 32, IsDefault = true, Margin = new System.Windows.Thickness(0, 0, 12, 0) };
            var btnCancel = new System.Windows.Controls.Button { Content = "取消", Width = 90, Height = 32, IsCancel = true };
            btnPanel.Children.Add(btnOk);
            btnPanel.Children.Add(btnCancel);
            grid.Children.Add(btnPanel);

            // The checks run in order and stop at the first failure, leaving the dialog open:
            // mismatch, then length, then blank, then digits only.
            btnOk.Click += (s, e) =>
            {
                // This compares the raw, untrimmed texts, so " 1234" and "1234" count as
                // different.
                if (PwdNew.Password != PwdNew2.Password)
                {
                    System.Windows.MessageBox.Show("两次新密码输入不一致！");
                    return;
                }
                string pwd = (PwdNew.Password ?? string.Empty).Trim();
                // Length is measured after trimming: "1234" passes, while "123" and " 123 " fail.
                if (pwd.Length < 4)
                {
                    System.Windows.MessageBox.Show("密码长度必须大于4！");
                    return;
                }
                if (string.IsNullOrWhiteSpace(PwdNew.Password))
                {
                    System.Windows.MessageBox.Show("新密码不允许为空！");
                    return;
                }
                // Every character of the trimmed value must satisfy char.IsDigit, so "12a4" is
                // rejected.
                if (!System.Linq.Enumerable.All(pwd, char.IsDigit))
                {
                    System.Windows.MessageBox.Show("新密码只能为数字！");
                    return;
                }
                // The old password gets no format checks, only trimming; an empty box yields an
                // empty string.
                OldPass = (PwdOld.Password ?? string.Empty).Trim();
                NewPass = pwd;
                // Setting DialogResult closes a window opened with ShowDialog and makes ShowDialog
                // return true.
                DialogResult = true;
            };

            Content = grid;

            // Putting the focus on the old password field once the window has loaded lets the user
            // type at once.
            Loaded += (s, e) =>
            {
                PwdOld.Focus();
            };
        }

        /// <summary>
        /// Adds a label in column 0 and a PasswordBox in column 1 of the given row. It returns the
        /// box so the constructor can keep it in a field.
        /// </summary>
        private static System.Windows.Controls.PasswordBox AddRow(System.Windows.Controls.Grid grid, int row, string label)
        {
            var lbl = new System.Windows.Controls.TextBlock { Text = label, VerticalAlignment = System.Windows.VerticalAlignment.Center, Margin = new System.Windows.Thickness(0, 8, 8, 8) };
            System.Windows.Controls.Grid.SetRow(lbl, row);
            System.Windows.Controls.Grid.SetColumn(lbl, 0);
            grid.Children.Add(lbl);

            var txt = new System.Windows.Controls.PasswordBox { Height = 30, VerticalContentAlignment = System.Windows.VerticalAlignment.Center, Margin = new System.Windows.Thickness(0, 8, 0, 8) };
            System.Windows.Controls.Grid.SetRow(txt, row);
            System.Windows.Controls.Grid.SetColumn(txt, 1);
            grid.Children.Add(txt);
            return txt;
        }
    }

    /// <summary>
    /// 各省医保接口实现的公共基类，集中持有 BaseURL / AccessKey 等常用字段。
    /// </summary>
    public abstract class MedicalSiChannel : IMedicalSiChannel
    {
        #region 各省完全不同、必须由子类实现的抽象方法

        /// <summary>
        /// Each abstract member takes SiInterfaceParameter by ref. RxPost below uses the same
        /// parameter to report its errors through para.Error.
        /// </summary>
        public abstract string Post(DtoParamInput input, string infno, string sign_no, string insuplc_admdvs, ref SiInterfaceParameter para);
        public abstract bool DownLoad(DtoParamInput input, string infno, string sign_no, string insuplc_admdvs, ref SiInterfaceParameter para, out string result);
        public abstract bool UpLoad(DtoParamInput input, string infno, string sign_no, string insuplc_admdvs, ref SiInterfaceParameter para, out DtoResult_9101 result);
        public abstract bool InitCardBus(ref SiInterfaceParameter para, out string info);
        public abstract bool ReadYBCard(ref SiInterfaceParameter para, out ReadYBCardResult info, out string error);
        public abstract bool ReadIDCard(ref SiInterfaceParameter para, out ReadIDCardResult info, out string error);
        public abstract bool ReadQRCode(ref SiInterfaceParameter para, out ReadQrCodeResult info, out string error);
        public abstract bool NationEcTrans(ref SiInterfaceParameter para, out ReadQrCodeResult info, out string error);
        public abstract bool NotcPwdCheck(ref SiInterfaceParameter para, out NationEcTransPwdCheckResult info, out string error);
        public abstract string NotcOnlinePost(object input, string infno, ref SiInterfaceParameter para);
        public abstract bool VerifyPIN(ref SiInterfaceParameter para, out string info);
        public abstract bool ChangePIN(ref SiInterfaceParameter para, out string info);
        public abstract bool VerifyPass(ref SiInterfaceParameter para, out string info);
        public abstract bool ChangePass(ref SiInterfaceParameter para, out string info);

        #endregion

        #region 共享字段的统一访问器（直接从 ManagementGlobal.ShellContext.Settings 读取）

        /// <summary>
        /// Settings are read on each access rather than cached, so later changes to the shell
        /// settings are seen. If the shell context or its settings is null, every accessor below
        /// yields an empty string.
        /// </summary>
        private static CommonGlobalSystemSetting _settings => ManagementGlobal.ShellContext?.Settings;

        protected string BaseURL => _settings?.CountryYbUrl ?? string.Empty;
        protected string AccessKey => _settings?.CountryYbAppKey ?? string.Empty;
        protected string SecreKey => _settings?.CountryYbAppSecret ?? string.Empty;
        protected string MdtrtareaAdmvs => _settings?.CountryMdtrtareaAdmvs ?? string.Empty;
        protected string RecerSysCode => _settings?.CountryRecerSysCode ?? string.Empty;
        protected string Infver => _settings?.CountryInfver ?? string.Empty;
        protected string OpterType => _settings?.CountryOpterType ?? string.Empty;
        protected string Opter => _settings?.CountryOpter ?? string.Empty;
        protected string OpterName => _settings?.CountryOpterName ?? string.Empty;
        protected string MedicalInstitutionID => _settings?.MedicalInstitutionID ?? string.Empty;
        protected string MedicalInstitutionName => _settings?.CountryYbMedicalInstitutionName ?? string.Empty;
        protected string QrCodeUrl => _settings?.CountryQrCodeUrl ?? string.Empty;
        protected string CardUrl => _settings?.CountryCardUrl ?? string.Empty;
        protected string ServiceCode => _settings?.ServiceCode ?? string.Empty;
        protected string ServiceSign => _settings?.ServiceSign ?? string.Empty;
        /// <summary>非接人社保经办机构编码</summary>
        protected string CountryNotcOrgId => _settings?.CountryNotcOrgId ?? string.Empty;

        /// <summary>非接医保版本号</summary>
        protected string CountryNotcVersion => _settings?.CountryNotcVersion ?? string.Empty;

        /// <summary>非接定点机构appSecret</summary>
        protected string CountryNotcAppSecret => _settings?.CountryNotcAppSecret ?? string.Empty;
        // 电子处方接口地址
        protected string CountryRxURL => _settings?.CountryRxURL ?? string.Empty;
        // 电子处方中心公钥
        protected string CountryRxCentreAppKey => _settings?.CountryRxCentreAppKey ?? string.Empty;
        // 电子处方定点机构私钥
        protected string CountryRxFixmedinsAppSecret => _settings?.CountryRxFixmedinsAppSecret ?? string.Empty;
        /// <summary>
        /// RxPost uses this as the envelope appId. It passes it, together with CountryRxAppSecret,
        /// to SMUtil.encrypt and SMUtil.decrypt.
        /// </summary>
        protected string CountryRxAppId => _settings?.CountryRxAppId ?? string.Empty;
        protected string CountryRxAppSecret => _settings?.CountryRxAppSecret ?? string.Empty;
        // 电子处方接口版本
        protected string CountryRxVersion => _settings?.CountryRxVersion ?? string.Empty;
        #endregion

        #region 子类可 override 的打印 / 字典方法（省份相关）
        public virtual void Print(ref SiInterfaceParameter para) { }
        public virtual void RePrint(ref SiInterfaceParameter para) { }
        public virtual void PrintSaleReturn(ref SiInterfaceParameter para) { }
        /// <summary>
        /// By default this returns an empty label for any type and key.
        /// </summary>
        public virtual string GetYbDictionaryLabel(string type, string key) => "";

        /// <summary>
        /// 上传返回报文是否需要进行 SM4 解密。
        /// </summary>
        public virtual bool IsEncryption(string infno) => false;

        /// <summary>
        /// SM4 解密，子类按省份实现。
        /// </summary>
        public virtual string Sm4Decrypt(string cipher, ref SiInterfaceParameter para)
            => throw new NotImplementedException("当前省份未实现 SM4 解密。");
        /// <summary>
        /// 是否有认证编号
        /// </summary>
        /// <returns></returns>
        public virtual bool IsAuthBy10000() => false;

        /// <summary>
        /// By default this returns an empty string and does nothing else.
        /// </summary>
        public virtual string FaceHisCallAtten(ref SiInterfaceParameter para) => "";

        /// <summary>
        /// 解密二维码中的加密数据，默认用 SMUtil.decrypt。
        /// </summary>
        public virtual string SmDecrypt(string encData, string appId, string appSecret)
            => SMUtil.decrypt(encData ?? "", appId ?? "", appSecret ?? "");

        /// <summary>
        /// SM3 哈希（用于 NationEcTrans 的 infogram 哈希生成），默认用黑龙江的 GmUtil.Sm3。
        /// </summary>
        public virtual byte[] Sm3Hash(byte[] data) => GmUtil.Sm3(data ?? new byte[0]);
        #endregion

        /// <summary>
        /// Returns the milliseconds since the Unix epoch. The epoch is first converted to local
        /// time so it can be subtracted from DateTime.Now. Ticks are 100 ns, so dividing by 10000
        /// gives milliseconds; for example, 15,000,000 ticks becomes "1500".
        /// </summary>
        private string GetTicks()
        {
            DateTime d1 = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            DateTime d2 = System.TimeZone.CurrentTimeZone.ToLocalTime(d1);
            long tt = (DateTime.Now.Ticks - d2.Ticks) / 10000;
            return tt.ToString();
        }
        /// <summary>
        /// Returns the raw response text on success. It returns an empty string when encryption,
        /// signing or response verification fails, and null when the HTTP call throws. para.Error
        /// is cleared first and set on each failure path.
        /// </summary>
        public virtual string RxPost(object input, string infno, ref SiInterfaceParameter para)
        {
            string err = "";
            para.Error = "";
            // The URL is built by plain concatenation, so the configured base URL must already end
            // with any separator the interface name needs.
            string url = this.CountryRxURL + infno;
            DtoParamRx body = new DtoParamRx();
            body.appId = this.CountryRxAppId;
            body.encType = "SM4";
            body.signType = "SM2";
            body.version = this.CountryRxVersion;
            body.timestamp = GetTicks();
            JsonSerializerSettings setting = new JsonSerializerSettings();
            setting.NullValueHandling = NullValueHandling.Ignore;
            // Round-tripping through JSON with NullValueHandling.Ignore drops null members of the
            // input, so both the encrypted text and the signed data omit them.
            JObject inputObj = JObject.Parse(JsonConvert.SerializeObject(input, setting));
            string sm4Plain = JsonConvert.SerializeObject(inputObj, setting);
            // 签名需要的明文
            JObject parm = JObject.Parse(JsonConvert.SerializeObject(body, setting));
            // The signing plaintext is the envelope with the plain input under "data". encData and
            // signData are still null here, so the null-ignoring settings leave them out.
            parm.Add("data", inputObj);
            ErrorHandler.YBLog(url + " 明文", parm.ToString(), "");
            // 加密数据
            var encDataStr = SMUtil.encrypt(sm4Plain, this.CountryRxAppId, this.CountryRxAppSecret);
            if (string.IsNullOrWhiteSpace(encDataStr))
            {
                para.Error = "电子处方接口请求加密失败！";
                return "";
            }
            // This signs the plaintext envelope, not the encrypted body, using the app secret and
            // the institution private-key setting.
            string signDataStr = SMUtil.sign(parm, this.CountryRxAppSecret, this.CountryRxFixmedinsAppSecret);
            if (string.IsNullOrWhiteSpace(signDataStr))
            {
                para.Error = "电子处方接口请求签名失败！";
                return "";
            }
            body.signData = signDataStr;
            body.encData = encDataStr;
            // Serialized without the null-ignoring settings, the body now carries the signature
            // and the ciphertext alongside the envelope fields.
            string body_str = JsonConvert.SerializeObject(body);
            ErrorHandler.YBLog(url + " 请求报文", body_str.ToString(), "");
            try
            {
                RestClient client = new RestClient();
                //创建一个新的请求
                RestRequest request = new RestRequest(url, Method.Post);
                request.Timeout = TimeSpan.FromMinutes(2);
                //添加请求的参数
                request.AddParameter("application/json", body_str, ParameterType.RequestBody);
                var response = client.Execute(request);
                // Completed means a response arrived, whatever its HTTP status, so error pages
                // still reach the parsing below. Transport failures are rethrown to the outer
                // catch.
                if (response.ResponseStatus != ResponseStatus.Completed)
                {
                    throw response.ErrorException ?? new Exception(response.ErrorMessage ?? response.ResponseStatus.ToString());
                }
                string html = response.Content;
                ErrorHandler.YBLog(infno + "返参报文", "", html);
                if (!string.IsNullOrWhiteSpace(html))
                {
                    try
                    {
                        // encData and signData are removed from the response. The remaining
                        // fields, with the decrypted payload under "data", then form the plaintext
                        // that the signature is checked against, the same shape the request was
                        // signed in.
                        JObject returnObj = JObject.Parse(html);
                        JValue resultEncData = (JValue)returnObj.GetValue("encData");
                        returnObj.Remove("encData");
                        JValue resultSignData = (JValue)returnObj.GetValue("signData");
                        returnObj.Remove("signData");
                        string encData = resultEncData.ToString();
                        string signData = resultSignData.ToString();
                        parm = returnObj;
                        // 解密
                        string sm4Res = SMUtil.decrypt(encData, this.CountryRxAppId, this.CountryRxAppSecret);
                        // 替换掉原报文里data的内容，生成待验签的明文
                        parm.Remove("data");
                        parm.Add("data", JToken.Parse(sm4Res));
                        // 验签
                        if (!SMUtil.verify(parm, this.CountryRxAppSecret, this.CountryRxCentreAppKey, signData))
                        {
                            // Verification uses the centre's public-key setting. On failure the
                            // response is discarded and an empty string is returned.
                            para.Error = "电子处方接口返回验签失败！";
                            return "";
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception in this block returns the raw body without verification,
                        // for example when the body is not JSON or lacks encData or signData.
                        return html;
                    }
                }

                // After successful verification, the raw, still-encrypted response text is
                // returned, not the decrypted data.
                return html;
            }
            catch (Exception ex)
            {
                err = "调用电子处方接口失败！" + ex;
                para.Error = err;
                ErrorHandler.LogError("RxPost Exception" + infno + " ", err, ex, false);
                // This null return, unlike the empty string of the other failure paths, marks a
                // request or transport exception. The stored message includes the full exception
                // text.
                return null;
            }

        }

        /// <summary>
        /// Being static, one value is shared by every channel instance in the process.
        /// </summary>
        internal static string SignNo = "";
    }
}
