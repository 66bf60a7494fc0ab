/*
 * Collects the request and result values of one interface call in a single object: four operator
 * strings, ten grouped context objects, and a long run of flat properties that forward to members
 * inside those groups. Each flat property reads or writes its group at the moment it is accessed
 * and keeps no copy, so a value set through either path is visible through the other. Replacing a
 * whole group object changes what every forwarder for that group returns. Every flat property is
 * marked JsonIgnore, so Newtonsoft.Json reads and writes only the operator strings and the grouped
 * objects, and each value appears once in the JSON.
 */
using Jalvanor.Erp.Medical.Abstractions.SDK.Context;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using static Jalvanor.Erp.Models.YiBao.SdkDto.print_detlcutinfo_2102;

namespace Jalvanor.Erp.Medical.Abstractions.SDK
{
    /// <summary>
    /// Has no constructor and no logic beyond property access. All state lives in the four operator
    /// strings and the ten group objects, so serializing or copying those fields captures the whole
    /// instance. The flat properties are only a second way to reach the same storage.
    /// </summary>
    public class SiInterfaceParameter
    {

        #region 操作信息

        /// <summary>
        /// The operator strings start as string.Empty rather than null, so a new instance
        /// serializes them as empty strings and string calls on them work until a caller assigns
        /// null.
        /// </summary>
        public string OperatorId { get; set; } = string.Empty;
        public string OperatorName { get; set; } = string.Empty;
        public string OperatorCode { get; set; } = string.Empty;
        /// <summary>
        /// TenantId sits beside the operator fields rather than in a group, so it is serialized at
        /// the top level of the JSON next to them.
        /// </summary>
        public string TenantId { get; set; } = string.Empty;


        #endregion

        #region ── Input / Output 分组 ────────────────────────────

        /// <summary>
        /// Every group is created by its initializer when the object is constructed, so the
        /// forwarders below work on a new instance with no extra setup. If a caller or a
        /// deserializer assigns null to a group, every forwarder for that group throws
        /// NullReferenceException until a new group object is assigned.
        /// </summary>
        public SiInputEnvelope Input { get; set; } = new SiInputEnvelope();
        public SiBillingContext Billing { get; set; } = new SiBillingContext();
        public SiPersonContext Person { get; set; } = new SiPersonContext();
        public SiStaffContext Staff { get; set; } = new SiStaffContext();
        public SiTimeRange TimeRange { get; set; } = new SiTimeRange();
        public SiQueryContext Query { get; set; } = new SiQueryContext();
        public SiSettlementContext Settlement { get; set; } = new SiSettlementContext();
        public SiReversalContext Reversal { get; set; } = new SiReversalContext();
        public SiRxContext Rx { get; set; } = new SiRxContext();
        /// <summary>
        /// Output is serialized like the input groups, so a JSON round trip of this object carries
        /// the result members along with the inputs.
        /// </summary>
        public SiOutput Output { get; set; } = new SiOutput();

        // Input ───────────────────────────────────────────────────
        [JsonIgnore]
        public string infno
        {
            // The pattern used by all forwarders: the getter reads Input.infno on each access and
            // the setter writes straight into the current Input. For example, after p.infno = "A"
            // the value p.Input.infno is "A". After p.Input = new SiInputEnvelope(), p.infno
            // returns the new envelope's value, not "A".
            get { return Input.infno; }
            set { this.Input.infno = value; }
        }

