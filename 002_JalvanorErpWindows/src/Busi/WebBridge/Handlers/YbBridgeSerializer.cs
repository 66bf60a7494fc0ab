using System;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Newtonsoft.Json;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    /// <summary>
    /// 医保桥接 Handler 间共享的 JSON / 类型解析工具。
    ///
    /// Web 端传来的 JSON 不含 .NET 类型名，运行时类型由调用方给出的完整类型名
    /// 经 <see cref="Type.GetType(string, bool)"/> 解析，且只接受 Models 程序集内的类型。
    /// </summary>
    internal static class YbBridgeSerializer
    {
        /// <summary>
        /// 医保桥接使用的 JsonSerializerSettings：不写 <c>$type</c>，忽略引用环，忽略 null 值。
        /// </summary>
        public static readonly JsonSerializerSettings ParaSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.None,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            NullValueHandling = NullValueHandling.Ignore
        };

        // =============== SiInterfaceParameter ↔ JSON ===============

        /// <summary>
        /// 反序列化 Web 传来的 <see cref="SiInterfaceParameter"/> JSON；空串或结果为 null 时返回新实例。
        /// </summary>
        public static SiInterfaceParameter DeserializePara(string json)
        {
            // Null or empty JSON gives a fresh instance, so callers always have an object to pass
            // by ref.
            if (string.IsNullOrEmpty(json))
                return new SiInterfaceParameter();
            // JSON "null" also gives a fresh instance instead of null.
            return JsonConvert.DeserializeObject<SiInterfaceParameter>(json, ParaSettings) ?? new SiInterfaceParameter();
        }

        /// <summary>
        /// 把 <paramref name="para"/> 序列化为 JSON 字符串回写 Web 端；null 时返回空串。
        /// </summary>
        public static string SerializePara(SiInterfaceParameter para)
        {
            if (para == null) return string.Empty;
            return JsonConvert.SerializeObject(para, ParaSettings);
        }

        // =============== inputJson ↔ 强类型 DtoParamInput ===============

        /// <summary>
        /// 用 Web 传来的完整类型名 <paramref name="typeName"/> 解析运行时类型并反序列化为 <see cref="DtoParamInput"/>。
        /// 类型名为空时返回 null；解析失败时抛 <see cref="InvalidOperationException"/>。
        /// </summary>
        public static DtoParamInput DeserializeInput(string typeName, string json)
        {
            // An empty type name gives a null input, and that null is passed on to the channel.
            if (string.IsNullOrEmpty(typeName)) return null;
            // Type.GetType 解析失败时返回 null（不抛），此处转为 InvalidOperationException。
            var targetType = Type.GetType(typeName, false);
            if (targetType == null)
                throw new InvalidOperationException(
                    "Unknown DtoParamInput type: " + typeName +
                    ". 壳侧未能通过 Type.GetType 解析该类型，确认 Web 传递的 " +
                    "InputTypeName 是否为 Models 程序集内的完整类型名。");
            // The type must both derive from DtoParamInput and live in the Models assembly. A
            // resolvable type from any other assembly is rejected even if it derives.
            if (!typeof(DtoParamInput).IsAssignableFrom(targetType) || !IsModelType(targetType))
                throw new InvalidOperationException(
                    "Unsupported DtoParamInput type: " + typeName);

            return (DtoParamInput)JsonConvert.DeserializeObject(json, targetType, ParaSettings);
        }

        /// <summary>
        /// 判断类型是否定义在 Models 程序集内。
        /// </summary>
        private static bool IsModelType(Type type)
        {
            // Compares assembly identity, so a same-named type loaded from another assembly does
            // not match.
            return type.Assembly == typeof(DtoParamInput).Assembly;
        }

        /// <summary>
        /// 通用类型名 → 运行时类型 反序列化，用于形参不是 <see cref="DtoParamInput"/> 的场景。
        /// </summary>
        public static object DeserializeObjectByType(string typeName, string json)
        {
            // Unlike DeserializeInput, no base type is required; being in the Models assembly is
            // the only check.
            if (string.IsNullOrEmpty(typeName)) return null;
            var targetType = Type.GetType(typeName, false);
            if (targetType == null)
                throw new InvalidOperationException("Unknown input type: " + typeName);
            if (!IsModelType(targetType))
                throw new InvalidOperationException("Unsupported input type: " + typeName);
            return JsonConvert.DeserializeObject(json, targetType, ParaSettings);
        }
    }
}
