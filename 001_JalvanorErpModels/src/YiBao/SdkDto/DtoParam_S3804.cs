namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// 3804.医疗机构对账药品品种级上传 入参
    /// </summary>
    public class DtoParam_S3804
    {
        /// <summary>
        /// 对账类型
        /// 01 实时月均购进量对账
        /// 02 实时月均销售量对账
        /// 03 实时月均购销存对账
        /// 14 定时月均购进维度对账
        /// 15 定时月均销售维度对账
        /// 16 定时月均购销存维度对账
        /// 21 挽回对账
        /// </summary>
        public string clr_type { get; set; }
        /// <summary>
        /// 对账年月 YYYYMM
        /// </summary>
        public string clrYm { get; set; }
        /// <summary>
        /// 取3801返回值
        /// </summary>
        public string clr_appy_evt_id { get; set; }
    }

    /// <summary>
    /// data is null until it is deserialized.
    /// </summary>
    public class DtoResult_S3804
    {
        public DtoOutput_S3804 data { get; set; }
        public DtoResult_S3804()
        {
        }
    }
    public class DtoOutput_S3804
    {
        public string trac_appy_evt_id { get; set; }
    }
}
