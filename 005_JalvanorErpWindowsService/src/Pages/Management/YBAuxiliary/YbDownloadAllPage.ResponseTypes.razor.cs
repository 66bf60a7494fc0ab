/*
 * Declares private JSON shapes nested in YbDownloadAllPage, so only that component's code can use
 * them. DirItem is one flat record whose string properties cover many different snake_case key
 * sets. RxResult7209 wraps a count and a list of RxItem, whose keys are camelCase. Newtonsoft.Json
 * binds each property through its JsonProperty name, so a C# property can be renamed without
 * changing what it reads. No logic runs in these types; they only hold the values a response
 * carried.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using AntDesign;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Newtonsoft.Json;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.YBAuxiliary;

public partial class YbDownloadAllPage : ComponentBase
{
    /// <summary>
    /// Every property is a string defaulting to "", so a key the payload lacks reads as empty
    /// rather than null. A key sent as explicit JSON null still sets null under Newtonsoft's
    /// default null handling. One instance holds only the keys its payload sends, so for any one
    /// record most of these properties stay empty.
    /// </summary>
    private class DirItem
    {
        /// <summary>
        /// Flags are kept as text. A JSON number sent for a string property is converted to its
        /// string form by Newtonsoft, so 1 arrives as "1" instead of failing.
        /// </summary>
        [JsonProperty("vali_flag")]
        public string ValiFlag { get; set; } = "";

        /// <summary>
        /// Times are plain strings here. Sorting or comparing them is a text comparison unless the
        /// caller parses them first.
        /// </summary>
        [JsonProperty("updt_time")]
        public string UpdtTime { get; set; } = "";

        [JsonProperty("ver")]
        public string Ver { get; set; } = "";

        [JsonProperty("ver_name")]
        public string VerName { get; set; } = "";

        [JsonProperty("med_list_codg")]
        public string MedListCodg { get; set; } = "";

        [JsonProperty("drug_prodname")]
        public string DrugProdname { get; set; } = "";

        [JsonProperty("drug_genname")]
        public string DrugGenname { get; set; } = "";

        [JsonProperty("genname_codg")]
        public string GennameCodg { get; set; } = "";

        [JsonProperty("reg_name")]
        public string RegName { get; set; } = "";

        [JsonProperty("chemname")]
        public string Chemname { get; set; } = "";

        [JsonProperty("alis")]
        public string Alis { get; set; } = "";

        [JsonProperty("gbcode")]
        public string Gbcode { get; set; } = "";

        [JsonProperty("dosform")]
        public string Dosform { get; set; } = "";

        [JsonProperty("drug_dosform_name")]
        public string DrugDosformName { get; set; } = "";

        [JsonProperty("drug_category")]
        public string DrugCategory { get; set; } = "";

        [JsonProperty("drug_categoryname")]
        public string DrugCategoryname { get; set; } = "";

        [JsonProperty("spec")]
        public string Spec { get; set; } = "";

        [JsonProperty("each_dos")]
        public string EachDos { get; set; } = "";

        [JsonProperty("used_frqu")]
        public string UsedFrqu { get; set; } = "";

        [JsonProperty("used_mtd")]
        public string UsedMtd { get; set; } = "";

        [JsonProperty("prodplac_type")]
        public string ProdplacType { get; set; } = "";

        [JsonProperty("prodplac_name")]
        public string ProdplacName { get; set; } = "";

        [JsonProperty("otc_flag")]
        public string OtcFlag { get; set; } = "";

        [JsonProperty("pacmatl")]
        public string Pacmatl { get; set; } = "";

        [JsonProperty("pacspec")]
        public string Pacspec { get; set; } = "";

        [JsonProperty("pac_cnt")]
        public string PacCnt { get; set; } = "";

        [JsonProperty("efcc_atd")]
        public string EfccAtd { get; set; } = "";

        [JsonProperty("min_pac_cnt")]
        public string MinPacCnt { get; set; } = "";

        [JsonProperty("min_pacunt")]
        public string MinPacunt { get; set; } = "";

        [JsonProperty("min_prepunt")]
        public string MinPrepunt { get; set; } = "";

        [JsonProperty("drug_jytype")]
        public string DrugJytype { get; set; } = "";

        [JsonProperty("drug_expy")]
        public string DrugExpy { get; set; } = "";

        [JsonProperty("pinyin")]
        public string Pinyin { get; set; } = "";

        [JsonProperty("factory")]
        public string Factory { get; set; } = "";

        [JsonProperty("aprvno")]
        public string Aprvno { get; set; } = "";

        [JsonProperty("aprvno_expy")]
        public string AprvnoExpy { get; set; } = "";

        [JsonProperty("mlms_name")]
        public string MlmsName { get; set; } = "";

        [JsonProperty("product_model")]
        public string ProductModel { get; set; } = "";

        [JsonProperty("pacunt")]
        public string Pacunt { get; set; } = "";

        [JsonProperty("prod_expy")]
        public string ProdExpy { get; set; } = "";

        [JsonProperty("registno")]
        public string Registno { get; set; } = "";

        [JsonProperty("regist_expy")]
        public string RegistExpy { get; set; } = "";

        [JsonProperty("factory_address")]
        public string FactoryAddress { get; set; } = "";

        [JsonProperty("opsp_dise_code")]
        public string OpspDiseCode { get; set; } = "";

        [JsonProperty("opsp_dise_name")]
        public string OpspDiseName { get; set; } = "";

        /// <summary>
        /// The attribute sets the key, so the differing capitalisation of the C# names here has no
        /// effect on parsing.
        /// </summary>
        [JsonProperty("opsp_dise_bigname")]
        public string OpspDiseBigName { get; set; } = "";

        [JsonProperty("opsp_dise_smallname")]
        public string OpspDiseSmallName { get; set; } = "";

        [JsonProperty("admdvs")]
        public string Admdvs { get; set; } = "";

        [JsonProperty("dise_content")]
        public string DiseContent { get; set; } = "";

        [JsonProperty("ethdrug_type")]
        public string EthdrugType { get; set; } = "";

        [JsonProperty("nat_drug_no")]
        public string NatDrugNo { get; set; } = "";

        [JsonProperty("drug_spec")]
        public string DrugSpec { get; set; } = "";

        [JsonProperty("med_srv_code")]
        public string MedSrvCode { get; set; } = "";

        [JsonProperty("med_srv_name")]
        public string MedSrvName { get; set; } = "";

        [JsonProperty("dise_codg")]
        public string DiseCodg { get; set; } = "";

        [JsonProperty("dise_name")]
        public string DiseName { get; set; } = "";

        [JsonProperty("dise_type")]
        public string DiseType { get; set; } = "";

        [JsonProperty("icd10")]
        public string Icd10 { get; set; } = "";

        [JsonProperty("icd9_cm3")]
        public string Icd9Cm3 { get; set; } = "";

        [JsonProperty("hilist_code")]
        public string HilistCode { get; set; } = "";

        [JsonProperty("hilist_name")]
        public string HilistName { get; set; } = "";

        [JsonProperty("med_chrgitm_type")]
        public string MedChrgitmType { get; set; } = "";

        [JsonProperty("chrgitm_lv")]
        public string ChrgitmLv { get; set; } = "";

        [JsonProperty("lmt_used_flag")]
        public string LmtUsedFlag { get; set; } = "";

        [JsonProperty("list_type")]
        public string ListType { get; set; } = "";

        [JsonProperty("med_use_flag")]
        public string MedUseFlag { get; set; } = "";

        [JsonProperty("tcmdise_codg")]
        public string TcmDiseCodg { get; set; } = "";

        [JsonProperty("tcmdise_name")]
        public string TcmDiseName { get; set; } = "";

        [JsonProperty("tcmdise_type")]
        public string TcmDiseType { get; set; } = "";

        [JsonProperty("sym_codg")]
        public string SymCodg { get; set; } = "";

        [JsonProperty("sym_name")]
        public string SymName { get; set; } = "";

        [JsonProperty("sym_type")]
        public string SymType { get; set; } = "";

        [JsonProperty("fixmedins_hilist_id")]
        public string FixmedinsHilistId { get; set; } = "";

        [JsonProperty("fixmedins_hilist_name")]
        public string FixmedinsHilistName { get; set; } = "";

        [JsonProperty("medins_list_codg")]
        public string MedinsListCodg { get; set; } = "";

        [JsonProperty("medins_list_name")]
        public string MedinsListName { get; set; } = "";

        [JsonProperty("hilist_lmtpric_type")]
        public string HilistLmtpricType { get; set; } = "";

        /// <summary>
        /// The C# name does not follow the key here. Code reading this value must use LmtPric,
        /// while the payload must still send hilist_pric_uplmt_amt.
        /// </summary>
        [JsonProperty("hilist_pric_uplmt_amt")]
        public string LmtPric { get; set; } = "";

        [JsonProperty("overlmt_dspo_way")]
        public string OverlmtDspoWay { get; set; } = "";

        [JsonProperty("selfpay_prop_psn_type")]
        public string SelfpayPropPsnType { get; set; } = "";

        [JsonProperty("selfpay_prop_type")]
        public string SelfpayPropType { get; set; } = "";

        /// <summary>
        /// A ratio such as 0.1 lands as the text "0.1". Any arithmetic on it needs an explicit
        /// parse by the caller.
        /// </summary>
        [JsonProperty("selfpay_prop")]
        public string SelfpayProp { get; set; } = "";
    }

    /// <summary>
    /// Unlike DirItem, this wrapper carries its own count next to the items. Nothing here checks
    /// Total against List.Count, so the two can differ.
    /// </summary>
    private class RxResult7209
    {
        /// <summary>
        /// A missing total leaves 0. Because the property is int, a value beyond the int range
        /// makes deserialization throw rather than truncate.
        /// </summary>
        [JsonProperty("total")]
        public int Total { get; set; }

        /// <summary>
        /// Initialised to an empty list, so a payload without "list" yields zero items instead of
        /// null. An explicit JSON null still replaces it with null.
        /// </summary>
        [JsonProperty("list")]
        public List<RxItem> List { get; set; } = new List<RxItem>();
    }

    /// <summary>
    /// Keys are camelCase, matching this response's item shape rather than DirItem's snake_case
    /// keys. Newtonsoft tries the exact attribute name first and then falls back to a
    /// case-insensitive match.
    /// </summary>
    private class RxItem
    {
        /// <summary>
        /// Shares the C# name MedListCodg with DirItem but binds "medListCodg" instead of
        /// "med_list_codg". Neither class can read the other's payload for this value.
        /// </summary>
        [JsonProperty("medListCodg")]
        public string MedListCodg { get; set; } = "";

        /// <summary>
        /// Same pattern as MedListCodg: the C# name matches DirItem.NatDrugNo, but the key differs,
        /// so values map only from this response shape.
        /// </summary>
        [JsonProperty("natDrugNo")]
        public string NatDrugNo { get; set; } = "";

        [JsonProperty("genname")]
        public string Genname { get; set; } = "";

        [JsonProperty("prodname")]
        public string Prodname { get; set; } = "";

        [JsonProperty("regName")]
        public string RegName { get; set; } = "";

        [JsonProperty("listType")]
        public string ListType { get; set; } = "";

        [JsonProperty("listTypeName")]
        public string ListTypeName { get; set; } = "";

        [JsonProperty("specName")]
        public string SpecName { get; set; } = "";

        [JsonProperty("prdrName")]
        public string PrdrName { get; set; } = "";

        [JsonProperty("aprvno")]
        public string Aprvno { get; set; } = "";

        [JsonProperty("dosformName")]
        public string DosformName { get; set; } = "";

        /// <summary>
        /// Package and preparation fields stay strings even where they look numeric. For example,
        /// minPacCnt sent as 10 is read as "10".
        /// </summary>
        [JsonProperty("minPacunt")]
        public string MinPacunt { get; set; } = "";

        [JsonProperty("minPacCnt")]
        public string MinPacCnt { get; set; } = "";

        [JsonProperty("minPrepunt")]
        public string MinPrepunt { get; set; } = "";

        /// <summary>
        /// Codes are held as text, so a code sent as a JSON string keeps any leading zeros that a
        /// numeric type would drop.
        /// </summary>
        [JsonProperty("poolareaNo")]
        public string PoolareaNo { get; set; } = "";

        [JsonProperty("poolareaName")]
        public string PoolareaName { get; set; } = "";

        /// <summary>
        /// Flags here are strings, not bools. Testing one means comparing against the exact text
        /// the payload uses.
        /// </summary>
        [JsonProperty("dualchnlFlag")]
        public string DualchnlFlag { get; set; } = "";

        [JsonProperty("oppoolFlag")]
        public string OppoolFlag { get; set; } = "";

        /// <summary>
        /// Begntime and Endtime are unparsed text. Any date-range check on them depends on the
        /// caller parsing them or on their format sorting correctly as text.
        /// </summary>
        [JsonProperty("begntime")]
        public string Begntime { get; set; } = "";

        [JsonProperty("endtime")]
        public string Endtime { get; set; } = "";
    }
}
