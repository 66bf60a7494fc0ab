/*
 * Holds one printable outpatient settlement slip. It covers the agency, settlement time and
 * numbers, the person's unit, name, gender, id number, identity and age, several balances, a long
 * series of fund, account and assistance payment amounts with two ratios, the printer and print
 * date, and the linking SaleNo and PersonalCode. FreeSql maps it to the YbSettlementPrintDto table
 * by property name, and DisableSyncStructure keeps the class from syncing that table's structure.
 * Every property only stores and returns its own private field, so no amount is computed or
 * checked on the way in or out.
 */
using FreeSql.DataAnnotations;
using System;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// 医保结算单(门诊)
    /// </summary>
    [Table(Name = "YbSettlementPrintDto", DisableSyncStructure = true)]
    public class YbSettlementPrintDto
    {
        #region Model
        /// <summary>
        /// Unlike the association, reconciliation and prescription classes, ID starts as null here,
        /// so a new instance carries no key until the caller assigns one.
        /// </summary>
        private string _id;
        /// <summary>
        /// Each private field backs exactly one public property below and is reached only through
        /// it.
        /// </summary>
        private string _ylggmc;
        private string _sbjbjg;
        /// <summary>
        /// The settlement time defaults to DateTime.MinValue and would print as 0001-01-01 if never
        /// set.
        /// </summary>
        private DateTime _jssj;
        private string _busiNumber;
        private string _ybywh;
        private string _ks;
        private string _dwbh;
        private string _dwmc;
        private string _jfqk;
        private string _xm;
        private string _xb;
        /// <summary>
        /// Held as a string, so leading zeros and a trailing letter in an id number are kept
        /// exactly as given.
        /// </summary>
        private string _ssNumber;
        private string _rysf;
        private string _mzlb;
        /// <summary>
        /// Age is a whole number that reads 0 when unset; nothing derives it from the id number or
        /// a birth date.
        /// </summary>
        private int _nl;
        /// <summary>
        /// Money fields from here on are decimal and start at 0m, so an unfilled amount prints as
        /// zero and cannot be told apart from a real zero payment.
        /// </summary>
        private decimal _yjfjs;
        private string _mzpd;
        private decimal _zzjye;
        private decimal _zhye;
        private string _jsxm;
        private decimal _qetc;
        private decimal _bftz;
        private decimal _bfzf;
        private decimal _qzf;
        private decimal _hj;
        private decimal _zhtczf;
        private decimal _cjzzj;
        private decimal _cwfbz;
        private decimal _fdxyxgb;
        private decimal _fdxysgb;
        private decimal _jjtczf;
        private decimal _dejjzf;
        private decimal _gwyjjzf;
        private decimal _grzhzf;
        private decimal _lxjjzf;
        private decimal _eyjjzf;
        private decimal _yysqbrje;
        private decimal _ybdfje;
        /// <summary>
        /// Held as text beside the decimal _ylfzj; the two are set separately and nothing converts
        /// one into the other.
        /// </summary>
        private string _ylfzj_dx;
        private decimal _ylfzj;
        private string _yy_gz;
        private string _dyr;
        private DateTime _dyrq;
        private string _saleno;
        private string _PersonalCode;
        private decimal _perzhye;
        private decimal _dbybzc;
        private decimal _mzjzjjzc;
        private decimal _qfxfdqjs;
        private decimal _qfxfdqjx;
        private decimal _tcfdqjs;
        private decimal _tcfdqjx;
        private decimal _defdqjs;
        private decimal _defdqjx;
        private decimal _qfbzzf;
        private decimal _jrtcfy;
        /// <summary>
        /// The two ratio fields carry no unit, and both 0.9 and 90 are accepted, so the filler and
        /// the printed layout must agree on a scale.
        /// </summary>
        private decimal _jfbl;
        private decimal _dezfbl;
        private decimal _tczc;
        private decimal _dezfje;
        private decimal _jrbcylfy;
        /// <summary>
        /// 主键
        /// </summary>
        public string ID
        {
            // Accepts any value, including null, and makes no uniqueness check.
            set { _id = value; }
            get { return _id; }
        }

        public string Ylggmc
        {
            set { _ylggmc = value; }
            get { return _ylggmc; }
        }
        /// <summary>
        /// 社保机构
        /// </summary>
        public string Sbjbjg
        {
            set { _sbjbjg = value; }
            get { return _sbjbjg; }
        }
        /// <summary>
        /// 结算时间
        /// </summary>
        public DateTime Jssj
        {
            // Stores the DateTime with whatever Kind it carries; no conversion to local time or
            // UTC is done here.
            set { _jssj = value; }
            get { return _jssj; }
        }
        /// <summary>
        /// 医保结算单号
        /// </summary>
        public string BusiNumber
        {
            // BusiNumber and Ybywh use separate fields, so setting one leaves the other untouched.
            set { _busiNumber = value; }
            get { return _busiNumber; }
        }
        /// <summary>
        /// 医保业务号
        /// </summary>
        public string Ybywh
        {
            set { _ybywh = value; }
            get { return _ybywh; }
        }
        /// <summary>
        /// 科室
        /// </summary>
        public string Ks
        {
            set { _ks = value; }
            get { return _ks; }
        }
        /// <summary>
        /// 单位编号
        /// </summary>
        public string Dwbh
        {
            set { _dwbh = value; }
            get { return _dwbh; }
        }
        /// <summary>
        /// 单位名称
        /// </summary>
        public string Dwmc
        {
            set { _dwmc = value; }
            get { return _dwmc; }
        }
        /// <summary>
        /// 缴费情况
        /// </summary>
        public string Jfqk
        {
            set { _jfqk = value; }
            get { return _jfqk; }
        }
        /// <summary>
        /// 姓名
        /// </summary>
        public string Xm
        {
            set { _xm = value; }
            get { return _xm; }
        }
        /// <summary>
        /// 性别
        /// </summary>
        public string Xb
        {
            // Gender is free text, and no code set is enforced on it.
            set { _xb = value; }
            get { return _xb; }
        }
        /// <summary>
        /// 身份证号
        /// </summary>
        public string SsNumber
        {
            set { _ssNumber = value; }
            get { return _ssNumber; }
        }
        /// <summary>
        /// 人员身份
        /// </summary>
        public string Rysf
        {
            set { _rysf = value; }
            get { return _rysf; }
        }
        /// <summary>
        /// 门诊类别
        /// </summary>
        public string Mzlb
        {
            set { _mzlb = value; }
            get { return _mzlb; }
        }
        /// <summary>
        /// 年龄
        /// </summary>
        public int Nl
        {
            // Negative or implausible ages are stored as given.
            set { _nl = value; }
            get { return _nl; }
        }
        /// <summary>
        /// 应交费金额
        /// </summary>
        public decimal Yjfjs
        {
            // The setter checks neither sign nor scale, so a value such as -5.123 is stored
            // unchanged.
            set { _yjfjs = value; }
            get { return _yjfjs; }
        }
        /// <summary>
        /// 门诊判定
        /// </summary>
        public string Mzpd
        {
            set { _mzpd = value; }
            get { return _mzpd; }
        }
        /// <summary>
        /// 帐户余额
        /// </summary>
        public decimal Zzjye
        {
            // Zzjye, Zhye, Fdxyxgb, Fdxysgb and PerZhye each keep their own field, so filling one
            // balance leaves the others at 0 until they are set.
            set { _zzjye = value; }
            get { return _zzjye; }
        }
        /// <summary>
        /// 帐户余额
        /// </summary>
        public decimal Zhye
        {
            set { _zhye = value; }
            get { return _zhye; }
        }
        /// <summary>
        /// 记账项目
        /// </summary>
        public string Jsxm
        {
            set { _jsxm = value; }
            get { return _jsxm; }
        }
        /// <summary>
        /// 起付以上其他
        /// </summary>
        public decimal Qetc
        {
            // Qetc, Bftz, Bfzf and Qzf are stored one by one. For example, Qzf 50 with Qetc 150
            // leaves Hj at whatever was assigned, not 200.
            set { _qetc = value; }
            get { return _qetc; }
        }
        /// <summary>
        /// 超封顶线自负
        /// </summary>
        public decimal Bftz
        {
            set { _bftz = value; }
            get { return _bftz; }
        }
        /// <summary>
        /// 大额理赔统筹支付
        /// </summary>
        public decimal Bfzf
        {
            set { _bfzf = value; }
            get { return _bfzf; }
        }
        /// <summary>
        /// 起付以下个人
        /// </summary>
        public decimal Qzf
        {
            set { _qzf = value; }
            get { return _qzf; }
        }
        /// <summary>
        /// 合计
        /// </summary>
        public decimal Hj
        {
            // Hj is only what the caller stores and is not summed from the payment fields. After
            // one payment amount changes, Hj keeps its old value unless reassigned; for example,
            // raising Grzhzf from 20 to 30 leaves an Hj of 100 at 100.
            set { _hj = value; }
            get { return _hj; }
        }
        /// <summary>
        /// 本年度统筹支付
        /// </summary>
        public decimal Zhtczf
        {
            set { _zhtczf = value; }
            get { return _zhtczf; }
        }
        /// <summary>
        /// 职工医保支付
        /// </summary>
        public decimal Cjzzj
        {
            set { _cjzzj = value; }
            get { return _cjzzj; }
        }
        /// <summary>
        /// 家庭共济支付
        /// </summary>
        public decimal Cwfbz
        {
            set { _cwfbz = value; }
            get { return _cwfbz; }
        }
        /// <summary>
        /// 帐户余额
        /// </summary>
        public decimal Fdxyxgb
        {
            set { _fdxyxgb = value; }
            get { return _fdxyxgb; }
        }
        /// <summary>
        /// 帐户余额
        /// </summary>
        public decimal Fdxysgb
        {
            set { _fdxysgb = value; }
            get { return _fdxysgb; }
        }
        /// <summary>
        /// 基金支付
        /// </summary>
        public decimal Jjtczf
        {
            // Jjtczf, Dejjzf, Gwyjjzf, Grzhzf, Lxjjzf and Eyjjzf are independent amounts, and
            // nothing checks that they add up to Hj.
            set { _jjtczf = value; }
            get { return _jjtczf; }
        }
        /// <summary>
        /// 大额基金支付
        /// </summary>
        public decimal Dejjzf
        {
            set { _dejjzf = value; }
            get { return _dejjzf; }
        }
        /// <summary>
        /// 公务员基金支付
        /// </summary>
        public decimal Gwyjjzf
        {
            set { _gwyjjzf = value; }
            get { return _gwyjjzf; }
        }
        /// <summary>
        /// 个人账户支付
        /// </summary>
        public decimal Grzhzf
        {
            set { _grzhzf = value; }
            get { return _grzhzf; }
        }
        /// <summary>
        /// 离休基金支付
        /// </summary>
        public decimal Lxjjzf
        {
            set { _lxjjzf = value; }
            get { return _lxjjzf; }
        }
        /// <summary>
        /// 二乙基金支付
        /// </summary>
        public decimal Eyjjzf
        {
            set { _eyjjzf = value; }
            get { return _eyjjzf; }
        }
        /// <summary>
        /// 医药救助个人支付
        /// </summary>
        public decimal Yysqbrje
        {
            set { _yysqbrje = value; }
            get { return _yysqbrje; }
        }
        /// <summary>
        /// 医药救助金额
        /// </summary>
        public decimal Ybdfje
        {
            // Ybdfje, Ylfzj and Yysqbrje each hold their own assistance figure, and none is
            // derived from another.
            set { _ybdfje = value; }
            get { return _ybdfje; }
        }
        /// <summary>
        /// 医疗照顾
        /// </summary>
        public string Ylfzj_dx
        {
            set { _ylfzj_dx = value; }
            get { return _ylfzj_dx; }
        }
        /// <summary>
        /// 医药救助支付
        /// </summary>
        public decimal Ylfzj
        {
            set { _ylfzj = value; }
            get { return _ylfzj; }
        }
        /// <summary>
        /// 备注
        /// </summary>
        public string Yy_gz
        {
            set { _yy_gz = value; }
            get { return _yy_gz; }
        }
        /// <summary>
        /// 打印人
        /// </summary>
        public string Dyr
        {
            // The printer name is free text and is not tied to any operator id.
            set { _dyr = value; }
            get { return _dyr; }
        }
        /// <summary>
        /// 打印日期
        /// </summary>
        public DateTime Dyrq
        {
            // The print date is stored as assigned, and this class never stamps it with the
            // current time, so an unset value reads DateTime.MinValue.
            set { _dyrq = value; }
            get { return _dyrq; }
        }
        /// <summary>
        /// 销售单号
        /// </summary>
        public string SaleNo
        {
            // The same SaleNo name appears on other sale-keyed classes here, but nothing in this
            // class checks that it points at an existing sale.
            set { _saleno = value; }
            get { return _saleno; }
        }
        /// <summary>
        /// 医保个人编码
        /// </summary>
        public string PersonalCode
        {
            // Stored separately from SsNumber, and the two identifiers are not cross-checked.
            set { _PersonalCode = value; }
            get { return _PersonalCode; }
        }
        /// <summary>
        /// 余额
        /// </summary>
        public decimal PerZhye
        {
            set { _perzhye = value; }
            get { return _perzhye; }
        }
        /// <summary>
        /// 低收入
        /// </summary>
        public decimal Dbybzc
        {
            set { _dbybzc = value; }
            get { return _dbybzc; }
        }
        /// <summary>
        /// 门慢门特救助基金支出
        /// </summary>
        public decimal Mzjzjjzc
        {
            set { _mzjzjjzc = value; }
            get { return _mzjzjjzc; }
        }
        /// <summary>
        /// 医药救助支出
        /// </summary>
        public decimal Qfxfdqjs
        {
            // Qfxfdqjs and Qfxfdqjx, like the Tcfdqj and Defdqj pairs below, use two separate
            // fields per pair, so setting one member of a pair does not copy into the other.
            set { _qfxfdqjs = value; }
            get { return _qfxfdqjs; }
        }
        /// <summary>
        /// 医药救助支出
        /// </summary>
        public decimal Qfxfdqjx
        {
            set { _qfxfdqjx = value; }
            get { return _qfxfdqjx; }
        }

        /// <summary>
        /// 全和家人救助支出
        /// </summary>
        public decimal Tcfdqjs
        {
            set { _tcfdqjs = value; }
            get { return _tcfdqjs; }
        }
        /// <summary>
        /// 全和家人救助支出
        /// </summary>
        public decimal Tcfdqjx
        {
            set { _tcfdqjx = value; }
            get { return _tcfdqjx; }
        }

        /// <summary>
        /// 大病救助支出
        /// </summary>
        public decimal Defdqjs
        {
            set { _defdqjs = value; }
            get { return _defdqjs; }
        }

        /// <summary>
        /// 大病救助支出
        /// </summary>
        public decimal Defdqjx
        {
            set { _defdqjx = value; }
            get { return _defdqjx; }
        }
        /// <summary>
        /// 全福兜底保障支出
        /// </summary>
        public decimal Qfbzzf
        {
            // Qfbzzf and Jrtcfy are stored outright like Tczc below, so changing Jfbl does not
            // recompute them.
            set { _qfbzzf = value; }
            get { return _qfbzzf; }
        }
        /// <summary>
        /// 全和家人支出
        /// </summary>
        public decimal Jrtcfy
        {
            set { _jrtcfy = value; }
            get { return _jrtcfy; }
        }
        /// <summary>
        /// 全福兜底保障给付比例
        /// </summary>
        public decimal Jfbl
        {
            set { _jfbl = value; }
            get { return _jfbl; }
        }
        /// <summary>
        /// 大病救助给付比例
        /// </summary>
        public decimal Dezfbl
        {
            set { _dezfbl = value; }
            get { return _dezfbl; }
        }
        /// <summary>
        /// 统筹支出
        /// </summary>
        public decimal Tczc
        {
            // Tczc, Dezfje and Jrbcylfy are stored outright, not derived from the ratio fields.
            // With Dezfbl at 0.6 and any base amount, Dezfje stays 0 until a caller assigns the
            // computed figure.
            set { _tczc = value; }
            get { return _tczc; }
        }
        /// <summary>
        /// 大病支出
        /// </summary>
        public decimal Dezfje
        {
            set { _dezfje = value; }
            get { return _dezfje; }
        }
        /// <summary>
        /// 家人保障支出
        /// </summary>
        public decimal Jrbcylfy
        {
            set { _jrbcylfy = value; }
            get { return _jrbcylfy; }
        }
        #endregion Model
    }
}