        [JsonIgnore]
        public string MSGID
        {
            // The public name MSGID differs from the member msgid it forwards to. JSON output
            // contains only the Input group's member, under whatever name that member is
            // serialized with, because this property is ignored.
            get { return Input.msgid; }
            set { this.Input.msgid = value; }
        }
        [JsonIgnore]
        public string insutype
        {
            get { return Input.insutype; }
            set { this.Input.insutype = value; }
        }
        [JsonIgnore]
        public string med_type
        {
            get { return Input.med_type; }
            set { this.Input.med_type = value; }
        }
        [JsonIgnore]
        public string insuplc_admdvs
        {
            get { return Input.insuplc_admdvs; }
            set { this.Input.insuplc_admdvs = value; }
        }
        [JsonIgnore]
        public string sign_no
        {
            get { return Input.sign_no; }
            set { this.Input.sign_no = value; }
        }
        [JsonIgnore]
        public string mdtrt_cert_type
        {
            get { return Input.mdtrt_cert_type; }
            set { this.Input.mdtrt_cert_type = value; }
        }
        [JsonIgnore]
        public string mdtrt_cert_no
        {
            get { return Input.mdtrt_cert_no; }
            set { this.Input.mdtrt_cert_no = value; }
        }
        [JsonIgnore]
        public string card_sn
        {
            get { return Input.card_sn; }
            set { this.Input.card_sn = value; }
        }
        [JsonIgnore]
        public string psn_cert_type
        {
            get { return Input.psn_cert_type; }
            set { this.Input.psn_cert_type = value; }
        }
        [JsonIgnore]
        public string certno
        {
            get { return Input.certno; }
            set { this.Input.certno = value; }
        }
        [JsonIgnore]
        public string omsgid
        {
            // omsgid is a separate Input member from msgid. Setting one through its forwarder
            // leaves the other unchanged.
            get { return Input.omsgid; }
            set { this.Input.omsgid = value; }
        }
        [JsonIgnore]
        public string file_query_no
        {
            get { return Input.file_query_no; }
            set { this.Input.file_query_no = value; }
        }
        [JsonIgnore]
        public string filename
        {
            get { return Input.filename; }
            set { this.Input.filename = value; }
        }
        [JsonIgnore]
        public string fee_ocur_time
        {
            get { return Input.fee_ocur_time; }
            set { this.Input.fee_ocur_time = value; }
        }
        [JsonIgnore]
        public string YearMonth
        {
            get { return Input.YearMonth; }
            set { this.Input.YearMonth = value; }
        }
        [JsonIgnore]
        public string updt_time
        {
            get { return Input.updt_time; }
            set { this.Input.updt_time = value; }
        }
        [JsonIgnore]
        public string med_type_ydgy
        {
            get { return Input.med_type_ydgy; }
            set { this.Input.med_type_ydgy = value; }
        }
        [JsonIgnore]
        public string med_type_mtmm
        {
            get { return Input.med_type_mtmm; }
            set { this.Input.med_type_mtmm = value; }
        }
        /// <summary>
        /// The IsSign forwarders are bool, so unlike the string forwarders they never return null.
        /// A new instance reports whatever the Input group initializes these flags to.
        /// </summary>
        [JsonIgnore]
        public bool IsSign_1901
        {
            get { return Input.IsSign_1901; }
            set { this.Input.IsSign_1901 = value; }
        }
        [JsonIgnore]
        public bool IsSign_3301
        {
            get { return Input.IsSign_3301; }
            set { this.Input.IsSign_3301 = value; }
        }
        [JsonIgnore]
        public bool IsSign_3302
        {
            get { return Input.IsSign_3302; }
            set { this.Input.IsSign_3302 = value; }
        }
        [JsonIgnore]
        public bool IsSign_9102
        {
            get { return Input.IsSign_9102; }
            set { this.Input.IsSign_9102 = value; }
        }
        /// <summary>
        /// The expression-bodied form behaves exactly like the block-bodied forwarders above and
        /// adds no default or check.
        /// </summary>
        [JsonIgnore] public bool IsSign_13XX { get => Input.IsSign_13XX; set => this.Input.IsSign_13XX = value; }

        // Billing ─────────────────────────────────────────────────

