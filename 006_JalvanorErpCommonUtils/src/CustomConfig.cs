/*
 * Stores a value of type T as JSON in a "Configs" folder and reads it back, creating that folder
 * when it is missing. The static GetCustomConfig reads from a folder under a caller-given
 * directory, while instances always use the application base directory. Both constructors fix
 * ConfigFileName: one loads Value from disk and the other takes Value from the caller. Save writes
 * Value out and Refresh reloads it. Read and parse errors are swallowed, so the result is either
 * default(T) or the previous Value.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;

namespace Jalvanor.Erp.CommonUtils
{
    public class CustomConfig<T>
    {
        public T Value { get; set; }

        public string ConfigFileName { get; set; }



        /// <summary>
        /// 获取符合指定格式的配置
        /// </summary>
        /// <param name="dir">配置文件目标目录</param>
        /// <param name="configname">要获取的配置文件名</param>
        /// <returns></returns>
        public static T GetCustomConfig(string dir, string configname = null)
        {
            string dir2 = Path.Combine(dir, "Configs");
            // When no configname is given and T is named Foo, the file read is
            // dir/Configs/Foo.cfg.
            string configFileName = configname ?? (typeof(T).Name + ".cfg");

            if (!Directory.Exists(dir2))
                Directory.CreateDirectory(dir2);

            if (File.Exists(Path.Combine(dir2, configFileName)))
            {
                try
                {
                    // File read errors and JSON errors both land in the catch, so a corrupt file
                    // returns default(T) exactly as a missing file does.
                    return JsonConvert.DeserializeObject<T>(File.ReadAllText(Path.Combine(dir2, configFileName), Encoding.UTF8));
                }
                catch (Exception)
                {
                    return default;
                }
            }
            else
            {
                return default;
            }

        }

        /// <summary>
        /// 如果configname为Null,则会使用类型名+“.cfg”作为文件名
        /// </summary>
        /// <param name="configname"></param>
        public CustomConfig(string configname = null)
        {
            string configdir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configs");
            ConfigFileName = configname ?? (typeof(T).Name + ".cfg");

            if (!Directory.Exists(configdir)) Directory.CreateDirectory(configdir);

            if (File.Exists(Path.Combine(configdir, ConfigFileName)))
            {
                try
                {
                    string json = File.ReadAllText(Path.Combine(configdir, ConfigFileName), Encoding.UTF8);
                    // If reading or parsing fails, the exception is discarded and Value stays
                    // default(T).
                    Value = JsonConvert.DeserializeObject<T>(json);
                }
                catch (Exception)
                {
                    //读取配置失败
                }
            }
        }

        /// <summary>
        /// 如果configname为Null,则会使用类型名+“.cfg”作为文件名
        /// 如果你要创建和存储你的配置 这个构造方法会保存你的value 之后就可以直接调用Save()方法了
        /// </summary>
        /// <param name="configname"></param>
        public CustomConfig(T value, string configname = null)
        {
            string configdir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configs");
            ConfigFileName = configname ?? (typeof(T).Name + ".cfg");

            if (!Directory.Exists(configdir)) Directory.CreateDirectory(configdir);

            // Nothing is written to disk here; the value only reaches the file when Save is
            // called.
            Value = value;
        }

        /// <summary>
        /// 在类构造后，如果Configname为空值那么会将类型名称+“.cfg”作为文件名,如果有指定的值 也会创建你指定的配置文件名
        /// </summary>
        public virtual void Save()
        {
            string configdir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configs");
            if (!Directory.Exists(configdir)) Directory.CreateDirectory(configdir);

            // ConfigFileName has a public setter, so a blank name is replaced with the type-name
            // default before the path is built.
            if (string.IsNullOrWhiteSpace(ConfigFileName))
            {
                ConfigFileName = typeof(T).Name + ".cfg";
            }

            // A null Value writes nothing, so any existing file keeps its old contents.
            if (Value == null) return;

            string json = JsonConvert.SerializeObject(Value);

            File.WriteAllText(Path.Combine(configdir, ConfigFileName), json, Encoding.UTF8);

        }

        /// <summary>
        /// 刷新配置
        /// </summary>
        public virtual void Refresh()
        {
            // Unlike Save, Refresh does not default a blank name; it returns and leaves Value
            // unchanged.
            if (string.IsNullOrWhiteSpace(ConfigFileName))
            {
                return;
            }

            string configdir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configs");
            if (!Directory.Exists(configdir)) Directory.CreateDirectory(configdir);

            if (File.Exists(Path.Combine(configdir, ConfigFileName)))
            {
                try
                {
                    string json = File.ReadAllText(Path.Combine(configdir, ConfigFileName), Encoding.UTF8);
                    // If reading or parsing fails, the previously held Value is kept.
                    Value = JsonConvert.DeserializeObject<T>(json);
                }
                catch (Exception)
                {
                    //读取配置失败
                }
            }
        }

    }
}
