namespace Jalvanor.Erp.Models.YiBao.SdkDto.Yb5205
{
    /// <summary>
    /// 5205 参数
    /// </summary>
    public class DtoParam_5205
    {
        /// <summary>
        /// 个人编号
        /// 必填
        /// </summary>
        public string psn_no { get; set; }

        /// <summary>
        /// 开始时间
        /// </summary>
        public string begntime { get; set; }

        /// <summary>
        /// 结束时间
        /// </summary>
        public string endtime { get; set; }
    }

}
