using System;
using Jalvanor.Erp.Models.Common.Interfaces;
using Mapster;

namespace Jalvanor.Erp.CommonUtils
{
    /// <summary>
    /// 扩展转换
    /// </summary>
    public static class ConvertExtension
    {
        /// <summary>
        /// 支持对象枚举转换
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TDest"></typeparam>
        /// <param name="source"></param>
        /// <param name="dest"></param>
        /// <returns></returns>
        public static TDest ConvertExt<TSource, TDest>(TSource source, TDest dest)
        {
            // A null source returns default rather than the passed dest, so the caller's existing
            // object is not handed back.
            if (source is null)
            {
                return default;
            }
            // A fresh config is built on every call, so nothing is cached or shared globally;
            // Flexible matching lets names differ in casing style, e.g. UserName and user_name.
            var deal = new TypeAdapterConfig()
                .NewConfig<TSource, TDest>().NameMatchingStrategy(NameMatchingStrategy.Flexible);
            return source.Adapt(dest, deal.Config);
        }

        /// <summary>
        /// 支持对象枚举转换
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TDest"></typeparam>
        /// <param name="source"></param>
        /// <param name="dest">不存在则创建</param>
        /// <returns></returns>
        public static TDest ConvertExtIfNullCreate<TSource, TDest>(TSource source, TDest dest)
            where TDest : class, new()
        {
            if (source is null)
            {
                return default;
            }
            // Only here is a missing destination created; the other overloads pass a null dest
            // straight to Adapt.
            dest ??= new TDest();
            // The config is built after dest exists so Adapt always maps into an instance.
            var deal = new TypeAdapterConfig()
                .NewConfig<TSource, TDest>().NameMatchingStrategy(NameMatchingStrategy.Flexible);
            return source.Adapt(dest, deal.Config);
        }


        /// <summary>
        /// 支持对象枚举转换
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TDest"></typeparam>
        /// <param name="source"></param>
        /// <param name="dest">忽略公共字段</param>
        /// <returns></returns>
        public static TDest ConvertExtIgnoreCommon<TSource, TDest>(TSource source, TDest dest)
        where TSource :
        IBaseEntity, ISoftDelete, new()
            where TDest : IBaseEntity,ISoftDelete, new()
        {
            // The source is not null-checked here, unlike ConvertExtIfNullCreate.
            var deal = new TypeAdapterConfig()
                .NewConfig<TSource, TDest>().IgnoreCommonInfo();
            return source.Adapt(dest, deal.Config);
        }

        /// <summary>
        /// 支持对象枚举转换
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TDest"></typeparam>
        /// <param name="source"></param>
        /// <param name="dest">忽略Id  一般用于新增</param>
        /// <returns></returns>
        public static TDest ConvertExtIgnoreId<TSource, TDest>(TSource source, TDest dest)
            where TSource : IIdentity, new()
            where TDest : IIdentity, new()
        {
            // Keeps the destination id unchanged, as when a new record gets its own key.
            var deal = new TypeAdapterConfig()
                .NewConfig<TSource, TDest>().IgnoreId();
            return source.Adapt(dest, deal.Config);
        }

        /// <summary>
        /// 支持枚举转换
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TDest"></typeparam>
        /// <param name="source"></param>
        /// <param name="setter">空为默认</param>
        /// <returns></returns>
        public static TDest ConvertExt<TSource, TDest>(TSource source, TypeAdapterSetter<TSource, TDest> setter)
        {
            // A null setter uses Mapster's default global settings.
            var config = setter?.Config ?? TypeAdapterConfig.GlobalSettings;
            return source.Adapt<TDest>(config);
        }

        /// <summary>
        /// 支持枚举转换
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TDest"></typeparam>
        /// <param name="source"></param>
        /// <param name="dest"></param>
        /// <param name="setter">空为默认</param>
        /// <returns></returns>
        public static TDest ConvertExt<TSource, TDest>(TSource source, TDest dest, TypeAdapterSetter<TSource, TDest> setter)
        {
            var config = setter?.Config ?? TypeAdapterConfig.GlobalSettings;
            // The result is reassigned because a null dest yields a new object that the caller
            // must take from the return value.
            dest = source.Adapt<TSource, TDest>(dest, config);
            return dest;
        }

        /// <summary>
        /// 转换成目标对象
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TDestination"></typeparam>
        /// <param name="source"></param>
        /// <returns></returns>
        public static TDestination ConvertExt<TSource, TDestination>(this TSource source)
        {
            // Uses the global cached mapping for this type pair, so global configuration changes
            // affect it.
            return TypeAdapter<TSource, TDestination>.Map(source);
        }

        /// <summary>
        /// 使用指定配置转换
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TDestination"></typeparam>
        /// <param name="source"></param>
        /// <param name="config"></param>
        /// <returns></returns>
        public static TDestination ConvertExt<TSource, TDestination>(this TSource source, TypeAdapterConfig config)
        {
            // The config must not be null; GetMapFunction is called on it directly.
            return config.GetMapFunction<TSource, TDestination>().Invoke(source);
        }

        /// <summary>
        /// 复制指定对象的公共属性值到目标对象的公共属性。
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TDestination"></typeparam>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        /// <param name="config"></param>
        /// <returns></returns>
        public static TDestination ConvertExt<TSource, TDestination>(this TSource source, TDestination destination, TypeAdapterConfig config)
        {
            return config.GetMapToTargetFunction<TSource, TDestination>().Invoke(source, destination);
        }


        /// <summary>
        /// base64转hex
        /// </summary>
        /// <param name="base64String"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="Exception"></exception>
        public static string Base64ToHex(string base64String)
        {
            try
            {
                // 验证输入
                if (string.IsNullOrEmpty(base64String))
                {
                    // Empty input is rejected here, and the catch below rewraps this as a plain
                    // Exception.
                    throw new ArgumentException("Base64字符串不能为空", nameof(base64String));
                }

                // 1. 从Base64解码得到原始字节
                byte[] byteArray = Convert.FromBase64String(base64String);

                // 2. 将字节数组转换为16进制字符串
                //    BitConverter.ToString 会产生 "AA-BB-CC" 格式，所以我们需要移除横线
                string hexString = BitConverter.ToString(byteArray).Replace("-", "");

                return hexString;
            }
            catch (Exception ex)
            {
                // Every failure, including the format error from FromBase64String, surfaces as
                // Exception with the inner cause kept.
                throw new Exception($"Base64转Hex失败: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// hex转byte
        /// </summary>
        /// <param name="hex"></param>
        /// <returns></returns>
        public static byte[] HexToBytes(string hex)
        {
            // An odd length drops the last character, e.g. "ABC" gives one byte from "AB"; a null
            // hex throws.
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                // 每次取两个字符 parse 成 16 进制
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        /// <summary>
        /// Byte转换为Hex
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="uppercase">是否转换大写  默认 true</param>
        /// <returns></returns>
        public static string BytesToHex(byte[] bytes, bool uppercase = true)
        {
            // Null and empty both give an empty string instead of throwing.
            if (bytes == null || bytes.Length == 0)
            {
                return string.Empty;
            }

            // The result is hex text, not Base64, e.g. {0x0A, 0xFF} gives "0AFF".
            string base64Result = BitConverter.ToString(bytes).Replace("-", "");

            if (!uppercase) return base64Result.ToLower();
            return base64Result;
        }
    }
}
