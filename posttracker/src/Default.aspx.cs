/*
 * Home page code-behind. It fills the country list only on first load, since view state keeps it
 * across postbacks, and it picks the user or anonymous panel by sign-in state. It tracks a number
 * for anyone, saves the results for signed-in users, and lists their tracks just before rendering.
 */
using System;
using posttracker.Classes;

namespace posttracker
{
    public partial class _Default : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                CountryList.DataSource = Loader.GetCountry();
                CountryList.DataBind();
            }
            UserPanel.Visible = Loader.isLogged();
            AnonymousPanel.Visible = !Loader.isLogged();
        }

        protected void TrackButton_Click(object sender, EventArgs e)
        {
            // int.Parse throws FormatException if the selected country value is not a number.
            var tracks = Loader.GetGuestTrackNumbersInfo(TrackNumberBox.Text.Trim(), int.Parse(CountryList.SelectedValue));
            if (Loader.isLogged())
            {
                Loader.AddNewDataInDB(tracks);
            }
            TrackResults.DataSource = tracks;
            TrackResults.DataBind();
        }

        /// <summary>
        /// PreRender runs after click handlers, so the list already includes tracks that
        /// TrackButton_Click just saved.
        /// </summary>
        protected void Page_PreRender(object sender, EventArgs e)
        {
            if (Loader.isLogged())
            {
                UserTracks.DataSource = Loader.GetTrackNumbersInfo(Loader.GetUserID());
                UserTracks.DataBind();
            }
        }
    }
}
