<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ChangePassword.aspx.cs" Inherits="posttracker.Account.ChangePassword" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Смена пароля</title></head>
<body>
    <form id="ChangePasswordForm" runat="server">
    <h2>Смена пароля</h2>
    <asp:ChangePassword ID="ChangeUserPassword" runat="server" SuccessPageUrl="~/Account/ChangePasswordSuccess.aspx"
        ContinueDestinationPageUrl="~/Account/ChangePasswordSuccess.aspx" />
    </form>
</body>
</html>