        [JsonIgnore]
        public string SaleNo
        {
            // Billing forwarders follow the same rule: each access goes to the Billing object
            // currently assigned, so swapping Billing swaps every value from SaleNo through Type
            // at once.
            get { return Billing.SaleNo; }
            set { this.Billing.SaleNo = value; }
        }
        [JsonIgnore]
        public string QRCode
        {
            get { return Billing.QRCode; }
            set { this.Billing.QRCode = value; }
        }
        [JsonIgnore]
        public string PrintTraceCodesText
        {
            get { return Billing.PrintTraceCodesText; }
            set { this.Billing.PrintTraceCodesText = value; }
        }
        [JsonIgnore]
        public bool IsStandard
        {
            get { return Billing.IsStandard; }
            set { this.Billing.IsStandard = value; }
        }
        [JsonIgnore]
        public bool IsUseFrmYBOP
        {
            get { return Billing.IsUseFrmYBOP; }
            set { this.Billing.IsUseFrmYBOP = value; }
        }
        [JsonIgnore]
        public bool IsUserYBPay
        {
            get { return Billing.IsUserYBPay; }
            set { this.Billing.IsUserYBPay = value; }
        }
        [JsonIgnore]
        public bool IsUseMixedSettle
        {
            get { return Billing.IsUseMixedSettle; }
            set { this.Billing.IsUseMixedSettle = value; }
        }
        [JsonIgnore]
        public bool IsZcySensitive
        {
            get { return Billing.IsZcySensitive; }
            set { this.Billing.IsZcySensitive = value; }
        }
        [JsonIgnore]
        public bool IsMtmm
        {
            get { return Billing.IsMtmm; }
            set { this.Billing.IsMtmm = value; }
        }
        [JsonIgnore]
        public string dise_codg
        {
            get { return Billing.dise_codg; }
            set { this.Billing.dise_codg = value; }
        }
        [JsonIgnore]
        public string dise_name
        {
            get { return Billing.dise_name; }
            set { this.Billing.dise_name = value; }
        }
        [JsonIgnore]
        public string warn_rslt_id
        {
            get { return Billing.warn_rslt_id; }
            set { this.Billing.warn_rslt_id = value; }
        }
        [JsonIgnore]
        public string dspo_way
        {
            get { return Billing.dspo_way; }
            set { this.Billing.dspo_way = value; }
        }
        [JsonIgnore]
        public string dspo_way_rea
        {
            get { return Billing.dspo_way_rea; }
            set { this.Billing.dspo_way_rea = value; }
        }
        [JsonIgnore]
        public bool IsPreSettleDone
        {
            get { return Billing.IsPreSettleDone; }
            set { this.Billing.IsPreSettleDone = value; }
        }
        [JsonIgnore]
        public string autherCertno
        {
            get { return Billing.autherCertno; }
            set { this.Billing.autherCertno = value; }
        }
        [JsonIgnore]
        public string autherName
        {
            get { return Billing.autherName; }
            set { this.Billing.autherName = value; }
        }
        [JsonIgnore]
        public string userCertno
        {
            get { return Billing.userCertno; }
            set { this.Billing.userCertno = value; }
        }
        [JsonIgnore]
        public string acctUserName
        {
            get { return Billing.acctUserName; }
            set { this.Billing.acctUserName = value; }
        }
        [JsonIgnore]
        public string autherinsuType
        {
            get { return Billing.autherinsuType; }
            set { this.Billing.autherinsuType = value; }
        }
        /// <summary>
        /// Decimal forwarders pass values through unchanged, with no rounding, sign or range check
        /// here. Any limit on acctPay or auther_balc must come from the Billing group or from
        /// callers.
        /// </summary>
        [JsonIgnore]
        public decimal acctPay
        {
            get { return Billing.acctPay; }
            set { this.Billing.acctPay = value; }
        }
        [JsonIgnore]
        public string auther_mdtrt_cert_type
        {
            get { return Billing.auther_mdtrt_cert_type; }
            set { this.Billing.auther_mdtrt_cert_type = value; }
        }
        [JsonIgnore]
        public string auther_mdtrt_cert_no
        {
            get { return Billing.auther_mdtrt_cert_no; }
            set { this.Billing.auther_mdtrt_cert_no = value; }
        }
        [JsonIgnore]
        public decimal auther_balc
        {
            get { return Billing.auther_balc; }
            set { this.Billing.auther_balc = value; }
        }
        [JsonIgnore]
        public string auther_psn_type
        {
            get { return Billing.auther_psn_type; }
            set { this.Billing.auther_psn_type = value; }
        }
        [JsonIgnore]
        public string autherno
        {
            get { return Billing.autherno; }
            set { this.Billing.autherno = value; }
        }
        [JsonIgnore]
        public bool IsTb
        {
            get { return Billing.IsTb; }
            set { this.Billing.IsTb = value; }
        }
        [JsonIgnore]
        public bool IsPtmz
        {
            get { return Billing.IsPtmz; }
            set { this.Billing.IsPtmz = value; }
        }
        [JsonIgnore]
        public bool IsWgr
        {
            get { return Billing.IsWgr; }
            set { this.Billing.IsWgr = value; }
        }
        [JsonIgnore]
        public bool IsVerifyProjectCode
        {
            get { return Billing.IsVerifyProjectCode; }
            set { this.Billing.IsVerifyProjectCode = value; }
        }
        [JsonIgnore]
        public bool IsVerifyPassBeforeReadcard
        {
            get { return Billing.IsVerifyPassBeforeReadcard; }
            set { this.Billing.IsVerifyPassBeforeReadcard = value; }
        }
        [JsonIgnore]
        public string DzybCode
        {
            get { return Billing.DzybCode; }
            set { this.Billing.DzybCode = value; }
        }
        [JsonIgnore]
        public string NotcToken
        {
            get { return Billing.NotcToken; }
            set { this.Billing.NotcToken = value; }
        }
        [JsonIgnore]
        public string acct_used_flag
        {
            get { return Billing.acct_used_flag; }
            set { this.Billing.acct_used_flag = value; }
        }
        [JsonIgnore]
        public string hosp_appr_flag
        {
            get { return Billing.hosp_appr_flag; }
            set { this.Billing.hosp_appr_flag = value; }
        }
        [JsonIgnore]
        public string rx_circ_flag
        {
            get { return Billing.rx_circ_flag; }
            set { this.Billing.rx_circ_flag = value; }
        }
        /// <summary>
        /// ConvertRate is an int forwarded without validation, so zero or negative values reach
        /// Billing exactly as given.
        /// </summary>
        [JsonIgnore]
        public int ConvertRate
        {
            get { return Billing.ConvertRate; }
            set { this.Billing.ConvertRate = value; }
        }
        /// <summary>
        /// IsAllowNocard, IsAllowChangePIN and IsAllowChangePass are independent flags in Billing.
        /// Setting one does not change the others.
        /// </summary>
        [JsonIgnore]
        public bool IsAllowNocard
        {
            get { return Billing.IsAllowNocard; }
            set { this.Billing.IsAllowNocard = value; }
        }
        [JsonIgnore]
        public bool IsAllowChangePIN
        {
            get { return Billing.IsAllowChangePIN; }
            set { this.Billing.IsAllowChangePIN = value; }
        }
        [JsonIgnore]
        public bool IsAllowChangePass
        {
            get { return Billing.IsAllowChangePass; }
            set { this.Billing.IsAllowChangePass = value; }
        }

