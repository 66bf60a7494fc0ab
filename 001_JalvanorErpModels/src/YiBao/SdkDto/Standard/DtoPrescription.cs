using System.Collections.Generic;

namespace Jalvanor.Erp.Models.YiBao.SdkDto.Standard
{
    /// <summary>
    /// Consists of six string fields and nothing else. No payload type is bound here, so the
    /// content of encData and signData, and the timestamp format, are decided by the code that
    /// fills them.
    /// </summary>
    public class DtoPrescription
    {
        public string appId { get; set; }
        public string version { get; set; }
        public string timestamp { get; set; }
        public string encData { get; set; }
        public string signType { get; set; }
        public string signData { get; set; }
    }

    /// <summary>
    /// 获取电子处方授权信息
    /// </summary>
    public class rxAuthQuery
    {

        /// <summary>
        /// The patient's name, certificate type and certificate number, together with ecToken,
        /// identify whose authorization is queried. The operator and institution fields after them
        /// record who issued the query.
        /// </summary>
        public string fixmedinsCode { get; set; }      // 定点医药机构编码
        public string psnName { get; set; }            // 患者姓名
        public string psnCertType { get; set; }        // 证件类型
        public string certno { get; set; }             // 证件号码
        public string ecToken { get; set; }            // 码平台颁发token
        public string ipInfo { get; set; }             // IP信息
        public string opter { get; set; }              // 操作人ID
        public string opterName { get; set; }          // 操作人姓名
        public string optinsNo { get; set; }           // 经办机构编码
        public string outFlag { get; set; }            // 院内院外自动识别标志
        public string outPoolareaNo { get; set; }      // 异地参统代码
        public string insuPlcNo { get; set; }          // 参保地编码
    }

    /// <summary>
    /// 电子处方码解析
    /// </summary>
    public class qrcdDecode
    {
        /// <summary>
        /// Unlike rxAuthQuery, this has no patient identity fields, so the scanned code string in
        /// epcQrcd is the only input that points at a prescription.
        /// </summary>
        public string epcQrcd { get; set; }        // 二维码信息
        public string fixmedinsCode { get; set; }  // 定点医药机构编码
        public string devInfo { get; set; }        // 设备信息
        public string ipInfo { get; set; }         // IP信息
        public string opter { get; set; }          // 操作人ID
        public string opterName { get; set; }      // 操作人姓名
        public string optinsNo { get; set; }       // 经办机构编码
    }

    /// <summary>
    /// TokenQuery - 处方授权许可Token查询
    /// </summary>
    public class rxTokenQuery
    {
        /// <summary>
        /// Pairs the prescription number with authCircBizSn, so both values must be known before
        /// this request can be built.
        /// </summary>
        public string hiRxno { get; set; }            // 医保处方号
        public string fixmedinsCode { get; set; }     // 定点医药机构编码
        public string authCircBizSn { get; set; }     // 授权码
        public string ipInfo { get; set; }            // IP信息
        public string opter { get; set; }             // 操作人ID
        public string opterName { get; set; }         // 操作人姓名
        public string optinsNo { get; set; }          // 经办机构编码
    }

    /// <summary>
    /// 处方审核接口
    /// 5201-处方及药品信息核验接口
    /// </summary>
    public class rxInfoVerify
    {
        /// <summary>
        /// rxFile is a string, so any binary prescription file must already be encoded as text
        /// before it is assigned. Only epcToken is carried here, whereas rxChkUpld also carries
        /// ecToken.
        /// </summary>
        public string hiRxno { get; set; }              // 医保处方号
        public string fixmedinsCode { get; set; }       // 定点医药机构编码
        public string rxTraceCode { get; set; }         // 处方追溯码
        public string rxFile { get; set; }              // 处方文件
        public string epcToken { get; set; }            // 处方平台token
    }

    /// <summary>
    /// 处方审核接口
    /// 5202.智能审方及审方结果上传接口
    /// </summary>
    public class rxChkUpld
    {
        /// <summary>
        /// The four phar* fields (certificate type, certificate number, name and code) describe the
        /// same pharmacist. Nothing here checks that they are filled together.
        /// </summary>
        public string hiRxno { get; set; }              // 医保处方号
        public string epcToken { get; set; }            // 处方平台token
        public string ecToken { get; set; }             // 码平台token
        public string fixmedinsCode { get; set; }       // 定点医药机构编码
        public string fixmedinsName { get; set; }       // 定点医药机构名称
        public string pharCertType { get; set; }        // 药师证件类型
        public string pharCertno { get; set; }          // 药师证件号
        public string pharName { get; set; }            // 药师姓名
        public string pharCode { get; set; }            // 药师编码
        public string rxChkOpnn { get; set; }           // 记录处方审核意见
        public string rxChkStasCodg { get; set; }       // 处方审核状态编码
        /// <summary>
        /// Kept as a string, so its date and time format is whatever the caller writes; it is not
        /// checked here.
        /// </summary>
        public string rxChkTime { get; set; }           // 处方审核时间
        public string rxSignVerifySn { get; set; }      // 处方签名验证流水号
    }

