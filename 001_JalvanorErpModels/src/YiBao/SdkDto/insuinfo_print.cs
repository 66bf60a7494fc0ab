namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// 参保信息（打印）：参保信息行加上人员基本信息，作为小票模板的“参保信息”数据源
    /// </summary>
    public class insuinfo_print : insuinfo
    {
        /// <summary>就诊凭证类型</summary>
        public string mdtrt_cert_type { get; set; }
        /// <summary>就诊凭证编号</summary>
        public string mdtrt_cert_no { get; set; }
        /// <summary>人员编号</summary>
        public string psn_no { get; set; }
        /// <summary>人员证件类型</summary>
        public string psn_cert_type { get; set; }
        /// <summary>证件号码</summary>
        public string certno { get; set; }
        /// <summary>人员姓名</summary>
        public string psn_name { get; set; }
        /// <summary>性别</summary>
        public string gend { get; set; }
        /// <summary>民族</summary>
        public string naty { get; set; }
        /// <summary>出生日期</summary>
        public string brdy { get; set; }
        /// <summary>年龄</summary>
        public string age { get; set; }
    }
}