        /// <summary>
        /// OpCardType has the enum type OperType. A C# enum accepts any integral value cast to it,
        /// so a value outside its named members also passes through unchecked.
        /// </summary>
        [JsonIgnore] public OperType OpCardType { get => Billing.OpCardType; set => this.Billing.OpCardType = value; }
        [JsonIgnore] public string Type { get => Billing.Type; set => this.Billing.Type = value; }

        // Person ──────────────────────────────────────────────────

        [JsonIgnore]
        public string PersonalCode
        {
            // Person forwarders cover identity fields. PersonalCode, SsNumber and INumber are
            // three separate strings, and setting one does not fill the others.
            get { return Person.PersonalCode; }
            set { this.Person.PersonalCode = value; }
        }
        [JsonIgnore]
        public string SsNumber
        {
            get { return Person.SsNumber; }
            set { this.Person.SsNumber = value; }
        }
        [JsonIgnore]
        public string INumber
        {
            get { return Person.INumber; }
            set { this.Person.INumber = value; }
        }
        [JsonIgnore]
        public string Name
        {
            get { return Person.Name; }
            set { this.Person.Name = value; }
        }
        [JsonIgnore]
        public string Sex
        {
            get { return Person.Sex; }
            set { this.Person.Sex = value; }
        }
        [JsonIgnore]
        public string Age
        {
            get { return Person.Age; }
            set { this.Person.Age = value; }
        }
        [JsonIgnore]
        public string PersonCategory
        {
            get { return Person.PersonCategory; }
            set { this.Person.PersonCategory = value; }
        }
        [JsonIgnore]
        public string PersonCategoryName
        {
            get { return Person.PersonCategoryName; }
            set { this.Person.PersonCategoryName = value; }
        }
        [JsonIgnore]
        public string SBJBJG
        {
            get { return Person.SBJBJG; }
            set { this.Person.SBJBJG = value; }
        }
        [JsonIgnore]
        public string Password
        {
            // Password and NewPassword are plain strings stored in the Person group. Whether they
            // appear in serialized output depends on how that group's members are marked, not on
            // this class.
            get { return Person.Password; }
            set { this.Person.Password = value; }
        }
        [JsonIgnore]
        public string NewPassword
        {
            get { return Person.NewPassword; }
            set { this.Person.NewPassword = value; }
        }
        // Staff ───────────────────────────────────────────────────

