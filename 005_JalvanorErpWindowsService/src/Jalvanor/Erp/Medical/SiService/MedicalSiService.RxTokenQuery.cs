/*
 * Runs the electronic prescription token query and stores the parsed result in para.Obj, with
 * failures reported through para.Error rather than thrown.
 */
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
    /// <summary>
    /// 电子处方token查询（7202），与 <see cref="RxAuthQuery"/> 同形：原始 JSON 放入 para.Obj。
    /// </summary>
    public virtual void RxTokenQuery(ref SiInterfaceParameter para)
    {
        // Error is cleared first, so the check below sees only errors raised by this call and not
        // ones left from an earlier step on the same parameter object.
        para.Error = "";
        var jt = GetRxOutput(Post_7202(ref para), ref para);
        if (!string.IsNullOrWhiteSpace(para.Error))
        {
            return;
        }
        if (jt == null)
        {
            para.Error = "电子处方token查询接口返回信息异常！";
            return;
        }
        para.Obj = jt;
    }
}
