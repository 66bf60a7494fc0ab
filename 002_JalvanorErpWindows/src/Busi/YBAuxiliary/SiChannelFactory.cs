/*
 * Picks the province-specific insurance channel from the configured insurance area name, creating
 * a new instance on each call.
 */
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Windows.Busi.YBAuxiliary.MedicalSiService;
using Jalvanor.Erp.Windows.Busi.YBAuxiliary.MedicalSiService.ChongQing;
using Jalvanor.Erp.Windows.Busi.YBAuxiliary.MedicalSiService.Gansu;
using Jalvanor.Erp.Windows.Busi.YBAuxiliary.MedicalSiService.HeiLongJiang;
using Jalvanor.Erp.Windows.Busi.YBAuxiliary.MedicalSiService.SiChuan;
using Jalvanor.Erp.Windows.Busi.YBAuxiliary.MedicalSiService.XinJiang;

namespace Jalvanor.Erp.Windows.Busi.YBAuxiliary
{
    /// <summary>
    /// 社保接口工厂（省份）
    /// </summary>
    public class SiChannelFactory
    {
        public static IMedicalSiChannel CreateChannel()
        {
            // A missing shell context or settings gives an empty name, which falls through to the
            // default case.
            var currentProvince = ManagementGlobal.ShellContext?.Settings?.YbAreaName ?? string.Empty;
            // Names must match exactly, with no trimming or case folding. Any unlisted name
            // returns null, so callers must check for it.
            switch (currentProvince)
            {
                case "黑龙江":
                    return new HeiLongJiangSiChannel();
                //甘肃
                case "甘肃":
                    return new GansuSiChannel();
                case "新疆兵团":
                    return new XinJiangSiChannel();
                case "重庆":
                    return new ChongQingSiChannel();
                case "四川":
                      return new SiChuanSiChannel();
                default:
                    return null;
            }
        }
    }
}