        [JsonIgnore]
        public string DocName
        {
            // Staff keeps DocName/DocNo and YsName/YsNo as two separate pairs. A caller that fills
            // one pair leaves the other at its previous value.
            get { return Staff.DocName; }
            set { this.Staff.DocName = value; }
        }
        [JsonIgnore]
        public string DocNo
        {
            get { return Staff.DocNo; }
            set { this.Staff.DocNo = value; }
        }
        [JsonIgnore]
        public string YsName
        {
            get { return Staff.YsName; }
            set { this.Staff.YsName = value; }
        }
        [JsonIgnore]
        public string YsNo
        {
            get { return Staff.YsNo; }
            set { this.Staff.YsNo = value; }
        }

        // TimeRange ───────────────────────────────────────────────

        [JsonIgnore]
        public DateTime StartTime
        {
            // StartTime and EndTime are DateTime values held in TimeRange. Nothing here checks
            // that StartTime is not later than EndTime, and an unset range reads whatever
            // TimeRange initializes.
            get { return TimeRange.StartTime; }
            set { this.TimeRange.StartTime = value; }
        }
        [JsonIgnore]
        public DateTime EndTime
        {
            get { return TimeRange.EndTime; }
            set { this.TimeRange.EndTime = value; }
        }

        // Query ───────────────────────────────────────────────────

        [JsonIgnore]
        public string CountryCode
        {
            // Query forwarders hold lookup inputs. These values are not cleared between calls, so
            // reusing one instance for a second query keeps earlier values unless they are
            // overwritten.
            get { return Query.CountryCode; }
            set { this.Query.CountryCode = value; }
        }
        [JsonIgnore]
        public string CodeStr
        {
            get { return Query.CodeStr; }
            set { this.Query.CodeStr = value; }
        }
        [JsonIgnore]
        public string GoodCode
        {
            get { return Query.GoodCode; }
            set { this.Query.GoodCode = value; }
        }
        [JsonIgnore]
        public string GoodName
        {
            get { return Query.GoodName; }
            set { this.Query.GoodName = value; }
        }
        [JsonIgnore]
        public string hilist_code
        {
            get { return Query.hilist_code; }
            set { this.Query.hilist_code = value; }
        }
        [JsonIgnore]
        public string version
        {
            get { return Query.version; }
            set { this.Query.version = value; }
        }
        [JsonIgnore]
        public string list_type
        {
            get { return Query.list_type; }
            set { this.Query.list_type = value; }
        }
        [JsonIgnore]
        public string YbListTypeZYYP
        {
            get { return Query.YbListTypeZYYP; }
            set { this.Query.YbListTypeZYYP = value; }
        }
        [JsonIgnore]
        public string YbListTypeXY
        {
            get { return Query.YbListTypeXY; }
            set { this.Query.YbListTypeXY = value; }
        }
        [JsonIgnore]
        public int page_num
        {
            // page_num and page_size are forwarded as ints with no bounds. Zero or negative values
            // reach the Query group unchanged.
            get { return Query.page_num; }
            set { this.Query.page_num = value; }
        }
        [JsonIgnore]
        public int page_size
        {
            get { return Query.page_size; }
            set { this.Query.page_size = value; }
        }

        // Settlement ──────────────────────────────────────────────

