/*
 * Signs a user in by reading the stored password for the typed name from the Users table and
 * comparing it with the membership provider's EncryptPassword of the typed password. On a match a
 * forms authentication cookie is set and the browser goes to the site root. On no match nothing is
 * set and the page renders again.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;


using System.Data.SqlClient;
using System.Web.Configuration;
namespace posttracker.Account
{
    public partial class Login : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // UrlEncode keeps the return address as one query value; with no ReturnUrl the link
            // ends in an empty value.
            RegisterHyperLink.NavigateUrl = "Register.aspx?ReturnUrl=" + HttpUtility.UrlEncode(Request.QueryString["ReturnUrl"]);
        }

        protected void LoginingUser(object sender, System.EventArgs e)
        {
            String UserPassword = "";
            bool userFound = false;
            using (SqlConnection Connection = new SqlConnection(WebConfigurationManager.ConnectionStrings["posttracker_db"].ConnectionString))
            {
                Connection.Open();
                SqlCommand cmd = new SqlCommand("Select UserName, Password From Users where UserName = @UserName", Connection);
                // A null name is passed as DBNull, since AddWithValue with a null value does not
                // send the parameter.
                cmd.Parameters.AddWithValue("@UserName", (object)LoginUser.UserName ?? DBNull.Value);
                SqlDataReader reader = cmd.ExecuteReader();
                // Only the first returned row is read, so a duplicated UserName uses whichever row
                // the query returns first.
                if (reader.Read())
                {
                    UserPassword = (string)reader["Password"];
                    userFound = true;
                }
                Connection.Close();
            }
            // The stored Password must already be in the provider's encrypted form; the cast
            // throws if the configured provider is another type.
            if (userFound && UserPassword == ((Classes.WebApiMembershipProvider)Membership.Provider).EncryptPassword(LoginUser.Password))
            {
                // false gives a session cookie that is not kept after the browser closes.
                FormsAuthentication.SetAuthCookie(LoginUser.UserName, false);
                LoginUser.InstructionText = string.Empty;
                Response.Redirect("~/");
            }
        }
    }
}
