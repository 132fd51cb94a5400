/*
 * Code-behind for a user control that hosts a Login control named LoginUser; its page-load handler
 * and its login event handler are both empty.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Security;
using posttracker.Classes.Interfaces;
using posttracker.Classes;

namespace posttracker.Account
{
    public partial class CLoginUser : System.Web.UI.UserControl
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }

        protected void LoginingUser(object sender, EventArgs e)
        {
        }
    }
}
