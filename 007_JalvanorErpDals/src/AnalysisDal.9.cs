using Jalvanor.Erp.CommonUtils.IoC;
using Jalvanor.Erp.Models.Dtos.Data;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params.Data;
using FreeSql.DatabaseModel;


namespace Jalvanor.Erp.Dals
{
    public partial class AnalysisDal : BaseDal
    {
    }
}
