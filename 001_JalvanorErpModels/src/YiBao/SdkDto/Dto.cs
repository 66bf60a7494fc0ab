using System.Collections.Generic;


namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    public class DtoResult_5202
    {

        /// <summary>
        /// A null list here means the reply carried no such node, which is not the same as an empty
        /// one; callers should check for both.
        /// </summary>
        public  List<diseinfo> diseinfo { get; set; }
    }

    public class DtoParam_5203
    {
        //参保人的社会保障号
        public string psn_no { get; set; }
        //【说明】结算ID，fixmedins_code+setl_id 标识唯一一笔医疗业务。
        public string setl_id { get; set; }
        public string mdtrt_id { get; set; }
    }

    /// <summary>
    /// Adds IsLocal to the settlement record so the 15203 result can mark each settlement;
    /// DtoResult_15203 holds a list of these where DtoResult_5203 holds one plain setlinfo.
    /// </summary>
    public class setlinfo_15203:setlinfo
    {
        public bool IsLocal { get; set; }
        /// <summary>个人账户共济支付金额</summary>
        public string acct_mulaid_pay { get; set; }
        /// <summary>证件号码</summary>
        public string certno { get; set; }
        /// <summary>清算经办机构</summary>
        public string clr_optins { get; set; }
        /// <summary>清算方式</summary>
        public string clr_way { get; set; }
        /// <summary>公务员医疗补助资金支出</summary>
        public decimal cvlserv_pay { get; set; }
        /// <summary>病种编码</summary>
        public string dise_codg { get; set; }
        /// <summary>病种名称</summary>
        public string dise_name { get; set; }
        /// <summary>企业补充医疗保险基金支出</summary>
        public decimal hifes_pay { get; set; }
        /// <summary>居民大病保险资金支出</summary>
        public decimal hifmi_pay { get; set; }
        /// <summary>职工大额医疗费用补助基金支出</summary>
        public decimal hifob_pay { get; set; }
        /// <summary>基本医疗保险统筹基金支出</summary>
        public decimal hifp_pay { get; set; }
        /// <summary>参保机构医保区划</summary>
        public string insu_optins { get; set; }
        /// <summary>医疗救助基金支出</summary>
        public decimal maf_pay { get; set; }
        /// <summary>就诊凭证类型</summary>
        public string mdtrt_cert_type { get; set; }
        /// <summary>医药机构结算ID</summary>
        public string medins_setl_id { get; set; }
        /// <summary>其他支出</summary>
        public decimal oth_pay { get; set; }
        /// <summary>基本医疗保险统筹基金支付比例</summary>
        public decimal pool_prop_selfpay { get; set; }
        /// <summary>个人现金支出</summary>
        public decimal psn_cash_pay { get; set; }
        /// <summary>人员类别</summary>
        public string psn_type { get; set; }
    }
    public class DtoResult_5203 
    {
        public setlinfo setlinfo { get; set; }
        public List<setldetail> setldetail { get; set; }
    }

    /// <summary>
    /// A list form of the 5203 result with no setldetail, so it carries several settlements but
    /// none of their detail rows.
    /// </summary>
    public class DtoResult_15203
    {
        public List<setlinfo_15203> setlinfo { get; set; }
    }

    /// <summary>
    /// Same fields as DtoParam_5203; setl_id again identifies a settlement only together with the
    /// institution code.
    /// </summary>
    public class DtoParam_5204
    {

        //参保人的社会保障号
        public string psn_no { get; set; }
        //【说明】结算ID，fixmedins_code+setl_id 标识唯一一笔医疗业务。
        public string setl_id { get; set; }
        public string mdtrt_id { get; set; }
    }

    public class DtoParam_5206
    {

        //参保人的社会保障号
        public string psn_no { get; set; }
        //累计年月
        public string cum_ym { get; set; }
    }
    public class DtoResult_5206
    {

        public List<cuminfo> cuminfo { get; set; }
    }
    public class DtoParam_5301
    {
        public string psn_no { get; set; }
    }
    public class DtoResult_5301
    {
        /// <summary>
        /// feedetail may be null when nothing is returned, so check before iterating.
        /// </summary>
        public List<DtoOutput_5301> feedetail { get; set; }

    }

    public class DtoParam_5302
    {
        public string psn_no { get; set; }
        /// <summary>
        ///  医药机构配置类型 0： 个人处方门慢登记、收费业务使用   4： 个人门慢登记、收费业务使用
        /// </summary>
        public string biz_appy_type { get; set; }
    }
    public class DtoResult_5302
    {

        public List<psnfixmedin> psnfixmedin { get; set; }
    }

    public class DtoParam_7201
    {
        //fixmedins_code	[医药机构编码]		 
        public string fixmedinsCode { get; set; }
        //psn_name	[姓名]	文本型 (串)	64	非空
        public string psnName { get; set; }
        //psn_cert_type	[人员证件类型]	文本型 (串)	2	非空
        public string psnCertType { get; set; }
        //certno	[证件号码]	文本型 (串)	128	非空
        public string certno { get; set; }
        //ec_token	[电子凭证令牌]		 
        public string ecToken { get; set; }
        //ip_info	[设备IP地址信息]		 
        public string ipInfo { get; set; }
        //opter	[操作员系统编号]		 
        public string opter { get; set; }
        //opter_name	[操作员名称]		 
        public string opterName { get; set; }
        //optins_no	[实际操作机构系统编号]		 
        public string optinsNo { get; set; }
        //out_flag	[门急诊标志]	文本型 (串)	1	默认值：1，门诊。
        public string outFlag { get; set; }
        //out_poolarea_no	[门诊大额统筹区编码]		子属性传值方式:自动从服务端L1权限表获取。前端不需传值。如没有对应字表，那么需要前端在参数集合中单独传值。获取不到则提示失败。
        public string outPoolareaNo { get; set; }
        //insu_plc_no	【说明】统筹区编码		北京只可传11 
        public string insuPlcNo { get; set; }
    }
    public class DtoResult_7201
    {
        //auth_rxno	申请记录流水号	文本型 (串)	32	
        public string authRxno { get; set; }
        //epc_token	电子处方令牌	文本型 (串)	64	
        public string epcToken { get; set; }
        //expires_in	失效时间	文本型 (串)	10	
        public string expiresIn { get; set; }
        //fixmedins_code	医药机构编号	文本型 (串)	30	[用于自检测应用环境，已对接纸质处方就诊服务的医院，由于命名规则或其他原因直接返回机构编号，无需HIS解析]
        public string fixmedinsCode { get; set; }
        //fixmedins_name	医药机构名称	文本型 (串)	100	
        public string fixmedinsName { get; set; }
        //prsc_time	处方时间	文本型 (串)	20	
        public string prscTime { get; set; }
        //dept_name	开方科室	文本型 (串)	150	
        public string deptName { get; set; }
        //dise_codg	诊断编码	文本型 (串)	600	
        public string diseCodg { get; set; }
        //dise_name	诊断名称	文本型 (串)	600	
        public string diseName { get; set; }
        //vali_end_time	有效截至时间	文本型 (串)	20	
        public string valiEndTime { get; set; }
        //rx_exra_attr_code	处方属性代码	文本型 (串)	3	
        public string rxExraAttrCode { get; set; }
        //rx_exra_attr_name	处方属性名称	文本型 (串)	100	
        public string rxExraAttrName { get; set; }
    }

    public class DtoParam_7203
    {
        //epc_qrcd	[处方二维码]	文本型 (串)	1024	非空
        public string epcQrcd { get; set; }
        //fixmedins_code	[医药机构编码]		 
        public string fixmedinsCode { get; set; }
        //dev_info	[设备信息]		 
        public string devInfo { get; set; }
        //ip_info	[设备IP地址信息]		 
        public string ipInfo { get; set; }
        //opter	[操作员系统编号]		 
        public string opter { get; set; }
        //opter_name	[操作员名称]		 
        public string opterName { get; set; }
        //optins_no	[实际操作机构系统编号]
        public string optinsNo { get; set; }
    }

    //auth_rxno 	申请记录流水号 	文本型 (串)	32	
    //epc_token 	电子处方令牌  	文本型 (串)	64	
    //expires_in 	失效时间	文本型 (串)		
    public class DtoResult_7203
    {


        public string authRxno { get; set; }
        public string epcToken { get; set; }
        public string expiresIn { get; set; }
    }
    //XF0708	处方信息查询
    public class DtoParam_7204
    {
        public string epcToken { get; set; }
        public string authRxno { get; set; }
        public string fixmedinsCode { get; set; }
        public string devInfo { get; set; }
        //ip_info	[设备IP地址信息]		 
        public string ipInfo { get; set; }
        //opter	[操作员系统编号]		 
        public string opter { get; set; }
        //opter_name	[操作员名称]		 
        public string opterName { get; set; }
        //optins_no	[实际操作机构系统编号]		 
        public string optinsNo { get; set; }
    }

    public class DtoResult_7204
    {
        public string hiRxno { get; set; }
        public string rxTraceCode { get; set; }
        public string fixmedinsCode { get; set; }
        public string fixmedinsName { get; set; }
        public string prscTime { get; set; }
        public string prscDeptName { get; set; }
        public string valiEndTime { get; set; }
        public string rxTypeCode { get; set; }
        public string rxTypeName { get; set; }
        public string longRxFlag { get; set; }
        public string rxFile { get; set; }
        public string fileSuffix { get; set; }
        public List<rxDetlList> rxDetlList { get; set; }
        public rxOtpinfo rxOtpinfo { get; set; }

        //XF0708	处方信息查询
        //汇总处方编号	hi_rxno	文本型 (串)	32	 
        //处方追溯码	rx_trace_code	文本型 (串)	32	 
        //定点医药机构编号	fixmedins_code	文本型 (串)	30	 
        //定点医药机构名称	fixmedins_name	文本型 (串)	100	 
        //处方时间	prsc_time	文本型 (串)	20	 
        //处方科室	prsc_dept_name	文本型 (串)	40	 
        //处方有效期截止时间	vali_end_time	文本型 (串)	20	 
        //处方类型编码	rx_type_code	文本型 (串)	3	 
        //处方类型名称	rx_type_name	文本型 (串)	100	 
        //特殊处方标志	long_rx_flag	文本型 (串)	3	 
        //处方详情文件	rx_file	文本型 (串)	0	图片：png、gif、jpg、bmp、jpeg文件：doc、docx、xls、xlsx、gif、jpeg、jpg、pdf、png、rar、txt、zip
        //处方详情文件后缀	file_suffix	文本型 (串)	2	图片：01，文件：02
    }

    /// <summary>
    /// Extends a prescription detail row with its summary prescription number and the local goods
    /// code, so a row can be traced back both to its prescription and to stock.
    /// </summary>
    public class rxDetlGoodList: rxDetlList
    {
        public string hiRxno { get; set; }
        public string GoodCode { get; set; }
    }

    //一个药物多个批次信息
    public class JXC_Good_BatchRxEx:JXC_Good_Batch
    {
        /// <summary>
        /// Each property keeps its own backing field instead of an auto-property, so these values
        /// can carry explicit defaults, as SpecialDrgType and the two code strings below do.
        /// </summary>
        decimal _saleprice;
        public decimal SalePrice
        {
            get
            {
                return _saleprice;
            }
            set
            {
                _saleprice = value;
            }
        }

        bool _iscanretail;
        public bool IsCanRetail { 
            get { 
                return _iscanretail; 
            } 
            set {
                _iscanretail = value;
            }
        }

        /// <summary>
        /// Starts at -1, not 0, so a batch whose special-drug type was never set can be told apart
        /// from one set to 0.
        /// </summary>
        int _specialDrgType = -1;
        public int SpecialDrgType
        {
            get {
                return _specialDrgType;
            }
            set {
                _specialDrgType = value;
            }
        }

        
        //商品类型 1 药品 2耗材 3 镜片 4 挂号 5检查 6化验 7治疗 8手术 9中药
        int _goodtype;
        /// <summary>
        /// Holds the goods-type number listed in the comment above; the setter accepts any int and
        /// does not check it against that list.
        /// </summary>
        public int GoodType
        {
            get { return _goodtype; }
            set { _goodtype = value; }
        }

        /// <summary>
        /// 医保药品目录编码(湖州专用)医保中心给的编码 未一致疾病名称 药品名称 通用名（如同一个通用名对应药物名称不一样）
        /// </summary>
        string _ProjectCode = "";
        /// <summary>
        /// Starts as an empty string, so reading it on a batch that never had it set gives "" and
        /// not null.
        /// </summary>
        public string ProjectCode
        {
            get { return _ProjectCode; }
            set { 
                _ProjectCode = value; 
            }
        }

        string _MedicalInsuranceCode = "";
        /// <summary>
        /// Also starts as an empty string, so callers can concatenate or compare it without a null
        /// check.
        /// </summary>
        public string MedicalInsuranceCode
        {
            get { return _MedicalInsuranceCode; }
            set
            {
                _MedicalInsuranceCode = value;
            }
        }

        int _commmethod;
        public int CommMethod
        {
            get { return _commmethod; }
            set { 
                _commmethod = value; 
            }
        }
        decimal _commqty;
        public decimal CommQty
        {
            get { return _commqty; }
            set { _commqty = value; }
        }
        decimal _graderate;
        public decimal GradeRate
        {
            get { return _graderate; }
            set { _graderate = value; }
        }


        string _style;
        public string Style
        {
            get { return _style; }
            set { 
                _style = value; 
            }
        }

        string _goodName;
        public string GoodName
        {
            get { return _goodName; }
            set { _goodName = value; }
        }

        string _unit;
        public string Unit
        {
            get { return _unit; }
            set { _unit = value; }
        }
    }

    /// <summary>
    /// rxTraceCode and rxFile are expected to be the values returned by the 7204 lookup for the
    /// same hiRxno, and epcToken the one issued by 7201 or 7203.
    /// </summary>
    public class DtoParam_7205
    {
        
        public string hiRxno { get; set; }
        public string fixmedinsCode { get; set; }
        public string rxTraceCode { get; set; }
        public string rxFile { get; set; }
        public string epcToken { get; set; }
    }
 
    public class DtoResult_7205
    {
        public bool flag { get; set; }
        /// <summary>
        /// The verify serial returned here is what DtoParam_7206 sends back as rxSignVerifySn, so
        /// the review step depends on the signature check done first.
        /// </summary>
        public string rxSignVerifySn { get; set; }
        public string signCertSn { get; set; }
        public string signCertDn { get; set; }

    }
    /// <summary>
    /// Every field marked non-empty in the comments must be filled, or the review request is
    /// incomplete; rxChkTime is text, not a date type.
    /// </summary>
    public class DtoParam_7206
    {

        //hi_rxno	[汇总处方编号]	文本型 (串)	32	非空
        public string hiRxno { get; set; }
        //epc_token	[电子处方令牌]	文本型 (串)	64	非空
        public string epcToken { get; set; }
        //ec_token	[电子凭证令牌]		 
        public string ecToken { get; set; }
        //fixmedins_code	[定点医药机构编码]		 
        public string fixmedinsCode { get; set; }
        //fixmedins_name	[定点医药机构名称]		 
        public string fixmedinsName { get; set; }
        //rchk_phar_cert_type	[处方审核药师证件类型]	文本型 (串)	2	非空
        public string pharCertType { get; set; }
        //rchk_phar_certno	[处方审核药师证件号码]	文本型 (串)	128	非空
        public string pharCertno { get; set; }
        //rchk_phar_name	[处方审核药师姓名]	文本型 (串)	64	非空
        public string pharName { get; set; }
        //phar_code	[药师资格编码]		 
        public string pharCode { get; set; }

        //rx_chk_opnn	[处方审核意见]	文本型 (串)	300	非空
        public string rxChkOpnn { get; set; }
        //rx_chk_stas_codg	[处方审核结果]	文本型 (串)	1	非空
        public string rxChkStasCodg { get; set; }
        //rx_chk_time	[处方审核时间]	文本型 (串)	20	非空
        public string rxChkTime { get; set; }
        //rx_sign_verify_sn	[签名验签流水号]	文本型 (串)	32	非空
        public string rxSignVerifySn { get; set; }
    }

    public class DtoResult_7206
    {
        //flag	是否是长处方	文本型(串)	1	1是 0 否
        public bool flag { get; set; }
        //rx_chk_biz_sn	处方审核的业务流水号	文本型 (串)	30	
        public string rxChkBizSn { get; set; }
    }

    /// <summary>
    /// hiFeesetlFlag and psnCashPay are text, so amounts must be formatted by the caller; the
    /// comments say the settlement flag is left empty while payment is not made through insurance.
    /// </summary>
    public class DtoParam_7207
    {
        //hi_rxno	[汇总处方编号]		 	
        public string hiRxno { get; set; }
        //fixmedins_code	[定点医药机构编码]		 
        public string fixmedinsCode { get; set; }
        //fixmedins_name	[定点医药机构名称]		 
        public string fixmedinsName { get; set; }
        //rchk_phar_cert_type	[处方审核药师证件类型]	文本型 (串)	2	非空
        public string rchkPharCertType { get; set; }
        //rchk_phar_certno	[处方审核药师证件号码]	文本型 (串)	128	非空
        public string rchkPharCertno { get; set; }
        //rchk_phar_name	[处方审核药师姓名]	文本型 (串)	64	非空
        public string rchkPharName { get; set; }
        //dspeer_cert_type	[调剂人证件类型]	文本型 (串)	2	非空
        public string dspeerCertType { get; set; }
        //dspeer_certno	[调剂人证件号码]	文本型 (串)	128	非空
        public string dspeerCertno { get; set; }
        //dspeer_name	[调剂人姓名]	文本型 (串)	64	非空
        public string dspeerName { get; set; }
        //rx_chk_biz_sn	[处方审核的业务流水号]	文本型 (串)	30	非空
        public string rxChkBizSn { get; set; }
        //hi_feesetl_flag	【说明】医保费用结算标志	文本型 (串)	3	非空
        public string hiFeesetlFlag { get; set; }
        //psn_cash_pay	[个人现金支付]	文本型 (串)	30	非空

        /// <summary>
        /// hiFeesetlFlag 结算标志 │1-是*0-否         (当前结算标志目前不填，因为收费用的不是医保)
        /// psn_cash_pay 个人 现金支付总金额 (货物总价)
        /// </summary>
        public string psnCashPay { get; set; }
        
        //setl_id	[结算ID]		 
        public string setlId { get; set; }
        //mdtrt_id	[就诊ID]		 
        public string mdtrtId { get; set; }
        //mdtrtarea_no	[就医地医保区划代码]		 
        public string mdtrtareaNo { get; set; }
        /// <summary>
        /// One entry per retail line and batch; the whole and loose counts are text fields even
        /// though the listed type is a long integer.
        /// </summary>
        public List<rxSaleDrugDetl> rxSaleDrugDetl { get; set;}
    }

    //销售和发药信息
    public class rxSaleDrugDetl
    {
        //rtal_docno	[零售单据号]	文本型 (串)	30	非空
        public string rtalDocno { get; set; }
        //stoout_no	[出药机构药品批次编号]	文本型 (串)	132	非空
        public string stooutNo { get; set; }
        //stoout_time	[出库时间]	文本型 (串)	20	非空
        public string stooutTime { get; set; }
        //med_list_codg	[医保药品目录编码]	文本型 (串)	30	非空
        public string medListCodg { get; set; }
        //medins_list_codg	[医药机构目录编码]	文本型 (串)	30	非空
        public string medinsListCodg { get; set; }
        //drug_prodname	[药品商品名]	文本型 (串)	80	非空
        public string drugProdname { get; set; }
        //drug_genname	[药品通用名]	文本型 (串)	80	非空
        public string drugGenname { get; set; }
        //drug_spec	[药品规格]	文本型 (串)	100	非空
        public string drugSpec { get; set; }
        //drug_dosform	[药品剂型]	文本型 (串)	50	非空
        public string drugDosform { get; set; }
        //prdr_name	[药品生产企业]	文本型 (串)	80	非空
        public string prdrName { get; set; }
        //aprvno	[药品批准文号]	文本型 (串)	30	非空
        public string aprvno { get; set; }
        //manu_lotnum	[药品生产批号]	文本型 (串)	30	非空
        public string manuLotnum { get; set; }
        //bchno	[出药机构药品批次编码]	文本型 (串)	30	非空
        public string bchno { get; set; }
        //drugstdcode	[药品监管码]	文本型 (串)	30	非空
        public string drugstdcode { get; set; }
        //drug_trace_codg	[药品追溯码]	文本型 (串)	30	非空
        public string drugTraceCodg { get; set; }
        //drug_prod_barc	[药品产品条码]	文本型 (串)	30	非空
        public string drugProdBarc { get; set; }
        //shelf_loc	[货架位置]	文本型 (串)	30	非空
        public string shelfLoc { get; set; }
        //drug_totlcnt	[药品整数部分]	整数型 (长整数)	8	非空
        public string drugTotlcnt { get; set; }
        //drug_totlcnt_emp	[药品零散部分]	整数型 (长整数)	8	非空
        public string drugTotlcntEmp { get; set; }
        //drug_sumamt	[药品总价]		 
        public string drugSumamt { get; set; }
    }


    public class DtoResult_7207
    {

        //XF0710	处方药品发药
        //flag	长处方事实

        public bool flag { get; set; }

        //sel_stoout_sn	本次选择药品出库序列号	文本型 (串)	32	药品发药后的返回信息。
        public string selStooutSn { get; set; }
    }
    
    /// <summary>
    /// Reverses one dispensing, picked by selStooutSn from the 7207 result together with hiRxno.
    /// </summary>
    public class DtoParam_7208
    {
        //hi_rxno    [汇总处方编号]    文本型 (串) 32                  非空
        public string hiRxno { get; set; }
        //fixmedins_code    [定点医药机构编码]  
        public string fixmedinsCode { get; set; }
        //hi_feesetl_flag    [医保费用结算标志]    文本型 (串) 3                  非空
        public string hiFeesetlFlag { get; set; }
        //sel_stoout_sn    [本次选择药品出库序列号]    文本型 (串) 32                  非空
        public string selStooutSn { get; set; }
    }

    public class DtoResult_7208
    {
        //flag	结算撤销事实   文本型(串)   1   "1：撤销成功*
        //0：撤销失败"
        public bool flag { get; set; }
    }

    public class DtoParam_7209
    {
        //fixmedins_code	[定点医药机构编码]		 
        public string fixmedinsCode { get; set; }
        //med_list_codg	医院药品ID	文本型 (串)	30	非空
        public string medListCodg { get; set; }
        //med_list_codg为批量时（格式:med_list_codg1,med_list_codg2,..........,med_list_codgn），约定支持字符数未60000字符。
        public string medListCodgs { get; set; }



        //begntime	[开始日期]	日期型 (时间)	--	非空
        public string begntime { get; set; }
        //endtime	[终止日期]	日期型 (时间)	--	非空
        public string endtime { get; set; }

        /// <summary>
        /// Paging is left to the caller; nothing here sets a default, so unset values go out as 0.
        /// </summary>
        public int pageNum { get; set; }
        public int pageSize { get; set; }
    }
    /// <summary>
    /// total is the full match count, and size and list are the current page only, so reading every
    /// record means requesting more pages until total is reached.
    /// </summary>
    public class DtoResult_7209
    {
        public int total { get; set; }
        public int size { get; set; }

        public List<list> list { get; set; }
    }

    public class DtoParam_9001
    {
        //医保结算功能所需的签到签退参数

        //opter_no	操作员工号	文本型 (串)	30	 
        public string opter_no { get; set; }
        //mac	MAC地址	文本型 (串)	30	 
        public string mac { get; set; }
        //ip	IP	文本型 (串)	30
        public string ip { get; set; }
    }

    public class signinoutb
    {
        //sign_time	签到时间	文本型 (串)	24
        public string sign_time { get; set; }
        //sign_no	签到流水号	文本型 (串)	28
        public string sign_no { get; set; }
    }
    public class DtoResult_9001
    {
        /// <summary>
        /// The sign_no in this result is what DtoParam_9002 must send to sign out again.
        /// </summary>
        public signinoutb signinoutb { get; set; }

}

    public class DtoParam_9002
    {
        //医保结算功能所需的签到签退参数

        //（TDtoInput/req/sign_no)    [签到流水号]    文本型 (串) 28                  
        public string sign_no { get; set; }
        //opter_no    [操作员工号]    文本型 (串) 30                  
        public string opter_no { get; set; }
}

    public class sign_time_9002
    {

        //（TDtoInput/req/sign_time）- 客户端时间：YYYY-MM-DD hh:mi:ss
        public string sign_time { get; set; }
    }



    /// <summary>
    /// Unlike the 9001 result, the sign-out time here is wrapped in a sign_time_9002 object, so the
    /// response must carry a nested sign_time node, not a plain string.
    /// </summary>
    public class DtoResult_9002
    {
        //sign_time    [退出时间]    文本型 (串) 24    非空   YYYY-MM-DD hh:mi:ss
        public sign_time_9002 sign_time { get; set; }

}
    public class DtoParam_9101
    {
        /// <summary>
        /// Typed as object so any payload can be serialized into the in field; the @ prefix is
        /// needed because in is a C# keyword.
        /// </summary>
        public object @in { get; set; }
        //医院客户端传空文件名称
        public string filename { get; set; }
        //fixmedins_code	医药机构编码	定点医药机构编码	文本型 (串)	30	
        public string fixmedins_code { get; set;}
}

    //XF0204	医药机构文件查询
    //file_qury_no	医院端文件唯一标识	文本型 (串)	64	  
    public class DtoParam_9102
    {
        public string file_qury_no { get; set; }
        public string filename { get; set; }
        public string fixmedins_code { get; set; }
    }

    public class DtoParam_2596
    {
        public string autherCertno { get; set; }
        public string autherName { get; set; }
        public string userCertno { get; set; }
        public string acctUserName { get; set; }
        public string insuType { get; set; }
        /// <summary>
        /// Amount requested from the personal account; decimal keeps the two-decimal currency value
        /// exact.
        /// </summary>
        public decimal acctPay { get; set; }
        public string fixmedinsCode { get; set; }
        public string mdtrt_cert_type { get; set; }
        public string mdtrt_cert_no { get; set; }
        public string userSetlId { get; set; }
        public string userMdtrtId { get; set; }
        //        userMedType	就医结算类型	文本型 (串)	3	
        //非空
        public string userMedType { get; set; }
    }
    public class DtoResult_2596
    {
        public string setlId { get; set; }
        public string mdtrtId { get; set; }
        public string clrType { get; set; }
        public string insuType { get; set; }
        public string clrOptions { get; set; }
        //医疗费总额	数值型 (货币)	12.2
        public decimal medfeeSumamt { get; set; }

        //基金支付总额	数值型 (货币)	12.2
        public decimal fundPaySumamt { get; set; }
        //个人账户支付金额	数值型 (货币)	12.2

        //入参自定义传入个人账户支付金额
        public decimal acctPay { get; set; }

        //账户余额	数值型 (货币)	12.2
        public decimal balance { get; set; }
    }


    //医保接口——XF0904	个人账户支付
    //功能：小程序点击支付时，获取结算单后的个人账户支付接口
    //mdtrt_id    [就诊ID]    文本型 (串)  30 
    //非空
    //setl_id    [医药机构结算ID]    文本型 (串)  30 
    //非空
    //fixmedins_code    [医药机构编码]    文本型 (串)  30 
    //非空
    public class DtoParam_2597
    {
        //就诊ID
        public string mdtrtId { get; set; }
        //结算单id
        public string setlId { get; set; }
        //医疗机构编码
        public string fixmedinsCode { get; set; }
    }

    //医保接口——XF0903	查询个人账户支付
    //就医结算类型    [就医结算类型]    文本型 (串) 3                  非空
    //211:普通门诊
    //结算ID    [结算ID]     (NONE)
    //就诊ID    [就诊ID]     (NONE)
    //医疗费总额    [医疗费总额]    数值型 (货币) 12.2  （NONE）
    //基金支付总额    [基金支付总额]    数值型 (货币) 12.2  （NONE）
    //个人账户支付金额    [个人账户支付金额]    数值型 (货币) 12.2  （NONE）
    //账户余额    [账户余额]    数值型 (货币) 12.2  （NONE）
    public class DtoResult_2597
    {
        public string clrType { get; set; }
        public string setlId { get; set; }
        public string mdtrtId { get; set; }
        public string insuType { get; set; }
        public string clrOptions { get; set; }
        /// <summary>
        /// The amounts in this result are strings while balance is a decimal, so callers must parse
        /// them before doing arithmetic and must handle empty or bad values themselves.
        /// </summary>
        public string medfeeSumamt { get; set; }
        public string fundPaySumamt { get; set; }
        //入参自定义传入个人账户支付金额
        public string acctPay { get; set; }
        public decimal balance { get; set; }
    }

    //医保接口——XF0907	退费服务
    //功能说明：实现挂号退费与结算退费服务聚合
    //业务ID    [业务id]    文本型 (串) 20                  非空
    //挂号或者结算单的ID
    //医药机构编码    [医药机构编码]    文本型 (串) 30                  非空

    /// <summary>
    /// 用于冲正
    /// </summary>
    public class DtoParam_2599
    {
        //医保结算id以及医药机构编码
        public string mdtrtId { get; set; }
        public string setlId { get; set; }
        public string fixmedinsCode { get; set; }

    }

    //XF0901	个人待遇查询
    //auther_no	被授权人编号	文本型 (串)	32	
    //user_no	被授权操作人编号	文本型 (串)	32	
    //begndate	业务开始时间	日期型 (时间)	--	非空
    //enddate	业务结束时间	日期型 (时间)	--	非空
    //auther_certno	被授权人身份证件号	文本型 (串)	128	
    //user_certno	被授权操作人身份证件号	文本型 (串)	128	
    public class DtoParam_2589
    {
        public string auther_no { get; set; }
        public string user_no { get; set; }
        public string begndate { get; set; }
        public string enddate { get; set; }
        public string auther_certno { get; set; }
        public string user_certno { get; set; }
    }
}
