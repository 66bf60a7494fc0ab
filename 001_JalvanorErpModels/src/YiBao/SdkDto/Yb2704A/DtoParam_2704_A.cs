namespace Jalvanor.Erp.Models.YiBao.SdkDto.Yb2704A
{
    /// <summary>
    /// 2704_A 参数
    /// </summary>
    public class DtoParam_2704_A
    {
        /// <summary>
        /// 清算类别
        /// 
        /// 【1.次均分段计价点数法
        /// 2.按项目付费结算】
        /// 
        /// 必填
        /// </summary>
        public string clr_type { get; set; }

        /// <summary>
        /// 清算方式
        /// 
        /// 1.后付费
        /// 2.预付费
        /// </summary>
        public string clr_way { get; set; }

        /// <summary>
        /// 二级清算类别
        /// 
        /// 11.普通住院
        /// 12.特殊病种门诊
        /// 21.门诊
        /// 41.零星报销
        /// 61.单病种
        /// FXX.结算年+m-辅助险结算
        /// </summary>
        public string clr_type_lv2 { get; set; }

        /// <summary>
        /// 费用起始日期
        /// </summary>
        public string begndate { get; set; }

        /// <summary>
        /// 费用结束日期
        /// </summary>
        public string enddate { get; set; }

        /// <summary>
        /// 页码
        /// 必填
        /// 起始页码0
        /// </summary>
        public int page_num { get; set; }

        /// <summary>
        /// 页面大小
        /// 必填
        /// <para>小于等于1000</para>
        /// </summary>
        public int page_size { get; set; }
    }
}
