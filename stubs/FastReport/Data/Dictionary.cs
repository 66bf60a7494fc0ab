// Stand-in for FastReport (not served by the registry): the report dictionary's data sources and columns.
using System.Collections;

namespace FastReport.Data
{
    public class Column
    {
        public string Name { get; set; }
        public string Alias { get; set; }
    }

    public class DataSourceBase
    {
        public string Name { get; set; }
        public string Alias { get; set; }
        public bool Enabled { get; set; }
        public IEnumerable Reference { get; set; }
        public List<Column> Columns { get; } = new List<Column>();
    }

    public class DataSourceCollection : List<DataSourceBase>
    {
        public DataSourceBase FindByName(string name) => Find(d => d.Name == name);
    }

    public class Dictionary
    {
        public DataSourceCollection DataSources { get; } = new DataSourceCollection();
    }
}
