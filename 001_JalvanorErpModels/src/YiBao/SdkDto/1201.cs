/*
 * Request and reply for 1201: the request passes institution type, name and code as strings, and
 * the reply lists medinsinfo entries.
 */
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    public class DtoParam_1201
    {
        public string fixmedins_type { get; set; } //是 医疗机构类型
        public string fixmedins_name { get; set; } //否 医疗机构名称
        public string fixmedins_code { get; set; } //否 医院编码
    }

    public class DtoResult_1201
    {
        public List<medinsinfo> medinsinfo { get; set; }
    }
}
