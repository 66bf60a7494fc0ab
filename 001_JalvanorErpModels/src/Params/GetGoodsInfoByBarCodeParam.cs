/*
 * Barcode lookup request with a single field and no base class.
 */
namespace Jalvanor.Erp.Models.Params
{
    public class GetGoodsInfoByBarCodeParam
    {
        public string BarCode { get; set; }
    }
}