        [JsonIgnore]
        public decimal SbPay
        {
            // SbPay, PerPay and TotalAmt are independent decimals in Settlement, and nothing here
            // keeps them consistent. For example, setting SbPay = 30 and PerPay = 20 leaves
            // TotalAmt at whatever it already held rather than 50.
            get { return Settlement.SbPay; }
            set { this.Settlement.SbPay = value; }
        }
        [JsonIgnore]
        public decimal PerPay
        {
            get { return Settlement.PerPay; }
            set { this.Settlement.PerPay = value; }
        }
        [JsonIgnore]
        public decimal TotalAmt
        {
            get { return Settlement.TotalAmt; }
            set { this.Settlement.TotalAmt = value; }
        }
        [JsonIgnore]
        public int TotalCount
        {
            // TotalCount is an int counter stored separately from the amounts. Changing the
            // amounts does not update it.
            get { return Settlement.TotalCount; }
            set { this.Settlement.TotalCount = value; }
        }
        [JsonIgnore]
        public string HospitalNumber
        {
            get { return Settlement.HospitalNumber; }
            set { this.Settlement.HospitalNumber = value; }
        }
        [JsonIgnore]
        public string SettlementNumber
        {
            get { return Settlement.SettlementNumber; }
            set { this.Settlement.SettlementNumber = value; }
        }
        [JsonIgnore]
        public string ClrType
        {
            // ClrType and ClrType_Lv2 are stored as two separate strings. Setting ClrType does not
            // derive or reset ClrType_Lv2.
            get { return Settlement.ClrType; }
            set { this.Settlement.ClrType = value; }
        }
        [JsonIgnore]
        public string ClrType_Lv2
        {
            get { return Settlement.ClrType_Lv2; }
            set { this.Settlement.ClrType_Lv2 = value; }
        }
        [JsonIgnore]
        public string ClrWay
        {
            get { return Settlement.ClrWay; }
            set { this.Settlement.ClrWay = value; }
        }
        [JsonIgnore]
        public string SetlTime
        {
            // SetlTime is a string rather than a DateTime, so no date parsing or format check
            // happens when it is assigned.
            get { return Settlement.SetlTime; }
            set { this.Settlement.SetlTime = value; }
        }

        // Reversal ────────────────────────────────────────────────

        [JsonIgnore]
        public string clr_appy_record_id
        {
            // The Reversal group holds three string identifiers, forwarded as given with no link
            // between them.
            get { return Reversal.clr_appy_record_id; }
            set { this.Reversal.clr_appy_record_id = value; }
        }
        [JsonIgnore]
        public string clr_appy_evt_id
        {
            get { return Reversal.clr_appy_evt_id; }
            set { this.Reversal.clr_appy_evt_id = value; }
        }
        [JsonIgnore]
        public string trac_appy_evt_id
        {
            get { return Reversal.trac_appy_evt_id; }
            set { this.Reversal.trac_appy_evt_id = value; }
        }

        // Rx ──────────────────────────────────────────────────────

        [JsonIgnore]
        public string AuthRxno
        {
            // Rx forwarders make up the largest group after Billing. Like the others, they all
            // follow whichever Rx object is currently assigned.
            get { return Rx.AuthRxno; }
            set { this.Rx.AuthRxno = value; }
        }
        [JsonIgnore]
        public string EpcToken
        {
            get { return Rx.EpcToken; }
            set { this.Rx.EpcToken = value; }
        }
        [JsonIgnore]
        public string ExpiresIn
        {
            get { return Rx.ExpiresIn; }
            set { this.Rx.ExpiresIn = value; }
        }
        [JsonIgnore]
        public string EpcQrcd
        {
            get { return Rx.EpcQrcd; }
            set { this.Rx.EpcQrcd = value; }
        }
        [JsonIgnore]
        public string HiRxno
        {
            get { return Rx.HiRxno; }
            set { this.Rx.HiRxno = value; }
        }
        [JsonIgnore]
        public string RxTraceCode
        {
            get { return Rx.RxTraceCode; }
            set { this.Rx.RxTraceCode = value; }
        }
        [JsonIgnore]
        public string RxFile
        {
            get { return Rx.RxFile; }
            set { this.Rx.RxFile = value; }
        }
        [JsonIgnore]
        public string RxSignVerifySn
        {
            // RxSignVerifySn, RxSignCertSn and RxSignCertDn are three separate strings in Rx.
            // Filling one does not fill the others.
            get { return Rx.RxSignVerifySn; }
            set { this.Rx.RxSignVerifySn = value; }
        }
        [JsonIgnore]
        public string RxSignCertSn
        {
            get { return Rx.RxSignCertSn; }
            set { this.Rx.RxSignCertSn = value; }
        }
        [JsonIgnore]
        public string RxSignCertDn
        {
            get { return Rx.RxSignCertDn; }
            set { this.Rx.RxSignCertDn = value; }
        }
        [JsonIgnore]
        public string PharEcToken
        {
            // The Phar-prefixed members form their own set inside Rx, separate from the Staff
            // group's doctor fields.
            get { return Rx.PharEcToken; }
            set { this.Rx.PharEcToken = value; }
        }
        [JsonIgnore]
        public string PharCertType
        {
            get { return Rx.PharCertType; }
            set { this.Rx.PharCertType = value; }
        }
        [JsonIgnore]
        public string PharCertno
        {
            get { return Rx.PharCertno; }
            set { this.Rx.PharCertno = value; }
        }
        [JsonIgnore]
        public string PharName
        {
            get { return Rx.PharName; }
            set { this.Rx.PharName = value; }
        }
        [JsonIgnore]
        public string PharCode
        {
            get { return Rx.PharCode; }
            set { this.Rx.PharCode = value; }
        }
        [JsonIgnore]
        public string RxChkOpnn
        {
            get { return Rx.RxChkOpnn; }
            set { this.Rx.RxChkOpnn = value; }
        }
        [JsonIgnore]
        public string RxChkStasCodg
        {
            get { return Rx.RxChkStasCodg; }
            set { this.Rx.RxChkStasCodg = value; }
        }
        [JsonIgnore]
        public string RxChkBizSn
        {
            get { return Rx.RxChkBizSn; }
            set { this.Rx.RxChkBizSn = value; }
        }
        [JsonIgnore]
        public string RxSpdInfo
        {
            get { return Rx.RxSpdInfo; }
            set { this.Rx.RxSpdInfo = value; }
        }
        [JsonIgnore]
        public List<Epc> epcList
        {
            // The setter replaces the list stored in Rx. The getter hands back whatever Rx.epcList
            // returns, which is null if that member holds null.
            get { return Rx.epcList; }
            set { this.Rx.epcList = value; }
        }
        [JsonIgnore]
        public string RxId
        {
            get { return Rx.RxId; }
            set { this.Rx.RxId = value; }
        }

