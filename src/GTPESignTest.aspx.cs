/*
 * A test page that checks a signature result on the server in one of two ways and prints the
 * outcome into txtOutput. Button1 sends the data string and the sign result to
 * ESignServiceProxy.Instance.ServerVerify. Button2 sends the device type, certificate hash, Base64
 * buffer and Base64 raw sign result to ServerVerifyRaw. Both handlers clear the output box and
 * then append through myOutput. On success they print the signer and certificate fields; otherwise
 * they print the result's error message, or a fixed unknown-error line.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using VALRELIO.Services.ESignature.Core.Client;
using VALRELIO.Services.ESignature.Core.Server;

namespace VALRELIO.Services.ESignature.Web
{
    public partial class GTPESignTest : System.Web.UI.Page
    {
        /// <summary>
        /// Appends rather than replaces, adding CRLF after each piece, so several calls build up
        /// multi-line output in the box.
        /// </summary>
        private void myOutput(string s)
        {
            txtOutput.Text += s + "\r\n";
        }
        protected void Page_Load(object sender, EventArgs e)
        {

        }
        protected void Button2_Click(object sender, EventArgs e)
        {
            // Clearing first keeps text from an earlier click out of this result, because the
            // handler only appends after this point.
            txtOutput.Text = "";
            ESServerVerifyResult rtResult = ESignServiceProxy.Instance.ServerVerifyRaw(txtDeviceType.Text, txtCerthash.Text, txtBufferBase64.Text, txtRawSignResultBase64.Text);
            // A null result and a result with Success false both take the failure branch, so the
            // property reads below never see null.
            if (rtResult != null && rtResult.Success)
            {
                myOutput("\r\n验签通过：\r\n签名人ID：" + rtResult.UserID
                    + "\r\n签名人帐号：" + rtResult.UserCode
                    + "\r\n签名人姓名：" + rtResult.UserName
                    + "\r\n证书标识：" + rtResult.SignCertID
                    + "\r\n证书微缩图：" + rtResult.SignCertHash
                    + "\r\n证书标题：" + rtResult.SignCertName
                    + "\r\n证书颁发者：" + rtResult.SignCertIssuer
                    + "\r\n签名时间：" + rtResult.SignDatetime);
            }
            else
            {
                // A null result, or one whose ErrorMessage is null or empty, falls through to the
                // generic failure line.
                if (rtResult != null && !string.IsNullOrEmpty(rtResult.ErrorMessage))
                {
                    myOutput(rtResult.ErrorMessage);
                }
                else
                {
                    myOutput("验签未通过，未知错误");
                }
            }
        }
        protected void Button1_Click(object sender, EventArgs e)
        {
            // Same reset as in Button2_Click, so only this verification's output is shown.
            txtOutput.Text = "";
            ESServerVerifyResult rtResult = ESignServiceProxy.Instance.ServerVerify(txtDataString.Text, txtSignResult.Text);
            if (rtResult != null && rtResult.Success)
            {
                myOutput("\r\n验签通过：\r\n签名人ID：" + rtResult.UserID
                    + "\r\n签名人帐号：" + rtResult.UserCode
                    + "\r\n签名人姓名：" + rtResult.UserName
                    + "\r\n证书标识：" + rtResult.SignCertID
                    + "\r\n证书微缩图：" + rtResult.SignCertHash
                    + "\r\n证书标题：" + rtResult.SignCertName
                    + "\r\n证书颁发者：" + rtResult.SignCertIssuer
                    + "\r\n签名时间：" + rtResult.SignDatetime);
            }
            else
            {
                // Same fallback order as the raw handler: the service's own message first, then
                // the fixed line.
                if (rtResult != null && !string.IsNullOrEmpty(rtResult.ErrorMessage))
                {
                    myOutput(rtResult.ErrorMessage);
                }
                else
                {
                    myOutput("验签未通过，未知错误");
                }
            }
        }
    }
}
