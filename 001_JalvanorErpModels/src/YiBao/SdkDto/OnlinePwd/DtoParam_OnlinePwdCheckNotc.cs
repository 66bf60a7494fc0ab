namespace Jalvanor.Erp.Models.YiBao.SdkDto.OnlinePwd
{
    /// <summary>
    /// 处方流转码查询
    /// </summary>
    public class DtoParam_OnlinePwdCheckNotc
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

        /// <summary>
        /// 医药机构名称【医药机构在医保局的登记名称】
        /// </summary>
        public string orgName { get; set; }
 
        /// <summary>
        /// 结算总费用
        /// <para>取值大于零，仅使用整数【元】，不带小数点</para>
        /// </summary>
        public decimal totalAmount { get; set; }
    }



    /// <summary>
    /// 门诊共济联网检查参保人查询
    /// </summary>
    public class OnlinePwdCheckNotcResult
    {
        /// <summary>
        /// YY返回唯一业务号
        /// </summary>
        public string resBizNo { get; set; }

        /// <summary>
        /// 待处方流转验证标记
        /// <para>0：不需要流转处方验证结果 (默认）</para>
        /// <para>1：需要流转处方</para>
        /// </summary>
        public string notcFlag { get; set; }

    }


    /// <summary>
    /// 门诊共济联网检查参保人查询
    /// </summary>
    public class DtoResult_S3401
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
        /// 待处方流转验证标记
        /// <para>0：不需要流转处方验证结果</para>
        /// <para>1：需要流转处方</para>
        /// </summary>
        public string notc_flag { get; set; }


    }
}
