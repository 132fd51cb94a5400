<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Login.aspx.cs" Inherits="posttracker.Account.Login" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Вход</title></head>
<body>
    <form id="LoginForm" runat="server">
    <h2>Вход</h2>
    <p>
        Введите имя пользователя и пароль.
        <asp:HyperLink ID="RegisterHyperLink" runat="server" EnableViewState="false">Зарегистрируйтесь</asp:HyperLink>, если у вас нет учетной записи.
    </p>
    <asp:Login ID="LoginUser" runat="server" EnableViewState="false" OnLoggingIn="LoginingUser" />
    </form>
</body>
</html>
