<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ChangePasswordSuccess.aspx.cs" Inherits="posttracker.Account.ChangePasswordSuccess" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Пароль изменен</title></head>
<body>
    <h2>Пароль изменен</h2>
    <p>Ваш пароль успешно изменен. <a href="../Default.aspx">На главную</a></p>
</body>
</html>
