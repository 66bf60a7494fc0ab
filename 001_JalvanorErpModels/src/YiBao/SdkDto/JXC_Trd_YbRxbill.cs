using System;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// Insurance prescription fields with names kept in the platform's camel case so JSON maps
    /// without renaming.
    /// </summary>
    public class JXC_Trd_YbRxbill
    {

        /// <summary>
        /// 中心处方号
        /// </summary>
        public string hiRxno { get; set; }

        // <summary>
        /// 处方追溯码
        /// </summary>
        public string rxTraceCode { get; set; } 

        // <summary>
        /// 开具机构医保编号(开方平台机构编码)
        /// </summary>
        public string fixmedinsCode { get; set; } 

        // <summary>
        /// 开具机构名称
        /// </summary>
        public string fixmedinsName { get; set; } 

        // <summary>
        /// 开具时间
        /// </summary>
        public string prscTime { get; set; } 

        // <summary>
        /// 患者姓名
        /// </summary>
        public string patnName { get; set; } 

        // <summary>
        /// 患者年龄
        /// </summary>
        public string patnAge { get; set; } 

        // <summary>
        /// 性别(M男，F女)
        /// </summary>
        public string gend { get; set; } 

        // <summary>
        /// 诊断编码
        /// </summary>
        public string diseCodg { get; set; } 

        // <summary>
        /// 诊断名称
        /// </summary>
        public string diseName { get; set; } 

        // <summary>
        /// 处方审核交易序列号
        /// </summary>
        public string rxChkBizSn { get; set; } 

        // <summary>
        /// 销售单号
        /// </summary>
        public String SaleNo { get; set; }




    }
}
