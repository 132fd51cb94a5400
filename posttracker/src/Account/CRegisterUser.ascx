<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="CRegisterUser.ascx.cs" Inherits="posttracker.Account.CRegisterUser" %>
<asp:Panel ID="Panel1" runat="server">Не удалось создать учетную запись.</asp:Panel>
<asp:CreateUserWizard ID="RegisterUser" runat="server" EnableViewState="false" OnCreatedUser="RegisterUser_CreatedUser">
    <WizardSteps>
        <asp:CreateUserWizardStep ID="RegisterUserWizardStep" runat="server" />
        <asp:CompleteWizardStep runat="server" />
    </WizardSteps>
</asp:CreateUserWizard>
