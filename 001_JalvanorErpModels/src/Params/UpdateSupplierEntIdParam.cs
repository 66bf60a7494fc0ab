using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params;

/// <summary>
/// Every field here is a string with no default, so anything left out of the request arrives as
/// null rather than empty, unlike parameters that default to string.Empty. CocialCreditCode is
/// spelled as it stands and is bound by that name.
/// </summary>
public class UpdateSupplierEntIdParam : BaseParam
{
	/// <summary>
	/// 供应商Id
	/// </summary>
	public string Id { get; set; }

	/// <summary>
	/// 企业Id
	/// </summary>
	public string EntId { get; set; }

	/// <summary>
	/// 企业引用id
	/// </summary>
	public string RefEntId { get; set; }

	/// <summary>
	/// 供应商名称
	/// </summary>
	public string SupplierName { get; set; }

	/// <summary>
	/// 权威的公司名称
	/// </summary>
	public string CompanyName { get; set; }

	/// <summary>
	/// 机构名称简称
	/// </summary>
	public string CompanyNameSimple { get; set; }

	/// <summary>
	/// 统一社会信用代码
	/// </summary>
	public string CocialCreditCode { get; set; }

	/// <summary>
	/// 注册地址
	/// </summary>
	public string CompanyRegisterAddress { get; set; }

	/// <summary>
	/// 注册地址省
	/// </summary>
	public string CompanyRegisterAddressProvince { get; set; }

	/// <summary>
	/// 注册地址市
	/// </summary>
	public string CompanyRegisterAddressCity { get; set; }

	/// <summary>
	/// 注册地址区
	/// </summary>
	public string CompanyRegisterAddressArea { get; set; }

	/// <summary>
	/// 注册地址区编码
	/// </summary>
	public string CompanyRegisterAddressAreaCode { get; set; }

	/// <summary>
	/// 供应商类型
	/// </summary>
	public string SupplierType { get; set; }
}
