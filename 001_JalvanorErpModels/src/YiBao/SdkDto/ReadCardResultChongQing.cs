/*
 * Adds a single cardecinfo property to everything inherited from DtoResult_1101.
 */
namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    public class ReadCardResultChongQing : DtoResult_1101
    {
        public cardecinfo cardecinfo { get; set; }
    }
}
