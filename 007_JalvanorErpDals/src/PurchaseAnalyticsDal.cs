using FreeSql;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// Built without a repository, unlike PurchaseAgreementDal.
    /// </summary>
    public partial class PurchaseAnalyticsDal : BaseDal
    {
        public PurchaseAnalyticsDal() { }
    }
}
