/*
 * A plain record of one operation on a person identified by cert_no and name, with its result code
 * and message and the operator and time. It carries no table mapping attributes.
 */
using System;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    public class YbAttenlog
    {
        /// <summary>
        /// Seeded with a new Guid string at construction, so each instance has a distinct Id unless
        /// the setter overwrites it.
        /// </summary>
        private string _id = System.Guid.NewGuid().ToString();
        public string Id { 
        
            get=> _id; 
            set
            {
                _id = value;
            }
        }
        /// <summary>
        /// 身份证
        /// </summary>
        public string cert_no { get; set; }
        /// <summary>
        /// 姓名
        /// </summary>

        public string name { get; set; }
        /// <summary>
        /// 状态码 100001操作成功，100002操作失败
        /// </summary>

        public string code { get; set; }
        /// <summary>
        /// 信息
        /// </summary>

        public string msg { get; set; }
        public string operId { get; set; }
        public string operName { get; set; }
        public string operTime { get; set; }
    }
}
