/*
 * Empty parameter type; its instances carry no data of their own.
 */
namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    public  class ReadCardParam
    {
    }
}
