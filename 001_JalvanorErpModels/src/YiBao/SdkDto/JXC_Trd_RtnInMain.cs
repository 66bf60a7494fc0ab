/*
 * Holds the header of a return document: the number and time, invoice and bill-file references,
 * the supplier, staff IDs with their names, totals, check and report state, member details and
 * identity details. Every property is a plain get/set over a private field with no validation.
 * Names are stored as separate strings beside their IDs, so changing an ID does not change its
 * name. TotalAmt and TotalIntegral are stored values and are not summed from any line objects
 * here.
 */
using System;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    public class JXC_Trd_RtnInMain
    {
        private string _rtnno;
        public string RtnNo { get => _rtnno; set => _rtnno = value; }

        /// <summary>
        /// Initialised to DateTime.Now when the object is constructed, so a new header carries the
        /// local creation time unless overwritten; the line class's RtnTime starts at
        /// DateTime.MinValue instead.
        /// </summary>
        private DateTime _rtntime = DateTime.Now;
        public DateTime RtnTime { get=>_rtntime; set=>_rtntime=value; }

        private string _invoiceno;
        public string InvoiceNo { get => _invoiceno; set => _invoiceno = value; }

        private string _billfileno;
        public string BillFileNo { get => _billfileno; set => _billfileno = value; }

        /// <summary>
        /// 供应商
        /// </summary>
        private int? _clientid;
        /// <summary>
        /// The supplier ID and the staff IDs are int?, so null marks an unassigned party, separate
        /// from an ID of 0.
        /// </summary>
        public int? ClientID { get => _clientid; set => _clientid = value; }

        private string _clientname;
        public string ClientName { get => _clientname; set => _clientname = value; }

        /// <summary>
        /// 入库总额
        /// </summary>
        private decimal _totalamt;
        public decimal TotalAmt { get => _totalamt; set => _totalamt = value; }

        /// <summary>
        /// 业务员
        /// </summary>
        private int? _smanid;
        public int? SManID { get => _smanid; set => _smanid = value; }

        private string _smanname;
        public string SManName { get => _smanname; set => _smanname = value; }

        /// <summary>
        /// 登记人
        /// </summary>
        private int? _operid;
        public int? OperID { get => _operid; set => _operid = value; }

        private string _opername;
        public string OperName { get => _opername; set => _opername = value; }

        /// <summary>
        /// 验收人
        /// </summary>
        private int? _inspectorid;
        public int? InspectorID { get => _inspectorid; set => _inspectorid = value; }

        private string _inspectorname;
        public string InspectorName { get => _inspectorname; set => _inspectorname = value; }

        private bool _chkstate;
        public bool ChkState { get => _chkstate; set => _chkstate = value; }

        /// <summary>
        /// 备注
        /// </summary>
        private string _remark;
        public string Remark { get => _remark; set => _remark = value; }

        private int? _makerid;
        public int? MakerID { get => _makerid; set => _makerid = value; }

        private string _makername;
        public string MakerName { get => _makername; set => _makername = value; }

        private DateTime _maketime;
        /// <summary>
        /// MakeTime, FirstChkTime and AdjSubmitTime are non-nullable and have no initialiser, so
        /// they read as DateTime.MinValue until set, unlike RtnTime.
        /// </summary>
        public DateTime MakeTime { get => _maketime; set => _maketime = value; }

        private int? _auditorid;
        public int? AuditorID { get => _auditorid; set => _auditorid = value; }

        private string _auditorname;
        public string AuditorName { get => _auditorname; set => _auditorname = value; }

        private DateTime _firstchktime;
        public DateTime FirstChkTime { get => _firstchktime; set => _firstchktime = value; }

        private DateTime _adjsubmittime;
        public DateTime AdjSubmitTime { get => _adjsubmittime; set => _adjsubmittime = value; }

        private int _rptstatus;
        public int RptStatus { get => _rptstatus; set => _rptstatus = value; }

        private string _rptfilename;
        public string RptFileName { get => _rptfilename; set => _rptfilename = value; }

        private int _rptbeforestatus;
        public int RptBeforeStatus { get => _rptbeforestatus; set => _rptbeforestatus = value; }

        private bool _isbuildmcdfile;
        public bool IsBuildMCDFile { get => _isbuildmcdfile; set => _isbuildmcdfile = value; }

        private int _memberID = 0;
        /// <summary>
        /// MemberID is a non-nullable int that starts at 0, so 0 is its only way to express no
        /// member; ReturnType and IDType are int? and can be null.
        /// </summary>
        public int MemberID { get => _memberID; set => _memberID = value; }

        private string _memberName;
        public string MemberName { get => _memberName; set => _memberName = value; }

        private decimal _totalIntegral;
        public decimal TotalIntegral { get => _totalIntegral; set => _totalIntegral = value; }

        private int? _returntype;
        public int? ReturnType { get => _returntype; set => _returntype = value; }

        private int? _idtype;
        public int? IDType { get => _idtype; set => _idtype = value; }

        private string _idnum;
        public string IDNum { get => _idnum; set => _idnum = value; }

        private bool _isMonCode;
        public bool IsMonCode { get => _isMonCode; set => _isMonCode = value; }

    }
}
