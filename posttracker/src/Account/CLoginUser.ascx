<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="CLoginUser.ascx.cs" Inherits="posttracker.Account.CLoginUser" %>
<asp:Login ID="LoginUser" runat="server" EnableViewState="false" OnLoggingIn="LoginingUser" />
