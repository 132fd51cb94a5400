<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="ControlDisplyingData.ascx.cs" Inherits="posttracker.Controls.ControlDisplyingData" %>
<asp:Label ID="Label1" runat="server" AssociatedControlID="TextBox1" Text="Номер записи:" />
<asp:TextBox ID="TextBox1" runat="server" OnTextChanged="TextBox1_TextChanged" />
<asp:Button ID="Button1" runat="server" Text="Найти" />
<asp:ObjectDataSource ID="TraksObjectDataSource" runat="server" TypeName="posttracker.Classes.Loader" SelectMethod="getData" />
<asp:Panel ID="Panel1" runat="server">
    <asp:GridView ID="MyGrid" runat="server" />
</asp:Panel>