        [JsonIgnore]
        public string selStooutSn
        {
            // selStooutSn is also stored in Rx, so it is swapped together with the other
            // prescription values when Rx is replaced.
            get { return Rx.selStooutSn; }
            set { this.Rx.selStooutSn = value; }
        }

        // Output ──────────────────────────────────────────────────
        [JsonIgnore]
        public object Obj
        {
            // Obj is typed object, so a reader must cast it to the type it expects, and a wrong
            // cast throws InvalidCastException at the caller.
            get { return Output.Obj; }
            set { this.Output.Obj = value; }
        }

        /// <summary>
        /// 集合
        /// </summary>
        [JsonIgnore]
        public List<object> listObject
        {
            get { return Output.listObject; }
            set { this.Output.listObject = value; }
        }

        /// <summary>
        /// 0 成功
        /// </summary>
        [JsonIgnore]
        public string Error
        {
            // Error is a string, so the success value is matched by exact text. A value that was
            // never set is whatever Output initializes it to, which is distinct from the success
            // string.
            get { return Output.Error; }
            set { this.Output.Error = value; }
        }

        /// <summary>
        /// 满足条件的非重复记录总数
        /// </summary>
        [JsonIgnore]
        public int recordCounts
        {
            // recordCounts and pages are stored independently in Output. Neither is computed from
            // the other or from page_size here.
            get { return Output.recordCounts; }
            set { this.Output.recordCounts = value; }
        }

        /// <summary>
        /// 总页数
        /// </summary>
        [JsonIgnore]
        public int pages
        {
            get { return Output.pages; }
            set { this.Output.pages = value; }
        }


        /// <summary>
        /// The property insuinfo has the same name as its type. C# resolves such a name by context,
        /// so inside this class insuinfo can refer to either the type or this property.
        /// </summary>
        [JsonIgnore]
        public insuinfo insuinfo
        {
            get { return Output.insuinfo; }
            set { this.Output.insuinfo = value; }
        }


        [JsonIgnore]
        public baseinfo baseinfo
        {
            get { return Output.baseinfo; }
            set { this.Output.baseinfo = value; }
        }

        /// <summary>
        /// insuinfos is a separate Output member from the single insuinfo. Setting the list does
        /// not set the single entry, and the reverse holds too.
        /// </summary>
        [JsonIgnore]
        public List<insuinfo> insuinfos
        {
            get { return Output.insuinfos; }
            set { this.Output.insuinfos = value; }
        }

        [JsonIgnore]
        public List<idetinfo> idetinfos
        {
            get { return Output.idetinfos; }
            set { this.Output.idetinfos = value; }
        }

        /// <summary>
        /// 待遇享受申请信息
        /// </summary>
        [JsonIgnore]
        public List<DtoOutput_5301> feedetails
        {
            get { return Output.feedetails; }
            // This setter leaves out the this. prefix used elsewhere but writes the same Output
            // member, so it behaves like the other forwarders.
            set { Output.feedetails = value; }
        }

