/*
 * Base class for the tests: it loads the test certificate with its private key, hosts the site's
 * ajax handler in-process and gives each test its own data folder. Ajax builds a request and a
 * response around a string writer and sets HttpContext.Current, from which the signed-in user is
 * read, then returns what the handler wrote. Tests run one at a time because the data folder and
 * the current context are process-wide state.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using Xunit;

using VALRELIO.Services.ESignature.Web.Services.ESignature;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VALRELIO.Services.ESignature.Tests
{
    public abstract class Site
    {
        protected const string SignedIn = "UserID=7&UserCode=zhangsan&UserName=Zhang";
        /// <summary>
        /// The key is exportable; tests use it to sign and decrypt as the user.
        /// </summary>
        protected static readonly X509Certificate2 Cert = new X509Certificate2(
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "test.pfx"), "test", X509KeyStorageFlags.Exportable);

        static Site()
        {
            // Mono reads the site's own Web.config, as when it hosts src/
            AppDomain.CurrentDomain.SetData(".appPath", Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../src/")));
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
        }

        protected Site()
        {
            // A new folder for each test instance gives every test an empty database and no config
            // file.
            string dir = Path.Combine(Path.GetTempPath(), "esign-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            AppDomain.CurrentDomain.SetData("DataDirectory", dir);
        }

        protected static string Ajax(string query, string user = null)
        {
            StringWriter output = new StringWriter();
            HttpContext context = new HttpContext(new HttpRequest("EsAjax.ashx", "http://localhost/EsAjax.ashx", query), new HttpResponse(output));
            if (user != null)
            {
                context.Request.Cookies.Add(new HttpCookie("ESUser", user));
            }
            HttpContext.Current = context;
            new EsAjax().ProcessRequest(context);
            return output.ToString();
        }

        protected static string Upload(string user = SignedIn)
        {
            return Ajax("act=uploadCertContent&certDeviceType=USBKEY&certHash=" + Cert.Thumbprint + "&certID=ID001&certIssuer=CN%3DTest&certContent="
                + HttpUtility.UrlEncode(Convert.ToBase64String(Cert.RawData)), user);
        }
    }
}
