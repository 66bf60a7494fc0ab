namespace Jalvanor.Erp.Models.YiBao.SdkDto.OnlinePwd
{
    /// <summary>
    /// 处方流转码查询公共入参（encData 为 SM4 加密后的业务数据）
    /// </summary>
    public class NotcOnlinePwdCheckDtoParam
    {
        /// <summary>机构编号</summary>
        public string orgId { get; set; }
        /// <summary>加密数据</summary>
        public string encData { get; set; }
        /// <summary>版本号</summary>
        public string version { get; set; }
        /// <summary>13 位时间戳</summary>
        public string timestamp { get; set; }
        /// <summary>请求类型</summary>
        public string reqtType { get; set; }
    }
}
