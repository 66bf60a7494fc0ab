namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// Property names are the wire keys, so keep the exact casing of ID next to the lower-case
    /// names.
    /// </summary>
    public class DtoParam_CallAtten
    {
        public string ID { get; set; }
        public string name { get; set; }
        public string fixmedins_code { get; set; }
        public string fixmedins_name { get; set; }
    }
}
