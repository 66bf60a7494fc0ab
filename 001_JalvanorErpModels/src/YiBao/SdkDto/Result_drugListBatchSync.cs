/*
 * Sync result holding a success flag and the array of codes that failed; the array stays null
 * unless it is assigned.
 */
namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    public  class  Result_drugListBatchSync
    {
        /// <summary>
        /// 是否同步成功
        /// </summary>
        public bool flag { get; set; }
        /// <summary>
        /// 同步失败的医疗机构ID
        /// </summary>
        public string[] disMatchFixListCodes { get; set; }
    }
}
