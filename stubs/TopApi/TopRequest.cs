// Stand-in for the Taobao TOP SDK (not served): the request contract. Application parameters are the request's public
// properties under their snake_case names (a trailing "_" dropped): strings as they are, dates as
// "yyyy-MM-dd HH:mm:ss", numbers and flags invariant, domain objects as JSON; FileItem properties go as file parts.
using System.Globalization;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Top.Api.Util;

namespace Top.Api
{
    public interface ITopRequest<out T> where T : TopResponse
    {
        string GetApiName();
        IDictionary<string, string> GetParameters();
    }

    public interface ITopUploadRequest<out T> : ITopRequest<T> where T : TopResponse
    {
        IDictionary<string, FileItem> GetFileParameters();
    }

    public abstract class BaseTopRequest<T> : ITopUploadRequest<T> where T : TopResponse
    {
        private static readonly SnakeCaseNamingStrategy Names = new();

        public abstract string GetApiName();

        private IEnumerable<(string name, object value)> Values() =>
            GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Select(p => (Names.GetPropertyName(p.Name.TrimEnd('_'), false), p.GetValue(this)))
                .Where(v => v.Item2 != null);

        public IDictionary<string, string> GetParameters() =>
            Values().Where(v => v.value is not FileItem).ToDictionary(v => v.name, v => v.value switch
            {
                string s => s,
                DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss"),
                bool b => b ? "true" : "false",
                IFormattable f when v.value.GetType().IsPrimitive => f.ToString(null, CultureInfo.InvariantCulture),
                _ => JsonConvert.SerializeObject(v.value, DefaultTopClient.JsonSettings),
            });

        public IDictionary<string, FileItem> GetFileParameters() =>
            Values().Where(v => v.value is FileItem).ToDictionary(v => v.name, v => (FileItem)v.value);
    }
}
