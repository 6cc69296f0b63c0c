/*
 * Reads the CA config from ESignServerConfig.xml in the DataDirectory folder, parsing it afresh on
 * every access; a missing file or malformed XML throws.
 */
using System.IO;

using VALRELIO.Services.ESignature.Core.DAL;

namespace VALRELIO.Services.ESignature.Core.Utils
{
    public class Configuration
    {
        public static readonly Configuration Instance = new Configuration();

        // App_Data下ESignServerConfig.xml的内容
        public ServerConfigXmlContent ESignServerConfigXmlContentObject
        {
            get
            {
                string file = Path.Combine(DataAccess.DataDirectory, "ESignServerConfig.xml");
                return new ServerConfigXmlContent(File.ReadAllText(file));
            }
        }
    }
}
