namespace Jalvanor.Erp.Models.YiBao.DataReport
{
    /// <summary>
    /// Serialized with the record under the key "feedetail", taken from the property name. Renaming
    /// the property changes that key.
    /// </summary>
    public class YbFeeDetailWrap 
    {
        public YbFeeDetail feedetail { get; set; }
    }

    /// <summary>
    /// cplt_flag is the string "1" or "0", not a bool. Comparisons must use the text, and null
    /// means the flag was not sent.
    /// </summary>
    public class YbFeedetailComplete
    {
        /// <summary>
        /// 医药机构就诊ID
        /// </summary>
        public string fixmedins_mdtrt_id { get; set; }
        /// <summary>
        /// 定点医药机构编号
        /// </summary>
        public string fixmedins_code { get; set; }
        /// <summary>
        /// 处方完成标志 1-完成 0-未完成
        /// </summary>
        public string cplt_flag { get; set; }
    }
}
