/*
 * Tests the encryption service calls against the certificate uploaded for user 7, opening each
 * result with the test certificate's private key. The constructor runs after Site has made a fresh
 * data folder, so every test has that single stored certificate.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Xunit;

using VALRELIO.Services.ESignature.Core.Server;
using VALRELIO.Services.ESignature.Web.WebService.ESignature;

namespace VALRELIO.Services.ESignature.Tests
{
    public class EncryptionTests : Site
    {
        private readonly ESServerService service = new ESServerService();

        public EncryptionTests()
        {
            Upload();
        }

        [Fact]
        public void EncryptByUserIdOpensWithTheUsersKey()
        {
            EnvelopedCms cms = new EnvelopedCms();
            // AQID is the Base64 of the bytes 1, 2, 3, which the opened envelope must give back.
            cms.Decode(Convert.FromBase64String(service.ServerEncryptByUserId(7, "AQID").EncryptedBase64));
            cms.Decrypt(new X509Certificate2Collection(Cert));
            Assert.Equal(new byte[] { 1, 2, 3 }, cms.ContentInfo.Content);
        }

        [Fact]
        public void EncryptShortStringOpensWithTheUsersKey()
        {
            string encrypted = service.ServerEncryptShortStringByUserId(7, "短密码").EncryptedBase64;
            // Padding false matches the server's PKCS#1 v1.5 encryption; the bytes are then read
            // back as GB2312.
            byte[] plain = ((RSACryptoServiceProvider)Cert.PrivateKey).Decrypt(Convert.FromBase64String(encrypted), false);
            Assert.Equal("短密码", Encoding.GetEncoding("gb2312").GetString(plain));
        }

        [Fact]
        public void ListsAnswerEachID()
        {
            foreach (List<ESServerEncryptResult> results in new[] {
                service.ServerEncryptByUserIdList("7,abc,99", "AQID"), service.ServerEncryptShortStringByUserIdList("7,abc,99", "x") })
            {
                // One result per comma-separated ID, in order: 7 has a certificate, abc is not a
                // 64-bit integer, and 99 has none; each result keeps its ID even on failure.
                Assert.Equal(new[] { "7", "abc", "99" }, results.ConvertAll(r => r.UserID));
                Assert.Equal(new[] { true, false, false }, results.ConvertAll(r => r.Success));
                Assert.Equal(new[] { "", "用户ID须为64位整数", "用户尚未登记证书" }, results.ConvertAll(r => r.ErrorMessage));
            }
        }

        [Fact]
        public void DataThatIsNotBase64Fails()
        {
            ESServerEncryptResult result = service.ServerEncryptByUserId(7, "%%%");
            Assert.False(result.Success);
            Assert.Null(result.EncryptedBase64);
        }
    }
}
