using Jalvanor.Erp.Models.Dtos.Base;
using System.ComponentModel;
using Table = FreeSql.DataAnnotations.TableAttribute;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 打印模板
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class PrintTemplateSettingDto : BaseDto
    {
        /// <summary>
        /// 模块名
        /// </summary>
        [Description("模块名")]
        public string ModuleName { get; set; }
        /// <summary>
        /// 模板名
        /// </summary>
        [Description("模板名")]
        public string TemplateName { get; set; }
        /// <summary>
        /// 模板文件名
        /// </summary>
        [Description("模板文件名")]
        public string TemplateFileName { get; set; }
        /// <summary>
        /// 模板文件路径
        /// </summary>
        [Description("模板文件路径")]
        public string TemplateFilePath { get; set; }
        /// <summary>
        /// 模板文件Url
        /// </summary>
        [Description("模板文件Url")]
        public string TemplateFileRemoteUrl { get; set; }
        /// <summary>
        ///是否默认
        /// </summary>
        public bool IsDefault { get; set; }
        /// <summary>
        ///是否允许编辑
        /// </summary>
        public bool AllowEdit { get; set; }
        /// <summary>
        /// 是否允许删除
        /// </summary>
        public bool AllowDelete { get; set; }
    }
}
