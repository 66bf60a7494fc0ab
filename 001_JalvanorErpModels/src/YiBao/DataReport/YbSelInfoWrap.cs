/*
 * Wraps a YbSelInfo or a YbSelInfoR object under a property named selinfo.
 */
namespace Jalvanor.Erp.Models.YiBao.DataReport
{
    public class YbSelInfoWrap
    {
        public YbSelInfo selinfo { get; set; }
    }

    public class YbSelInfoRWrap
    {
        public YbSelInfoR selinfo { get; set; }
    }
}
