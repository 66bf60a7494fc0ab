/*
 * Carries the desktop image picker's chosen file paths under the JSON key filePaths; the list
 * starts empty.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.WebBridge
{
    /// <summary>本机图片选择框的结果：选中的文件完整路径；取消时桌面端返回 null。</summary>
    public class ImageFileDialogResult
    {
        [JsonProperty("filePaths")]
        public List<string> FilePaths { get; set; } = new List<string>();
    }
}
