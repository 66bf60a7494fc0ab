/*
 * Request and reply for the 1901 dictionary query, plus a GuangXi request that adds nothing to
 * DtoParam_1901_ChongQing.
 */
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    public class DtoParam_1901
    {
        public string type { get; set; }         // type	M	数据类型
        public string parentValue { get; set; }  // parent_value	O	父节点
        public string admdvs { get; set; }  // admdvs C	医保区划
        public string date { get; set; }  //  date	O	日期
        public string valiFlag { get; set; }  //  vali_flag	O	有效标志

        /// <summary>
        /// These are read-only aliases of valiFlag under two more spellings, so a serializer that
        /// writes every public getter emits the same value three times.
        /// </summary>
        public string vali_flag
        {
            get { return valiFlag; }
        }

        public string vali_Flag
        {
            get { return valiFlag; }
        }

        /// <summary>
        /// Paging defaults to page 1 with 50 rows. There is no range check, so zero or negative
        /// values pass through as set.
        /// </summary>
        private int _page_num = 1;

        public int page_num
        {
            get { return _page_num; }
            set { _page_num = value; }
        } // M	页码

        private int _page_size = 50;

        public int page_size
        {
            get { return _page_size; }
            set { _page_size = value; }
        } // M	页数
    }

    public class DtoResult_1901
    {
        public List<YBDictionary> list { get; set; }
    }

    // 1901 公共字典查询(广西)
    public class DtoParam_1901_GuangXi : DtoParam_1901_ChongQing
    {
    }
}
