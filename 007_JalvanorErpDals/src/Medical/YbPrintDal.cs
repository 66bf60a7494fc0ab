/*
 * Reads insurance settlement print records by sale number, ID, business number or personal code.
 * Each single-record lookup returns null for an empty argument or when nothing matches. The list
 * lookup returns an empty list instead.
 */
using System.Collections.Generic;
using System.Linq;
using Jalvanor.Erp.Models.YiBao.SdkDto;

namespace Jalvanor.Erp.Dals.Medical
{
    /// <summary>
    /// 医保结算打印数据读取
    /// </summary>
    public class YbPrintDal
    {
        public YbSettlementPrintDto GetBySaleNo(string saleNo)
        {
            if (string.IsNullOrEmpty(saleNo))
            {
                return null;
            }
            // First takes a single row with no ordering, so when several rows share a sale number,
            // the database decides which one is returned.
            return OrmDb.Instance.Fsql.Select<YbSettlementPrintDto>()
                .Where(x => x.SaleNo == saleNo)
                .First();
        }

        public YbSettlementPrintDto GetById(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            return OrmDb.Instance.Fsql.Select<YbSettlementPrintDto>()
                .Where(x => x.ID == id)
                .First();
        }

        /// <summary>按业务号或医保业务号精确查询</summary>
        public YbSettlementPrintDto GetByBusiNumber(string busiNumber)
        {
            if (string.IsNullOrEmpty(busiNumber))
            {
                return null;
            }
            // Matches either the business number column or the insurance business number column.
            return OrmDb.Instance.Fsql.Select<YbSettlementPrintDto>()
                .Where(x => x.BusiNumber == busiNumber || x.Ybywh == busiNumber)
                .First();
        }

        /// <summary>按个人编号（身份证）读最近若干条结算记录</summary>
        public List<YbSettlementPrintDto> ListByPersonalCode(string personalCode, int limit = 50)
        {
            if (string.IsNullOrEmpty(personalCode))
            {
                return new List<YbSettlementPrintDto>();
            }
            // The newest settlements by Jssj come first, capped at limit rows, which defaults to
            // 50.
            return OrmDb.Instance.Fsql.Select<YbSettlementPrintDto>()
                .Where(x => x.PersonalCode == personalCode)
                .OrderByDescending(x => x.Jssj)
                .Limit(limit)
                .ToList();
        }
    }
}
