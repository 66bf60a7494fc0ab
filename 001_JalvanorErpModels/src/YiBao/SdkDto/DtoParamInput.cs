namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// 医保服务字段（入参）
    /// </summary>
    public class DtoParamInput
    {
        /// <summary>
        /// 目录、药品、单病种等接口和个别其他接口的data字段
        /// 医保统一编码
        /// </summary>
        public object data { get; set; }

        /// <summary>
        /// 签到---入参
        /// </summary>
        public object signIn { get; set; }

        /// <summary>
        /// 签退---入参
        /// </summary>
        public object signOut { get; set; }

        /// <summary>
        /// 药品信息--入参
        /// </summary>
        public object druginfo { get; set; }

        /// <summary>
        /// 药品明细-- 入参
        /// </summary>
        public object drugdetail { get; set; }

        /// <summary>
        /// mac地址绑定===入参
        /// </summary>
        public object acctMulaidBind { get; set; }

        /// <summary>
        /// 文件下载
        /// </summary>
        public object fsDownloadIn { get; set; }

        /// <summary>
        /// 文件上传
        /// </summary>
        public object fsUploadIn { get; set; }

        /// <summary>
        /// 医疗机构信息===入参
        /// </summary>
        public object medinsinfo { get; set; }

        /// <summary>
        /// 费用明细信息----入参
        /// </summary>
        public object feedetail { get; set; }
    }

    ///  <summary>
    ///  四川特有接口的data中添加以下字段
    ///  四川自减流水号
    ///  四川自减流水时间
    /// </summary>
    public class DtoParamInput_SichuanYd : DtoParamInput
    {
        /// <summary>
        /// Sichuan-only fields serialized alongside every inherited input field.
        /// </summary>
        public string tran_no { get; set; }

        /// <summary>
        /// The class summary calls tran_no and tran_time the self-decreasing serial number and its
        /// time. Both are plain strings with no format enforced here.
        /// </summary>
        public string tran_time { get; set; }
    }

    ///  <summary>
    ///  重庆特有接口的data中添加以下字段
    ///  进口
    /// </summary>
    public class DtoParamInputChongqing : DtoParamInput
    {
        /// <summary>
        /// Chongqing-only payload. It is typed as object, so any shape assigned is serialized as
        /// given.
        /// </summary>
        public object catalogcompin { get; set; }
    }
}
