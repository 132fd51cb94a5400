<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="About.aspx.cs" Inherits="posttracker.About" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>О сайте</title></head>
<body>
    <h2>О сайте</h2>
    <p>posttracker отслеживает почтовые отправления: по трек-номеру и стране назначения он опрашивает страницы почтовых служб и показывает их записи.</p>
    <p><a href="Default.aspx">На главную</a></p>
</body>
</html>
