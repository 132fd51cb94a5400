/*
 * Code-behind for a password change page with an empty load handler.
 */
using System;
using System.Web.UI;

namespace posttracker.Account
{
    public partial class ChangePassword : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
