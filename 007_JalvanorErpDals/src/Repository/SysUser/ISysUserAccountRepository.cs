using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals.Repository.SysUser
{
    /// <summary>
    /// 系统用户账号仓储。
    /// </summary>
    public interface ISysUserAccountRepository : IRepositoryBase<UserAccountEntity>
    {
    }
}
