namespace Jalvanor.Erp.Models.YiBao.SdkDto.Yb1321A
{
    /// <summary>
    /// 1321_A 参数
    /// </summary>
    public class DtoParam_1321_A
    {
        /// <summary>
        /// 医疗目录编码
        /// </summary>
        public string medListCodg { get; set; }

        /// <summary>
        /// 医疗目录名称
        /// </summary>
        public string mcsName { get; set; }

        /// <summary>
        /// 医保通用名
        /// </summary>
        public string hiGenname { get; set; }

        /// <summary>
        /// 开始日期
        /// </summary>
        public string begndate { get; set; }

        /// <summary>
        /// 结束日期
        /// </summary>
        public string enddate { get; set; }

        /// <summary>
        /// 目录类别
        /// </summary>
        public string mcsType { get; set; }

        /// <summary>
        /// 注册剂型名称
        /// </summary>
        public string regFilNo { get; set; }

        /// <summary>
        /// 版本
        /// </summary>
        public string ver { get; set; }

        /// <summary>
        /// 有效标志
        /// </summary>
        /// <remarks>1:有效 0:无效</remarks>
        public string valiFlag { get; set; }

        /// <summary>
        /// 页码
        /// </summary>
        public string page_num { get; set; }

        /// <summary>
        /// 每页条数
        /// </summary>
        public string page_size { get; set; }
    }
}
