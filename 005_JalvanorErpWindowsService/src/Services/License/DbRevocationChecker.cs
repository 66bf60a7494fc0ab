/*
 * Answers the licence verifier's revocation check by asking the local revocation data-access layer
 * whether a token id (jti) has been revoked.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Licensing.Verifier;

namespace Jalvanor.Erp.Windows.Service.Services.License
{
    public class DbRevocationChecker : IRevocationChecker
    {
        private readonly LocalLicenseRevocationDal _dal;

        public DbRevocationChecker(LocalLicenseRevocationDal dal)
        {
            _dal = dal;
        }

        public bool IsRevoked(string jti) => _dal.IsRevoked(jti);
    }
}
