/*
 * 四川
 */
namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// Request shape that extends DtoParam with a string input node carrying the payload.
    /// </summary>
    public class DtoParamSiChuan : DtoParam
    {
        /// <summary>
        /// Leaves every member at its default.
        /// </summary>
        public DtoParamSiChuan()
        {
        }

        /// <summary>
        /// Assigns the same nineteen header members from p as DtoParamHeiLongJiang does. input
        /// stays null until it is set, and a null p throws NullReferenceException at the first
        /// read.
        /// </summary>
        public DtoParamSiChuan(DtoParam p)
        {
            this.infno = p.infno;
            this.msgid = p.msgid;
            this.insuplc_admdvs = p.insuplc_admdvs;
            this.mdtrtarea_admvs = p.mdtrtarea_admvs;
            this.recer_sys_code = p.recer_sys_code;
            this.cainfo = p.cainfo;
            this.dev_no = p.dev_no;
            this.dev_safe_info = p.dev_safe_info;
            this.signtype = p.signtype;
            this.infver = p.infver;
            this.opter_type = p.opter_type;
            this.opter = p.opter;
            this.opter_name = p.opter_name;
            this.inf_time = p.inf_time;
            this.fixmedins_code = p.fixmedins_code;
            this.fixmedins_name = p.fixmedins_name;
            this.sign_no = p.sign_no;
            this.serv_code = p.serv_code;
            this.serv_sign = p.serv_sign;
        }

        ///<summary>
        ///入参信息节点
        ///</summary>
        public string input { get; set; }
    }
}
