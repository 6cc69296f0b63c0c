/*
 * Holds one configured CA's issuer name, chain and revocation list; ListToJson writes a list as a
 * JSON array in parentheses, such as ([]).
 */
using System.Collections.Generic;

using VALRELIO.Services.ESignature.Core.Utils;

namespace VALRELIO.Services.ESignature.Core.DAL
{
    /// <summary>
    /// 一个CA的颁发者、证书链和吊销列表(BASE64)
    /// </summary>
    public class CertChainAndCrl
    {
        public string Issuer { get; set; }
        public string CertChain { get; set; }
        public string Crl { get; set; }

        public static string ListToJson(List<CertChainAndCrl> list)
        {
            return Json.Serialize(list);
        }
    }
}