    /// <summary>
    /// 5203-处方配药上传接口
    /// </summary>
    public class rxSelDrugUpld
    {
        /// <summary>
        /// Names two people, the reviewing pharmacist (rchkPhar*) and the dispenser (dspeer*), each
        /// by certificate type, certificate number and name. Unlike rxChkUpld, there is no separate
        /// staff code field.
        /// </summary>
        public string hiRxno { get; set; }              // 医保处方号
        public string fixmedinsCode { get; set; }       // 定点医药机构编码
        public string fixmedinsName { get; set; }       // 定点医药机构名称
        public string rchkPharCertType { get; set; }    // 复核药师证件类型
        public string rchkPharCertno { get; set; }      // 复核药师证件号
        public string rchkPharName { get; set; }        // 复核药师姓名
        public string dspeerCertType { get; set; }      // 调剂人证件类型
        public string dspeerCertno { get; set; }        // 调剂人证件号码
        public string dspeerName { get; set; }          // 调剂人姓名
        /// <summary>
        /// Carries the review's serial number, so this upload can only be built once that number is
        /// known.
        /// </summary>
        public string rxChkBizSn { get; set; }          // 处方审核业务流水号
        public string hiFeesetlFlag { get; set; }       // 医保结算标志
        /// <summary>
        /// The amount is a string, so a value such as 12.50 goes out with exactly the digits the
        /// caller writes. No decimal rounding or validation happens in this type.
        /// </summary>
        public string psnCashPay { get; set; }          // 个人现金支付金额
    }

    /// <summary>
    /// One dispensed drug line with no comments or defaults. Quantity (drugTotlcnt) and money
    /// (drugSumamt) are strings, unlike the decimals in YbRxDrugDto, so any arithmetic on them
    /// needs parsing first.
    /// </summary>
    public class rxSaleDrugDetl
    {
        public string rtalDocno { get; set; }
        public string stooutNo { get; set; }
        public string stooutTime { get; set; }
        public string medListCodg { get; set; }
        public string medinsListCodg { get; set; }
        public string drugProdname { get; set; }
        public string drugGenname { get; set; }
        public string drugSpec { get; set; }
        public string drugDosform { get; set; }
        public string prdrName { get; set; }
        public string aprvno { get; set; }
        public string manuLotnum { get; set; }
        public string bchno { get; set; }
        public string drugstdcode { get; set; }
        public string drugTraceCodg { get; set; }
        public string drugProdBarc { get; set; }
        public string shelfLoc { get; set; }
        public string drugTotlcnt { get; set; }
        public string drugTotlcntEmp { get; set; }
        public string drugSumamt { get; set; }
    }

    /// <summary>
    /// 5206-处方配药信息核验接口
    /// </summary>
    public class rxSelDrugWrif
    {
        public string hiRxno { get; set; }              // 医保处方号
        public string fixmedinsCode { get; set; }       // 定点医药机构编码
        public string hiFeesetlFlag { get; set; }       // 医保结算标志
    }

