/*
 * Registration code-behind: the query string's ReturnUrl becomes the wizard's continue address.
 * Once a user is created, that user is signed in with a session cookie and redirected.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;

namespace posttracker.Account
{
    public partial class Register : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // A missing ReturnUrl sets this to null, which the check in RegisterUser_CreatedUser
            // turns into the home page.
            RegisterUser.ContinueDestinationPageUrl = Request.QueryString["ReturnUrl"];
        }

       

        protected void RegisterUser_CreatedUser(object sender, EventArgs e)
        {
            FormsAuthentication.SetAuthCookie(RegisterUser.UserName, false /* createPersistentCookie */);

            string continueUrl = RegisterUser.ContinueDestinationPageUrl;
            // Only a path on this site is followed; any other address goes to the home page.
            if (String.IsNullOrEmpty(continueUrl) || !continueUrl.StartsWith("/") || continueUrl.StartsWith("//") || continueUrl.StartsWith("/\\"))
            {
                continueUrl = "~/";
            }
            Response.Redirect(continueUrl);
        }
    }
}