        /// <summary>
        /// feedetail is a single Output entry kept beside the feedetails list. Filling one does not
        /// add to or change the other.
        /// </summary>
        [JsonIgnore] public DtoOutput_5301 feedetail { get => Output.feedetail; set => this.Output.feedetail = value; }

        [JsonIgnore]
        public setlinfo_2102 setlinfo
        {
            // setlinfo, setldetail, detlcutinfo and print_entinfo are four separate Output
            // members. A caller filling one result set must assign each one it needs.
            get { return Output.setlinfo; }
            set { this.Output.setlinfo = value; }
        }
        [JsonIgnore]
        public List<setldetail_2102> setldetail
        {
            get { return Output.setldetail; }
            set { this.Output.setldetail = value; }
        }
        [JsonIgnore]
        public List<print_detlcutinfo_2102> detlcutinfo
        {
            get { return Output.detlcutinfo; }
            set { this.Output.detlcutinfo = value; }
        }
        [JsonIgnore]
        public print_entinfo print_entinfo
        {
            get { return Output.print_entinfo; }
            set { this.Output.print_entinfo = value; }
        }

        /// <summary>
        /// setlinfo_2101 is a different Output member from setlinfo, so both can hold values at the
        /// same time.
        /// </summary>
        [JsonIgnore] public setlinfo_2101 setlinfo_2101 { get => Output.setlinfo_2101; set => this.Output.setlinfo_2101 = value; }
        [JsonIgnore] public string PsnInfo_Response { get => Output.PsnInfo_Response; set => this.Output.PsnInfo_Response = value; }
        /// <summary>
        /// YbBillLog is a list property named after its element type. The single-entry
        /// PrintSaleReturnYbBillLog below is stored separately from it.
        /// </summary>
        [JsonIgnore] public List<YbBillLog> YbBillLog { get => Output.YbBillLog; set => this.Output.YbBillLog = value; }
        [JsonIgnore]
        public DtoResult_2103 PrintSaleReturnInfo
        {
            get { return Output.PrintSaleReturnInfo; }
            set { this.Output.PrintSaleReturnInfo = value; }
        }
        [JsonIgnore]
        public YbBillLog PrintSaleReturnYbBillLog
        {
            get { return Output.PrintSaleReturnYbBillLog; }
            set { this.Output.PrintSaleReturnYbBillLog = value; }
        }
        /// <summary>
        /// PrintModel, PrintSaleReturnInfo and the print-related members above are independent
        /// Output values, and nothing here builds one from another.
        /// </summary>
        [JsonIgnore] public YbSettlementPrintDto PrintModel { get => Output.PrintModel; set => this.Output.PrintModel = value; }
        [JsonIgnore]
        public string PayCert
        {
            // PayCert, PayChnlUserName and PayChnlName are three plain strings in Output,
            // forwarded with no checks.
            get { return Output.PayCert; }
            set { this.Output.PayCert = value; }
        }
        [JsonIgnore]
        public string PayChnlUserName
        {
            get { return Output.PayChnlUserName; }
            set { this.Output.PayChnlUserName = value; }
        }
        [JsonIgnore]
        public string PayChnlName
        {
            get { return Output.PayChnlName; }
            set { this.Output.PayChnlName = value; }
        }
        [JsonIgnore]
        public List<GoodsBaseinfoDto> GoodsBaseinfoList
        {
            // The list forwarders from here to the end return whatever Output holds. Unless the
            // Output group initializes these lists, a caller must check for null before iterating.
            get { return Output.GoodsBaseinfoList; }
            set { this.Output.GoodsBaseinfoList = value; }
        }
        [JsonIgnore]
        public List<SaleInfo> saleList
        {
            get { return Output.saleList; }
            set { this.Output.saleList = value; }
        }
        [JsonIgnore]
        public List<YbBatchReportDto> ListBatch
        {
            get { return Output.ListBatch; }
            set { this.Output.ListBatch = value; }
        }
        [JsonIgnore]
        public List<YbMoncodeReportDto> ListYbMonCodeReport
        {
            // ListYbMonCodeReport is the last forwarder. Like ListBatch above, assigning it
            // replaces the list object held by Output rather than merging entries into it.
            get { return Output.ListYbMonCodeReport; }
            set { this.Output.ListYbMonCodeReport = value; }
        }

        #endregion
    }
}
