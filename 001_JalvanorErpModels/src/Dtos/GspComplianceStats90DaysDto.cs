namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// GSP合规指标统计（近90天），供快速配置页与GSP预览共用
    /// </summary>
    public class GspComplianceStats90DaysDto
    {
        /// <summary>
        /// 追溯数据-本期追溯总条数
        /// </summary>
        public int TraceTotal { get; set; }

        /// <summary>
        /// 追溯数据-本期追溯记录-上传成功条数
        /// </summary>
        public int TraceSuccess { get; set; }

        /// <summary>
        /// 追溯数据-本期追溯记录-等待上传条数
        /// </summary>
        public int TracePending { get; set; }

        /// <summary>
        /// 追溯数据-本期追溯记录-上传失败条数
        /// </summary>
        public int TraceFailed { get; set; }

        /// <summary>
        /// 销售数据-本期商品小计销售总品项数
        /// </summary>
        public int SaleLineTotal { get; set; }

        /// <summary>
        /// 销售数据-本期商品小计已关联追溯
        /// </summary>
        public int SaleLineWithTrace { get; set; }

        /// <summary>
        /// 近90天销售单总单数
        /// </summary>
        public int SaleOrderCount { get; set; }


        /// <summary>
        /// 业务数据-近90天-销售净额小计
        /// </summary>
        public decimal NetAmount { get; set; }

        /// <summary>
        /// 业务数据-近90天营业天数
        /// </summary>
        public int ActiveDays { get; set; }

        /// <summary>
        /// 经营环境-近90天-温湿度记录应记录次数
        /// </summary>
        public int TempRecordExpected { get; set; }

        /// <summary>
        /// 经营环境-近90天-温湿度记录实际记录次数
        /// </summary>
        public int TempRecordActual { get; set; }

        /// <summary>
        /// 人员档案-在职人员总数
        /// </summary>
        public int StaffActiveTotal { get; set; }

        /// <summary>
        /// 人员档案-已完成GSP培训人数（稽核组）
        /// </summary>
        public int StaffTrainedCount { get; set; }
    }
}
