/*
 * Holds one member record as plain get/set pairs over private fields, with no validation,
 * conversion or cross-field logic, so every value read back is the last one assigned. Unset fields
 * keep the language defaults: strings are null, numbers are zero and DateTime values are
 * DateTime.MinValue. The exception is sex, which reads true because its backing field is
 * initialized. None of its members refer to the insurance DTOs that share its namespace. Args1 is
 * the only auto-property; every other property reads and writes its own named field.
 */
using System;
using Jalvanor.Erp.Models.YiBao;
namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// 会员表
    /// </summary>
    public class JXC_B_Member
    {


        /// <summary>
        /// ID
        /// </summary>		
        private int _id;
        /// <summary>
        /// Plain int key that nothing here generates; a new instance reports 0 until a loader or
        /// caller sets it.
        /// </summary>
        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }
        /// <summary>
        /// Name
        /// </summary>		
        private string _name;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        /// <summary>
        /// DoCode
        /// </summary>		
        private string _docode;
        /// <summary>
        /// Stored exactly as assigned, with no length or format check in the setter.
        /// </summary>
        public string DoCode
        {
            get { return _docode; }
            set { _docode = value; }
        }

        /// <summary>
        /// Sex
        /// </summary>		
        private bool _sex=true;

        /// <summary>
        /// Lower-case, unlike its neighbours, so any binder that matches names by exact case sees
        /// it as sex. Its field starts at true, so an instance that never assigns it reports true,
        /// not false.
        /// </summary>
        public bool sex
        {
            get { return _sex; }
            set { _sex = value; }
        }
        /// <summary>
        /// Birthday
        /// </summary>		
        private DateTime _birthday;
        /// <summary>
        /// DateTime is a value type, so an unknown birthday cannot be null. When unset it reads
        /// DateTime.MinValue, which callers have to tell apart from a real date.
        /// </summary>
        public DateTime Birthday
        {
            get { return _birthday; }
            set { _birthday = value; }
        }
        /// <summary>
        /// CertificateType
        /// </summary>		
        private int _certificatetype;
        /// <summary>
        /// Nothing here backs it with an enum, so the setter accepts any int.
        /// </summary>
        public int CertificateType
        {
            get { return _certificatetype; }
            set { _certificatetype = value; }
        }
        /// <summary>
        /// CertificateNo
        /// </summary>		
        private string _certificateno;
        public string CertificateNo
        {
            get { return _certificateno; }
            set { _certificateno = value; }
        }
        /// <summary>
        /// Address
        /// </summary>		
        private string _address;
        public string Address
        {
            get { return _address; }
            set { _address = value; }
        }
        /// <summary>
        /// MobileNo
        /// </summary>		
        private string _mobileno;
        /// <summary>
        /// MobileNo and PhoneNo are separate strings; nothing here falls back from one to the
        /// other.
        /// </summary>
        public string MobileNo
        {
            get { return _mobileno; }
            set { _mobileno = value; }
        }
        /// <summary>
        /// PhoneNo
        /// </summary>		
        private string _phoneno;
        public string PhoneNo
        {
            get { return _phoneno; }
            set { _phoneno = value; }
        }
        /// <summary>
        /// CardNo
        /// </summary>		
        private string _cardno;
        /// <summary>
        /// Independent of CardType; setting one never changes the other.
        /// </summary>
        public string CardNo
        {
            get { return _cardno; }
            set { _cardno = value; }
        }
        /// <summary>
        /// CardType
        /// 0未知,1身份证，2学员证,3工作证,4听课证
        /// </summary>		
        private int _cardtype;
        /// <summary>
        /// The listed codes are not enforced: any int is stored, and an unset instance reads 0.
        /// </summary>
        public int CardType
        {
            get { return _cardtype; }
            set { _cardtype = value; }
        }
        /// <summary>
        /// DiscountRate
        /// </summary>		
        private decimal _discountrate;
        /// <summary>
        /// Decimal with no range check, and this class never applies it to a price.
        /// </summary>
        public decimal DiscountRate
        {
            get { return _discountrate; }
            set { _discountrate = value; }
        }
        /// <summary>
        /// GetPriceMethod
        /// </summary>		
        private int _getpricemethod;
        /// <summary>
        /// An int with no codes defined here; the setter stores any value.
        /// </summary>
        public int GetPriceMethod
        {
            get { return _getpricemethod; }
            set { _getpricemethod = value; }
        }
        /// <summary>
        /// IntegralFbackMode
        /// 1积分兑换 2现金返还
        /// </summary>		
        private int _integralfbackmode;
        /// <summary>
        /// Only the two codes in its summary are listed, but any int is accepted. An unset value
        /// reads 0, which matches neither code.
        /// </summary>
        public int IntegralFbackMode
        {
            get { return _integralfbackmode; }
            set { _integralfbackmode = value; }
        }
        /// <summary>
        /// CashConvMode
        /// </summary>		
        private float _cashconvmode;
        /// <summary>
        /// Stored as float, unlike the decimal amounts around it, so fractional values are binary
        /// approximations; 0.1, for example, is not held exactly.
        /// </summary>
        public float CashConvMode
        {
            get { return _cashconvmode; }
            set { _cashconvmode = value; }
        }
        /// <summary>
        /// InitialIntegral
        /// </summary>		
        private decimal _initialintegral;
        public decimal InitialIntegral
        {
            get { return _initialintegral; }
            set { _initialintegral = value; }
        }
        /// <summary>
        /// TotalIntegral
        /// </summary>		
        private decimal _totalintegral;
        /// <summary>
        /// TotalIntegral, UsedIntegral and CurrIntegral are stored independently, and no member
        /// derives one from the others. For example, setting Total to 100 and Used to 30 leaves
        /// CurrIntegral at whatever it was, which is 0 on a new instance.
        /// </summary>
        public decimal TotalIntegral
        {
            get { return _totalintegral; }
            set { _totalintegral = value; }
        }
        /// <summary>
        /// UsedIntegral
        /// </summary>		
        private decimal _usedintegral;
        public decimal UsedIntegral
        {
            get { return _usedintegral; }
            set { _usedintegral = value; }
        }
        /// <summary>
        /// CurrIntegral
        /// </summary>		
        private decimal _currintegral;
        public decimal CurrIntegral
        {
            get { return _currintegral; }
            set { _currintegral = value; }
        }
        /// <summary>
        /// RecentBuyTime
        /// </summary>		
        private DateTime _recentbuytime;
        /// <summary>
        /// Reads DateTime.MinValue until assigned, so "no purchase yet" and a real time are told
        /// apart only by that value; RecentPrizeTime works the same way.
        /// </summary>
        public DateTime RecentBuyTime
        {
            get { return _recentbuytime; }
            set { _recentbuytime = value; }
        }
        /// <summary>
        /// RecentPrizeTime
        /// </summary>		
        private DateTime _recentprizetime;
        public DateTime RecentPrizeTime
        {
            get { return _recentprizetime; }
            set { _recentprizetime = value; }
        }
        /// <summary>
        /// State
        /// </summary>		
        private int _state;
        /// <summary>
        /// An int with no meaning defined here, defaulting to 0.
        /// </summary>
        public int State
        {
            get { return _state; }
            set { _state = value; }
        }
        /// <summary>
        /// OffTime
        /// </summary>		
        private DateTime _offtime;
        public DateTime OffTime
        {
            get { return _offtime; }
            set { _offtime = value; }
        }
        /// <summary>
        /// Remark
        /// </summary>		
        private string _remark;
        public string Remark
        {
            get { return _remark; }
            set { _remark = value; }
        }
        /// <summary>
        /// CreateTime
        /// </summary>		
        private DateTime _createtime;
        /// <summary>
        /// CreateTime and EditTime are never stamped automatically; their setters only store what
        /// they are given.
        /// </summary>
        public DateTime CreateTime
        {
            get { return _createtime; }
            set { _createtime = value; }
        }
        /// <summary>
        /// EditTime
        /// </summary>		
        private DateTime _edittime;
        public DateTime EditTime
        {
            get { return _edittime; }
            set { _edittime = value; }
        }
        /// <summary>
        /// EditUserID
        /// </summary>		
        private int _edituserid;
        /// <summary>
        /// EditUserID and EditUserName are set separately, and nothing here keeps them consistent.
        /// </summary>
        public int EditUserID
        {
            get { return _edituserid; }
            set { _edituserid = value; }
        }
        /// <summary>
        /// EditUserName
        /// </summary>		
        private string _editusername;
        public string EditUserName
        {
            get { return _editusername; }
            set { _editusername = value; }
        }
        /// <summary>
        /// SpePriDays
        /// </summary>		
        private string _spePriDays;
        /// <summary>
        /// A string, while SpeDaysPriRate is decimal, and this class never parses or checks either
        /// one.
        /// </summary>
        public string SpePriDays
        {
            get { return _spePriDays; }
            set { _spePriDays = value; }
        }
        /// <summary>
        /// SpeDaysPriRate
        /// </summary>		
        private decimal _speDaysPriRate;
        public decimal SpeDaysPriRate
        {
            get { return _speDaysPriRate; }
            set { _speDaysPriRate = value; }
        }
        /// <summary>
        /// MonBalance
        /// </summary>		
        private decimal _monbalance;
        /// <summary>
        /// MonBalance and the RecentMonInTime and RecentMonOutTime values are separate; no member
        /// updates the balance and the times together.
        /// </summary>
        public decimal MonBalance
        {
            get { return _monbalance; }
            set { _monbalance = value; }
        }
        /// <summary>
        /// RecentMonInTime
        /// </summary>		
        private DateTime _recentmonintime;
        public DateTime RecentMonInTime
        {
            get { return _recentmonintime; }
            set { _recentmonintime = value; }
        }
        /// <summary>
        /// RecentMonOutTime
        /// </summary>		
        private DateTime _recentmonouttime;
        public DateTime RecentMonOutTime
        {
            get { return _recentmonouttime; }
            set { _recentmonouttime = value; }
        }
        /// <summary>
        /// PassWord
        /// </summary>		
        private string _passWord;
        /// <summary>
        /// Returned exactly as assigned; the setter applies no transformation.
        /// </summary>
        public string PassWord
        {
            get { return _passWord; }
            set { _passWord = value; }
        }


        /// <summary>
        /// Auto-property with no field of its own, null until set.
        /// </summary>
        public string Args1 { get; set; }
    }
}