    /// <summary>
    /// 5207-处方配送状态上传接口
    /// </summary>
    public class rxDelvSync
    {
        /// <summary>
        /// Combines the courier's identity, the delivery status and the courier's position in one
        /// update. Longitude and latitude are strings, so a value such as 120.123456 keeps whatever
        /// precision the caller writes.
        /// </summary>
        public string hiRxno { get; set; }              // 医保处方号
        public string delvNo { get; set; }                     // 配送订单编号
        public string delvAddr { get; set; }                   // 配送地址
        public string delvDtce { get; set; }                   // 配送日期
        public string delvEntpNo { get; set; }                 // 配送企业编号 
        public string delvEntpName { get; set; }               // 配送企业名称
        public string delverCertType { get; set; }             // 配送人员证件类型
        public string delverCertno { get; set; }               // 配送人员证件号
        public string delverName { get; set; }                 // 配送人员姓名
        public string delverTel { get; set; }                  // 配送人员联系电话
        /// <summary>
        /// The status is sent three ways: as a code, a name and a free description. They are
        /// independent strings, so nothing here keeps them consistent with one another.
        /// </summary>
        public string delvStasCodg { get; set; }               // 配送状态编码
        public string delvStasName { get; set; }               // 配送状态名称
        public string delvStasDscr { get; set; }               // 配送状态描述
        public string delvStasTime { get; set; }               // 配送状态时间
        public string delverLng { get; set; }                   // 配送员经度
        public string delverLat { get; set; }                   // 配送员纬度
        public string delverGeoType { get; set; }               // 配送员位置类型
        public string delvConner { get; set; }                  // 配送联系人
        public string delvConTel { get; set; }                  // 配送联系电话
        public string fixmedinsCode { get; set; }               // 定点医药机构编码
        public string fixmedinsName { get; set; }               // 定点医药机构名称
    }


    /// <summary>
    /// 5207-处方配送状态确认接口
    /// </summary>
    public class rxDelvCnfm
    {
        /// <summary>
        /// Repeats the courier, time and position fields of rxDelvSync. It drops the status code
        /// and name and the institution fields, and adds chkWayCodg.
        /// </summary>
        public string hiRxno { get; set; }              // 医保处方号
        public string delvNo { get; set; }              // 配送订单编号
        public string delvStasDscr { get; set; }        // 配送状态描述
        public string delverCertType { get; set; }           // 配送人员证件类型
        public string delverCertno { get; set; }             // 配送人员证件号
        public string delverName { get; set; }               // 配送人员姓名 
        public string delverTel { get; set; }                // 配送人员联系电话
        public string delvStasTime { get; set; }             // 配送状态时间
        public string delverLng { get; set; }                // 配送员经度 
        public string delverLat { get; set; }                // 配送员纬度
        public string delverGeoType { get; set; }            // 配送员位置类型
        public string chkWayCodg { get; set; }               // 验签方式编码
    }

    /// <summary>
    /// 5208-线上药店库存同步接口 
    /// </summary>
    public class rxOnlineStockSync
    {
        /// <summary>
        /// Pharmacy-level header for a stock sync. drugList has no initializer, so it is null, not
        /// empty, until a list is assigned.
        /// </summary>
        public string pharmacyId { get; set; }                            // 药店系统编号
        public string pharmacyName { get; set; }                            // 药店名称
        public string callFlag { get; set; }                            // 调用标志
        public string insuplc_admdvs { get; set; }                       // 参保地编码
        public List<drugList> drugList { get; set; }                            // 药品列表
        public string syncFlag { get; set; }                         // 同步标志
    }

    /// <summary>
    /// One stock entry per drug. Stock count, prices and dose values are all strings, so a count
    /// such as 12 or a price such as 3.50 goes out exactly as written.
    /// </summary>
    public class drugList
    {
        public string medListCodg { get; set; }        // 监管码
        public string drugStockCnt { get; set; }       // 库存数量
        public string drugProdname { get; set; }       // 药品通用名
        public string drugEnname { get; set; }         // 英文名
        public string drugSpell { get; set; }          // 药品拼音
        public string drugFiveStroke { get; set; }     // 药品五笔
        public string drugPrice { get; set; }          // 药品价格
        public string drugFeetype { get; set; }        // 药品费用类别
        public string drugRecipetype { get; set; }     // 药品处方类型
        public string drugDoseunit { get; set; }       // 药品剂量单位
        public string drugDosform { get; set; }        // 药品剂型名称
        public string sinDoscnt { get; set; }          // 单次剂量数
        public string usedFrquCodg { get; set; }       // 用药频次代码
        public string sinDosunt { get; set; }          // 单次剂量单位
        public string drugSpec { get; set; }           // 药品规格
        public string hospPrepFlag { get; set; }       // 是否院内制剂
        public string drugSpecialdrug { get; set; }    // 特殊药品类型
        public string prdrName { get; set; }           // 生产企业名字
        public string proaddress { get; set; }         // 生产企业地址
        /// <summary>
        /// Nothing here derives this from drugPrice or medUnitNum; each of the three values is
        /// filled on its own by the caller.
        /// </summary>
        public string medUnitPrice { get; set; }       // 最小包装单价
        public string drugDosunt { get; set; }         // 药品数量单位
        public string medcWayCodg { get; set; }        // 用药途径代码
        public string medUnitNum { get; set; }         // 单位包装规格数量
    }
}
