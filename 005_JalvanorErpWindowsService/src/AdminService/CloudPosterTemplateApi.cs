/*
 * Client for the cloud poster template library. GetListAsync fetches gallery entries for a scene,
 * and GetDetailAsync fetches one template's canvas and its editable fields. Both go through the
 * shared admin GET, which returns the data part of the reply or null. A null list becomes empty,
 * while a missing detail raises an exception.
 */
namespace Jalvanor.Erp.Windows.Service.AdminService
{
    /// <summary>
    /// 云端 Admin 海报模板库客户端（门店「促销海报」从云端取模板列表与模板画布内容）。
    /// </summary>
    public class CloudPosterTemplateApi
    {
        // The cloud admin server's GET with its {code, error, data} reply, as the drug-match client calls it.
        private readonly AdminDrugMatchApi Admin;

        public CloudPosterTemplateApi(AdminDrugMatchApi admin)
        {
            Admin = admin;
        }

        /// <summary>模板列表（sceneType 为空 = 全部场景）</summary>
        public async Task<List<CloudPosterTemplateItem>> GetListAsync(string? sceneType)
        {
            // A null sceneType is sent as an empty value, and the value is URL-escaped so any
            // character in a scene code survives.
            var path = "/api/poster-template/list?sceneType=" + Uri.EscapeDataString(sceneType ?? "");
            // A null result becomes an empty list, so callers can iterate without a null check.
            return await Admin.GetAsync<List<CloudPosterTemplateItem>>(path) ?? new List<CloudPosterTemplateItem>();
        }

        /// <summary>模板完整内容（画布 JSON + 动态字段）</summary>
        public async Task<CloudPosterTemplateDetail> GetDetailAsync(Guid id)
        {
            // The Guid is written in its default hyphenated form.
            var dto = await Admin.GetAsync<CloudPosterTemplateDetail>($"/api/poster-template/detail?id={id}");
            // A null reply becomes a plain Exception carrying this message, which callers catch to
            // report the failure.
            return dto ?? throw new Exception("云端模板不存在");
        }

        /// <summary>模板列表项（画廊卡片）</summary>
        public class CloudPosterTemplateItem
        {
            public Guid Id { get; set; }
            public string Name { get; set; } = "";
            /// <summary>场景编码（jieqi/member/special/festival/newproduct/other）</summary>
            public string SceneType { get; set; } = "";
            /// <summary>系列标识（如 jieqi-24）</summary>
            public string SeriesCode { get; set; } = "";
            /// <summary>系列内编码（节气海报 = 节气编码）</summary>
            public string? ItemCode { get; set; }
            /// <summary>
            /// PreviewUrl may be null when a template has no preview image.
            /// </summary>
            public string? PreviewUrl { get; set; }
            public int CanvasWidth { get; set; }
            public int CanvasHeight { get; set; }
        }

        /// <summary>模板完整内容</summary>
        public class CloudPosterTemplateDetail
        {
            public Guid Id { get; set; }
            public string Name { get; set; } = "";
            public int CanvasWidth { get; set; }
            public int CanvasHeight { get; set; }
            /// <summary>Fabric 画布 JSON</summary>
            public string TemplateJson { get; set; } = "";
            /// <summary>
            /// The initializer keeps DynamicFields non-null on a new instance. The server's reply
            /// supplies the actual entries.
            /// </summary>
            public List<CloudDynamicField> DynamicFields { get; set; } = new();
        }

        /// <summary>模板动态字段（画布上 dynamicKey 相同的文字对象随之替换）</summary>
        public class CloudDynamicField
        {
            public string Key { get; set; } = "";
            public string Label { get; set; } = "";
            /// <summary>text / multiline / date</summary>
            public string FieldType { get; set; } = "text";
            public string? DefaultValue { get; set; }
            public string Group { get; set; } = "";
        }
    }
}
