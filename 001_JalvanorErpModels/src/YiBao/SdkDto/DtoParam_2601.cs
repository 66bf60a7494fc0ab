/*
 * Holds the three string values of the 2601 request: psn_no plus the institution's message ID and
 * transaction number, each null until set.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    public class DtoParam_2601
    {
        public string psn_no { get; set; }

        /// <summary>
        /// 医药机构消息ID
        /// </summary>
        public string omsgid { get; set; }

        /// <summary>
        /// 医药机构交易单号
        /// </summary>
        public string oinfno { get; set; }
    }
}
