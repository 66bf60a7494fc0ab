using Jalvanor.Erp.Dals.Medical;
using Jalvanor.Erp.Dals.YiBao;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Newtonsoft.Json;

namespace Jalvanor.Erp.Medical.SiService;

/// <summary>
/// 医保接口工具类
/// </summary>
public abstract partial class MedicalSiService<TChannel> : IMedicalSiService, ISiInterfaceUtility where TChannel : IMedicalSiChannel
{
}
