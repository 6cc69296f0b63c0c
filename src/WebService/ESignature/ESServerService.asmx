<%@ WebService Language="C#" CodeBehind="ESServerService.cs" Class="VALRELIO.Services.ESignature.Web.WebService.ESignature.ESServerService" %>
