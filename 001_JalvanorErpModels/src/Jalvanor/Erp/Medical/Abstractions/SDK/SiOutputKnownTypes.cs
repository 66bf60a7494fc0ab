/*
 * Lookup table from a type's full name to the Type itself for the SDK result models, built once
 * when the class is first used. BuildMap lists the types as name and type pairs, copies them into
 * an ordinal dictionary and refuses duplicates. TryResolve is the read path that turns a stored
 * name back into a Type. Because the map sits in a static readonly field, a failure while building
 * it stops the class from initialising at all.
 */
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Yb1304 = Jalvanor.Erp.Models.YiBao.SdkDto.Yb1304;
using Yb1312 = Jalvanor.Erp.Models.YiBao.SdkDto.Yb1312;
using Yb1316 = Jalvanor.Erp.Models.YiBao.SdkDto.Yb1316;
using Yb1317 = Jalvanor.Erp.Models.YiBao.SdkDto.Yb1317;
using Yb1318 = Jalvanor.Erp.Models.YiBao.SdkDto.Yb1318;
using Yb1319 = Jalvanor.Erp.Models.YiBao.SdkDto.Yb1319;
using Yb5205 = Jalvanor.Erp.Models.YiBao.SdkDto.Yb5205;
using System;
using System.Collections.Generic;

namespace Jalvanor.Erp.Medical.Abstractions.SDK
{
    public static class SiOutputKnownTypes
    {
        /// <summary>
        /// Initialised by the type initializer, so any exception from BuildMap surfaces as a
        /// TypeInitializationException on first access, and every later access to the class fails
        /// the same way.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, Type> Map = BuildMap();

