/*
 * Empty data-access class; it relies entirely on BaseDal.
 */
namespace Jalvanor.Erp.Dals
{
    public class SysDepartmentDal : BaseDal
    {
    }
}
