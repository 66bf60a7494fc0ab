namespace Jalvanor.Erp.Models.YiBao.SdkDto.OnlinePwd
{
    /// <summary>
    /// 电子凭证线上密码核验公共返回值（data 为业务出参 T）
    /// </summary>
    public class NotcOnlinePwdCheckDtoResult<T>
    {
        /// <summary>
        /// 错误码
        /// </summary>
        public int code { get; set; }

        /// <summary>
        /// 提示消息
        /// </summary>
        public string message { get; set; }

        /// <summary>
        /// 业务数据
        /// </summary>
        public T data { get; set; }
    }
}
