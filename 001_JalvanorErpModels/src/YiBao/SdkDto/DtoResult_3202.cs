/*
 * Declares request and result shapes for the 3202 file exchange in three variants. The generic
 * result holds only a fileinfo object. The Heilongjiang variant sends a date range and clrtype and
 * gets back an ObjectKey. The Sichuan variant sends a list of inputs and gets back a list of
 * outputs. DtoOuuput_3202 holds one record with every amount kept as text. In the Sichuan output,
 * several read-only properties forward to the nested input object, so their values depend on input
 * having been set.
 */
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// Dates and clrtype are plain strings; nothing here parses or checks them, so the yyyy-MM-dd
    /// text and the listed codes reach the request unchanged.
    /// </summary>
    public class DtoParam_3202_Heilongjiang
    {
        /// 对账起始日期，yyyy-MM-dd          
        public string startdate { get; set; }

        /// 对账终止日期，yyyy-MM-dd
        public string enddate { get; set; }

        /// 00 全部
        /// 11|10 医保
        /// 30 职工
        /// 31 城居
        public string clrtype { get; set; }

    }

    /// <summary>
    /// 医保返回DTO
    /// </summary>
    public class DtoResult_3202
    {
        /// <summary>
        /// The nested fileinfo object is this result's only payload.
        /// </summary>
        public fileinfo fileinfo { get; set; }  

    } 

    /// <summary>
    /// 医保返回DTO - 黑龙江
    /// </summary>
    public class DtoResult_3202_Heilongjiang
    {
        public string ObjectKey { get; set; } // 下载链接
    }

    /// <summary>
    /// 第一个文件解密后的数据DTO
    /// </summary>
    public class DtoOuuput_3202
    {
        public string setl_id { get; set; }
        public string mdtrt_id { get; set; }
        /// <summary>
        /// Amounts are strings, so they must be parsed before any arithmetic, and an empty value
        /// would make a decimal parse throw.
        /// </summary>
        public string medfee_sumamt { get; set; }

        public string fund_pay_sumamt { get; set; }

        public string acct_pay { get; set; }
        public string refd_setl_flag { get; set; } 

        public string psn_no { get; set; }

        public string msgid { get; set; } 

        public string stmt_rslt { get; set; }

        public string memo { get; set; } 

        public string info { get; set; }
    }


    /// <summary>
    /// 【对账】对账文件下载 - 四川医院下载使用
    /// </summary>
    public class DtoParam_3202_SichuanYD
    { 
        /// <summary>
        /// 下载请求参数
        /// </summary>
        public List<DtoParamInput_3202_SichuanYD> data { get; set; }
        
    }
    
    /// <summary>
    /// 四川医院对账文件下载返回结果
    /// </summary>
    public class DtoResultOutput_3202_SichuanYD
    {
        /// 业务成功标志
        public string succ_flag{ get; set; }
        
        /// 提示信息
        public string prmmsg{ get; set; }
        
        /// 就医地医保区划
        public string mdtrtarea_admdvs{ get; set; }
        
        /// 参保地医保区划
        public string insuplc_admdvs{ get; set; }
        
        /// 定点医药机构编号
        public string fixmedins_no{ get; set; }
        
        /// 人员编号
        public string psn_no{ get; set; }
        
        /// 就诊ID
        public string mdtrt_id{ get; set; }
        
        /// 结算id
        public string setl_id{ get; set; }
        
        /// 请求参数
        public DtoParamInput_3202_SichuanYD input { get; set; }
        
        /// 医疗费总额
        public string medfee_sumamt
        {
            // This property has no setter, so it cannot be assigned directly and always reflects
            // input.medfee_sumamt.
            get
            {
                if (input != null)
                {
                    return input.medfee_sumamt;
                }

                // With no input the getter yields an empty string rather than null.
                return "";
            }
        }
        
        /// 统筹基金支付
        public string optins_pay_sumamt
        {
            // Reads input.optins_pay_sumamt, with the same empty-string fallback when input is
            // null.
            get
            {
                if (input != null)
                {
                    return input.optins_pay_sumamt;
                }

                return "";
            }
        }
        
        /// 结算时间
        ///(yyyy-MM-DD HH:mm:ss)
        public string mdtrt_setl_time
        {
            // Reads input.mdtrt_setl_time, with the same empty-string fallback when input is null.
            get
            {
                if (input != null)
                {
                    return input.mdtrt_setl_time;
                }

                return "";
            }
        }

        /// 交易方式
        /// 1、结算 2、待遇享受 3、直接操作不涉及结算 4、补结算
        public string trns_type
        {
            // Reads input.trns_type, with the same empty-string fallback when input is null.
            get
            {
                if (input != null)
                {
                    return input.trns_type;
                }

                return "";
            }
        }
        
        /// MSGID
        /// 一次交易的唯一标识，用于交易的回溯。
        /// 规则：发送机构交易专用代码（202010000901 监控计生等无定点机构监管平台所属机构
        /// 交易代码（6 位 90001）+交易发起时间（时、分、秒格式 HH 化mmss ) + 6 位顺序号（000001-999999 ）
        public string msgid
        {
            // Reads input.msgid, with the same empty-string fallback when input is null.
            get
            {
                if (input != null)
                {
                    return input.msgid;
                }

                return "";
            }
        }

        /// 交易方式
        /// 0:结算 1、退费
        public string refd_setl_flag
        {
            get
            {
                if (input != null)
                {
                    return input.trns_type;
                }

                return "";
            }
        }

    }
    
    /// <summary>
    /// Wraps the Sichuan output entries in a single result list.
    /// </summary>
    public class DtoResult_3202_SichuanYD
    {
        public List<DtoResultOutput_3202_SichuanYD> result { get; set; }   

    }
}
