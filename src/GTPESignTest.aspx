<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="GTPESignTest.aspx.cs" Inherits="VALRELIO.Services.ESignature.Web.GTPESignTest" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>电子签名测试</title></head>
<body>
    <form id="form1" runat="server">
        <p><asp:Label ID="Label1" runat="server" Text="原文" /> <asp:TextBox ID="txtDataString" runat="server" TextMode="MultiLine" /></p>
        <p><asp:Label ID="Label2" runat="server" Text="PKCS#7签名(BASE64)" /> <asp:TextBox ID="txtSignResult" runat="server" TextMode="MultiLine" />
            <asp:Button ID="Button1" runat="server" Text="验签" OnClick="Button1_Click" /></p>
        <p><asp:Label ID="Label3" runat="server" Text="设备类型" /> <asp:TextBox ID="txtDeviceType" runat="server" />
            <asp:Label ID="Label4" runat="server" Text="证书微缩图" /> <asp:TextBox ID="txtCerthash" runat="server" /></p>
        <p><asp:Label ID="Label7" runat="server" Text="原文(BASE64)" /> <asp:TextBox ID="txtBufferBase64" runat="server" TextMode="MultiLine" /></p>
        <p><asp:Label ID="Label8" runat="server" Text="裸签名(BASE64)" /> <asp:TextBox ID="txtRawSignResultBase64" runat="server" TextMode="MultiLine" />
            <asp:Button ID="Button2" runat="server" Text="裸签名验签" OnClick="Button2_Click" /></p>
        <p><asp:Label ID="Label5" runat="server" /> <asp:TextBox ID="TextBox5" runat="server" />
            <asp:Label ID="Label6" runat="server" /> <asp:TextBox ID="TextBox6" runat="server" />
            <asp:Button ID="Button3" runat="server" Text="Button3" /></p>
        <p><asp:TextBox ID="txtOutput" runat="server" TextMode="MultiLine" Rows="12" Columns="80" /></p>
    </form>
</body>
</html>
