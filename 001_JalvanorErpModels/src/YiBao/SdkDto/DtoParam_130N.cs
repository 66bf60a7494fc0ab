namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    public class DtoParam_130N
    {
        /// <summary>
        /// Version is optional, while list_type is required.
        /// </summary>
        public string ver { get; set; }// O	版本号
        public string list_type { get; set; }// M	数据量类别
    }
}
