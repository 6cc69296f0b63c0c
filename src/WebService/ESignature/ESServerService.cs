/*
 * A SOAP web service that encrypts data for users identified by numeric ID. The single-user
 * methods pass their arguments straight to ESignServiceProxy.Instance. The list methods split a
 * comma-separated ID string and parse each piece as Int64. For each piece they either add the
 * proxy's result or a failure entry for text that does not parse. The returned list therefore has
 * one entry per piece, in input order, and a bad ID never stops the rest.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Services;

using VALRELIO.Services.ESignature.Core.Client;
using VALRELIO.Services.ESignature.Core.Server;
using VALRELIO.Services.ESignature.Core.Utils;
using VALRELIO.Services.ESignature.Core.DAL;
using VALRELIO.Services.Identification;

namespace VALRELIO.Services.ESignature.Web.WebService.ESignature
{
    /// <summary>
    /// 服务端调用的反电子签名传站加密黑盒服务
    /// 使程序员无须关心数字证书
    /// 直接使用用户ID加密
    /// 程序员使用服务端Assembly的接口会更方便
    /// </summary>
    [WebService(Namespace = "http://esignature.example/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class ESServerService : System.Web.Services.WebService
    {
        #region WebMethod
        /// <summary>
        /// 反电子签名黑盒服务
        /// ESServerEncryptByUserId
        /// 加密数据
        /// </summary>
        /// <param name="userID">用户ID</param>
        /// <param name="dataBase64">需要加密的数据的BASE64字符串</param>
        [WebMethod]
        public ESServerEncryptResult ServerEncryptByUserId(Int64 userID, string dataBase64)
        {
            // Returns the proxy's result object as is, success or failure.
            return ESignServiceProxy.Instance.ServerEncryptByUserId(userID, dataBase64);
        }
        /// <summary>
        /// 反电子签名黑盒服务
        /// ESServerEncryptByUserId
        /// 对多个数据批量加密
        /// </summary>
        /// <param name="userIdList">用户ID用逗号隔开的字符串</param>
        /// <param name="dataBase64">需要加密的数据的BASE64字符串</param>
        [WebMethod]
        public List<ESServerEncryptResult> ServerEncryptByUserIdList(string userIdList, string dataBase64)
        {
            // Split keeps empty pieces, so "1,,2" yields three entries with the middle one
            // failing; Int64.TryParse accepts surrounding whitespace, so " 3" still parses. A null
            // userIdList throws here.
            string[] userIDs = userIdList.Split(',');
            List<ESServerEncryptResult> rtResult = new List<ESServerEncryptResult>();
            
            foreach (string val in userIDs)
            {
                Int64 userID;
                if (!Int64.TryParse(val, out userID))
                {
                    // The failure entry carries the raw piece as UserID, so callers can match it
                    // to their input even though it is not a number.
                    rtResult.Add(new ESServerEncryptResult 
                    {
                        UserID = val,
                        Success = false,
                        ErrorCode = "",
                        ErrorMessage = "用户ID须为64位整数"
                    });
                    // Skips the proxy call for this piece only; later IDs are still processed.
                    continue;
                }
                // Each valid ID is encrypted separately with the same dataBase64, so one call may
                // yield several results.
                rtResult.Add(ESignServiceProxy.Instance.ServerEncryptByUserId(userID, dataBase64));
            }

            return rtResult;
        }

        /// <summary>
        /// 反电子签名黑盒服务
        /// ESServerEncryptShortStringByUserId
        /// 加密短字符串
        /// </summary>
        /// <param name="userID">用户ID</param>
        /// <param name="shortString">需要加密的短字符串</param>
        [WebMethod]
        public ESServerEncryptResult ServerEncryptShortStringByUserId(Int64 userID, string shortString)
        {
            // Short-string variant; the text is passed as is rather than as Base64.
            return ESignServiceProxy.Instance.ServerEncryptShortStringByUserId(userID, shortString);
        }

        /// <summary>
        /// 反电子签名黑盒服务
        /// ESServerEncryptShortStringByUserId
        /// 对多个用户批量加密短字符串
        /// </summary>
        /// <param name="userIdList">用户ID用逗号隔开的字符串</param>
        /// <param name="shortString">需要加密的短字符串</param>
        [WebMethod]
        public List<ESServerEncryptResult> ServerEncryptShortStringByUserIdList(string userIdList, string shortString)
        {
            // Same splitting and per-piece parsing as ServerEncryptByUserIdList, with one result
            // or failure entry per piece.
            string[] userIDs = userIdList.Split(',');
            List<ESServerEncryptResult> rtResult = new List<ESServerEncryptResult>();
            
            foreach (string val in userIDs)
            {
                Int64 userID;
                if (!Int64.TryParse(val, out userID))
                {
                    rtResult.Add(new ESServerEncryptResult
                    {
                        UserID = val,
                        Success = false,
                        ErrorCode = "",
                        ErrorMessage = "用户ID须为64位整数"
                    });
                    continue;
                }
                // Each valid ID gets its own call with the same shortString.
                rtResult.Add(ESignServiceProxy.Instance.ServerEncryptShortStringByUserId(userID, shortString));
            }
            return rtResult;
        }

        #endregion
    }
}
