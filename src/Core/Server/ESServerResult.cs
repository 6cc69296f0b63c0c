/*
 * Result types that the server methods return and that clients receive as JSON in parentheses.
 * Success starts false and is set when the work completes. The error strings default to empty, so
 * a result serializes them as "" rather than null. The verify result carries the signer, and the
 * auth result reuses it for the signer of a login challenge.
 */
using VALRELIO.Services.ESignature.Core.Utils;

namespace VALRELIO.Services.ESignature.Core.Server
{
    /// <summary>
    /// 服务端调用结果
    /// </summary>
    public class ESServerResult
    {
        public bool Success { get; set; }
        public string ErrorCode { get; set; } = "";
        public string ErrorMessage { get; set; } = "";

        public string ToJson()
        {
            return Json.Serialize(this);
        }
    }

    /// <summary>
    /// 验签结果：签名人及其证书
    /// </summary>
    public class ESServerVerifyResult : ESServerResult
    {
        public string UserID { get; set; }
        public string UserCode { get; set; }
        public string UserName { get; set; }
        public string SignCertID { get; set; }
        public string SignCertHash { get; set; }
        public string SignCertName { get; set; }
        public string SignCertIssuer { get; set; }
        /// <summary>
        /// Stays empty when the signature has no signing-time attribute.
        /// </summary>
        public string SignDatetime { get; set; } = "";
    }

    // 证书登录结果：挑战的签名人及其证书
    public class ESServerAuthResult : ESServerVerifyResult
    {
    }

    public class ESServerHelloResult : ESServerResult
    {
        public string ServerRandom { get; set; }
    }

    public class ESServerEncryptResult : ESServerResult
    {
        public string UserID { get; set; }
        public string EncryptedBase64 { get; set; }
    }
}
