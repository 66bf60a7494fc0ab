using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// Pre-approval rule check input that takes a list of patients; the hlj variant sends one
    /// patient object instead.
    /// </summary>
    public class Input_3101_3102
    {
        /// <summary>
        /// System code of the calling side.
        /// </summary>
        public string syscode { get; set; }

        /// <summary>
        /// Patients to check in a single request.
        /// </summary>
        public List<patient_dto> patient_dtos { get; set; }

        /// <summary>
        /// Task identifier for this check.
        /// </summary>
        public string task_id { get; set; }

        /// <summary>
        /// 事前审批规则集合 规则类型易扩展 
        /// 必须传，传空集合[]，后期平台可根据需要设置参数
        /// </summary>
        public object rule_ids { get; set; }


        /// <summary>
        /// 业务场景 数据由商用平台组织，可配置 
        /// </summary>
        public string trig_scen { get; set; }

    }

    /// <summary>
    /// The list of rule check outputs, one entry for each result the service returns.
    /// </summary>
    public class DtoResult_3101_3102
    {
        public List<Output_3101_3102> result { get; set; }
    }

    /// <summary>
    /// Regional variant in which patient_dtos is a single object, despite the plural name; rule_ids
    /// must still be sent as an empty array.
    /// </summary>
    public class Input_3101_3102_hlj
    {
        public string syscode { get; set; }

        /// <summary>
        /// Serialized as a JSON object, not as an array.
        /// </summary>
        public patient_dto_hlj patient_dtos { get; set; }

        public string task_id { get; set; }

        /// <summary>
        /// 事前审批规则集合 规则类型易扩展 
        /// 必须传，传空集合[]，后期平台可根据需要设置参数
        /// </summary>
        public object rule_ids { get; set; }


        /// <summary>
        /// 业务场景 数据由商用平台组织，可配置 
        /// </summary>
        public string trig_scen { get; set; }

    }
}
