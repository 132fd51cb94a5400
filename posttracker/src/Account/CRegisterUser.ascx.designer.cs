namespace posttracker.Account
{
    public partial class CRegisterUser
    {
        protected global::System.Web.UI.WebControls.Panel Panel1;

        protected global::System.Web.UI.WebControls.CreateUserWizard RegisterUser;

        protected global::System.Web.UI.WebControls.CreateUserWizardStep RegisterUserWizardStep;
    }
}
