using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// Excel页: 医疗机构交易信息下载
    /// </summary>
    public class DtoResult_2001
    {
        /// <summary>
        /// 医疗机构交易信息
        /// </summary>
        public List<trtinfo> trtinfo { get; set; }
    }
}
