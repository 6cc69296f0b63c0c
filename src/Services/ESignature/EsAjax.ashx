<%@ WebHandler Language="C#" CodeBehind="EsAjax.ashx.cs" Class="VALRELIO.Services.ESignature.Web.Services.ESignature.EsAjax" %>
