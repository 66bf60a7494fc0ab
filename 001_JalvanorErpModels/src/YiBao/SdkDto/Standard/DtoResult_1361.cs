/*
 * Same shape as DtoResult_1360, except that the last member is a tcmherb object instead of tcmpat.
 * Any member absent from the response stays null.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.YiBao.SdkDto.Standard
{
    [Serializable]
    /// <summary>
    /// 1361-结算-住院取消中药-返回首次结算的自负账户和现金账户金额
    /// </summary>
    public class DtoResult_1361
    {
        public List<lmtpric> lmtpric { get; set; }
        public List<selfpay_array> selfpay_array { get; set; }
        public hilist hilist { get; set; }
        public tcmherb tcmherb { get; set; }
    }
}
