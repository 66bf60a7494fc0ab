/*
 * Wraps the single stmtinfo object that forms the 3201 result.
 */
namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    public class DtoResult_3201
    { 
        public stmtinfo stmtinfo { get; set; } 

    } 

    /// <summary>
    /// Inherits every public property of DtoParam_3201, so one object carries those request fields
    /// plus the outcome fields declared here.
    /// </summary>
    public class stmtinfo : DtoParam_3201
    {

        public string setl_optins { get; set; }

        public string stmt_rslt { get; set; }

        public string stmt_rslt_dscr { get; set; }

        public int psn_number { get; set; }

        public decimal cash_payamt { get; set; }

        public string clr_type_name { get; set; }

        public string insutype_name { get; set; }
    }

}
