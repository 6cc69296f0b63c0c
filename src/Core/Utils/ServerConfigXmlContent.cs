/*
 * Parses the server config XML into a list of CAs, one for each CA element directly under the
 * ESignServerConfig root. Malformed XML throws from LoadXml. A different root, or no CA elements,
 * gives an empty list, and a missing attribute reads as an empty string.
 */
using System.Collections.Generic;
using System.Xml;

using VALRELIO.Services.ESignature.Core.DAL;

namespace VALRELIO.Services.ESignature.Core.Utils
{
    /// <summary>
    /// 服务端CA配置：每个CA的颁发者、证书链和吊销列表
    /// </summary>
    public class ServerConfigXmlContent
    {
        public List<CertChainAndCrl> CAs { get; set; }

        // 解析配置XML，格式有误时抛出解析异常
        public ServerConfigXmlContent(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            CAs = new List<CertChainAndCrl>();
            foreach (XmlElement ca in doc.SelectNodes("/ESignServerConfig/CA"))
            {
                CAs.Add(new CertChainAndCrl
                {
                    Issuer = ca.GetAttribute("Issuer"),
                    CertChain = ca.GetAttribute("CertChain"),
                    Crl = ca.GetAttribute("Crl")
                });
            }
        }

        public string ToJson()
        {
            return Json.Serialize(this);
        }
    }
}
