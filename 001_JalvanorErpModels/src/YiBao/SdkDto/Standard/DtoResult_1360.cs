/*
 * Result type holding two lists, lmtpric and selfpay_array, plus a hilist and a tcmpat object. Any
 * member absent from the response stays null.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.YiBao.SdkDto.Standard
{
    [Serializable]
    /// <summary>
    /// 1360-结算-住院取消药品-返回首次结算的自负账户和现金账户金额
    /// </summary>
    public class DtoResult_1360
    {
        public List<lmtpric> lmtpric { get; set; }
        public List<selfpay_array> selfpay_array { get; set; }
        public hilist hilist { get; set; }
        public tcmpat tcmpat { get; set; }
    }
}
