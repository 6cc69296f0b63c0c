/*
 * Holds one user together with one stored certificate, both as a row of the UserCert table and as
 * JSON for the ajax interface. Current builds it for the signed-in user: it takes the newest
 * stored certificate if there is one, and always takes the user fields from the session.
 */
using System;

using VALRELIO.Services.ESignature.Core.DAL;
using VALRELIO.Services.ESignature.Core.Utils;
using VALRELIO.Services.Identification;

namespace VALRELIO.Services.ESignature.Core.Client
{
    /// <summary>
    /// 用户及其上传的证书
    /// </summary>
    public class UserCertInfo
    {
        public string UserID { get; set; }
        public string UserCode { get; set; }
        public string UserName { get; set; }
        public string CertDeviceType { get; set; }
        public string CertHash { get; set; }
        public string CertID { get; set; }
        public string CertIssuer { get; set; }
        public string CertContent { get; set; }

        // 当前登录用户及其最后上传的证书
        public static UserCertInfo Current
        {
            get
            {
                SessionContext session = SessionContext.Current;
                if (session == null)
                {
                    throw new Exception("用户尚未登录");
                }
                // Without a stored certificate the certificate fields stay null, and the JSON
                // shows them as null.
                UserCertInfo info = DataAccess.GetUserCert(session.UserID) ?? new UserCertInfo();
                info.UserID = session.UserID;
                info.UserCode = session.UserCode;
                info.UserName = session.UserName;
                return info;
            }
        }

        public string ToJson()
        {
            return Json.Serialize(this);
        }
    }
}
