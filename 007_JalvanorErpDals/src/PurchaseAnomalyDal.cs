/*
 * Sets the constants for purchase anomaly analysis: a 90-day window, a price threshold of 0.20 and
 * a quantity threshold of 3.0.
 */
using FreeSql;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals
{
    public partial class PurchaseAnomalyDal : BaseDal
    {
        private const int AnalysisDays = 90;
        private static readonly decimal PriceThreshold = 0.20m;
        private static readonly decimal QuantityThreshold = 3.0m;

        public PurchaseAnomalyDal() { }
    }
}
