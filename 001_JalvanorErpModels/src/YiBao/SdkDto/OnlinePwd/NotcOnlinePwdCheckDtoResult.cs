namespace Jalvanor.Erp.Models.YiBao.SdkDto.OnlinePwd
{
    /// <summary>
    /// 处方流转码查询公共返回值
    /// </summary>
    public class NotcOnlinePwdCheckDtoResult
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
        /// 参保业务数据对象
        /// </summary>
        public data data { get; set; }

        /// <summary>
        /// 逻辑类别
        /// <para>1：平台推送医药业务数据</para>
        /// <para>2：医药推送平台业务数据</para>
        /// </summary>
        public string type { get; set; }

        /// <summary>
        /// 成功失败标志
        /// </summary>
        public bool success { get; set; }
    }


    /// <summary>
    /// The class is named in lowercase to match the data key of the response. encData stays as
    /// returned, and any decryption happens outside this class.
    /// </summary>
    public class data
    {
        /// <summary>
        /// 返回结果加密数据
        /// </summary>
        public string encData { get; set; }
    }
}
