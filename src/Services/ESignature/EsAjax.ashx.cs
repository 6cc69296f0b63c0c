/*
 * An HTTP handler that reads the "act" request parameter and routes it to one action. Each action
 * writes a JSON-style text body with caching turned off. Before writing, each branch clears the
 * response. Any exception, including ones thrown on purpose for a missing login or bad database
 * data, is caught in ProcessRequest and returned as a failure object carrying the exception
 * message. Only the two write actions check the session user; reads, verification and the
 * hello/auth handshake do not. The verification and handshake actions pass one non-empty parameter
 * to ESignServiceProxy and serialize what comes back.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;

using VALRELIO.Services.ESignature.Core.Client;
using VALRELIO.Services.ESignature.Core.Utils;
using VALRELIO.Services.ESignature.Core.DAL;
using VALRELIO.Services.ESignature.Core.Server;

namespace VALRELIO.Services.ESignature.Web.Services.ESignature
{
    /// <summary>
    /// 反电子签名系统相关功能的ashx服务接口
    /// </summary>
    public class EsAjax : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            try
            {
                // No-cache plus no-store stops browsers and proxies from reusing a response, which
                // may hold per-user certificate data or handshake results.
                context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
                context.Response.Cache.SetNoStore();
                context.Response.ContentType = "text/plain";
                // A missing act becomes empty and matches no branch, so it ends in the "no action"
                // failure; lowering both sides makes matching case-insensitive, e.g. "CERTINFO"
                // hits the first branch.
                string act = context.Request["act"] ?? string.Empty;
                if (act.ToLower() == "CertInfo".ToLower())
                {
                    context.Response.Clear();
                    context.Response.Write(UserCertInfo.Current.ToJson());
                }
                else if (act.ToLower() == "caConfigs".ToLower())
                {
                    context.Response.Clear();
                    context.Response.Write(Configuration.Instance.ESignServerConfigXmlContentObject.ToJson());
                }
                else if (act.ToLower() == "caConfigsFromDB".ToLower())
                {
                    ProcessRequest_caConfigsFromDB(context);
                }
                else if (act.ToLower() == "saveCaConfigsToDB".ToLower())
                {
                    ProcessRequest_saveCaConfigsToDB(context);
                }
                else if (act.ToLower() == "certContentExists".ToLower())
                {
                    ProcessRequest_certContentExists(context);
                }
                else if (act.ToLower() == "uploadCertContent".ToLower())
                {
                    ProcessRequest_uploadCertContent(context);
                }
                else if (act.ToLower() == "verifySignResult".ToLower())
                {
                    ProcessRequest_verifySignResult(context);
                }
                else if (act.ToLower() == "serverHello".ToLower())
                {
                    ProcessRequest_serverHello(context);
                }
                else if (act.ToLower() == "serverAuth".ToLower())
                {
                    ProcessRequest_serverAuth(context);
                }
                else if (act.ToLower() == "allCertChainAndCrl".ToLower())
                {
                    ProcessRequest_allCertChainAndCrl(context);
                }
                else
                {
                    context.Response.Clear();
                    context.Response.Write(Json.MakeFailJsonString("no action"));
                }
            }
            catch (Exception e)
            {
                // Clearing drops anything buffered before the throw, so the client receives only
                // the failure object.
                context.Response.Clear();
                context.Response.Write(Json.MakeFailJsonString(e.Message));
            }
        }

        /// <summary>
        /// Writes the server configuration stored in the database; ProcessRequest turns a null
        /// result into a failure response via the thrown exception.
        /// </summary>
        private void ProcessRequest_caConfigsFromDB(HttpContext context)
        {
            context.Response.Clear();
            ServerConfigXmlContent temp = DataAccess.GetServerConfigXmlContentFromDB();
            if (temp != null)
            {
                context.Response.Write(temp.ToJson());
            }
            else
            {
                throw new Exception("数据库初始化数据有误");
            }
        }
        /// <summary>
        /// Requires a logged-in user before it saves the posted configuration XML and replies with
        /// a success object.
        /// </summary>
        private void ProcessRequest_saveCaConfigsToDB(HttpContext context)
        {
            // Rejects a null session, an empty UserID or a negative one; e.g. "-1" is refused and
            // "0" passes. A non-numeric UserID makes Int64.Parse throw, which also ends as a
            // failure response.
            if(VALRELIO.Services.Identification.SessionContext.Current == null
                || string.IsNullOrEmpty(VALRELIO.Services.Identification.SessionContext.Current.UserID)
                || Int64.Parse(VALRELIO.Services.Identification.SessionContext.Current.UserID) < 0) 
            {
                throw new Exception("用户尚未登录");
            }
            context.Response.Clear();
            // A missing configXml becomes an empty string and is passed to
            // SaveServerConfigXmlContentToDB as is.
            string configXml = context.Request["configXml"] ?? string.Empty;
            DataAccess.SaveServerConfigXmlContentToDB(configXml);
            context.Response.Write(Json.MakeSuccessJsonString());
        }

        /// <summary>
        /// Stores certificate content for a logged-in user, using the same session check as
        /// saveCaConfigsToDB.
        /// </summary>
        private void ProcessRequest_uploadCertContent(HttpContext context)
        {
            if(VALRELIO.Services.Identification.SessionContext.Current == null
                || string.IsNullOrEmpty(VALRELIO.Services.Identification.SessionContext.Current.UserID)
                || Int64.Parse(VALRELIO.Services.Identification.SessionContext.Current.UserID) < 0) 
            {
                throw new Exception("用户尚未登录");
            }
            string certContent = context.Request["certContent"] ?? string.Empty;
            string rtResult;
            string certDeviceType = context.Request["certDeviceType"] ?? string.Empty;
            string certHash = context.Request["certHash"] ?? string.Empty;
            string certID = context.Request["certID"] ?? string.Empty;
            string certIssuer = context.Request["certIssuer"] ?? string.Empty;
            // All five fields must be non-empty; if any one is missing, nothing is saved and the
            // reply is "no data".
            if (!string.IsNullOrEmpty(certHash)
                && !string.IsNullOrEmpty(certDeviceType)
                && !string.IsNullOrEmpty(certID)
                && !string.IsNullOrEmpty(certIssuer)
                && !string.IsNullOrEmpty(certContent))
            {
                CertManager.Instance.SaveCertContent(certDeviceType, certHash, certID, certIssuer, certContent);
                rtResult = Json.MakeSuccessJsonString();
            }
            else
            {
                rtResult = Json.MakeFailJsonString("no data");
            }
            context.Response.Clear();
            context.Response.Write(rtResult);
        }

        /// <summary>
        /// Tells the client whether certificate content is already stored for a device type and
        /// hash pair.
        /// </summary>
        private void ProcessRequest_certContentExists(HttpContext context)
        {
            string rtResult = @"({""Success"":false,""Exists"":false})";
            string certDeviceType = context.Request["certDeviceType"] ?? string.Empty;
            string certHash = context.Request["certHash"] ?? string.Empty;
            if (!string.IsNullOrEmpty(certHash)
                && !string.IsNullOrEmpty(certDeviceType))
            {

                Json jo = new Json();
                jo.Add("Success", "true");
                // The lookup uses only device type and hash, fewer fields than uploadCertContent
                // sends.
                if (CertManager.Instance.CertContentExists(certDeviceType, certHash))
                {
                    jo.Add("Exists", "true");
                }
                else
                {
                    jo.Add("Exists", "false");
                }
                rtResult = jo.ToString();
            }
            else
            {
                rtResult = Json.MakeFailJsonString("no data");
            }
            context.Response.Clear();
            context.Response.Write(rtResult);
        }

        /// <summary>
        /// Checks a signature against its data string; both parameters must be non-empty, or the
        /// reply is "no data".
        /// </summary>
        private void ProcessRequest_verifySignResult(HttpContext context)
        {
            string dataString = context.Request["dataString"] ?? string.Empty;
            string signResult = context.Request["signResult"] ?? string.Empty;
            string rtResult;
            if (string.IsNullOrEmpty(dataString) || string.IsNullOrEmpty(signResult))
            {
                rtResult = Json.MakeFailJsonString("no data");
            }
            else
            {
                ESServerVerifyResult result = ESignServiceProxy.Instance.ServerVerify(dataString, signResult);
                // If ServerVerify returned null, this call throws NullReferenceException, and
                // ProcessRequest reports that as a failure.
                rtResult = result.ToJson();
            }
            context.Response.Clear();
            context.Response.Write(rtResult);
        }

        /// <summary>
        /// First handshake step: a non-empty clientHello goes to ServerHello and the serialized
        /// result is returned.
        /// </summary>
        private void ProcessRequest_serverHello(HttpContext context)
        {
            string clientHello = context.Request["clientHello"] ?? string.Empty;
            string rtResult;
            if (string.IsNullOrEmpty(clientHello))
            {
                rtResult = Json.MakeFailJsonString("no data");
            }
            else
            {
                ESServerHelloResult result = ESignServiceProxy.Instance.ServerHello(clientHello);
                rtResult = result.ToJson();
            }
            context.Response.Clear();
            context.Response.Write(rtResult);
        }

        /// <summary>
        /// Next handshake step: a non-empty clientAuth goes to ServerAuth, with the same
        /// empty-input and serialization handling as serverHello.
        /// </summary>
        private void ProcessRequest_serverAuth(HttpContext context)
        {
            string clientAuth = context.Request["clientAuth"] ?? string.Empty;
            string rtResult;
            if (string.IsNullOrEmpty(clientAuth))
            {
                rtResult = Json.MakeFailJsonString("no data");
            }
            else
            {
                ESServerAuthResult result = ESignServiceProxy.Instance.ServerAuth(clientAuth);
                rtResult = result.ToJson();
            }
            context.Response.Clear();
            context.Response.Write(rtResult);
        }

        /// <summary>
        /// Takes no parameters and returns the certificate chain and CRL data of every issuer the
        /// database lists.
        /// </summary>
        private void ProcessRequest_allCertChainAndCrl(HttpContext context)
        {
            List<CertChainAndCrl> ccs = DataAccess.ListAllIssuersCertChainAndCrl();
            string rtResult = CertChainAndCrl.ListToJson(ccs);
            context.Response.Clear();
            context.Response.Write(rtResult);
        }

        /// <summary>
        /// False makes ASP.NET create a new handler per request; the handler keeps no fields, so
        /// nothing is shared between requests either way.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
