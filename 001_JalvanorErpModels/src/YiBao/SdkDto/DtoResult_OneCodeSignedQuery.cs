namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// Only stasFlag "1" is documented as normal. Treat "0", "2" and any other value as a failure,
    /// and show abnRea.
    /// </summary>
    public class DtoResult_OneCodeSignedQuery
    {
        /// <summary>
        /// 状态标志 0 扫码账户不一致
        /// 1 正常
        /// 2 今日该人员已结算
        /// ...其它错误
        /// </summary>
        public string stasFlag { get; set; }
        /// <summary>
        /// 异常原因
        /// </summary>
        public string abnRea { get; set; }
        /// <summary>
        /// 扫码账户
        /// </summary>
        public string payChnlUserName { get; set; }
        /// <summary>
        /// 扫码账户行政区划
        /// </summary>
        public string payChnlName { get; set; }
    }
}
