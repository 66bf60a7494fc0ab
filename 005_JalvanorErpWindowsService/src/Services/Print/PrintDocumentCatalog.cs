/*
 * These are data types for document printing and hold no logic of their own. DocModuleDef
 * describes one document module: its default title and sign slots, its head fields, and its body
 * columns in default order. DocOrderData carries one document's values, keyed by the same Key
 * strings: HeadValues by DocFieldDef.Key, and each row and ColumnTotals by DocColumnDef.Key. It
 * also holds the item count and the quantity and amount totals. Every collection starts empty
 * rather than null.
 */
namespace Jalvanor.Erp.Windows.Service.Services.Print;

/// <summary>单据模块定义</summary>
public class DocModuleDef
{
    /// <summary>模块 key</summary>
    public string ModuleKey { get; set; } = string.Empty;
    /// <summary>默认标题</summary>
    public string DefaultTitle { get; set; } = string.Empty;
    /// <summary>默认签名槽位</summary>
    public List<string> DefaultSignSlots { get; set; } = new();
    /// <summary>表头字段定义</summary>
    public List<DocFieldDef> HeadFields { get; set; } = new();
    /// <summary>表体列定义（注册顺序即默认列顺序）</summary>
    public List<DocColumnDef> Columns { get; set; } = new();
}

/// <summary>表体列定义</summary>
public class DocColumnDef
{
    /// <summary>字段名（与数据源取值一致）</summary>
    public string Key { get; set; } = string.Empty;
    /// <summary>列名</summary>
    public string Label { get; set; } = string.Empty;
    /// <summary>对齐方式 center/left/right</summary>
    public string Align { get; set; } = "center";
    /// <summary>默认列宽</summary>
    public int DefaultWidth { get; set; }
    /// <summary>默认打印（显示）</summary>
    public bool DefaultShow { get; set; } = true;
    /// <summary>是否支持合计（金额列）</summary>
    public bool HasTotal { get; set; }

    /// <summary>构造函数</summary>
    public DocColumnDef() { }

    /// <summary>构造函数</summary>
    /// <param name="key">字段名</param>
    /// <param name="label">列名</param>
    /// <param name="align">对齐</param>
    /// <param name="defaultWidth">默认宽度</param>
    /// <param name="DefaultShow">默认显示</param>
    /// <param name="TotalAtFoot">是否合计</param>
    public DocColumnDef(string key, string label, string align, int defaultWidth, bool DefaultShow = true, bool TotalAtFoot = false)
    {
        // The TotalAtFoot argument sets HasTotal. The parameter named DefaultShow hides the
        // property of the same name, so this. is needed; without it the argument would be assigned
        // to itself and the property would keep its default of true.
        Key = key; Label = label; Align = align; DefaultWidth = defaultWidth; this.DefaultShow = DefaultShow; HasTotal = TotalAtFoot;
    }
}

/// <summary>表头字段定义</summary>
public class DocFieldDef
{
    /// <summary>字段名（与数据源 HeadValues 的 key 一致）</summary>
    public string Key { get; set; } = string.Empty;
    /// <summary>显示名</summary>
    public string Label { get; set; } = string.Empty;
    /// <summary>默认打印（显示）</summary>
    public bool DefaultShow { get; set; } = true;

    /// <summary>构造函数</summary>
    public DocFieldDef(string key, string label, bool DefaultShow = true)
    {
        // The same shadowing applies here: this.DefaultShow is the property and plain DefaultShow
        // is the argument. Unlike DocColumnDef, this type has no parameterless constructor, so
        // every instance needs a key and a label.
        Key = key; Label = label; this.DefaultShow = DefaultShow;
    }
}

/// <summary>一张单据的打印数据：表头取值 + 明细行（字段名 → 文本）+ 合计</summary>
public class DocOrderData
{
    /// <summary>单号</summary>
    public string OrderNo { get; set; } = string.Empty;
    /// <summary>表头字段取值（key 同 DocFieldDef.Key）</summary>
    public Dictionary<string, string> HeadValues { get; set; } = new();
    /// <summary>明细行（key 同 DocColumnDef.Key）</summary>
    public List<Dictionary<string, string>> Rows { get; set; } = new();
    /// <summary>合计行各列的文本（仅 HasTotal 的列）</summary>
    public Dictionary<string, string> ColumnTotals { get; set; } = new();
    /// <summary>品种数</summary>
    public int ItemCount { get; set; }
    /// <summary>总数量</summary>
    public decimal TotalQuantity { get; set; }
    /// <summary>总金额</summary>
    public decimal TotalAmount { get; set; }
}
