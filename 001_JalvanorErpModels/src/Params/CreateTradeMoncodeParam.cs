/*
 * Create request holding a list of TradeMoncodeDto detail records; the list has no initialiser and
 * is null unless supplied; FreeSql sync is off.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Params
{
    [Table(DisableSyncStructure = true)]
    public class CreateTradeMoncodeParam : BaseParam
    {

        /// <summary>
        /// 监管码交易记录明细
        /// </summary>
        public List<TradeMoncodeDto> Details { get; set; }
    }
}
