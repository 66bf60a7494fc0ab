/*
 * Runs database auto-update routines through a DAL instance that the class creates itself rather
 * than receives; both tenant arguments default to null.
 */
using Jalvanor.Erp.Dals;

namespace Jalvanor.Erp.Blls;

public class AutoUpdateDbInfoBll
{
	private AutoUpdateDbInfoDal Dal = new AutoUpdateDbInfoDal();

	public void AutoUpdate(string preferredTenantId = null)
	{
		Dal.AutoUpdate(preferredTenantId);
	}

	public void AutoUpdateForClonedMerchantDb(string tenantId = null)
	{
		Dal.AutoUpdateForClonedMerchantDb(tenantId);
	}
}