        private static IReadOnlyDictionary<string, Type> BuildMap()
        {
            // Keys are full names rather than short names, which is what lets feedetail and
            // Yb5205.feedetail both register: they share the short name, but their FullName values
            // differ. Adding a pair to this array is all that is needed to make a type resolvable.
            var entries = new (string fullName, Type type)[]
            {
                (typeof(setlinfo).FullName,                typeof(setlinfo)),
                (typeof(setldetail).FullName,              typeof(setldetail)),
                (typeof(setlinfo_15203).FullName,          typeof(setlinfo_15203)),
                (typeof(setlinfo_2102).FullName,           typeof(setlinfo_2102)),
                (typeof(setldetail_2102).FullName,         typeof(setldetail_2102)),
                (typeof(print_detlcutinfo_2102).FullName,  typeof(print_detlcutinfo_2102)),
                (typeof(print_entinfo).FullName,           typeof(print_entinfo)),
                (typeof(setlinfo_2101).FullName,           typeof(setlinfo_2101)),
                (typeof(feedetail).FullName,               typeof(feedetail)),
                (typeof(Yb5205.feedetail).FullName,        typeof(Yb5205.feedetail)),
                (typeof(mdtrtinfo).FullName,               typeof(mdtrtinfo)),
                (typeof(diseinfo).FullName,                typeof(diseinfo)),
                (typeof(DtoResult_5204).FullName,          typeof(DtoResult_5204)),
                (typeof(cuminfo).FullName,                 typeof(cuminfo)),
                (typeof(psnfixmedin).FullName,             typeof(psnfixmedin)),
                (typeof(medinsinfo).FullName,              typeof(medinsinfo)),
                (typeof(YBDictionary).FullName,            typeof(YBDictionary)),
                (typeof(Yb1304.data).FullName,             typeof(Yb1304.data)),
                (typeof(Yb1312.data).FullName,             typeof(Yb1312.data)),
                (typeof(Yb1316.data).FullName,             typeof(Yb1316.data)),
                (typeof(Yb1317.data).FullName,             typeof(Yb1317.data)),
                (typeof(Yb1318.data).FullName,             typeof(Yb1318.data)),
                (typeof(Yb1319.data).FullName,             typeof(Yb1319.data)),
                (typeof(data_13203).FullName,              typeof(data_13203)),
                (typeof(verinfos).FullName,                typeof(verinfos)),
                (typeof(YbLiquidationApply).FullName,      typeof(YbLiquidationApply)),
                (typeof(stmtinfo).FullName,                typeof(stmtinfo)),
                (typeof(DtoOuuput_3202).FullName,          typeof(DtoOuuput_3202)),
                (typeof(DtoOutput_3508).FullName,          typeof(DtoOutput_3508)),
                (typeof(DtoOutput_3509).FullName,          typeof(DtoOutput_3509)),
                (typeof(DtoOutput_3510).FullName,          typeof(DtoOutput_3510)),
                (typeof(DtoOutput_3511).FullName,          typeof(DtoOutput_3511)),
                (typeof(DtoOutput_3512).FullName,          typeof(DtoOutput_3512)),
                (typeof(DtoOutput_3513).FullName,          typeof(DtoOutput_3513)),
                (typeof(DtoOutput_S3801).FullName,         typeof(DtoOutput_S3801)),
                (typeof(DtoOutput_S3802).FullName,         typeof(DtoOutput_S3802)),
                (typeof(DtoOutput_S3803).FullName,         typeof(DtoOutput_S3803)),
                (typeof(DtoOutput_S3804).FullName,         typeof(DtoOutput_S3804)),
                (typeof(DtoOutput_S3806).FullName,         typeof(DtoOutput_S3806)),
                (typeof(Jalvanor.Erp.Models.YiBao.SdkDto.YbMoncodeReportDto).FullName, typeof(Jalvanor.Erp.Models.YiBao.SdkDto.YbMoncodeReportDto)),
                (typeof(Jalvanor.Erp.Models.Entites.TradeMoncodeEntity).FullName,      typeof(Jalvanor.Erp.Models.Entites.TradeMoncodeEntity)),
                (typeof(DtoResult_7204).FullName,          typeof(DtoResult_7204)),
                (typeof(Reuslt_drugInfoList).FullName,     typeof(Reuslt_drugInfoList)),
                (typeof(Result_drugListBatchSync).FullName, typeof(Result_drugListBatchSync)),
                (typeof(listspmx).FullName,                typeof(listspmx)),
                (typeof(insuinfo).FullName,                typeof(insuinfo)),
                (typeof(baseinfo).FullName,                typeof(baseinfo)),
                (typeof(idetinfo).FullName,                typeof(idetinfo)),
                (typeof(trtinfo).FullName,                 typeof(trtinfo)),
                (typeof(DtoOutput_5301).FullName,          typeof(DtoOutput_5301)),
                (typeof(YbBillLog).FullName,               typeof(YbBillLog)),
                (typeof(DtoResult_2103).FullName,          typeof(DtoResult_2103)),
            };

            // Ordinal comparison makes matching exact and case-sensitive. Capacity is sized to the
            // array, so filling the dictionary does not trigger a resize.
            var map = new Dictionary<string, Type>(entries.Length, StringComparer.Ordinal);
            foreach (var (name, type) in entries)
            {
                // A repeated full name throws instead of letting the later entry silently replace
                // the earlier one; listing the same type twice is enough to trigger it.
                if (map.ContainsKey(name))
                {
                    throw new InvalidOperationException(
                        $"SiOutputKnownTypes: duplicate registration for '{name}'。");
                }
                map[name] = type;
            }
            // Handed out through the read-only dictionary interface, so Map offers callers no Add
            // or indexer setter.
            return map;
        }
        /// <summary>
        /// Returns the registered Type or null, and does not throw for an unknown name. Example:
        /// TryResolve(typeof(insuinfo).FullName) gives typeof(insuinfo), while
        /// TryResolve("insuinfo") gives null because only namespace-qualified names are keys.
        /// </summary>
        public static Type TryResolve(string fullName)
        {
            // Null or empty input returns null before the lookup, since Dictionary.TryGetValue
            // throws ArgumentNullException on a null key.
            if (string.IsNullOrEmpty(fullName)) return null;
            return Map.TryGetValue(fullName, out var t) ? t : null;
        }
    }
}
