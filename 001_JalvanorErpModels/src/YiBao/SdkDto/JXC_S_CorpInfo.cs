/*
 * Holds one pharmacy's registration and contact record as plain string, bool, int and DateTime
 * properties, each backed by its own field with no validation. Expiry and time values arrive as
 * formatted strings and stay unparsed, so comparing them against the clock is left to callers.
 * Status is the only value given a non-default start.
 */
using System;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>药店基本信息</summary>
    public class JXC_S_CorpInfo
    {
        /// <summary>药店编号</summary>
        public string ID { get => _id; set => _id = value; }

        /// <summary>公司名称</summary>
        public string CorpName { get => _corpname; set => _corpname = value; }

        /// <summary>公司编码（企业编号）</summary>
        public string CorpCode { get => _corpcode; set => _corpcode = value; }

        /// <summary>所属机构编码</summary>
        public string OrgDeptNo { get => _orgdeptno; set => _orgdeptno = value; }
        /// <summary>登陆密码</summary>
        public string CorpPassword { get => _corppassword; set => _corppassword = value; }
        /// <summary>医保分中心编码</summary>
        public string AreaCode { get => _areacode; set => _areacode = value; }
        /// <summary>所在地点</summary>
        public string AreaName { get => _areaname; set => _areaname = value; }
        /// <summary>公司地址</summary>
        public string CorpAdress { get => _corpadress; set => _corpadress = value; }
        /// <summary>营业执照</summary>
        public string License { get => _license; set => _license = value; }
        /// <summary>联系人</summary>
        public string LinkName { get => _linkname; set => _linkname = value; }
        /// <summary>电话号码</summary>
        public string LinkTel { get => _linktel; set => _linktel = value; }
        /// <summary>手机号码</summary>
        public string Mobile { get => _mobile; set => _mobile = value; }
        /// <summary>QQ</summary>
        public string QQ { get => _qq; set => _qq = value; }
        /// <summary>MSN</summary>
        public string MSN { get => _msn; set => _msn = value; }
        /// <summary>电子邮件</summary>
        public string Email { get => _email; set => _email = value; }
        /// <summary>采购的药品(或是大分类)</summary>
        public string Products { get => _products; set => _products = value; }
        /// <summary>是否为定点医药机构</summary>
        public bool IsFixedCorp { get => isfixedcorp; set => isfixedcorp = value; }
        /// <summary>
        /// CorpTypeCode and CorpTypeName are separate fields, so setting the code does not fill in
        /// the name.
        /// </summary>
        public string CorpTypeCode { get => _corptypecode; set => _corptypecode = value; }
        /// <summary>
        /// HDDSeri, UpdateAddress and LtAddress are free strings stored exactly as given.
        /// </summary>
        public string HDDSeri { get => _hDDSeri; set => _hDDSeri = value; }
        public string UpdateAddress { get => _updateAddress; set => _updateAddress = value; }
        public string LtAddress { get => _ltAddress; set => _ltAddress = value; }
        ///<summary>默认（1） , 2表示正在上传</summary>
        public int Status { get => _status; set => _status = value; }
        /// <summary>
        /// MACAddress is kept as a string with no format check.
        /// </summary>
        public string MACAddress { get => _mACAddress; set => _mACAddress = value; }
        /// <summary>
        /// FinallyStartTime is non-nullable and reads DateTime.MinValue on a record that never had
        /// it set.
        /// </summary>
        public DateTime FinallyStartTime { get => _finallyStartTime; set => _finallyStartTime = value; }
        public string CorpTypeName { get => _corptypename; set => _corptypename = value; }
        /// <summary>
        /// ZDCount is an int while MobileCount below is a string, so the two counts cannot be
        /// compared without parsing MobileCount first.
        /// </summary>
        public int ZDCount { get => _zDCount; set => _zDCount = value; }
        /// <summary>
        /// RefSeqNo and SocialCreditCode are stored verbatim with no length or pattern check.
        /// </summary>
        public string RefSeqNo { get => _refSeqNo; set => _refSeqNo = value; }
        public string SocialCreditCode { get => _socialCreditCode; set => _socialCreditCode = value; }

        /// <summary>机构可授权移动端总数</summary>
        public string MobileCount { get => _mobileCount; set => _mobileCount = value; }

        /// <summary>当前时间[YYYYMMDD HH：MM：SS]</summary>
        public string CurrentTime { get => _currentTime; set => _currentTime = value; }

        /// <summary>手机页面授权到期时间[YYYYMMDD HH:MM:SS]（若返回空值则注册到期）</summary>
        public string MobileEndTime { get => _mobileEndTime; set => _mobileEndTime = value; }

        /// <summary>医保注册码到期时间[YYYYMMDD HH:MM:SS]（若返回空则医保注册到期）</summary>
        public string YBEndTime { get => _yBEndTime; set => _yBEndTime = value; }

        /// <summary>零售注册码到期时间[YYYYMMDD HH:MM:SS]（若返回空则零售注册到期）</summary>
        public string MonCodeEndTime { get => _monCodeEndTime; set => _monCodeEndTime = value; }

        /// <summary>
        /// Backing fields for the properties above. Only _status has an initialiser, so strings
        /// start null, the bool false, the int 0 and the DateTime at DateTime.MinValue.
        /// </summary>
        private string _id;
        private string _corpname;
        private string _corpcode;
        private string _orgdeptno;
        private string _corppassword;
        private string _areacode;
        private string _areaname;
        private string _corpadress;
        private string _license;
        private string _linkname;
        private string _linktel;
        private string _mobile;
        private string _qq;
        private string _msn;
        private string _email;
        private string _products;
        private bool isfixedcorp;
        private string _corptypecode;
        private string _corptypename;
        private string _hDDSeri;
        private string _updateAddress;
        private string _ltAddress;
        private string _mACAddress;
        private DateTime _finallyStartTime;
        private int _zDCount;
        private string _refSeqNo;
        private string _socialCreditCode;
        private string _mobileCount;
        /// <summary>
        /// The time strings keep the bracketed text layout from their summaries and are never
        /// parsed here. A null or empty value reaches callers unchanged, and they must apply the
        /// expiry meaning documented on each property.
        /// </summary>
        private string _currentTime;
        private string _mobileEndTime;
        private string _yBEndTime;
        private string _monCodeEndTime;

        /// <summary>
        /// Starts at 1, so a new record reports the documented default Status rather than 0.
        /// Nothing here changes it to 2 or back.
        /// </summary>
        private int _status = 1;
    }
}
