/*
 * Records the certificates users upload and answers whether one is already stored. A saved
 * certificate is tied to the user signed in on the current request, and it replaces any stored row
 * with the same device type and thumbprint.
 */
using VALRELIO.Services.ESignature.Core.Client;
using VALRELIO.Services.ESignature.Core.DAL;
using VALRELIO.Services.Identification;

namespace VALRELIO.Services.ESignature.Core.Server
{
    /// <summary>
    /// 用户证书的登记
    /// </summary>
    public class CertManager
    {
        public static readonly CertManager Instance = new CertManager();

        // 为当前登录用户保存证书，certContent为证书DER的BASE64
        public void SaveCertContent(string certDeviceType, string certHash, string certID, string certIssuer, string certContent)
        {
            // A signed-in session is required; the user fields stored with the certificate come
            // from the session, not from the caller.
            SessionContext user = SessionContext.Current;
            DataAccess.SaveCert(new UserCertInfo
            {
                CertDeviceType = certDeviceType,
                CertHash = certHash,
                CertID = certID,
                CertIssuer = certIssuer,
                CertContent = certContent,
                UserID = user.UserID,
                UserCode = user.UserCode,
                UserName = user.UserName
            });
        }

        public bool CertContentExists(string certDeviceType, string certHash)
        {
            return DataAccess.GetCert(certDeviceType, certHash) != null;
        }
    }
}
