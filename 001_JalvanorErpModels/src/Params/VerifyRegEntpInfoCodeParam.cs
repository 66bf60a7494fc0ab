/*
 * Request carrying a mobile number and a verification code, plus the BaseParam fields.
 */
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params;

public class VerifyRegEntpInfoCodeParam: BaseParam
{
    public string Mobile { get; set; }

    public string VerifyCode { get; set; }
}
