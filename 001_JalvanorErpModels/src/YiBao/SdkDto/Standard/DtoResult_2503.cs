/*
 * Wraps a result object holding one serial number, trt_dcla_detl_sn, the same field that
 * DtoParam_2504 sends.
 */
using Newtonsoft.Json;
using System;

namespace Jalvanor.Erp.Models.YiBao.SdkDto.Standard
{
    [Serializable]
    /// <summary>
    ///2503-门诊处方外配处方受理通知接口
    /// </summary>
    public class DtoResult_2503
    {
        public result result { get; set; }
    }
    public class result
    {
        public string trt_dcla_detl_sn { get; set; }
    }
}
