/*
 * Tests certificate upload and lookup through the ajax handler for the signed-in test user. A
 * stored certificate is found only under the device type it was uploaded with. Before any upload,
 * CertInfo shows the session user with null certificate fields.
 */
using Xunit;

namespace VALRELIO.Services.ESignature.Tests
{
    public class CertTests : Site
    {
        private const string NotSignedIn = "({\"Success\":false,\"ErrorMessage\":\"用户尚未登录\"})";
        private const string NoData = "({\"Success\":false,\"ErrorMessage\":\"no data\"})";

        private static string Exists(string deviceType)
        {
            return Ajax("act=certContentExists&certDeviceType=" + deviceType + "&certHash=" + Cert.Thumbprint);
        }

        [Fact]
        public void UploadedCertExistsUnderItsDeviceType()
        {
            Assert.Equal("({\"Success\":true})", Upload());
            Assert.Equal("({\"Success\":true,\"Exists\":true})", Exists("USBKEY"));
            Assert.Equal("({\"Success\":true,\"Exists\":false})", Exists("TF"));
        }

        [Fact]
        public void CertInfoShowsTheUserWithTheirCert()
        {
            Assert.Contains("\"UserID\":\"7\",\"UserCode\":\"zhangsan\",\"UserName\":\"Zhang\",\"CertDeviceType\":null", Ajax("act=CertInfo", SignedIn));
            Upload();
            Assert.Contains("\"UserID\":\"7\",\"UserCode\":\"zhangsan\",\"UserName\":\"Zhang\",\"CertDeviceType\":\"USBKEY\",\"CertHash\":\"" + Cert.Thumbprint + "\",\"CertID\":\"ID001\"",
                Ajax("act=CertInfo", SignedIn));
        }

        [Fact]
        public void FailuresSaveNothing()
        {
            Assert.Equal(NotSignedIn, Upload(null));
            Assert.Equal(NotSignedIn, Ajax("act=CertInfo"));
            // certContent is left out, so the upload is refused and the existence check below
            // still finds nothing.
            Assert.Equal(NoData, Ajax("act=uploadCertContent&certDeviceType=USBKEY&certHash=" + Cert.Thumbprint, SignedIn));
            Assert.Equal("({\"Success\":true,\"Exists\":false})", Exists("USBKEY"));
            // Without certHash the request fails instead of answering false.
            Assert.Equal(NoData, Ajax("act=certContentExists&certDeviceType=USBKEY"));
        }
    }
}
