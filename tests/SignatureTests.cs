/*
 * Tests signature checks and the challenge login end to end, signing with the test certificate's
 * private key. Page drives the test page's two buttons by filling its text boxes directly; the
 * other helpers go through the ajax handler. Text is signed as GB2312 to match the server. It is
 * signed detached for verification and with the content included for login, where the server reads
 * the signed challenge from the message.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI.WebControls;
using Xunit;

using VALRELIO.Services.ESignature.Web;

namespace VALRELIO.Services.ESignature.Tests
{
    public class SignatureTests : Site
    {
        private const string Text = "合同编号2026-001，金额壹万元";
        private const string Passed = "验签通过：\r\n签名人ID：7\r\n签名人帐号：zhangsan\r\n签名人姓名：Zhang\r\n证书标识：ID001";

        private class Page : GTPESignTest
        {
            public string Click(bool raw, string data, string signResult)
            {
                // The same box is assigned to two fields, so whichever field the clicked handler
                // reads holds the data.
                txtDataString = txtBufferBase64 = new TextBox { Text = data };
                txtSignResult = txtRawSignResultBase64 = new TextBox { Text = signResult };
                txtDeviceType = new TextBox { Text = "USBKEY" };
                txtCerthash = new TextBox { Text = Cert.Thumbprint };
                txtOutput = new TextBox();
                if (raw)
                {
                    Button2_Click(this, EventArgs.Empty);
                }
                else
                {
                    Button1_Click(this, EventArgs.Empty);
                }
                return txtOutput.Text;
            }
        }

        private static string Sign(string text, bool detached)
        {
            SignedCms cms = new SignedCms(new ContentInfo(Encoding.GetEncoding("gb2312").GetBytes(text)), detached);
            cms.ComputeSignature(new CmsSigner(Cert));
            return Convert.ToBase64String(cms.Encode());
        }

        private static string Verify(string text, string signResult)
        {
            return Ajax("act=verifySignResult&dataString=" + HttpUtility.UrlEncode(text) + "&signResult=" + HttpUtility.UrlEncode(signResult));
        }

        private static string Auth(string clientAuth)
        {
            return Ajax("act=serverAuth&clientAuth=" + HttpUtility.UrlEncode(clientAuth));
        }

        [Fact]
        public void Button1VerifiesTheSignatureOfTheText()
        {
            Upload();
            Assert.Contains(Passed + "\r\n证书微缩图：" + Cert.Thumbprint, new Page().Click(false, Text, Sign(Text, true)));
        }

        [Fact]
        public void Button2VerifiesARawSignature()
        {
            Upload();
            byte[] buffer = { 0x01, 0xFF, 0x00, 0x80 };
            // Raw PKCS#1 signature with SHA-1 over the four bytes, the form that the raw check on
            // the server verifies.
            string raw = Convert.ToBase64String(((RSACryptoServiceProvider)Cert.PrivateKey).SignData(buffer, "SHA1"));
            Assert.Contains(Passed, new Page().Click(true, Convert.ToBase64String(buffer), raw));
            // AQ== is the single byte 1, so the same signature no longer matches.
            Assert.Equal("签名验证失败\r\n", new Page().Click(true, "AQ==", raw));
        }

        [Fact]
        public void VerifySignResultNamesTheSigner()
        {
            Upload();
            Assert.Contains("\"UserID\":\"7\",\"UserCode\":\"zhangsan\",\"UserName\":\"Zhang\",\"SignCertID\":\"ID001\"", Verify(Text, Sign(Text, true)));
        }

        [Fact]
        public void ServerAuthTakesEachChallengeOnce()
        {
            Upload();
            string hello = Ajax("act=serverHello&clientHello=" + HttpUtility.UrlEncode("客户端"));
            // The client signs its hello followed by the ServerRandom taken from the reply.
            string clientAuth = Sign("客户端" + Regex.Match(hello, "\"ServerRandom\":\"([^\"]+)\"").Groups[1].Value, false);
            Assert.Contains("\"UserID\":\"7\"", Auth(clientAuth));
            // Sending the same clientAuth again fails, because the first call used up the
            // challenge.
            Assert.Contains("\"Success\":false,\"ErrorCode\":\"\",\"ErrorMessage\":\"认证挑战无效或已使用\"", Auth(clientAuth));
        }

        [Fact]
        public void FailuresNameTheirCause()
        {
            string signResult = Sign(Text, true);
            // Before upload, the signature is valid but its certificate is not registered.
            Assert.Equal("签名证书尚未登记\r\n", new Page().Click(false, Text, signResult));
            Upload();
            // Changing the text by one character breaks the detached signature.
            Assert.DoesNotContain("验签通过", new Page().Click(false, Text + "改", signResult));
            // A signed text that was never issued as a challenge is rejected.
            Assert.Contains("认证挑战无效或已使用", Auth(Sign("客户端", false)));
            Assert.Equal("({\"Success\":false,\"ErrorMessage\":\"no data\"})", Verify(Text, ""));
        }
    }
}
