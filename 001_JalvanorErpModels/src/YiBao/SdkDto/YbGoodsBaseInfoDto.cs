/*
 * Holds one local good next to its medical-insurance catalogue entry. The catalogue side covers
 * the project code, charge category and level, dosage and usage, applicability flags, validity
 * window, and approval and standard codes. The local side covers the good code, name, local price,
 * local spec and local factory, and two match fields, IsUpMath and MatchStatus, record the state
 * of the pairing. Each public property reads and writes exactly one private field with no
 * validation or conversion, so values pass through unchanged. Nearly all values, including dates,
 * flags and the conversion ratio, are strings; only SalePrice, Quality, MatchStatus and IsUpMath
 * have other types.
 */
namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// DisableSyncStructure makes FreeSql's CodeFirst sync skip this type, so FreeSql will not
    /// create or alter a table for it. The Name is the table name FreeSql uses when it queries or
    /// maps this class.
    /// </summary>
    [FreeSql.DataAnnotations.Table(Name = "YbGoodsBaseInfoDto", DisableSyncStructure = true)]
    public class YbGoodsBaseInfoDto
    {
        /// <summary>
        /// _id has no initializer, so ID is null until assigned, unlike the Guid-seeded ID in
        /// YbGoodsBaseinfoAssociationDto.
        /// </summary>
        private string _id;
        /// <summary>
        /// ProjectCode and GoodCode form the pair that YbGoodsBaseinfoAssociationDto also stores
        /// under the same names, linking a catalogue code to a local good code.
        /// </summary>
        private string _projectcode;
        /// <summary>
        /// 商品编码
        /// </summary>
        private string _goodCode;
        /// <summary>
        /// The Chinese name, English name, GoodName and TenderName each keep their own value, and
        /// nothing here keeps them in step.
        /// </summary>
        private string _goodchinesename;
        private string _goodenglishname;
        private string _spelingcode;
        /// <summary>
        /// 五笔码
        /// </summary>
        private string _fivestrokecode;
        /// <summary>
        /// 收费项目类别 例如：69-西药成品
        /// </summary>
        private string _chargecategory;
        /// <summary>
        /// 收费项目等级 1 甲 2 乙 3 丙
        /// </summary>
        private string _chargeprojectlevel;
        private string _rcpforsale;
        /// <summary>
        /// 剂量单位
        /// </summary>
        private string _doseunit;
        /// <summary>
        /// DoseType and TenderDoesType are separate fields, and setting one does not change the
        /// other.
        /// </summary>
        private string _dosetype;
        /// <summary>
        /// 每次剂量
        /// </summary>
        private string _echdosage;
        /// <summary>
        /// Frequency, per-dose amount and dose unit are all free text, so any arithmetic on them
        /// must parse the strings and handle empty or non-numeric values.
        /// </summary>
        private string _usefrequency;
        private string _unit;
        private string _style;
        private string _preparationmarker;
        private string _medicalinstitutionID;
        private string _usage;
        /// <summary>
        /// Free text kept apart from the LimitUse flag; changing one does not update the other.
        /// </summary>
        private string _limitdescription;
        /// <summary>
        /// 机构工伤适用标志
        /// </summary>
        private string _injobusemark;
        /// <summary>
        /// 生育适用标志
        /// </summary>
        private string _birthusemark;
        /// <summary>
        /// 中心内适用标志
        /// </summary>
        private string _centerusemark;
        /// <summary>
        /// 开始时间
        /// </summary>
        private string _starttime;
        /// <summary>
        /// 结束时间
        /// </summary>
        private string _endtime;
        /// <summary>
        /// 有效标志 1 有效 0 无效
        /// </summary>
        private string _effectivemark;
        /// <summary>
        /// 备注
        /// </summary>
        private string _remark;
        /// <summary>
        /// 创建人
        /// </summary>
        private string _create;
        /// <summary>
        /// 创建时间
        /// </summary>
        private string _createtime;
        /// <summary>
        /// 批准文号
        /// </summary>
        private string _medicalidetification;
        /// <summary>
        /// 国别编码
        /// </summary>
        private string _countrycode;
        /// <summary>
        /// 检索语句
        /// </summary>
        private string _goodsearch;
        /// <summary>
        /// 已删除标记
        /// </summary>
        private string _goodmark;
        /// <summary>
        /// 儿童专用标志
        /// </summary>
        private string _ischildrenuse;
        /// <summary>
        /// 限制使用标志
        /// </summary>
        private string _limituse;
        /// <summary>
        /// 厂家属性
        /// </summary>
        private string _factoryattr;
        /// <summary>
        /// 厂家企业
        /// </summary>
        private string _factory;
        /// <summary>
        /// 收费项目批准文号(批次)
        /// </summary>
        private string _apvNo;
        /// <summary>
        /// 药品本位码
        /// </summary>
        private string _tenderID;
        /// <summary>
        /// 通用名称
        /// </summary>
        private string _tendergeneralname;
        /// <summary>
        /// 商品名
        /// </summary>
        private string _tendername;
        /// <summary>
        /// 剂型
        /// </summary>
        private string _tenderdoestype;
        /// <summary>
        /// 转换比
        /// </summary>
        private string _tenderratio;
        /// <summary>
        /// 包装材料
        /// </summary>
        private string _tenderpackagingmaterial;
        private string _serialnumber;
        /// <summary>
        /// A bool, so a new instance reads false here until set.
        /// </summary>
        private bool _isUpMath;
        /// <summary>
        /// An int, so an unset record reports 0. The class defines no named values for this field.
        /// </summary>
        private int _matchStatus;
        /// <summary>
        /// salePrice is a decimal that defaults to 0, while LocalSalePrice is a string. The two are
        /// independent, and no conversion happens between them.
        /// </summary>
        private decimal salePrice;
        /// <summary>
        /// An int that defaults to 0 until assigned.
        /// </summary>
        private int quality;
        private string _goodName;
        /// <summary>
        /// The Local* strings sit beside the catalogue's SalePrice, Style and Factory. Nothing in
        /// this class compares or copies values between the two sides.
        /// </summary>
        private string _localSalePrice;
        private string _localStyle;
        private string _localFactory;

        /// <summary>
        /// ID
        /// </summary>
        public string ID
        {
            // Returns the stored value as it is, which is null if ID was never set.
            get
            {
                return _id;
            }
            set
            {
                // Any value is accepted, including null or an empty string.
                _id = value;
            }
        }
        /// <summary>
        /// 项目编码
        /// </summary>
        public string ProjectCode
        {
            get { return _projectcode; }
            set { _projectcode = value; }
        }
        /// <summary>
        /// 商品编码
        /// </summary>
        public string GoodCode
        {
            get { return _goodCode; }
            set { _goodCode = value; }
        }
        public string GoodChineseName
        {
            get { return _goodchinesename; }
            set { _goodchinesename = value; }
        }
        public string GoodEnglishName
        {
            get { return _goodenglishname; }
            set { _goodenglishname = value; }
        }

        public string SpelingCode
        {
            get { return _spelingcode; }
            set { _spelingcode = value; }
        }
        /// <summary>
        /// 五笔码
        /// </summary>
        public string FiveStrokeCode
        {
            get { return _fivestrokecode; }
            set { _fivestrokecode = value; }
        }
        /// <summary>
        /// 收费项目类别 例如：69-西药成品
        /// </summary>
        public string ChargeCategory
        {
            get { return _chargecategory; }
            set { _chargecategory = value; }
        }
        /// <summary>
        /// 收费项目等级 1 甲 2 乙 3 丙
        /// </summary>
        public string ChargeProjectLevel
        {
            // The level is text, so it must be compared as "1", "2" or "3", not as the numbers 1
            // to 3; any other string is stored without complaint.
            get { return _chargeprojectlevel; }
            set { _chargeprojectlevel = value; }
        }
        public string RcpForSale
        {
            get { return _rcpforsale; }
            set { _rcpforsale = value; }
        }
        /// <summary>
        /// 剂量单位
        /// </summary>
        public string DoseUnit
        {
            get { return _doseunit; }
            set { _doseunit = value; }
        }
        public string DoseType
        {
            get { return _dosetype; }
            set { _dosetype = value; }
        }
        /// <summary>
        /// 每次剂量
        /// </summary>
        public string EachDosage
        {
            get { return _echdosage; }
            set { _echdosage = value; }
        }
        public string UseFrequency
        {
            get { return _usefrequency; }
            set { _usefrequency = value; }
        }
        public string Unit
        {
            get { return _unit; }
            set { _unit = value; }
        }
        public string Style
        {
            get { return _style; }
            set { _style = value; }
        }
        public string PreparationMarker
        {
            get { return _preparationmarker; }
            set { _preparationmarker = value; }
        }
        public string MedicalInstitutionID

        {
            get { return _medicalinstitutionID; }
            set { _medicalinstitutionID = value; }
        }
        public string Usage
        {
            get { return _usage; }
            set { _usage = value; }
        }
        public string LimitDescription
        {
            get { return _limitdescription; }
            set { _limitdescription = value; }
        }
        /// <summary>
        /// 机构工伤适用标志
        /// </summary>
        public string InJobUseMark
        {
            get { return _injobusemark; }
            set { _injobusemark = value; }
        }
        /// <summary>
        /// 生育适用标志
        /// </summary>
        public string BirthUseMark
        {
            get { return _birthusemark; }
            set { _birthusemark = value; }
        }
        /// <summary>
        ///中心内适用标志
        /// </summary>
        public string CenterUseMark
        {
            get { return _centerusemark; }
            set { _centerusemark = value; }
        }
        /// <summary>
        /// 开始时间
        /// </summary>
        public string StartTime
        {
            // StartTime and EndTime are unparsed strings. An empty or malformed date is kept as
            // is, and nothing checks that StartTime comes before EndTime.
            get { return _starttime; }
            set { _starttime = value; }
        }
        /// <summary>
        /// 结束时间
        /// </summary>
        public string EndTime
        {
            get { return _endtime; }
            set { _endtime = value; }
        }
        /// <summary>
        /// 有效标志 1 有效 0 无效
        /// </summary>
        public string EffectiveMark
        {
            // A string flag with no check, so values other than "1" and "0" are stored unchanged
            // and must be handled by whoever reads them.
            get { return _effectivemark; }
            set { _effectivemark = value; }
        }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark
        {
            get { return _remark; }
            set { _remark = value; }
        }
        /// <summary>
        /// 创建人
        /// </summary>
        public string Create
        {
            get { return _create; }
            set { _create = value; }
        }
        /// <summary>
        /// 创建时间
        /// </summary>
        public string CreateTime
        {
            // A string, unlike the DateTime OperTime in YbGoodsBaseinfoAssociationDto, so any
            // format is accepted.
            get { return _createtime; }
            set { _createtime = value; }
        }
        /// <summary>
        /// 批准文号
        /// </summary>
        public string MedicalIdetification
        {
            get { return _medicalidetification; }
            set { _medicalidetification = value; }
        }
        /// <summary>
        /// 国别编码
        /// </summary>
        public string CountryCode
        {
            get { return _countrycode; }
            set { _countrycode = value; }
        }
        /// <summary>
        /// 检索语句
        /// </summary>
        public string GoodSearch
        {
            get { return _goodsearch; }
            set { _goodsearch = value; }
        }
        /// <summary>
        /// 已删除标记
        /// </summary>
        public string GoodMark
        {
            // Setting this only stores a value; the object itself is not removed or altered.
            get { return _goodmark; }
            set { _goodmark = value; }
        }
        /// <summary>
        /// 儿童专用标志
        /// </summary>
        public string IsChildrenUse
        {
            get { return _ischildrenuse; }
            set { _ischildrenuse = value; }
        }
        /// <summary>
        /// 限制使用标志
        /// </summary>
        public string LimitUse
        {
            get { return _limituse; }
            set { _limituse = value; }
        }
        /// <summary>
        /// 厂家属性
        /// </summary>
        public string FactoryAttr
        {
            get { return _factoryattr; }
            set { _factoryattr = value; }
        }
        /// <summary>
        /// 厂家企业
        /// </summary>
        public string Factory
        {
            get { return _factory; }
            set { _factory = value; }
        }
        /// <summary>
        /// 收费项目批准文号(批次)
        /// </summary>
        public string ApvNo
        {
            get { return _apvNo; }
            set { _apvNo = value; }
        }
        /// <summary>
        /// 药品本位码
        /// </summary>
        public string TenderID
        {
            get { return _tenderID; }
            set { _tenderID = value; }
        }
        /// <summary>
        /// 通用名称
        /// </summary>
        public string TenderGeneralName
        {
            get { return _tendergeneralname; }
            set { _tendergeneralname = value; }
        }
        /// <summary>
        /// 商品名
        /// </summary>
        public string TenderName
        {
            get { return _tendername; }
            set { _tendername = value; }
        }
        /// <summary>
        /// 剂型
        /// </summary>
        public string TenderDoesType
        {
            get { return _tenderdoestype; }
            set { _tenderdoestype = value; }
        }
        /// <summary>
        /// 转换比
        /// </summary>
        public string TenderRatio
        {
            // The ratio is text. Using it in a calculation means parsing it first; for example,
            // "10" would have to be turned into the number 10, and an empty value must be dealt
            // with.
            get { return _tenderratio; }
            set { _tenderratio = value; }
        }
        /// <summary>
        /// 包装材料
        /// </summary>
        public string TenderPackagingMaterial
        {
            get { return _tenderpackagingmaterial; }
            set { _tenderpackagingmaterial = value; }
        }
        public string SerialNumber
        {
            get { return _serialnumber; }
            set { _serialnumber = value; }
        }

        /// <summary>
        /// Reads and writes _isUpMath directly, with no side effects on MatchStatus.
        /// </summary>
        public bool IsUpMath
        {
            get { return _isUpMath; }
            set { _isUpMath = value; }
        }

        /// <summary>
        /// Any int is accepted, including negative values.
        /// </summary>
        public int MatchStatus
        {
            get { return _matchStatus; }
            set { _matchStatus = value; }
        }

        /// <summary>
        /// Wraps salePrice, the only backing field without a leading underscore.
        /// </summary>
        public decimal SalePrice
        {
            get { return salePrice; }
            set { salePrice = value; }
        }

        public int Quality
        {
            get { return quality; }
            set { quality = value; }
        }

        public string GoodName
        {
            get { return _goodName; }
            set { _goodName = value; }
        }

        /// <summary>
        /// Stored as a string alongside the decimal SalePrice; a numeric comparison between them
        /// needs parsing.
        /// </summary>
        public string LocalSalePrice
        {
            get { return _localSalePrice; }
            set { _localSalePrice = value; }
        }

        public string LocalStyle
        {
            get { return _localStyle; }
            set { _localStyle = value; }
        }

        public string LocalFactory
        {
            get { return _localFactory; }
            set { _localFactory = value; }
        }
    }

}
