/*
 * A user control that hides Panel1 on every load and shows it once an error is raised on the
 * control.
 */
using System;
using System.Web.Security;
using System.Web.UI;

namespace posttracker.Account
{
    public partial class CRegisterUser : System.Web.UI.UserControl
    {
        protected void Page_Load(object sender, EventArgs e)
        {
          Panel1.Visible = false;
        }



        protected void RegisterUser_CreatedUser(object sender, EventArgs e)
        {

        }


        protected override void OnError(EventArgs e)
        {
            // Shown before the base call, so the panel is already visible when the base error
            // handling runs.
            Panel1.Visible = true;
            base.OnError(e);
        }
    }
}
