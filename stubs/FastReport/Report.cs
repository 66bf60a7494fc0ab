// Stand-in for FastReport (not served by the registry): a report reads the pages and data bands of its .frx
// template, holds registered data sources and parameters, and binds bands to them. It renders nothing:
// Print, Show and Design throw NotSupportedException.
using System.Collections;
using System.Reflection;
using System.Xml.Linq;
using FastReport.Data;

namespace FastReport
{
    public class Base
    {
        public string Name { get; set; }
        public string ClassName => GetType().Name;
    }

    public class BandBase : Base { }

    public class DataBand : BandBase
    {
        public DataSourceBase DataSource { get; set; }
        public string Filter { get; set; }
        public bool StartNewPage { get; set; }
        public List<BandBase> Bands { get; } = new List<BandBase>();
    }

    public class ReportPage : Base
    {
        public List<BandBase> Bands { get; } = new List<BandBase>();
    }

    public class PrintSettings
    {
        public string Printer { get; set; }
        public string PageNumbers { get; set; }
        public bool ShowDialog { get; set; } = true;
    }

    public class Report : Base, IDisposable
    {
        private readonly Dictionary<string, object> Parameters = new Dictionary<string, object>();

        public List<Base> Pages { get; } = new List<Base>();
        public Dictionary Dictionary { get; } = new Dictionary();
        public PrintSettings PrintSettings { get; } = new PrintSettings();

        /// <summary>Reads the template's report pages and their (nested) bands.</summary>
        public void Load(string fileName)
        {
            Pages.Clear();
            // Only the ReportPage elements directly under the root are read, with their bands; the
            // file's dictionary, parameters and band contents are not loaded, unlike FastReport,
            // which loads the whole report.
            foreach (var page in XDocument.Load(fileName).Root.Elements("ReportPage"))
            {
                var reportPage = new ReportPage { Name = (string)page.Attribute("Name") };
                reportPage.Bands.AddRange(ReadBands(page));
                Pages.Add(reportPage);
            }
        }

        private static IEnumerable<BandBase> ReadBands(XElement parent) =>
            parent.Elements().Where(e => e.Name.LocalName.EndsWith("Band")).Select(e =>
            {
                if (e.Name.LocalName != "DataBand") return new BandBase { Name = (string)e.Attribute("Name") };
                // The band's DataSource attribute in the template is not read, so DataSource stays
                // null until code sets it; FastReport binds the band to the named data source when
                // it loads the file.
                var band = new DataBand { Name = (string)e.Attribute("Name"), Filter = (string)e.Attribute("Filter") };
                band.Bands.AddRange(ReadBands(e));
                return (BandBase)band;
            });

        /// <summary>Registers the list under the name; its columns are the public properties of the element type.</summary>
        public void RegisterData(IEnumerable data, string name)
        {
            var itemType = data.GetType().GetInterfaces()
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))?.GetGenericArguments()[0];
            var source = new DataSourceBase { Name = name, Alias = name, Reference = data };
            foreach (var property in itemType?.GetProperties(BindingFlags.Public | BindingFlags.Instance) ?? Array.Empty<PropertyInfo>())
                source.Columns.Add(new Column { Name = property.Name, Alias = property.Name });
            Dictionary.DataSources.RemoveAll(d => d.Name == name);
            Dictionary.DataSources.Add(source);
        }

        public DataSourceBase GetDataSource(string alias) =>
            Dictionary.DataSources.FirstOrDefault(d => string.Equals(d.Alias, alias, StringComparison.OrdinalIgnoreCase));

        public void SetParameterValue(string complexName, object value) => Parameters[complexName] = value;

        public void Print() => throw NotRendered();

        public void Show() => throw NotRendered();

        public void Design() => throw NotRendered();

        private static NotSupportedException NotRendered() => new NotSupportedException("FastReport stand-in: no report renderer in this build");

        public void Dispose() { }
    }
}
