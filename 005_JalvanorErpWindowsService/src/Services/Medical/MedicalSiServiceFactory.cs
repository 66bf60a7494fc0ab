/*
 * Chooses the province-specific medical insurance service from the configured area name. When no
 * area matches, it falls back to a stub that answers its calls with a configuration error.
 */
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Medical.SiService.ChongQing;
using Jalvanor.Erp.Medical.SiService.Gansu;
using Jalvanor.Erp.Medical.SiService.HeiLongJiang;
using Jalvanor.Erp.Medical.SiService.SiChuan;
using Jalvanor.Erp.Medical.SiService.XinJiang;
using Jalvanor.Erp.Models.Common.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Jalvanor.Erp.Windows.Service.Services.Medical;

/// <summary>
/// 按 <see cref="IYbSettings.YbAreaName"/> 创建对应省份的医保 SDK 实现。
/// </summary>
public class MedicalSiServiceFactory : IMedicalSiServiceFactory
{
    private readonly IServiceProvider Sp;
    private readonly ISystemContext SystemContext;

    public MedicalSiServiceFactory(IServiceProvider sp, ISystemContext systemContext)
    {
        Sp = sp ?? throw new ArgumentNullException(nameof(sp));
        SystemContext = systemContext ?? throw new ArgumentNullException(nameof(systemContext));
    }

    /// <summary>
    /// Builds a new instance on each call, and ActivatorUtilities fills the constructor arguments
    /// from the service provider. Names must match exactly. A null Settings, an empty name or any
    /// unlisted name returns NotConfiguredMedicalSiService, which is created directly without the
    /// container.
    /// </summary>
    public IMedicalSiService Create()
    {
        var area = SystemContext.Settings?.YbAreaName ?? string.Empty;
        return area switch
        {
            "黑龙江" => ActivatorUtilities.CreateInstance<HeiLongJiangSiService>(Sp),
            "甘肃" => ActivatorUtilities.CreateInstance<GansuSiService>(Sp),
            "新疆兵团" => ActivatorUtilities.CreateInstance<XinJiangSiService>(Sp),
            "重庆" => ActivatorUtilities.CreateInstance<ChongQingSiService>(Sp),
            "四川" => ActivatorUtilities.CreateInstance<SiChuanSiService>(Sp),
            _ => new NotConfiguredMedicalSiService(),
        };
    }
}
