<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Default.aspx.cs" Inherits="posttracker._Default" %>
<%@ Register Src="~/Controls/ControlDisplyingData.ascx" TagPrefix="pt" TagName="DisplyingData" %>
<%@ Register Src="~/Account/CLoginUser.ascx" TagPrefix="pt" TagName="LoginUser" %>
<%@ Register Src="~/Account/CRegisterUser.ascx" TagPrefix="pt" TagName="RegisterUser" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Отслеживание почтовых отправлений</title></head>
<body>
    <form id="MainForm" runat="server">
    <p>
        <asp:LoginName runat="server" /> <asp:LoginStatus runat="server" LogoutAction="Redirect" LogoutPageUrl="~/" /> |
        <a href="Account/Register.aspx">Регистрация</a> | <a href="Account/ChangePassword.aspx">Сменить пароль</a> |
        <a href="About.aspx">О сайте</a>
    </p>
    <h2>Отследить отправление</h2>
    <asp:TextBox ID="TrackNumberBox" runat="server" />
    <asp:DropDownList ID="CountryList" runat="server" DataTextField="Name" DataValueField="CountryID" />
    <asp:Button ID="TrackButton" runat="server" Text="Отследить" ValidationGroup="Track" OnClick="TrackButton_Click" />
    <asp:RequiredFieldValidator runat="server" ControlToValidate="TrackNumberBox" ValidationGroup="Track" ErrorMessage="Введите трек-номер." />
    <asp:Repeater ID="TrackResults" runat="server">
        <ItemTemplate>
            <h3><%# Eval("TrackNumber") %></h3>
            <asp:GridView runat="server" DataSource='<%# Eval("ListRecords") %>' EmptyDataText="Записей нет." />
        </ItemTemplate>
    </asp:Repeater>
    <asp:Panel ID="UserPanel" runat="server">
        <h2>Мои отправления</h2>
        <asp:Repeater ID="UserTracks" runat="server">
            <ItemTemplate>
                <h3><%# Eval("TrackNumber") %></h3>
                <asp:GridView runat="server" DataSource='<%# Eval("ListRecords") %>' EmptyDataText="Записей нет." />
            </ItemTemplate>
        </asp:Repeater>
    </asp:Panel>
    <h2>Запись по номеру</h2>
    <pt:DisplyingData ID="DisplyingData" runat="server" />
    <asp:Panel ID="AnonymousPanel" runat="server">
        <h2>Вход</h2>
        <pt:LoginUser ID="LoginBox" runat="server" />
        <h2>Регистрация</h2>
        <pt:RegisterUser ID="RegisterBox" runat="server" />
    </asp:Panel>
    </form>
</body>
</html>
