namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// 人员基本信息（1101 等返回节点）
    /// </summary>
    public class baseinfo
    {
    }

    /// <summary>
    /// 参保信息
    /// </summary>
    public class insuinfo
    {
    }

    /// <summary>
    /// 身份信息
    /// </summary>
    public class idetinfo
    {
    }

    /// <summary>
    /// 结算信息
    /// </summary>
    public class setlinfo
    {
    }

    /// <summary>
    /// 结算基金分项
    /// </summary>
    public class setldetail
    {
    }

    /// <summary>
    /// 2101 结算信息
    /// </summary>
    public class setlinfo_2101
    {
    }

    /// <summary>
    /// 2101 结算基金分项
    /// </summary>
    public class setldetail_2101
    {
    }

    /// <summary>
    /// 2101 明细分割信息
    /// </summary>
    public class detlcutinfo_2101
    {
    }

    /// <summary>
    /// 2102 结算信息
    /// </summary>
    public class setlinfo_2102
    {
    }

    /// <summary>
    /// 2102 结算基金分项
    /// </summary>
    public class setldetail_2102
    {
    }

    /// <summary>
    /// 2102 明细分割信息
    /// </summary>
    public class detlcutinfo_2102
    {
    }

    /// <summary>
    /// 费用明细
    /// </summary>
    public class feedetail
    {
    }

    /// <summary>
    /// 诊断信息
    /// </summary>
    public class diseinfo
    {
    }

    /// <summary>
    /// 就诊信息
    /// </summary>
    public class mdtrtinfo
    {
    }

    /// <summary>
    /// 医药机构信息
    /// </summary>
    public class medinsinfo
    {
    }

    /// <summary>
    /// 人员定点信息
    /// </summary>
    public class psnfixmedin
    {
    }

    /// <summary>
    /// 人员累计信息
    /// </summary>
    public class cuminfo
    {
    }

    /// <summary>
    /// 治疗信息
    /// </summary>
    public class trtinfo
    {
    }

    /// <summary>
    /// 医保目录信息
    /// </summary>
    public class hilist
    {
    }

    /// <summary>
    /// 目录限价信息
    /// </summary>
    public class lmtpric
    {
    }

    /// <summary>
    /// 目录自付比例信息
    /// </summary>
    public class selfpay_array
    {
    }

    /// <summary>
    /// 中药饮片信息
    /// </summary>
    public class tcmherb
    {
    }

    /// <summary>
    /// 中成药信息
    /// </summary>
    public class tcmpat
    {
    }

    /// <summary>
    /// 处方明细
    /// </summary>
    public class rxDetlList
    {
    }

    /// <summary>
    /// 处方门诊信息
    /// </summary>
    public class rxOtpinfo
    {
    }

    /// <summary>
    /// 文件信息
    /// </summary>
    public class fileinfo
    {
    }

    /// <summary>
    /// 分页列表行
    /// </summary>
    public class list
    {
    }

    /// <summary>
    /// 事前事中审核患者信息
    /// </summary>
    public class patient_dto
    {
    }

    /// <summary>
    /// 事前事中审核患者信息（黑龙江）
    /// </summary>
    public class patient_dto_hlj
    {
    }

    /// <summary>
    /// 3101/3102 审核结果
    /// </summary>
    public class Output_3101_3102
    {
    }

    /// <summary>
    /// 医保接口公共入参（报文头）
    /// </summary>
    public class DtoParam
    {
        public string infno { get; set; }
        public string msgid { get; set; }
        public string insuplc_admdvs { get; set; }
        public string mdtrtarea_admvs { get; set; }
        public string recer_sys_code { get; set; }
        public string cainfo { get; set; }
        public string dev_no { get; set; }
        public string dev_safe_info { get; set; }
        public string signtype { get; set; }
        public string infver { get; set; }
        public string opter_type { get; set; }
        public string opter { get; set; }
        public string opter_name { get; set; }
        public string inf_time { get; set; }
        public string fixmedins_code { get; set; }
        public string fixmedins_name { get; set; }
        public string sign_no { get; set; }
        public string serv_code { get; set; }
        public string serv_sign { get; set; }
    }

    /// <summary>
    /// 5301 人员慢特病备案信息
    /// </summary>
    public class DtoOutput_5301
    {
    }

    /// <summary>
    /// S3802 输出行
    /// </summary>
    public class DtoOutput_S3802
    {
    }

    /// <summary>
    /// 2103 退费结算结果
    /// </summary>
    public class DtoResult_2103
    {
    }

    /// <summary>
    /// 5204 费用明细查询结果
    /// </summary>
    public class DtoResult_5204
    {
    }

    /// <summary>
    /// 9101 文件上传结果
    /// </summary>
    public class DtoResult_9101
    {
    }

    /// <summary>
    /// 1901 字典查询入参（重庆）
    /// </summary>
    public class DtoParam_1901_ChongQing
    {
    }

    /// <summary>
    /// 2101 结算入参
    /// </summary>
    public class DtoParam_2101_Main
    {
    }

    /// <summary>
    /// 3201 对总账入参
    /// </summary>
    public class DtoParam_3201
    {
    }

    /// <summary>
    /// 3202 对明细账入参（四川异地）
    /// </summary>
    public class DtoParamInput_3202_SichuanYD
    {
        /// <summary>医疗费总额</summary>
        public string medfee_sumamt { get; set; }
        /// <summary>统筹基金支付</summary>
        public string optins_pay_sumamt { get; set; }
        /// <summary>结算时间</summary>
        public string mdtrt_setl_time { get; set; }
        /// <summary>交易方式</summary>
        public string trns_type { get; set; }
        /// <summary>报文ID</summary>
        public string msgid { get; set; }
    }

    /// <summary>
    /// 读社保卡结果
    /// </summary>
    public class ReadYBCardResult
    {
    }

    /// <summary>
    /// 读身份证结果
    /// </summary>
    public class ReadIDCardResult
    {
    }

    /// <summary>
    /// 读电子凭证结果
    /// </summary>
    public class ReadQrCodeResult
    {
    }

    /// <summary>
    /// 读社保卡数据（四川）
    /// </summary>
    public class ReadYBCardData_SiChuan
    {
    }

    /// <summary>
    /// 医保字典项
    /// </summary>
    public class YBDictionary
    {
        /// <summary>字典值</summary>
        public string value { get; set; }
        /// <summary>字典标签</summary>
        public string label { get; set; }
    }

    /// <summary>
    /// 电子处方凭证
    /// </summary>
    public class Epc
    {
    }

    /// <summary>
    /// 药品信息查询结果
    /// </summary>
    public class Reuslt_drugInfoList
    {
    }
}
