namespace posttracker
{
    public partial class _Default
    {
        protected global::System.Web.UI.WebControls.TextBox TrackNumberBox;

        protected global::System.Web.UI.WebControls.DropDownList CountryList;

        protected global::System.Web.UI.WebControls.Repeater TrackResults;

        protected global::System.Web.UI.WebControls.Panel UserPanel;

        protected global::System.Web.UI.WebControls.Repeater UserTracks;

        protected global::System.Web.UI.WebControls.Panel AnonymousPanel;
    }
}
