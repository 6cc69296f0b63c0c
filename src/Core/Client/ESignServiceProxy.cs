/*
 * Carries out the server side of signing: it checks CMS and raw RSA signatures and names the
 * registered signer, runs a two-step challenge login, and encrypts data to a user's stored
 * certificate. Every public method wraps its work in Run, so a thrown exception becomes Success
 * false with the exception text in ErrorMessage instead of escaping. Signers are found in the
 * UserCert table through DataAccess by certificate thumbprint, and Registered turns a missing row
 * into an error. ServerHello must come before ServerAuth on the same object, because issued
 * challenges are kept only in this instance's memory and each is removed on first use.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;

using VALRELIO.Services.ESignature.Core.DAL;
using VALRELIO.Services.ESignature.Core.Server;

namespace VALRELIO.Services.ESignature.Core.Client
{
    /// <summary>
    /// 服务端的验签、证书登录和按用户加密，失败时由结果的ErrorMessage给出原因
    /// </summary>
    public class ESignServiceProxy
    {
        /// <summary>
        /// Shared instance; ServerHello and ServerAuth must both go through it so that a challenge
        /// issued by one is found by the other.
        /// </summary>
        public static readonly ESignServiceProxy Instance = new ESignServiceProxy();

        /// <summary>
        /// Text becomes bytes as GB2312 on both sides, so a Chinese character is two bytes; a
        /// client that signs the UTF-8 bytes of the same text fails verification.
        /// </summary>
        private static readonly Encoding GB2312 = Encoding.GetEncoding("gb2312");

        private const string NotRegistered = "签名证书尚未登记";

        // 已发出、尚未使用的挑战：clientHello + ServerRandom
        private readonly HashSet<string> challenges = new HashSet<string>();

        /// <summary>
        /// Success is set only after job returns, so any exception leaves it false with its
        /// message; fields that job set before throwing stay on the result.
        /// </summary>
        private static T Run<T>(Action<T> job) where T : ESServerResult, new()
        {
            T result = new T();
            try
            {
                job(result);
                result.Success = true;
            }
            catch (Exception e)
            {
                result.ErrorMessage = e.Message;
            }
            return result;
        }

        /// <summary>
        /// Turns a missing database row into an exception carrying message, which Run then reports.
        /// </summary>
        private static UserCertInfo Registered(UserCertInfo cert, string message)
        {
            if (cert == null)
            {
                throw new Exception(message);
            }
            return cert;
        }

        private static void FillSigner(ESServerVerifyResult result, UserCertInfo cert, X509Certificate2 x509)
        {
            result.UserID = cert.UserID;
            result.UserCode = cert.UserCode;
            result.UserName = cert.UserName;
            result.SignCertID = cert.CertID;
            result.SignCertHash = x509.Thumbprint;
            result.SignCertName = x509.Subject;
            result.SignCertIssuer = x509.Issuer;
        }

        // 验证CMS签名，按签名证书的微缩图查找签名人
        private static void CheckSigned(ESServerVerifyResult result, SignedCms cms)
        {
            // Checks the signature value against the signer certificate inside the CMS; who signed
            // is then decided by the thumbprint lookup below, which must find a registered
            // certificate under any device type.
            cms.CheckSignature(true);
            SignerInfo signer = cms.SignerInfos[0];
            FillSigner(result, Registered(DataAccess.GetCert(null, signer.Certificate.Thumbprint), NotRegistered), signer.Certificate);
            foreach (CryptographicAttributeObject attribute in signer.SignedAttributes)
            {
                // This is the signing-time attribute, read with Pkcs9SigningTime; without it
                // SignDatetime keeps its empty default.
                if (attribute.Oid.Value == "1.2.840.113549.1.9.5")
                {
                    result.SignDatetime = new Pkcs9SigningTime(attribute.Values[0].RawData).SigningTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                }
            }
        }

        public ESServerVerifyResult ServerVerify(string dataString, string signResult)
        {
            return Run<ESServerVerifyResult>(result =>
            {
                // Detached: the content is rebuilt from dataString, so the signature must cover
                // exactly these GB2312 bytes.
                SignedCms cms = new SignedCms(new ContentInfo(GB2312.GetBytes(dataString)), true);
                cms.Decode(Convert.FromBase64String(signResult));
                CheckSigned(result, cms);
            });
        }

        public ESServerVerifyResult ServerVerifyRaw(string deviceType, string certHash, string dataBase64, string rawSignResultBase64)
        {
            return Run<ESServerVerifyResult>(result =>
            {
                // FillSigner runs before the check, so a failed verification still reports the
                // signer.
                UserCertInfo cert = Registered(DataAccess.GetCert(deviceType, certHash), NotRegistered);
                X509Certificate2 x509 = new X509Certificate2(Convert.FromBase64String(cert.CertContent));
                FillSigner(result, cert, x509);
                RSACryptoServiceProvider rsa = (RSACryptoServiceProvider)x509.PublicKey.Key;
                // PKCS#1 v1.5 signature with SHA-1 over the decoded data bytes, checked with the
                // public key of the stored certificate rather than one sent by the client.
                if (!rsa.VerifyData(Convert.FromBase64String(dataBase64), "SHA1", Convert.FromBase64String(rawSignResultBase64)))
                {
                    throw new Exception("签名验证失败");
                }
            });
        }

        public ESServerHelloResult ServerHello(string clientHello)
        {
            return Run<ESServerHelloResult>(result =>
            {
                // 32 random bytes, sent as 44 Base64 characters.
                byte[] random = new byte[32];
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                {
                    rng.GetBytes(random);
                }
                result.ServerRandom = Convert.ToBase64String(random);
                lock (challenges)
                {
                    // The challenge is the exact concatenation; for clientHello abc, the client
                    // must later sign abc followed by ServerRandom.
                    challenges.Add(clientHello + result.ServerRandom);
                }
            });
        }

        public ESServerAuthResult ServerAuth(string clientAuth)
        {
            return Run<ESServerAuthResult>(result =>
            {
                // Not detached: the signed text must travel inside clientAuth, because it is
                // compared with the stored challenge.
                SignedCms cms = new SignedCms();
                cms.Decode(Convert.FromBase64String(clientAuth));
                lock (challenges)
                {
                    // Remove both checks and consumes the challenge, so a replayed clientAuth
                    // fails; the challenge is used up even if the signature check below then
                    // fails.
                    if (!challenges.Remove(GB2312.GetString(cms.ContentInfo.Content)))
                    {
                        throw new Exception("认证挑战无效或已使用");
                    }
                }
                CheckSigned(result, cms);
            });
        }

        private static X509Certificate2 UserCert(Int64 userID)
        {
            // The user's most recently stored certificate; for userID 7 the lookup key is the
            // string 7.
            UserCertInfo cert = Registered(DataAccess.GetUserCert(userID.ToString()), "用户尚未登记证书");
            return new X509Certificate2(Convert.FromBase64String(cert.CertContent));
        }

        public ESServerEncryptResult ServerEncryptByUserId(Int64 userID, string dataBase64)
        {
            return Run<ESServerEncryptResult>(result =>
            {
                // Set first so that a failed result still names the user.
                result.UserID = userID.ToString();
                EnvelopedCms cms = new EnvelopedCms(new ContentInfo(Convert.FromBase64String(dataBase64)));
                cms.Encrypt(new CmsRecipient(UserCert(userID)));
                result.EncryptedBase64 = Convert.ToBase64String(cms.Encode());
            });
        }

        public ESServerEncryptResult ServerEncryptShortStringByUserId(Int64 userID, string shortString)
        {
            return Run<ESServerEncryptResult>(result =>
            {
                result.UserID = userID.ToString();
                RSACryptoServiceProvider rsa = (RSACryptoServiceProvider)UserCert(userID).PublicKey.Key;
                // PKCS#1 v1.5 padding (false means no OAEP) limits the text to the key size less
                // 11 bytes, for example 245 bytes for a 2048-bit key, about 122 Chinese characters
                // in GB2312; longer text throws and the result fails.
                result.EncryptedBase64 = Convert.ToBase64String(rsa.Encrypt(GB2312.GetBytes(shortString), false));
            });
        }
    }
}
