namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// 请求参数
    /// </summary>
    public class DtoParam_3508 
    {
        /// <summary>
        /// 定点医药机构编号
        /// </summary>
        public string fixmedins_code { get; set; }

        /// <summary>
        /// 开始时间yyyymmdd
        /// </summary>
        public string begndate { get; set; }

        /// <summary>
        /// 结束时间yyyymmdd
        /// </summary>
        public string enddate { get; set; }

        /// <summary>
        /// 医药机构目录编码
        /// </summary>
        public string medins_list_codg { get; set; }

        /// <summary>
        /// 医保目录编码
        /// </summary>
        public string med_list_codg { get; set; }
    }

    /// <summary>
    /// 请求结果
    /// </summary>
    public class DtoOutput_3508
    {
        /// <summary>
        /// 定点医药机构编号
        /// </summary>
        public string fixmedinsCode { get; set; }

        /// <summary>
        /// 医药机构目录编码
        /// </summary>
        public string medinsListCodg { get; set; }

        /// <summary>
        /// 定点医药机构批次
        /// </summary>
        public string fixmedinsBchno { get; set; }

        /// <summary>
        /// 医保目录编码
        /// </summary>
        public string medListCodg { get; set; }

        /// <summary>
        /// 医药机构目录名称
        /// </summary>
        public string medinsListName { get; set; }

        /// <summary>
        /// 耗材追溯码
        /// </summary>
        public string drugTracCodg { get; set; }

        /// <summary>
        /// 操作员姓名
        /// </summary>
        public string opterId { get; set; }

        /// <summary>
        /// 经办人姓名
        /// </summary>
        public string crterName { get; set; }

        /// <summary>
        /// 经办人身份证号
        /// </summary>
        public string crterId { get; set; }

        /// <summary>
        /// 药品器械经营凭证号
        /// </summary>
        public string optinsNo { get; set; }

        /// <summary>
        /// 就诊ID
        /// </summary>
        public string mdtrtId { get; set; }

        /// <summary>
        /// 有效标志
        /// </summary>
        public string valiFlag { get; set; }

        /// <summary>
        /// 定点归属医保区划
        /// </summary>
        public string fixBlngAdmdvs { get; set; }

        /// <summary>
        /// 有效期止
        /// </summary>
        public string expyEnd { get; set; }

        /// <summary>
        /// 入库数量
        /// </summary>
        public decimal invCnt { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        public string updtTime { get; set; }

        /// <summary>
        /// 生产日期
        /// </summary>
        public string manuDate { get; set; }

        /// <summary>
        /// 入库日期
        /// </summary>
        public string invdate { get; set; }

        /// <summary>
        /// 生产批号
        /// </summary>
        public string manuLotnum { get; set; }

        /// <summary>
        /// 入库时间
        /// </summary>
        public string invChgTime { get; set; }

        /// <summary>
        /// 入库类型
        /// </summary>
        public string invChgType { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public decimal cnt { get; set; }

        /// <summary>
        /// 单价
        /// </summary>
        public decimal pric { get; set; }

        /// <summary>
        /// 生产厂家名称
        /// </summary>
        public string prodentpName { get; set; }

        /// <summary>
        /// 批准文号
        /// </summary>
        public string aprvno { get; set; }

        /// <summary>
        /// 进货退出时间
        /// </summary>
        public string purcRetnStoinTime { get; set; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string splerName { get; set; }

        /// <summary>
        /// 配送价
        /// </summary>
        public decimal finlTrnsPric { get; set; }

        /// <summary>
        /// 进货退出数量
        /// </summary>
        public decimal purcRetnCnt { get; set; }

        /// <summary>
        /// 销售退回时间
        /// </summary>
        public string selRetnTime { get; set; }

        /// <summary>
        /// 销售退回数量
        /// </summary>
        public decimal selRetnCnt { get; set; }
        /// <summary>
        /// 医药机构商品销售单单编号
        /// </summary>
        public string medinsProdSelNo { get; set; }
        /// <summary>
        /// 结算id
        /// </summary>
        public string setlId { get; set; }
        /// <summary>
        /// 人员姓名
        /// </summary>
        public string psnName { get; set; }
    }
}
