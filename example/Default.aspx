<%@ Page Language="C#" %>
<%@ Register Assembly="SyroMex" Namespace="SyroMex" TagPrefix="ae" %>
<%@ Import Namespace="System.Collections.Generic" %>
<%@ Import Namespace="System.Collections.ObjectModel" %>
<%@ Import Namespace="System.ComponentModel" %>
<%@ Import Namespace="System.Reflection" %>
<%@ Import Namespace="System.Web.UI.WebControls.WebParts" %>
<%@ Import Namespace="Microsoft.SharePoint.WebPartPages" %>
<script runat="server">
    // The host's part, as SharePoint's page would play it (../shared/platform.md says why each is done here):
    // the zone's chrome around the part, the tool pane with its editor parts, and two connected providers.
    private static MethodInfo renderContents = typeof(WebControl).GetMethod("RenderContents", BindingFlags.NonPublic | BindingFlags.Instance);
    private FilterProvider filterProvider = new FilterProvider();

    protected void Page_Load(object sender, EventArgs e)
    {
        this.ClientScript.GetPostBackEventReference(this, "");
        this.EventManager.SetConnectionInterface(new FieldProvider(this.Request.QueryString["field"]));
        this.EventManager.SetConsumerFilterConnection(this.filterProvider);
        this.Zone.SetRenderMethodDelegate(this.RenderZone);
        this.ToolPane.SetRenderMethodDelegate(this.RenderToolPane);
    }

    private void RenderZone(HtmlTextWriter writer, Control zone)
    {
        writer.Write("<div id=\"" + this.EventManager.ClientID + "\" class=\"" + HttpUtility.HtmlAttributeEncode(this.EventManager.CssClass) + "\">");
        renderContents.Invoke(this.EventManager, new object[] { writer });
        writer.Write("</div>");
    }

    private void RenderToolPane(HtmlTextWriter writer, Control pane)
    {
        foreach (EditorPart editor in this.EventManager.CreateEditorParts()) {
            writer.Write("<div id=\"" + editor.ID + "\" class=\"ToolPane\">");
            renderContents.Invoke(editor, new object[] { writer });
            writer.Write("</div>");
        }
        writer.Write("<ul id=\"FilterParameters\">");
        foreach (string name in this.filterProvider.Names)
            writer.Write("<li>" + name + "</li>");
        writer.Write("</ul>");
    }

    public class FieldProvider : IWebPartField
    {
        private string value;

        public FieldProvider(string value)
        {
            this.value = value;
        }

        public PropertyDescriptor Schema
        {
            get { return null; }
        }

        public void GetFieldValue(FieldCallback callback)
        {
            callback(this.value);
        }
    }

    public class FilterProvider : IFilterValues
    {
        public List<string> Names = new List<string>();

        public void SetConsumerParameters(ReadOnlyCollection<ConsumerParameter> parameters)
        {
            foreach (ConsumerParameter parameter in parameters)
                this.Names.Add(parameter.Name);
        }
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>SyroMex example</title>
</head>
<body>
    <form id="Form" runat="server">
        <asp:PlaceHolder ID="Zone" runat="server">
            <ae:SyroMexWebpart ID="EventManager" Title="Events" runat="server" />
        </asp:PlaceHolder>
        <asp:PlaceHolder ID="ToolPane" runat="server" />
    </form>
</body>
</html>
