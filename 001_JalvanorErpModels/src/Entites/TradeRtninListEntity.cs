/*
 * Return-in detail rows keep every TradeSaleListEntity column, stored in qwx_trd_rtninlist.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Interfaces;

namespace Jalvanor.Erp.Models.Entites
{
    [Table(Name = "qwx_trd_rtninlist")]
    public class TradeRtninListEntity : TradeSaleListEntity
    {
    }
}
