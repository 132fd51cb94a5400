/*
 * Code-behind for a user control that takes a numeric tracking id from TextBox1, asks a Loader for
 * the matching Product and shows it as a single grid row.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using posttracker.Classes;
namespace posttracker.Controls
{
    public partial class ControlDisplyingData : System.Web.UI.UserControl
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Text that is empty or not an int, such as "12a", skips the lookup; that case and a null
        /// from getData both clear the grid by binding null.
        /// </summary>
        protected void TextBox1_TextChanged(object sender, EventArgs e)
        {
            var loader = new Loader();
            Product product = null;
            int trackId;
            if (TextBox1.Text != "" && int.TryParse(TextBox1.Text, out trackId))
            {
                product = loader.getData(trackId);
            }
            if (product != null)
            {
                var list = new List<Product>();
                list.Add(product);
                MyGrid.DataSource = list;
                MyGrid.DataBind();
            }
            else
            {
                MyGrid.DataSource = null;
                MyGrid.DataBind();
            }
        }
    }
}
