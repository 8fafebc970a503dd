// Stand-in for SharePoint's server object model (Microsoft.SharePoint.WebControls): a date input and
// a stylesheet registration that adds the link to the page's head.
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace Microsoft.SharePoint.WebControls
{
    public class DateTimeControl : Control
    {
        public int LocaleId { get; set; }

        public bool DateOnly { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<input type=\"" + (this.DateOnly ? "date" : "datetime-local") + "\" id=\"" + this.ClientID + "\" name=\"" + this.UniqueID + "\" />");
        }
    }

    public static class CssRegistration
    {
        public static void Register(string url)
        {
            HtmlLink link = new HtmlLink();
            link.Href = url;
            link.Attributes["rel"] = "stylesheet";
            ((Page)HttpContext.Current.Handler).Header.Controls.Add(link);
        }
    }
}
