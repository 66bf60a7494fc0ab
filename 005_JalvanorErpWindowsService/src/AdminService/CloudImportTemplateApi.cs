namespace Jalvanor.Erp.Windows.Service.AdminService
{
    /// <summary>
    /// 云端 Admin 数据导入映射模板集合客户端（「数据导入 → 云端模板」）。
    /// </summary>
    public class CloudImportTemplateApi
    {
        // The cloud admin server's GET with its {code, error, data} reply, as the drug-match client calls it.
        private readonly AdminDrugMatchApi Admin;

        public CloudImportTemplateApi(AdminDrugMatchApi admin)
        {
            Admin = admin;
        }

        /// <summary>某导入对象（Goods/Member/...）的云端映射模板</summary>
        public async Task<List<CloudImportTemplateItem>> GetTemplatesAsync(string targetType)
        {
            var path = "/api/import-template/list?targetType=" + Uri.EscapeDataString(targetType ?? "");
            return await Admin.GetAsync<List<CloudImportTemplateItem>>(path) ?? new List<CloudImportTemplateItem>();
        }

        /// <summary>云端映射模板</summary>
        public class CloudImportTemplateItem
        {
            public string? Id { get; set; }
            public string? TemplateName { get; set; }
            public string? TargetType { get; set; }
            public string? MappingJson { get; set; }
            public string? Remark { get; set; }
        }
    }
}
