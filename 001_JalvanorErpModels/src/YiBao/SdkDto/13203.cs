/*
 * Shapes for the 13203 clearing query: DtoParam_13203 sends a single begndate string, and
 * DtoResult_13203 returns its rows as a list of data_13203 records. Each record mixes identifiers,
 * clearing categories and audit fields, all kept as strings. Its money and count fields are kept
 * as decimal, so sums add without binary rounding.
 */
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    public class DtoParam_13203
    {
        public string begndate { get; set; } //否 开始日期
    }

    public class DtoResult_13203
    {
        /// <summary>
        /// This has no initializer, so it is null until set; check it before iterating.
        /// </summary>
        public List<data_13203> data { get; set; }
    }

    /// <summary>
    /// Members use camelCase, unlike the snake_case names of the 1201 shapes, so a deserializer
    /// that matches names exactly binds them only to camelCase keys.
    /// </summary>
    public class data_13203
    {
        public string feeClrId { get; set; } // 结算记录ID
        public string clrAppyEvtId { get; set; } // 清分申请记录ID
        public string fixmedinsCode { get; set; } // 定点医药机构编号
        public string fixmedinsName { get; set; } // 定点医药机构名称
        public string fixmedinsType { get; set; } // 定点医药机构类型
        public string fixBlngAdmdvs { get; set; } // 定点医药机构归属
        public string finOptins { get; set; } // 结算经办机构
        public string clrOptins { get; set; } // 清算经办机构
        public string insutype { get; set; } // 险种类型
        public string clrType { get; set; } // 清算类别
        public string clrTypeLv2 { get; set; } // 二级清算类别
        public string clrYm { get; set; } // 清算年月
        /// <summary>
        /// This count is held as decimal, like the amounts below it.
        /// </summary>
        public decimal clrPsntime { get; set; } // 清算人次
        public decimal medfeeSumamt { get; set; } // 医疗费总额
        public decimal hiAgreSumfee { get; set; } // 医保协议内总费用
        public decimal fundAppySum { get; set; } // 基金申请拨付总额
        public decimal dfrAmt { get; set; } // 延期支付金额
        public decimal detSumamt { get; set; } // 明细汇总金额
        public decimal dpstSumamt { get; set; } // 违规扣除金额
        public decimal sumamtDetSumamt { get; set; } // 基金合计金额
        public decimal actDfrAmt { get; set; } // 实际延期支付金额
        public decimal cashPayamt { get; set; } // 现金支付金额
        public decimal acctPay { get; set; } // 本年账户支付
        /// <summary>
        /// Dates and times here are plain strings; nothing in this type parses or checks their
        /// format.
        /// </summary>
        public string begndate { get; set; } // 数据起始时间
        public string enddate { get; set; } // 数据截止时间
        public string valiFlag { get; set; } // 有效状态
        public string rid { get; set; } // 业务唯一标识号
        public string updtTime { get; set; } // 更新时间
        public string crterId { get; set; } // 创建人ID
        public string crterName { get; set; } // 创建人姓名
        public string crteTime { get; set; } // 创建时间
        public string crteOptinsNo { get; set; } // 数据创建机构
        public string opterId { get; set; } // 经办人ID
        public string opterName { get; set; } // 经办人姓名
        public string optTime { get; set; } // 经办时间
        public string optinsNo { get; set; } // 经办机构 医药机构编号
        public string poolareaNo { get; set; } // 统筹区编号
        public string clrStas { get; set; } //经办机构 清算状态 1-清算完成,8-不应清算
    }
}
