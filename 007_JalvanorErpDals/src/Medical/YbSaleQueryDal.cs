namespace Jalvanor.Erp.Dals.Medical;

/// <summary>
/// 医保销售数据表dal
/// </summary>
public class YbSaleQueryDal
{
   
}
