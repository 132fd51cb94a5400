namespace posttracker.Account
{
    public partial class CLoginUser
    {
        protected global::System.Web.UI.WebControls.Login LoginUser;
    }
}
