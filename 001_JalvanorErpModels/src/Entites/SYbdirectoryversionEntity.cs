using Jalvanor.Erp.Models.Entites.Base;
using FreeSql.DataAnnotations;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 医保版本库表
    /// webapi 项目 : SYbdirectoryversionService 类
    /// </summary>
    [FreeSql.DataAnnotations.Table(Name = "qwx_s_ybdirectoryversion")]
    public class SYbdirectoryversionEntity : BaseEntity
    {
        /// <summary>
        /// 目录下载名称
        /// </summary>   				
        [Column(IsNullable = true, StringLength = 60)]
        [Description("目录下载名称")]
        public string DirectoryName { get; set; }

        /// <summary>
        /// 目录类型
        /// </summary>   				
        [Column(IsNullable = true, StringLength = 60)]
        [Description("目录类型")]
        public string DirectoryType { get; set; }

        /// <summary>
        /// 目录下载更新时间
        /// </summary>   				
        [Column(IsNullable = true, StringLength = 60)]
        [Description("目录下载更新时间")]
        public string DirectoryUpdateDate { get; set; }

        /// <summary>
        /// 目录下载最大版本号
        /// </summary>   				
        [Column(IsNullable = true, StringLength = 60)]
        [Description("目录下载最大版本号")]
        public string DirectoryVersion { get; set; }

    }
}
