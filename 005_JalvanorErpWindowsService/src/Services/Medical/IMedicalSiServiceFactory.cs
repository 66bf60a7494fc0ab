using Jalvanor.Erp.Medical.Abstractions.SDK;

namespace Jalvanor.Erp.Windows.Service.Services.Medical;

/// <summary>
/// 按系统设置的医保地区创建医保 SDK 实现。
/// </summary>
public interface IMedicalSiServiceFactory
{
    IMedicalSiService Create();
}
