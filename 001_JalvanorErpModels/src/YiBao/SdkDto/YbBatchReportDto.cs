/*
 * Extends JXC_Good_Batch with goods details for a batch: factory, name, invoice number, approval
 * number, shelf, four prices, spec, barcode, dosage form and unit. It adds a medical-insurance
 * code, an import flag and a 门慢 flag. Most properties are thin wrappers over private fields with
 * no validation, so unset strings read as null, decimals as 0 and bools as false.
 */
namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// All members of JXC_Good_Batch come with this type, so an instance can be passed wherever the
    /// base type is expected.
    /// </summary>
    public class YbBatchReportDto : JXC_Good_Batch
    {
        private string _factory;//厂家
        private string _goodname;//商品名称
        private string _stkno;//发票号
        private string _apvno;//批准文号
        private string _shelfno;//货位号
        /// <summary>
        /// The four prices are stored independently and none is derived from another, so setting
        /// one leaves the others at their previous value, 0 by default.
        /// </summary>
        private decimal _saleprice;//购进价
        private decimal _retailprice;//零售价
        private decimal _newprice;//拆零价
        private decimal _newretailPrice;//零售单价
        /// <summary>
        /// _style, _goodBarCode and _doCode are public, so code can write them directly or through
        /// Style, GoodBarCode and DoCode. Both routes read and write the same storage.
        /// </summary>
        public string _style;
        public string _goodBarCode;//条形码
        public string _doCode;//物理剂型
        private string _unit;//包装单位

        /// <summary>
        /// 厂商
        /// </summary>
        public string Factory
        {
            get { return _factory; }
            set { _factory = value; }
        }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string GoodName
        {
            get { return _goodname; }
            set { _goodname = value; }
        }

        /// <summary>
        /// 发票号
        /// </summary>
        public string StkNo
        {
            get { return _stkno; }
            set { _stkno = value; }
        }

        /// <summary>
        /// 批准文号
        /// </summary>
        public string ApvNo
        {
            get { return _apvno; }
            set { _apvno = value; }
        }

        /// <summary>
        /// 货位号
        /// </summary>
        public string ShelfNo
        {
            get { return _shelfno; }
            set { _shelfno = value; }
        }

        /// <summary>
        /// 购进价
        /// </summary>
        public decimal SalePrice
        {
            get { return _saleprice; }
            set { _saleprice = value; }
        }

        /// <summary>
        /// 零售价
        /// </summary>
        public decimal RetailPrice
        {
            get { return _retailprice; }
            set { _retailprice = value; }
        }

        /// <summary>
        /// 拆零价
        /// </summary>
        public decimal NewPrice
        {
            get { return _newprice; }
            set { _newprice = value; }
        }

        /// <summary>
        /// 零售单价
        /// </summary>
        public decimal NewRetailPrice
        {
            get { return _newretailPrice; }
            set { _newretailPrice = value; }
        }

        /// <summary>
        /// 规格
        /// </summary>
        public string Style
        {
            get { return _style; }
            set { _style = value; }
        }

        /// <summary>
        /// 条形码
        /// </summary>
        public string GoodBarCode
        {
            get { return _goodBarCode; }
            set { _goodBarCode = value; }
        }

        /// <summary>
        /// 物理剂型
        /// </summary>
        public string DoCode
        {
            get { return _doCode; }
            set { _doCode = value; }
        }

        /// <summary>
        /// 包装单位
        /// </summary>
        public string Unit
        {
            get { return _unit; }
            set { _unit = value; }
        }

        /// <summary>
        /// 医保编码
        /// </summary>
        public string MedicalInsuranceCode { get; set; }

        /// <summary>
        /// 是否进口
        /// </summary>
        public bool IsImport { get; set; }

        /// <summary>
        /// 是否门慢药品
        /// </summary>
        public bool IsMonCode { get; set; }

        /// <summary>
        /// 商品类型
        /// </summary>
        public int GoodType { get; set; }
    }
}
