namespace Jalvanor.Erp.Models.YiBao.SdkDto.OnlinePwd
{
    /// <summary>
    /// 处方流转码查询
    /// </summary>
    public class DtoParam_OnlinePwdStas
    {
        /// <summary>
        /// 流程流水号+gearFlag(渐进选项)+pins.scrtCode（医药机构秘钥）
        /// <para>token生成规则：MD5(flowText+other+pins.scrtCode)</para>
        /// <para>flowText服务编码8位＋yyyy+MM+dd+HH+mm+ss+SSS（精确到毫秒）落库</para>
        /// </summary>
        public string token { get; set; }

        /// <summary>
        /// 医药机构编号【医药机构参保地医保编码】
        /// </summary>
        public string orgCodg { get; set; }


    }



    /// <summary>
    /// 在线密码状态查询
    /// </summary>
    public class OnlinePwdStasResult
    {
        /// <summary>
        /// 校验状态
        /// <para>0:未统筹区设置待处方流转凭证码校验  （可以使用在线密码进行登录。未设置在线密码情况下提示是否需要登录或者自助开通）</para>
        /// <para>1:已统筹区设置待处方流转凭证码要校验 （使用在线密码进行登录。未设置在线密码情况下需要用户自助开通）</para>
        /// </summary>
        public string checkStas { get; set; }

        /// <summary>
        /// YY返回唯一业务号
        /// </summary>
        public string resBizNo { get; set; }

    }




    /// <summary>
    /// 在线密码状态查询
    /// </summary>
    public class DtoResult_S3402
    {
        /// <summary>
        /// 待处方流转凭证码
        /// </summary>
        public string vou_code { get; set; }

        /// <summary>
        /// 消息
        /// </summary>
        public string message { get; set; }

        /// <summary>
        /// 校验状态
        /// <para>0:未统筹区设置待处方流转凭证码校验  （可以使用在线密码进行登录。未设置在线密码情况下提示是否需要登录或者自助开通）</para>
        /// <para>1:已统筹区设置待处方流转凭证码要校验 （使用在线密码进行登录。未设置在线密码情况下需要用户自助开通）</para>
        /// </summary>
        public string check_stas { get; set; }


    }
}
