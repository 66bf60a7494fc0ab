/*
 * Links one local good (GoodCode) to one catalogue project (ProjectCode), along with a disease
 * code and name, and records who made the link and when. Each property wraps a private field
 * directly with no checks.
 */
using System;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// As with YbGoodsBaseInfoDto, FreeSql's structure sync is turned off for this type.
    /// </summary>
    [FreeSql.DataAnnotations.Table(Name = "YbGoodsBaseinfoAssociationDto", DisableSyncStructure = true)]
    public class YbGoodsBaseinfoAssociationDto
    {
        private string _goodcode;
        private string _projectcode;
        /// <summary>
        /// An int, so an unset operator reads as 0.
        /// </summary>
        private int _operid;
        private string _opername;
        /// <summary>
        /// Holds DateTime.MinValue until OperTime is set.
        /// </summary>
        private DateTime _opertime;
        private string _diseasecode;
        private string _diseasename;

        /// <summary>
        /// Each new instance gets its own Guid string, so records built one after another do not
        /// share an ID unless the setter overwrites it with any value, null included.
        /// </summary>
        private string _id = Guid.NewGuid().ToString();
        /// <summary>
        /// ID
        /// </summary>
        public string ID
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }
        /// <summary>
        /// 商品编码
        /// </summary>
        public string GoodCode
        {
            get { return _goodcode; }
            set { _goodcode = value; }
        }
        /// <summary>
        /// 项目编码
        /// </summary>
        public string ProjectCode
        {
            get { return _projectcode; }
            set { _projectcode = value; }
        }
        /// <summary>
        /// 操作人员ID
        /// </summary>
        public int OperID
        {
            get { return _operid; }
            set { _operid = value; }
        }
        /// <summary>
        /// 操作人员姓名
        /// </summary>
        public string OperName
        {
            get { return _opername; }
            set { _opername = value; }
        }
        /// <summary>
        /// 操作时间
        /// </summary>
        public DateTime OperTime
        {
            get { return _opertime; }
            set { _opertime = value; }
        }
        /// <summary>
        /// 病种编码
        /// </summary>
        public string DiseaseCode
        {
            get { return _diseasecode; }
            set { _diseasecode = value; }
        }
        /// <summary>
        /// 病种名称
        /// </summary>
        public string DiseaseName
        {

            get { return _diseasename; }
            set { _diseasename = value; }
        }
    }
}
