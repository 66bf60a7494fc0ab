/*
 * Turns a stored print configuration plus a module definition into what actually gets printed: the
 * visible columns with their widths, the head fields, the signature slots and the title. Each
 * resolver treats a null config or an empty list as not set and falls back to the module defaults.
 * Otherwise the config's order wins, and keys the module doesn't define are dropped.
 */
using Jalvanor.Erp.Models.Dtos.Print;

namespace Jalvanor.Erp.Windows.Service.Services.Print;

/// <summary>
/// 把（单据配置 × 单据模块）解析出实际要展示的列/表头字段/签名位/标题。
/// </summary>
public static class DocumentConfigResolver
{
    public static List<ResolvedColumn> ResolveColumns(DocumentConfigDto? config, DocModuleDef module)
    {
        var result = new List<ResolvedColumn>();
        // Column keys must be unique within a module, or ToDictionary throws.
        var byKey = module.Columns.ToDictionary(c => c.Key);
        var configs = config?.Columns;

        // 没有列配置 → 用模块默认(首次使用 / 用户没设置过)
        if (configs == null || configs.Count == 0)
        {
            foreach (var col in module.Columns)
            {
                if (col.DefaultShow)
                    result.Add(new ResolvedColumn { Def = col, Width = col.DefaultWidth });
            }
            return result;
        }

        // Output follows the config's order, not the module's. If every entry is hidden, the
        // result is empty and does not fall back to defaults.
        foreach (var cfg in configs)
        {
            if (!cfg.Show) continue;
            // The ?? keeps a null key from throwing inside TryGetValue.
            if (!byKey.TryGetValue(cfg.Key ?? string.Empty, out var def)) continue;
            // A width of 0 is auto-fit, as the template drawer's 宽度留空/0 = 自适应 says; the layout
            // gives such a column no fixed width. A negative width means use the module default.
            result.Add(new ResolvedColumn { Def = def, Width = cfg.Width >= 0 ? cfg.Width : def.DefaultWidth });
        }
        return result;
    }

    public static List<DocFieldDef> ResolveHeadFields(DocumentConfigDto? config, DocModuleDef module)
    {
        var configs = config?.HeadFields;
        if (configs == null || configs.Count == 0)
            return module.HeadFields.Where(f => f.DefaultShow).ToList();

        var byKey = module.HeadFields.ToDictionary(f => f.Key);
        var result = new List<DocFieldDef>();
        foreach (var key in configs)
        {
            if (byKey.TryGetValue(key ?? string.Empty, out var def))
                result.Add(def);
        }
        return result;
    }

    public static List<string> ResolveSignSlots(DocumentConfigDto? config, DocModuleDef module)
    {
        // Either list is returned as is, not copied, so a caller that changes it changes the
        // config or the shared module.
        if (config?.SignSlots != null && config.SignSlots.Count > 0)
            return config.SignSlots;
        return module.DefaultSignSlots;
    }

    public static string ResolveTitle(DocumentConfigDto? config, DocModuleDef module)
    {
        if (!string.IsNullOrWhiteSpace(config?.Title)) return config.Title!;
        return module.DefaultTitle;
    }

    /// <summary>列解析结果 = 列定义 + 实际宽度。</summary>
    public class ResolvedColumn
    {
        public DocColumnDef Def = null!;
        public int Width;
    }
}
