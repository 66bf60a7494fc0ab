using System;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// Log of an insurance call, keyed by the outgoing message id and the deduplication number.
    /// </summary>
    public class YbcallLog : YbcalllogEntity
    {
        /// <summary>
        /// Defaults to a new GUID string per instance.
        /// </summary>
        private string _id = System.Guid.NewGuid().ToString();
        public string ID { get => _id; set { _id = value; } }
        /// <summary>
        /// 人员编号
        /// </summary>
        public string psn_no { get; set; }
        /// <summary>
        /// 通讯报文ID
        /// </summary>
        public string omsgid { get; set; }
        /// <summary>
        /// 除重信息编号
        /// </summary>
        public string oinfno { get; set; }
        /// <summary>
        /// 发送时间
        /// </summary>
        public string time { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string pric { get; set; }
        /// <summary>
        /// 姓名
        /// </summary>
        public string psn_name { get; set; }
        /// <summary>
        /// 解除状态 0:未解除 1:已解除
        /// </summary>
        public int state { get; set; }
        /// <summary>
        /// 参保地
        /// </summary>
        public string insuplc_admdvs { get; set; }

    }
}
