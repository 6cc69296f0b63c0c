/*
 * Tests the CA config requests of the ajax handler: reading the config file, saving XML to the
 * database and reading it back, and listing the saved CAs. Each test starts in its own empty data
 * folder, so nothing is saved unless the test itself saves it.
 */
using System.IO;
using System.Web;
using Xunit;

using VALRELIO.Services.ESignature.Core.DAL;

namespace VALRELIO.Services.ESignature.Tests
{
    public class CaConfigTests : Site
    {
        /// <summary>
        /// The second CA has no attributes, so its chain and revocation list come back as empty
        /// strings in TwoCAsJson.
        /// </summary>
        private const string TwoCAs = "<ESignServerConfig><CA Issuer=\"CN=CA1\" CertChain=\"QUJD\" Crl=\"REVG\" /><CA Issuer=\"CN=CA2\" /></ESignServerConfig>";
        private const string TwoCAsJson = "[{\"Issuer\":\"CN=CA1\",\"CertChain\":\"QUJD\",\"Crl\":\"REVG\"},{\"Issuer\":\"CN=CA2\",\"CertChain\":\"\",\"Crl\":\"\"}]";

        private static string Save(string xml, string user = SignedIn)
        {
            return Ajax("act=saveCaConfigsToDB&configXml=" + HttpUtility.UrlEncode(xml), user);
        }

        [Fact]
        public void CaConfigsAnswersTheFile()
        {
            File.WriteAllText(Path.Combine(DataAccess.DataDirectory, "ESignServerConfig.xml"), TwoCAs);
            Assert.Equal("({\"CAs\":" + TwoCAsJson + "})", Ajax("act=caConfigs"));
        }

        [Fact]
        public void SavedCaConfigsComeBackFromDB()
        {
            Assert.Equal("({\"Success\":true})", Save(TwoCAs));
            Assert.Equal("({\"CAs\":" + TwoCAsJson + "})", Ajax("act=caConfigsFromDB"));
        }

        [Fact]
        public void AllCertChainAndCrlListsTheSavedCAs()
        {
            Save(TwoCAs);
            Assert.Equal("(" + TwoCAsJson + ")", Ajax("act=allCertChainAndCrl"));
        }

        [Fact]
        public void FailuresSaveNothing()
        {
            // No config has been saved yet, so the database read fails; the failed saves that
            // follow leave the CA list empty.
            Assert.Equal("({\"Success\":false,\"ErrorMessage\":\"数据库初始化数据有误\"})", Ajax("act=caConfigsFromDB"));
            Assert.Equal("({\"Success\":false,\"ErrorMessage\":\"用户尚未登录\"})", Save(TwoCAs, null));
            Assert.StartsWith("({\"Success\":false,\"ErrorMessage\":", Save("<ESignServerConfig><CA"));
            Assert.Equal("([])", Ajax("act=allCertChainAndCrl"));
            Assert.Equal("({\"Success\":false,\"ErrorMessage\":\"no action\"})", Ajax("act=nothing"));
        }
    }
}
