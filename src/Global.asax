<%@ Application Codebehind="Global.asax.cs" Inherits="VALRELIO.Services.ESignature.Web.Global" Language="C#" %>
