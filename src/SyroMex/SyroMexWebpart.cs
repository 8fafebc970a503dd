/*
 * Lists events from a SharePoint calendar list through a web part whose settings live in
 * personalizable tool-pane properties, many of which a query-string parameter can override for one
 * request. CreateChildControls runs first and does most of the setup: it reads those settings and
 * parses the pipe-separated options. It also loads the item template, builds view tabs, search
 * controls and pager controls, reads list permissions and counts, and handles the template-save
 * and view-tab postbacks. RenderContents then turns the state left in private fields into markup,
 * scripts and CSS, so any field it reads must already be set by CreateChildControls. Filter and
 * field providers feed values in through the connection consumer methods, and the pager click
 * handlers share the page number through a hidden field.
 */
namespace SyroMex
{
    using Microsoft.SharePoint.WebPartPages;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Configuration;
    using System.Globalization;
    using System.IO;
    using System.Security.Principal;
    using System.Text;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Web.Util;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Utilities;
    using Microsoft.SharePoint.WebControls;
    /// <summary>
    /// Derives from the ASP.NET WebPart base, so personalization and tool-pane editing come from
    /// the System.Web attributes on each property below.
    /// </summary>
    public class SyroMexWebpart : System.Web.UI.WebControls.WebParts.WebPart
    {
        /// <summary>
        /// Shown in the trace output when tracing is on.
        /// </summary>
        public const string version = "1.0.19";
        /// <summary>
        /// Sizes the per-field search control arrays and sets how many consumer filter parameters
        /// are offered to providers. It also bounds the selector loop of the tab CSS in
        /// RenderContents.
        /// </summary>
        private const int FilterNumber = 20;
        /// <summary>
        /// Joined with an index in braces, it gives parameter names such as Filter Value {1}.
        /// </summary>
        private const string FilterNamePrefix = "Filter Value ";

        /// <summary>
        /// Empty means the current web. Otherwise CreateChildControls opens this web below the
        /// current site collection to find the list.
        /// </summary>
        [Personalizable()]
        [WebBrowsable(true)]
        [WebDisplayName("Site Name")]
        [WebDescription("Enter the name of the site")]
        public string SiteName
        {
            get { return _SiteName;  }
            set { _SiteName = value;  }
        }
        protected string _SiteName = "";

        /// <summary>
        /// Looked up by title with TryGetList. A missing list leaves the author flag false and the
        /// item counts at zero instead of throwing.
        /// </summary>
        [WebDisplayName("Calendar Name")]
        [WebBrowsable(true)]
        [WebDescription("Enter the name of the Sharepoint calendar")]
        [Personalizable()]
        public string ListName
        {
            get { return _ListName;  }
            set { _ListName = value;  }
        }
        protected string _ListName = "AEEvents";

        /// <summary>
        /// Semicolon-separated view names, which the view query parameter can replace. Two or more
        /// entries produce view tabs. An entry written as name|caption shows the caption on its tab
        /// and posts back the name.
        /// </summary>
        [WebDisplayName("Calendar View")]
        [WebDescription("Enter the calendar views to be chosen from")]
        [WebBrowsable(true)]
        [Personalizable()]
        public string ViewName
        {
            get { return _ViewName;  }
            set { _ViewName = value;  }
        }
        protected string _ViewName = "Upcoming Events;Past Events;My Events";

        /// <summary>
        /// Copied into groupBy in CreateChildControls, where the groupby query parameter can
        /// override it.
        /// </summary>
        [WebDescription("Enter the name of the List column to be used for grouping")]
        [WebDisplayName("Group By")]
        [WebBrowsable(true)]
        [Personalizable()]
        public string GroupBy
        {
            get { return _GroupBy;  }
            set { _GroupBy = value;  }
        }
        protected string _GroupBy = "";

        /// <summary>
        /// A positive value caps totalItemCount when the list holds more items. Zero leaves the
        /// list's own count.
        /// </summary>
        [Personalizable()]
        [WebBrowsable(true)]
        [WebDescription("Enter the total number of List items to be displayed. Enter'0' to display all items")]
        [WebDisplayName("Nbr. of List items")]
        public int NbrItems
        {
            get { return _NbrItems;  }
            set { _NbrItems = value;  }
        }
        protected int _NbrItems = 0;

        /// <summary>
        /// Values above zero turn the pager on. The pagesize query parameter overrides it and must
        /// parse as an integer.
        /// </summary>
        [WebDescription("Enter the number of items per page to enable paging.\nEnter '0' to disable paging")]
        [WebDisplayName("Items per page")]
        [WebBrowsable(true)]
        [Personalizable()]
        public int PageSize
        {
            get { return _PageSize;  }
            set { _PageSize = value;  }
        }
        protected int _PageSize = 0;

        /// <summary>
        /// This class only searches this property for [ms- markers, which pull in the Fabric
        /// stylesheet. The header that is actually written comes from the header option.
        /// </summary>
        [WebDisplayName("Header Text")]
        [Personalizable()]
        [WebBrowsable(true)]
        [WebDescription("optionally display a custom web part header")]
        public string Header
        {
            get { return _Header;  }
            set { _Header = value;  }
        }
        protected string _Header = "";

        /// <summary>
        /// Markup with column placeholders and bracket markers. A value ending in .txt instead
        /// names a file to load. When saved from the edit dialog, line breaks are stored as ´ so
        /// the value stays on one line.
        /// </summary>
        [WebDisplayName("Field Template")]
        [Personalizable()]
        [WebBrowsable(true)]
        [WebDescription("Enter the List columns (separated by semicolons) to be displayed")]
        public string Template
        {
            get { return _Template;  }
            set { _Template = value;  }
        }
        protected string _Template = "{Attachments}<h4>{Category}</h4><p style='font-size:16px;line-height:19px;font-weight:600'>{Title}</p><p style='font-weight:600;margin-bottom:4px'>[ical] {EventDate}</p>{Location}<br>[Capacity:Capacity: ]{Capacity}[button:Register]";

        [WebBrowsable(true)]
        [WebDisplayName("Item CSS Style")]
        [WebDescription("Enter the optional CSS styles for the list item")]
        [Personalizable()]
        public string ItemCSS
        {
            get { return _ItemCSS;  }
            set { _ItemCSS = value;  }
        }
        protected string _ItemCSS = "height:300px;text-align:left";

        [WebBrowsable(true)]
        [Personalizable()]
        [WebDescription("optionally display a custom web part footer")]
        [WebDisplayName("Footer Text")]
        public string Footer
        {
            get { return _Footer;  }
            set { _Footer = value;  }
        }
        protected string _Footer = "";

        /// <summary>
        /// Either a bare list of declarations, which is wrapped into a rule for this instance's
        /// class, or full CSS with braces, which is written as given. The wpcss query parameter
        /// overrides it.
        /// </summary>
        [WebBrowsable(true)]
        [WebDisplayName("Webpart CSS Style")]
        [WebDescription("Enter the optional CSS styles for the web part")]
        [Personalizable()]
        public string WebpartCSS
        {
            get { return _WebpartCSS;  }
            set { _WebpartCSS = value;  }
        }
        protected string _WebpartCSS = "";

        /// <summary>
        /// Parsed in CreateChildControls in one of three forms: ID=value, Column={param}, or a
        /// semicolon list of filter fields that become input controls.
        /// </summary>
        [Personalizable()]
        [WebDescription("Enter the List column name(s) for interactive searching")]
        [WebBrowsable(true)]
        [WebDisplayName("Search Box")]
        public string SearchFilter
        {
            get { return _SearchFilter;  }
            set { _SearchFilter = value;  }
        }
        protected string _SearchFilter = "";

        /// <summary>
        /// Semicolon-separated UI strings. In this class only entry 0 is read, as the filter button
        /// caption.
        /// </summary>
        [WebDisplayName("Localization")]
        [WebDescription("Enter the localized UI strings")]
        [Personalizable()]
        [WebBrowsable(true)]
        public string Localization
        {
            get { return _Localization;  }
            set { _Localization = value;  }
        }
        protected string _Localization = "Search;Unregister;FULLY BOOKED!;CANCELLED;DRAFT";

        [Personalizable()]
        [WebDisplayName("Open Links in popup window")]
        [WebDescription("Open underlying links in a popup window")]
        [WebBrowsable(true)]
        public bool LinkTarget
        {
            get { return _LinkTarget;  }
            set { _LinkTarget = value;  }
        }
        protected bool _LinkTarget = true;

        /// <summary>
        /// The add-new link also needs the user to hold permission to add list items. The query
        /// parameter addnew=no hides it for one request.
        /// </summary>
        [WebBrowsable(true)]
        [WebDisplayName("Show 'Add New Item' Button")]
        [Personalizable()]
        [WebDescription("display or hide the 'Add new List Item' link")]
        public bool AddNewItem
        {
            get { return _AddNewItem;  }
            set { _AddNewItem = value;  }
        }
        protected Boolean _AddNewItem = true;

        /// <summary>
        /// The Edit Template link appears when this flag is on or the Template property is empty,
        /// and only for users who may customize pages.
        /// </summary>
        [WebBrowsable(true)]
        [WebDisplayName("Show Template Edit Button")]
        [WebDescription("display or hide the Field Template Edit button for page authors")]
        [Personalizable()]
        public bool EditButton
        {
            get { return _EditButton;  }
            set { _EditButton = value;  }
        }
        protected Boolean _EditButton = true;

        /// <summary>
        /// Pipe-separated key=value pairs. An options query parameter replaces the whole string
        /// rather than merging into it.
        /// </summary>
        [WebBrowsable(true)]
        [Personalizable()]
        [WebDisplayName("Options")]
        [WebDescription("Enter additional web part options as needed")]
        public string Options
        {
            get { return _Options;  }
            set { _Options = value;  }
        }
        protected string _Options = "";

        [WebDisplayName("License Key")]
        [WebBrowsable(true)]
        [WebDescription("Enter your Product License Key")]
        [Personalizable()]
        public string LicenseKey {
            get { return _LicenseKey;  }
            set {
                _LicenseKey = value;
            }
        }
        protected string _LicenseKey = "";
        /// <summary>
        /// When the page is shown as a tile, a value of zero adds the evaluation notice at the end
        /// of RenderContents.
        /// </summary>
        private int Licensed = 0;
        public static string licenseInfo = ""; 
        /// <summary>
        /// Static, so it counts CreateChildControls calls of every instance in the application
        /// domain. wpInstance and ratingID are derived from it.
        /// </summary>
        private static int listItemsInstanceCounter = 0;
        /// <summary>
        /// Starts from aetrace=1. The trace option or a [trace] marker in a template file can
        /// change it later in CreateChildControls.
        /// </summary>
        private bool trace = false;
        /// <summary>
        /// Holds the bare field names left after CreateChildControls strips the width, default,
        /// caption and suffix markup from each search entry.
        /// </summary>
        private string[] sFilter;
        /// <summary>
        /// Like combo, dtc and comboIsLookup, indexed by search field position j. Only the slot
        /// matching that field's type gets a control.
        /// </summary>
        private System.Web.UI.WebControls.TextBox[] tbox = new TextBox[FilterNumber];
        private System.Web.UI.WebControls.DropDownList[] combo = new DropDownList[FilterNumber];
        /// <summary>
        /// Gets one empty ArrayList per search field, so its index stays aligned with j.
        /// </summary>
        private System.Collections.ArrayList comboValues = new System.Collections.ArrayList();
        private bool[] comboIsLookup = new bool[FilterNumber];
        /// <summary>
        /// Sized 30, unlike its FilterNumber siblings, but indexed by the same field position.
        /// </summary>
        private bool[] comboNoBlank = new bool[30];
        private Microsoft.SharePoint.WebControls.DateTimeControl[] dtc = new Microsoft.SharePoint.WebControls.DateTimeControl[FilterNumber];
        private System.Web.UI.WebControls.Button FilterButton;
        private bool isListAuthor = false;
        private bool usesID = false;
        /// <summary>
        /// Trace buffer of list items. It is written at the end of RenderContents only when tracing
        /// is on.
        /// </summary>
        private string dmp = "";
        private string newItemURL = "";
        private bool showAll = true;
        private string listID = "";
        private string listColumn = "";
        private string customDetailUrl = "";
        private bool isDisabled = false;
        private int nbrListItems;
        private bool paging = false;
        /// <summary>
        /// Zero-based page index. Only the pager click handlers load it from the hidden field.
        /// </summary>
        private int pageNbr = 0;
        /// <summary>
        /// Created only when paging is on. The pager handlers are wired only in that case, so they
        /// can use it.
        /// </summary>
        private System.Web.UI.WebControls.HiddenField tboxPageNbr;
        private bool pagerBottom = false;
        private int totalItemCount = 0;
        private bool fulltrace = false;
        private bool orFilter = false;
        private string cssStyle = "";
        private string emptyList = "No events found.";
        private int SPVersion = 0;
        /// <summary>
        /// prev, next and pager are created with the object but added to the control tree only when
        /// paging is on. RenderContents sets their text, enabled state and visibility.
        /// </summary>
        private System.Web.UI.WebControls.LinkButton prev = new System.Web.UI.WebControls.LinkButton();
        private System.Web.UI.WebControls.LinkButton next = new System.Web.UI.WebControls.LinkButton();
        private System.Web.UI.LiteralControl pager = new System.Web.UI.LiteralControl();
        private string pagerStyle = "font:bold 12pt Consolas;text-decoration:none";
        private string pagerTextStyle = "";
        private string titleAlias = "";
        private string moreText = "&hellip;";
        private string clickColumn = "";
        private string wpHeader = "";
        private string imagePath = "/_layouts/images/";
        private string groupBy = "";
        private string mySubsite = "";
        private string pictureStyle = "";
        private bool removeLinks = false;
        private bool showImageTop = true;
        private bool groupByHorizontal = false;
        private string ratingID = "AELIRatingControl";
        private string containerStyle = "";
        private string template = "";
        private int nbrFilterConnections = 0;
        private string[] filterConnectionValues = new string[9];
        private string[] filterConnectionColumn = new string[9];
        private bool skipFirstItem = false;
        private bool suppressIfEmpty = false;
        private int pageReload = 0;
        /// <summary>
        /// Counter modulo 1000, so the 1234th instance gets 234. It keeps script function names,
        /// tab CSS classes and log lines apart per instance.
        /// </summary>
        private int wpInstance = 0;
        private bool openLinkNewTab = false;
        private string addNewItemCaption = "Add new event";
        private bool showEmbeddedPictures = true;
        private string layoutsPath = "/_layouts/";
        private int popupWidth = 980;
        private int popupHeight = 690;
        private string popupTitle = "";
        private bool lookupLinks = true;
        private int SPBuild;
        private string listName = "";
        private string webPartID = "";
        private string pageCaption = "Page";
        private string pageCaptionOf = "of";
        private int pageSize = 0;
        private string ratingLabel = "Rating=";
        private string tabColumn = "";
        /// <summary>
        /// tabDivs and tabTits form parallel lists: a tab's title and its table rows share an
        /// index. RenderContents walks both with tabTits.Count.
        /// </summary>
        private System.Collections.ArrayList tabDivs = new System.Collections.ArrayList();
        private System.Collections.ArrayList tabTits = new System.Collections.ArrayList();
        private string tableHeader = "";
        private string tabColor = "transparent";
        private bool isTile = false;
        private bool isSPFx = false;
        private bool hasViewTabs = false;
        private bool linkTarget = true;
        private string viewTabs = "";
        private string tabCss = "font-size:14px;cursor:pointer;padding:5px 15px;color:#444;min-width:100px;border-right:4px solid white;text-align:center;";
        /// <summary>
        /// View names from ViewName after the caption part after | has been cut off; these are the
        /// names posted back by the tabs.
        /// </summary>
        private string[] Vnames;
        private bool viewChanged = false;
        private string selViewName = "";
        /// <summary>
        /// View state key for the selected view. CreateChildControls appends the control ID when
        /// views are configured.
        /// </summary>
        private string tabViewState = "AELItab";
        private string activeTab = "background:#0078d7 !important;color:white !important";
        private string searchFilter = "";
        private string backdropColor = "teal";
        private bool addNewItem = false;
        private string aeAttendees = "AEAttendees";
        private bool addGuests;
        /// <summary>
        /// Split from Localization or the localization query parameter. It must be set before the
        /// filter button is built.
        /// </summary>
        private string[] localeString;
        /// <summary>
        /// Written below the body only when it holds text.
        /// </summary>
        private string lic = "";
        /// <summary>
        /// Collects error messages and client scripts during the request. RenderContents writes it
        /// either after the top child controls or before the bottom ones.
        /// </summary>
        private string lit = "";
        private string logPath = "";
        /// <summary>
        /// When set, RenderContents adds a window.onload handler. It either posts back __ICAL with
        /// iRegEventArg or reloads the page, depending on doIcalPostback.
        /// </summary>
        private bool iRegPostback = false;
        private int iRegEventArg = 0;
        private string organizer = "";
        private string viewName = "";
        private string guestCaption = "";
        private string mailTemplate = "";
        private bool logging = false;
        private string descriptionField = "Description";
        private bool isRegistered = false;
        private string myConnField = "";
        private bool doIcalPostback = false;
        private bool icalRichtext = false;
        private int vAlarm = 0;
        /// <summary>
        /// Persisted with the part but not offered in the tool pane.
        /// </summary>
        [Personalizable()]
        [WebDisplayName("Install Date")]
        [WebBrowsable(false)]
        public DateTime InstallDate
        {
            get { return _InstallDate;  }
            set { _InstallDate = value;  }
        }
        protected DateTime _InstallDate;

        /// <summary>
        /// Every filter provider connected through SetConsumerFilterConnection, in connection
        /// order.
        /// </summary>
        private List<IFilterValues> filterProviders = new List<IFilterValues>();
        private IWebPartField myProvider = null;


        /// <summary>
        /// Replaces the default editor parts with a single MyEditor. Its ID is derived from this
        /// part's ID, so it stays unique when several parts share a page.
        /// </summary>
        public override EditorPartCollection CreateEditorParts()
        {
            ArrayList editors = new ArrayList();
            MyEditor editorPart = new MyEditor();
            editorPart.ID = this.ID + "_editorPart";
            editors.Add(editorPart);
            return new EditorPartCollection(editors);
        }

        /// <summary>
        /// Callback handed to the field provider. A null value leaves myConnField unchanged, and a
        /// non-string value fails the cast with an InvalidCastException.
        /// </summary>
        private void ReceiveField(object objField)
        {
            if (objField != null) {
                this.myConnField = (string)objField;
                this.dmp = this.dmp + "<li>Value received=" + HttpUtility.HtmlEncode(this.myConnField);
            }
        }
        /// <summary>
        /// Keeps the provider and asks it for its value, passing ReceiveField as the callback that
        /// receives it.
        /// </summary>
        [ConnectionConsumer("Field")]
        public void SetConnectionInterface(IWebPartField provider)
        {
            this.myProvider = provider;
            provider.GetFieldValue(new FieldCallback(this.ReceiveField));
        }

        /// <summary>
        /// Accepts several providers at once. Each one is added to filterProviders and offered
        /// FilterNumber parameters, Filter Value {1} through Filter Value {20`}`, each allowing a
        /// single, multiple or all value.
        /// </summary>
        [ConnectionConsumer("Filter Values", "AEEMFilterValuesProvider", AllowsMultipleConnections = true)]
        public void SetConsumerFilterConnection(IFilterValues filterProvider)
        {
            this.dmp += "<li>Set Consumer Filter Connection, Set Consumer Parameters (IFilterValues)";
            this.filterProviders.Add(filterProvider);
            if (filterProvider != null)
            {
                List<ConsumerParameter> parameters = new List<ConsumerParameter>();
                for (int i=1;i<=FilterNumber;i++)
                {
                    parameters.Add(new ConsumerParameter(FilterNamePrefix+"{"+i+"}", ConsumerParameterCapabilities.SupportsMultipleValues 
                                                                               | ConsumerParameterCapabilities.SupportsSingleValue
                                                                               | ConsumerParameterCapabilities.SupportsAllValue));
                }

                            filterProvider.SetConsumerParameters(new ReadOnlyCollection<ConsumerParameter>(parameters));
            }
        }

		/// <summary>
		/// Appends a line of time, wpInstance and message to aelog.txt under logPath, only when the
		/// log option is 1. It runs with elevated privileges, so the write uses the application
		/// pool identity instead of the user's. logPath must already be set, which
		/// CreateChildControls does before its first call here.
		/// </summary>
		private void LogEvent(string message)
		{
			if (this.logging) {
				SPSecurity.RunWithElevatedPrivileges(delegate {
					var file = new StreamWriter(this.logPath + "\\aelog.txt", true);
					file.WriteLine(DateTime.Now.ToLongTimeString() + "|" + this.wpInstance + ":" + message);
					file.Close();
				});
			}
		}

        /// <summary>
        /// Only records a trace entry when tracing is on.
        /// </summary>
        protected void FilterButton_Click(object sender, EventArgs e)
        {
            if (this.trace) {
                this.dmp += "<li>FilterButtonClicked";
            }
        }

        /// <summary>
        /// Reads the page number from the hidden field, which carries it across postbacks, then
        /// moves back one page but never below zero. int.Parse throws if the field holds
        /// non-numeric text.
        /// </summary>
        private void PagerPrev_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(this.tboxPageNbr.Value)) {
                this.pageNbr = int.Parse(this.tboxPageNbr.Value);
            }
            if (this.pageNbr > 0) {
                this.pageNbr--;
                this.tboxPageNbr.Value = this.pageNbr.ToString();
            }
        }

        /// <summary>
        /// Reads the page number the same way as PagerPrev_Click but has no upper bound.
        /// RenderContents disables the next button on the last page instead.
        /// </summary>
        private void PagerNext_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(this.tboxPageNbr.Value)) {
                this.pageNbr = int.Parse(this.tboxPageNbr.Value);
            }
            this.pageNbr++;
            this.tboxPageNbr.Value = this.pageNbr.ToString();
        }

        /// <summary>
        /// Builds the controls and computes the settings that RenderContents reads. The order of
        /// steps matters: options are parsed before anything that depends on trace, logging or
        /// layoutsPath. localeString exists before the filter button is built. Pager and filter
        /// controls join the tree during this call, so their postback events can be raised.
        /// </summary>
        protected override void CreateChildControls()
        {
            // Either AEdisabled=1 in the query string or a title ending in /disabled skips the
            // whole part, here and again in RenderContents.
            this.isDisabled = this.Page.Request.QueryString["AEdisabled"]=="1" || this.Title.EndsWith("/disabled");
            if (this.isDisabled) {
                return;
            }
            this.dmp += "<li><b>CreateChildControls</b>";
            base.CreateChildControls();
            this.trace = this.Page.Request.QueryString["aetrace"]=="1";
            // Major version 15 or later switches image and layouts paths to the 15 folders. The
            // version also gates the Fabric stylesheet and the dialog scripts.
            this.SPVersion = SPFarm.Local.BuildVersion.Major;
            this.SPBuild = SPFarm.Local.BuildVersion.Build;

            if (this.SPVersion >= 15)
            {
                this.imagePath = "/_layouts/15/images/";
                this.layoutsPath = "/_layouts/15/";
            }

            string myCSS = "";

            this.groupBy = _GroupBy;
            if (HttpContext.Current.Request.QueryString["groupby"] != null)
                this.groupBy = HttpContext.Current.Request.QueryString["groupby"];
            // Absolute URL with an {id} placeholder. The detailurl option can replace it, and its
            // shortcut value EventDetailView gives the same page as a server-relative path.
            this.customDetailUrl = SPContext.Current.Web.Url + this.layoutsPath +  "SyroMex/EventDetailView.aspx?id={id}";

            this.addNewItem = _AddNewItem;
            if (this.Page.Request.QueryString["addnew"]=="no")
                this.addNewItem = false;


            string sLocale = _Localization;
            if (HttpContext.Current.Request.QueryString["localization"] != null)
                sLocale = HttpContext.Current.Request.QueryString["localization"];

            // splitting options
            string options = _Options;
            if (!string.IsNullOrEmpty(this.Page.Request.QueryString["options"])) 
                options = this.Page.Request.QueryString["options"];
            // Each entry is split at its first equals sign, and keys are matched
            // case-insensitively. An entry with no equals sign, or one starting with it, keeps all
            // its text as the key with an empty value. Unknown keys do nothing but are still
            // listed in the trace buffer. For example, empty=Nothing here|pagerbottom=1 sets
            // emptyList and moves the pager below the list.
            string[] spart = options.Split('|');
            foreach (string opt in spart) {
                string value = "";
                string key = opt;
                int iop = key.IndexOf("=");
                if (iop > 0) {
                    value = key.Substring(iop+1);
                    key = key.Substring(0,iop);
                }
                switch (key.ToLower()) {
                    case "detailurl":
                        this.customDetailUrl = value;
                        if (this.customDetailUrl == "EventDetailView")
                            this.customDetailUrl = this.layoutsPath + "SyroMex/EventDetailView.aspx?id={id}";
                        break;
                    case "empty":
                        this.emptyList = value;
                        break;
                    case "pagerstyle":
                        // The given style follows text-decoration:none, so it can override that
                        // declaration.
                        this.pagerStyle = "text-decoration:none;"+value;
                        break;
                    case "pagertextstyle":
                        this.pagerTextStyle = value;
                        break;
                    case "pagerbottom":
                        this.pagerBottom= value=="1";
                        break;
                    case "orfilter":
                        this.orFilter = (value=="1");
                        break;
                    case "titlealias":
                        this.titleAlias = value;
                        break;
                    case "moretext":
                        this.moreText = value;
                        break;
                    case "clickcolumn":
                        this.clickColumn = value;
                        break;
                    case "wpclass":
                        myCSS = value;
                        break;
                    case "header":
                        // the Options property's header is markup; one from the query string is text
                        this.wpHeader = options == _Options ? value : HttpUtility.HtmlEncode(value);
                        break;
                    case "removelinks":
                        this.removeLinks = value=="1";
                        break;
                    case "mysubsite":
                        this.mySubsite = value;
                        break;
                    case "picturestyle":
                        this.pictureStyle = value;
                        break;
                    case "picturetop":
                        this.showImageTop = value=="1";
                        break;
                    case "groupdirection":
                        this.groupByHorizontal = value=="2";
                        break;
                    case "css":
                        this.cssStyle = value;
                        break;
                    case "container":
                        this.containerStyle = value;
                        break;
                    case "addnew":
                        this.addNewItemCaption=value;
                        break;
                    case "embeddedpictures":
                        this.showEmbeddedPictures=value=="1";
                        break;
                    case "popupwidth":
                        // popupwidth, popupheight, refresh and reminder go through int.Parse, so a
                        // non-numeric value throws and stops CreateChildControls here.
                        this.popupWidth = int.Parse(value);
                        break;
                    case "popupheight":
                        this.popupHeight = int.Parse(value);
                        break;
                    case "popuptitle":
                        this.popupTitle = value;
                        break;
                    case "lookuplinks":
                        this.lookupLinks = value=="1";
                        break;
                    case "skipfirstitem":
                        this.skipFirstItem = value=="1";
                        break;
                    case "suppressifempty":
                        this.suppressIfEmpty = value=="1";
                        break;
                    case "refresh":
                        // Given in seconds. RenderContents turns a positive value into a page
                        // reload timer.
                        this.pageReload = int.Parse(value);
                        break;
                    case "target":
                        this.openLinkNewTab = value=="1";
                        break;
                    case "pageof":
                        // A comma splits the value into the two words around the page numbers, so
                        // Seite,von renders as Seite 2 von 5. With no comma, or a comma at
                        // position 0, the whole value becomes the first word.
                        this.pageCaption =value;
                        int comma = this.pageCaption.IndexOf(",");
                        if (comma>0) {
                            this.pageCaptionOf = this.pageCaption.Substring(comma+1);
                            this.pageCaption = this.pageCaption.Substring(0,comma);
                        }
                        break;
                    case "ratinglabel":
                        this.ratingLabel = value;
                        break;
                    case "tabs":
                        this.tabColumn = value;
                        break;
                    case "tabcolor":
                        this.tabColor = value;
                        break;
                    case "tableheader":
                        this.tableHeader = value;
                        break;
                    case "backdrop":
                        this.backdropColor = value;
                        break;
                    case "guests":
                        this.addGuests = value == "1";
                        break;
                    case "aeattendees":
                        this.aeAttendees = value;
                        break;
                    case "organizer":
                        this.organizer = value;
                        break;
                    case "guestslabel":
                        this.guestCaption = value;
                        break;
                    case "mailtemplate":
                        this.mailTemplate = value;
                        break;
                    case "description":
                        this.descriptionField = value;
                        break;
                    case "icalrichtext":
                        this.icalRichtext = value=="1";
                        break;
                    case "reminder":
                        this.vAlarm = int.Parse(value);
                        break;
                    case "log":
                        this.logging = value == "1";
                        break;
                    case "trace":
                        // A value of 1 turns tracing on and 2 turns on both full tracing and
                        // tracing. Any other value turns tracing off, even after aetrace=1.
                        this.trace = value=="1";
                        this.fulltrace = value=="2";
                        if (fulltrace)
                            this.trace = true;
                        break;
                }
                // Runs for every entry, recognized or not.
                this.dmp += "<li>Option "+HttpUtility.HtmlEncode(key)+"="+HttpUtility.HtmlEncode(value);
            }

            if (this.trace)  {
                this.dmp = this.dmp + "<li>Version=" + version + "<li>SP Version="+this.SPVersion+"|Build="+this.SPBuild;
            }
            listItemsInstanceCounter++;
            this.wpInstance = listItemsInstanceCounter % 1000;
            // Serves as this instance's CSS class and as the required prefix of template-save
            // postback arguments.
            this.webPartID = "AELI"+this.ID;
            // Gets a suffix from the counter modulo 100, e.g. 0 to 99.
            this.ratingID = this.ratingID+(listItemsInstanceCounter%100);

            // Maps the _layouts folder and replaces \14 with \16, so a path in the 14 hive points
            // at the matching 16 hive folder.
            this.logPath = HttpContext.Current.Server.MapPath("~\\_layouts").Replace("\\14","\\16");
            if (this.trace)
                LogEvent("EM entry:"+this.Page.IsPostBack);

            // The mere presence of wp, even empty, selects tile mode. In tile mode the evaluation
            // notice appears while Licensed is zero.
            if (HttpContext.Current.Request.QueryString["wp"] != null)
                this.isTile = true;
            // A non-empty ifr parameter marks hosting inside an iframe. It hides the edit link and
            // adds the iframe sizing script in RenderContents.
            this.isSPFx = !string.IsNullOrEmpty(this.Page.Request.QueryString["ifr"]);

            if (this.trace)
				this.dmp = this.dmp + "<li>Postback="+this.Page.IsPostBack;

            System.Globalization.CultureInfo culture = CultureInfo.CurrentUICulture;
            if (trace) 
                this.dmp = this.dmp + "<li>Current Locale="+culture.LCID+"|"+CultureInfo.CurrentUICulture.Name ;
            this.localeString = sLocale.Split(';');

            // The wpclass option replaces the whole default class list. That list includes
            // webPartID, which the brace-less form of WebpartCSS targets.
            if (!string.IsNullOrEmpty(myCSS))
                this.CssClass = myCSS;
            else
                this.CssClass = "AEEM AEWebpart "+this.webPartID;

            // Checks the Header and Template properties as stored, not a template loaded from a
            // file or from the query string.
            bool hasOffice = _Header.Contains("[ms-") || _Template.Contains("[ms-");
            if (hasOffice && SPVersion>14)
                CssRegistration.Register("https://static2.sharepointonline.com/files/fabric/office-ui-fabric-core/11.0.0/css/fabric.min.css");

            // template support

            this.template = _Template;

            if (HttpContext.Current.Request.QueryString["template"] != null)
               this.template = HttpContext.Current.Request.QueryString["template"];

            // A value ending in .txt names a file. One starting with http is read from SharePoint
            // as UTF-8. Any other is read from the Features\SyroMex folder beside the mapped
            // _layouts folder.
            if (this.template.EndsWith(".txt")) {
                if (this.template.StartsWith("http")) {
                    try {
                        // The site and web are opened from the template URL itself and disposed by
                        // the using blocks. If the file is missing or empty, template keeps the
                        // URL text.
                        using (SPSite site = new SPSite(this.template)) {
                            using (SPWeb web = site.OpenWeb()) {
                                SPFile file = web.GetFile(this.template);
                                if (file.Exists)  {
                                    byte[] content = file.OpenBinary();
                                    if (content.Length > 0)
                                    {
                                        this.template = System.Text.Encoding.UTF8.GetString(content, 0, content.Length);
                                        if (this.trace)
                                            this.dmp += "<br>TEMPLATE="+this.template;
                                    }
                                }
                            }
                        }
                    } catch (Exception exc) {
                        // The path and the exception message are HTML-encoded before they join
                        // lit.
                        lit += "<br>"+HttpUtility.HtmlEncode(this.template)+" File Error:<br>" + HttpUtility.HtmlEncode(exc.Message);
                    }
                } else {
                    string layoutsPath = HttpContext.Current.Server.MapPath("~\\_layouts");
                    // The mapped _layouts path is cut at its last backslash, so C:\x\LAYOUTS with
                    // name.txt gives C:\x\Features\SyroMex\name.txt.
                    int i = layoutsPath.LastIndexOf("\\");
                    string templateLocation = layoutsPath.Substring(0,i) + "\\Features\\SyroMex\\" + this.template;

                    if (this.trace)
                        this.dmp =  this.dmp+ "<li>TemplatePath="+HttpUtility.HtmlEncode(templateLocation);
                    // A name containing a .. path segment is handled as if the file did not exist.
                    if (System.IO.File.Exists(templateLocation) && Array.IndexOf(this.template.Split('/', '\\'), "..") < 0)
                    {
                        this.template = "";
                        try
                        {
                            StreamReader sr = new StreamReader(templateLocation);
                            while (sr.Peek() >= 0) {
                                // ReadLine drops line breaks, so the lines are joined with no
                                // separator between them.
                                this.template += sr.ReadLine();
                            }
                            sr.Close();
                            // A [trace] marker inside the file turns tracing on for the rest of
                            // the request.
                            if (this.template.Contains("[trace]"))
                                trace = true;
                        }
                        catch (Exception exc)
                        {
                            lit += "<br>"+HttpUtility.HtmlEncode(templateLocation)+" Error:"+HttpUtility.HtmlEncode(exc.Message);
                        }
                    }
                    else
                    {
                        this.lit = this.lit + "<br>Template File not found: " + HttpUtility.HtmlEncode(templateLocation);
                        this.template = "";
                    }
                }
            }
            // ´ stands for a stored line break, as written by the template-save postback below.
            // Removing it gives the markup used for rendering.
            this.template = this.template.Replace("´","");

            // get view name
            this.viewName = _ViewName;
            if (HttpContext.Current.Request.QueryString["view"] != null)
               this.viewName = HttpContext.Current.Request.QueryString["view"];

            // view tabs
            if (!string.IsNullOrEmpty(this.viewName))
            {
                this.Vnames = this.viewName.Split(';');
                // Tabs appear only with two or more views. tabViewState gets the control ID
                // appended whenever any view name is set.
                this.hasViewTabs = this.Vnames.Length>1;
                this.tabViewState += this.ID;
                if (this.hasViewTabs) {
                    for (int s=0;s<=this.Vnames.Length-1;s++)
                    {
                        string vname = this.Vnames[s];
                        if (this.trace)
                            this.dmp +="<li>ViewTab="+HttpUtility.HtmlEncode(vname);
                        // For an entry written as name|caption, Vnames keeps the posted name and
                        // vname keeps the caption shown on the tab.
                        int vi = this.Vnames[s].IndexOf('|');
                        if (vi >0) {
                            this.Vnames[s] = vname.Substring(0,vi);
                            vname = vname.Substring(vi+1);
                        }
                        // A click posts back with this control's ID as the target and AELITab_
                        // plus the view name as the argument, which the postback branch at the end
                        // of this method picks up. Returning false stops the link from doing
                        // anything further.
                        string post = " ONCLICK=\"javascript:__doPostBack('"+this.ID+"', 'AELITab_"+HttpUtility.HtmlAttributeEncode(SPHttpUtility.EcmaScriptStringLiteralEncode(this.Vnames[s]))+"');javascript:return false;\"";
                        // The cell ID drops spaces and dots and turns colons into underscores.
                        // Upcoming Events therefore becomes AELItab, the ID, an underscore and
                        // UpcomingEvents. RenderContents builds the same ID from the selected view
                        // to highlight it.
                        this.viewTabs = this.viewTabs + "<td id='AELItab"+this.ID+"_"+HttpUtility.HtmlAttributeEncode(Vnames[s].Replace(" ","").Replace(".","").Replace(":","_"))+"' title='select View..' class=AELITab style='"+this.tabCss+"'"+post+">"+HttpUtility.HtmlEncode(vname)+"</td>";
                    }
                }
            }

            // optional searchbox
            this.searchFilter = _SearchFilter;
            if (HttpContext.Current.Request.QueryString["searchbox"] != null)
               this.searchFilter = HttpContext.Current.Request.QueryString["searchbox"];
            if (!string.IsNullOrEmpty(this.searchFilter)) {
                // The ID= form filters by item ID. The value {id} takes the ID query parameter,
                // falling back to AEID.
                if (this.searchFilter.StartsWith("ID=")) {
                    this.listID = this.searchFilter.Substring(3);
                    if (this.listID.ToLower() == "{id}") {
                        this.listID = HttpContext.Current.Request.QueryString["ID"];
                        if (string.IsNullOrEmpty(this.listID))
                            this.listID = HttpContext.Current.Request.QueryString["AEID"];
                    }
                    usesID = true;
                } else if (this.searchFilter.Contains("={") && !this.searchFilter.Contains("$")) {
                    int po = this.searchFilter.IndexOf("={");
                    this.listColumn = this.searchFilter.Substring(0,po);
                    this.listID = this.searchFilter.Substring(po+1);

                    if (this.listID.StartsWith("{url")) {
                        string page = HttpContext.Current.Request.Url.AbsoluteUri;
                        if (this.trace)
                            this.dmp = this.dmp+"<li>Page URL="+page;
                        int h = page.IndexOf("://");
                        if (h>0) {
                            page = page.Substring(h+3);
                        }
                        string[] segments = page.Split('/');
                        for (int n=0;n<segments.Length;n++) {
                            this.listID = this.listID.Replace("{url"+n+"}", segments[n]);
                        }
                    } else {
                        // Strips the leading brace and every closing brace, so {cat} reads the cat
                        // parameter. A missing parameter leaves listID null.
                        string urlItem = this.listID.Substring(1).Replace("}","");
                        this.listID = HttpContext.Current.Request.QueryString[urlItem];
                    }
                    if (this.trace)
                        this.dmp = this.dmp+"<li>listID="+HttpUtility.HtmlEncode(this.listID);
                    usesID = true;
                } else {

                    // A leading # or any ;# marks a date field. Either switches from a paragraph
                    // to a table with cells for each label and control.
                    bool isPipe = this.searchFilter.StartsWith("#") || this.searchFilter.Contains(";#");
                    string title = "";
                    // A /title= suffix becomes a caption floated left in the search bar,
                    // HTML-encoded.
                    if (this.searchFilter.Contains("/title=")) {
                        int po = this.searchFilter.IndexOf("/title=");
                        title = this.searchFilter.Substring(po+7);
                        this.searchFilter = this.searchFilter.Substring(0,po);
                    }
                    // The AELI_FilterStyle application setting replaces the default padding and
                    // margins of the search bar.
                    string custFilt = System.Configuration.ConfigurationSettings.AppSettings["AELI_FilterStyle"];
                    if (string.IsNullOrEmpty(custFilt))
                        custFilt = "padding:3px;margin-top:5px;margin-bottom:4px";
                    if (!string.IsNullOrEmpty(title)) {
                       custFilt += ";text-align:right";
                       title = "<span class=AELItitle style='float:left;font-size:17px'>"+HttpUtility.HtmlEncode(title)+"</span>";
                    }
                    if (isPipe)
                        this.Controls.Add(new LiteralControl("<table class=AELIsearch border=0 style='"+custFilt+"'><tr>"));
                    else
                        this.Controls.Add(new LiteralControl("<p class=AELIsearch style='"+custFilt+"'>"+title));

                    bool hasFilter = false;
                    // When the AELI_ResetButton setting is present, text boxes get fixed IDs and a
                    // reset button with that caption loads reset.js.
                    string custButton = System.Configuration.ConfigurationSettings.AppSettings["AELI_ResetButton"];
                    string align = "right";
                    // A leading < only removes the spacing placed before the filter button.
                    if (this.searchFilter.StartsWith("<")) {
                        align = "left";
                        this.searchFilter = this.searchFilter.Substring(1);
                    }
                    // The two suffixes are removed in this order, so together they must be written
                    // X/OR/suppress. Written as X/suppress/OR, only /OR is recognized. Replace
                    // removes every occurrence, not only the trailing one.
                    if (this.searchFilter.EndsWith("/suppress")) {
                        this.showAll = false;
                        this.searchFilter = this.searchFilter.Replace("/suppress","");
                    }
                    if (this.searchFilter.EndsWith("/OR")) {
                        this.orFilter = true;
                        this.searchFilter = this.searchFilter.Replace("/OR","");
                    }
                    this.sFilter = this.searchFilter.Split(';');
                    // Each entry is parsed in this order: the /noblank suffix, then :width at the
                    // first colon, then =default at the first equals sign (not for $ fields), then
                    // name|caption. For example, @Category|Kind=Talk:150/noblank gives a drop-down
                    // for Category, labelled Kind, 150 wide, defaulting to Talk, with noblank set.
                    for (int j=0;j<sFilter.Length;j++) {
                        if (isPipe)
                            this.Controls.Add(new LiteralControl("<td class=AELIFilterLabel style='width:10px;white-space:nowrap'>"));
                        Label lab = new Label();				
                        // Every field after the first gets two non-breaking spaces before its
                        // label.
                        if (j>0)
                            lab.Text = "&nbsp;&nbsp;";
                        string s = sFilter[j];
                        comboNoBlank[j] = false;
                        if (s.EndsWith("/noblank")) {
                            comboNoBlank[j] = true;
                            s = s.Replace("/noblank","");
                        }
                        string fwidth = "";
                        if (s.Contains(":")) {
                            int k = s.IndexOf(":");
                            fwidth = s.Substring(k+1);
                            s = s.Substring(0,k);
                        }
                        string dEmbed = "";
                        if (s.Contains("=") && !s.StartsWith("$")){
                            int k = s.IndexOf("=");
                            dEmbed = s.Substring(k+1);
                            s = s.Substring(0,k);
                        }

                        if (this.trace)
                            this.dmp += "<li>"+HttpUtility.HtmlEncode(s)+"|"+HttpUtility.HtmlEncode(dEmbed);
                        string title2 = s;
                        if (title2.Contains("|")) {
                            int p = title2.IndexOf("|");
                            s = title2.Substring(0,p);
                            title2 = title2.Substring(p+1);
                        }
                        // Stores the bare name, still carrying its @, # or $ prefix, for later use
                        // by index.
                        this.sFilter[j]=s;
                        // Without a |, the caption is the field name itself. That is why a %
                        // suffix and an @ or # prefix are dropped and firstname or lastname get
                        // spaced forms.
                        if (title2.EndsWith("%")) 
                            title2 = title2.Replace("%","");
                        if (title2.ToLower() == "firstname") 
                            title2 = "First Name";
                        if (title2.ToLower() == "lastname") 
                            title2 = "Last Name";
                        if (title2.StartsWith("@") || title2.StartsWith("#"))
                            title2 = title2.Substring(1);
                        lab.Text = lab.Text + HttpUtility.HtmlEncode(title2) + ":&nbsp;";
                        // A $ field gets neither a label nor a control.
                        if (!s.StartsWith("$"))
                            this.Controls.Add(lab);
                        if (isPipe)
                            this.Controls.Add(new LiteralControl("</td><td>"));
                        this.comboValues.Add(new ArrayList());
                        // A field starting with @ becomes a drop-down list.
                        if (s.StartsWith("@")) {
					        hasFilter = true;
					        this.combo[j] = new DropDownList();
					        this.combo[j].ID = "AELIcombo" + j;
                            // With a single field, a change posts back at once. With several, the
                            // filter button submits them together.
                            this.combo[j].AutoPostBack = this.sFilter.Length==1;
                            if (fwidth != "")
                                this.combo[j].Width = int.Parse(fwidth);
					        this.combo[j].EnableViewState = true;
                            s = s.Substring(1);
                            // A query parameter named after the field wins over the embedded
                            // default and also forces AutoPostBack.
                            if (HttpContext.Current.Request.QueryString[s] != null) {
                                this.combo[j].SelectedValue = HttpContext.Current.Request.QueryString[s];
                                this.combo[j].AutoPostBack = true;
                            } else if (!string.IsNullOrEmpty(dEmbed)) {
                                this.combo[j].SelectedValue = dEmbed;
                            }
					        this.Controls.Add(this.combo[j]);
                            this.comboIsLookup[j] = false;
                        } else if (s.StartsWith("$")) {
                            // A [ in a $ field switches to OR filtering, and any $ field clears
                            // usesID.
                            if (s.Contains("[")) {
                                this.orFilter = true;
                            }
                            this.usesID = false;
                        } else if (s.StartsWith("#")) {
                            hasFilter = true;
                            this.dtc[j] = new Microsoft.SharePoint.WebControls.DateTimeControl();
					        this.dtc[j].ID = "AELI" + this.ID + "dtc" + j;
					        this.dtc[j].LocaleId = SPContext.Current.Web.Locale.LCID;
					        this.dtc[j].DateOnly = true;
					        this.dtc[j].EnableViewState = false;
					        this.Controls.Add(this.dtc[j]);
                        } else {
					        hasFilter = true;
					        this.tbox[j] = new TextBox();
                            // Fixed IDs are given only when the reset button setting exists.
                            if (!string.IsNullOrEmpty(custButton))
						        this.tbox[j].ID = "AELItbox" + j;
                            this.tbox[j].AutoPostBack = this.sFilter.Length==1;
					        this.tbox[j].CssClass = "ms-input";
					        this.tbox[j].Columns = 16;
                            if (fwidth != "")
                                this.tbox[j].Width = int.Parse(fwidth);
                            if (HttpContext.Current.Request.QueryString[s] != null) {
                                this.tbox[j].Text = HttpContext.Current.Request.QueryString[s];
                            } else if (!string.IsNullOrEmpty(dEmbed)) {
                                this.tbox[j].Text = dEmbed;
                            }
					        this.Controls.Add(this.tbox[j]);
                        }
                        if (isPipe)
                            this.Controls.Add(new LiteralControl("</td>"));
                    }
                    // The button appears only with two or more fields, at least one of which got a
                    // control. Its caption is the first Localization entry.
                    if (sFilter.Length > 1) {
                        if (hasFilter) {
                            string button = this.localeString[0];
                            if (isPipe)
                                this.Controls.Add(new LiteralControl("<td>"));
                            if (align=="right")
                                this.Controls.Add(new LiteralControl("&nbsp;&nbsp;"));
                            this.FilterButton = new Button();
                            this.FilterButton.ID = "FilterButton";
                            this.FilterButton.Text = " "+button+" ";
                            this.FilterButton.CssClass = "UserButton AELIbutton";
                            this.FilterButton.Click += new EventHandler(this.FilterButton_Click);
                            this.Controls.Add(this.FilterButton);
                            
                            // Outside edit mode the form's default button becomes the filter
                            // button, so pressing Enter in a text box submits the filter.
                            bool isEditMode = SPContext.Current.FormContext.FormMode == SPControlMode.Edit;
                            if (!isEditMode)
                            {
                                this.Page.Form.DefaultButton = this.FilterButton.UniqueID;
                            }
                            if (!string.IsNullOrEmpty(custButton)) {
                                this.Controls.Add(new LiteralControl("&nbsp;<input class=\"UserButton\" type=\"button\" onclick='resetAESDfilter()' value='"+custButton+"' />"));
                                string scriptUrl = this.imagePath + "SyroMex/reset.js";
                                // Registers a script tag for reset.js under the script URL as its
                                // key.
                                if (!this.Page.ClientScript.IsClientScriptBlockRegistered(scriptUrl))
                                {
                                    string script = string.Format("<script language='javascript' src='{0}'></script>", scriptUrl);
                                    this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), scriptUrl, script);
                                }
                            }
                        }
                    }
                    if (isPipe)
                        this.Controls.Add(new LiteralControl("</tr></table>"));
                    else
                        this.Controls.Add(new LiteralControl("</p>"));
                }
                if (this.trace)
                    this.dmp = this.dmp+"<li>UsesID="+this.usesID;
            }

            // calendar list: may the user add items, its new form, its number of items
            this.listName = _ListName;
            SPWeb listWeb = SPContext.Current.Web;
            // OpenWeb resolves SiteName relative to the current site collection.
            if (!string.IsNullOrEmpty(_SiteName))
                listWeb = SPContext.Current.Site.OpenWeb(_SiteName);
            SPList list = listWeb.Lists.TryGetList(this.listName);
            if (list != null) {
                // These values feed the add-new link, its form URL and the pager's page count.
                this.isListAuthor = list.DoesUserHavePermissions(SPBasePermissions.AddListItems);
                this.newItemURL = list.DefaultNewFormUrl;
                this.nbrListItems = list.ItemCount;
                this.totalItemCount = this.nbrListItems;
                // With 57 list items and NbrItems set to 20, totalItemCount becomes 20, and the
                // pager counts pages from that.
                if (_NbrItems > 0 && this.totalItemCount > _NbrItems)
                    this.totalItemCount = _NbrItems;
            }

            // optional paging
            this.pageSize = _PageSize;
            if (HttpContext.Current.Request.QueryString["pagesize"] != null)
                this.pageSize = int.Parse(HttpContext.Current.Request.QueryString["pagesize"]);
            this.paging = this.pageSize>0;

            // Added in this order so the page text sits between the arrows. pager.Text is a
            // placeholder that RenderContents replaces.
            if (this.paging) {
                this.Controls.Add(new LiteralControl("<p class=AELIpagercontainer>"));

                this.prev.ID = "AELIprev";
                this.prev.Text = "<";
                this.prev.Click += new EventHandler(this.PagerPrev_Click);
                this.prev.CausesValidation = false;
                this.prev.CssClass = "AELIpager";
                this.prev.Attributes.Add("style",this.pagerStyle);
                this.Controls.Add(this.prev);

                this.pager.Text = "pager";
                this.Controls.Add(this.pager);

                this.next.ID = "AELInext";
                this.next.Text = ">";
                this.next.Click += new EventHandler(this.PagerNext_Click);
                this.next.CausesValidation = false;
                this.next.CssClass = "AELIpager";
                this.next.Attributes.Add("style",this.pagerStyle);
                this.Controls.Add(this.next);

                this.Controls.Add(new LiteralControl("</p>"));

                // Keeps the page number for the pager click handlers between postbacks.
                this.tboxPageNbr = new HiddenField();
                this.tboxPageNbr.EnableViewState = true;

                this.Controls.Add(this.tboxPageNbr);

            }

            // A template containing [update gets AEUpdate.js registered once per script URL key.
            if (this.template.Contains("[update")) {
                string scriptUrl = this.imagePath + "SyroMex/AEUpdate.js";
                if (!this.Page.ClientScript.IsClientScriptBlockRegistered(scriptUrl))
                {
                    string script = string.Format("<script language='javascript' src='{0}'></script>", scriptUrl);
                    this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), scriptUrl, script);
                }
            }

            if (this.isSPFx) {
                // Requesting a postback reference makes the page emit the __doPostBack function,
                // which this part's tab links and scripts call inside the iframe.
                this.Page.ClientScript.GetPostBackEventReference(this, string.Empty);
            }
            if (this.Page.IsPostBack) {
                string eventTarget = HttpContext.Current.Request["__EVENTTARGET"];
                string eventArg = HttpContext.Current.Request["__EVENTARGUMENT"];
                if (this.trace)
                    this.dmp += "<li>EventTar="+HttpUtility.HtmlEncode(eventTarget)+"|"+HttpUtility.HtmlEncode(eventArg);
                // A template save from the edit dialog sends an argument made of webPartID
                // followed by the new text. The target is a fixed control path plus the property
                // name. That path is 85 characters long, so Substring(85) yields the name, e.g.
                // Template.
                if (!string.IsNullOrEmpty(eventArg) && eventArg.StartsWith(this.webPartID)) {
                    string prop = eventTarget.Substring(85);
                    if (this.trace)
                        this.dmp = this.dmp + "<br>..updating:" +HttpUtility.HtmlEncode(prop);
                    string val = eventArg.Substring(this.webPartID.Length);
                    // Line breaks are stored as ´ so the property stays on one line. The working
                    // copy has them removed, matching the load path above.
                    val = val.Replace(Environment.NewLine,"´");
                    if (prop=="Template") {
                        Template = val;
                        this.template = val.Replace("´","");
                    }
                    // Marks personalization as changed so the new Template is saved, then returns
                    // before tab handling.
                    this.SetPersonalizationDirty();
                    return;
                }
                // Only for this part's target and only when view tabs exist. The eight-character
                // AELITab_ prefix is cut off, and the view name is kept in view state under this
                // instance's key.
                if (!string.IsNullOrEmpty(eventArg) && eventArg.StartsWith("AELITab_") && this.hasViewTabs && eventTarget.Contains(this.ID)) {
                    this.viewChanged = true;
                    this.selViewName = eventArg.Substring(8);
                    this.ViewState[this.tabViewState] = this.selViewName;
                    if (this.trace)
                        this.dmp +="<li>selViewName="+HttpUtility.HtmlEncode(this.selViewName);
                }
            } else {
                // On a first request, tab= sets both the highlighted tab and the view.
                if (HttpContext.Current.Request.QueryString["tab"] != null) {
                    this.selViewName = HttpContext.Current.Request.QueryString["tab"];
                    this.viewName = this.selViewName;
                }
            }
        }

        /// <summary>
        /// Writes the markup in a fixed order: part CSS, header, view tabs, pager state, and then
        /// the child controls at the top unless pagerBottom is set. Next come tab panels, the
        /// add-new and edit links, the scripts collected in lit, shared CSS, and the optional
        /// iframe script, evaluation notice and trace list. It relies on fields set by
        /// CreateChildControls, which EnsureChildControls runs if it has not run yet.
        /// </summary>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (this.isDisabled) {
                return;
            }
            if (this.trace)
                this.dmp += "<li><b>Render</b>";

            string wpCSS = _WebpartCSS;
            if (HttpContext.Current.Request.QueryString["wpcss"] != null)
               wpCSS = HttpContext.Current.Request.QueryString["wpcss"];
            if (!string.IsNullOrEmpty(wpCSS)) {
                string cssCode = wpCSS;
                // Text without a brace is wrapped as a rule for this instance, so color:red
                // becomes a rule for the class AELI plus the ID containing color:red.
                if (!cssCode.Contains("{")) {
                    cssCode = "."+this.webPartID+" {"+cssCode+"}";
                }
                // The sequence </ is escaped so the CSS text cannot end the style element early.
                writer.Write("<style>"+cssCode.Replace("</","<\\/")+"</style>");
            }

            // Written unencoded. From Options it is markup; from the query string it was already
            // encoded during parsing.
            if (!string.IsNullOrEmpty(this.wpHeader))
                writer.Write(this.wpHeader);

            if (this.hasViewTabs && !string.IsNullOrEmpty(this.viewTabs)) {
                writer.Write("<table class=AELIViews style='border-collapse:collapse;height:25px;background-color:#eee'><tr>"+this.viewTabs+"</tr></table><div id=AELITabSeparator></div>");
                // Rebuilds the tab cell ID from the selected view name, using the same character
                // replacements as CreateChildControls, to give that tab the active style.
                if (!string.IsNullOrEmpty(this.selViewName)) {
                    this.cssStyle += " #AELItab"+this.ID+"_"+this.selViewName.Replace(" ","").Replace(".","").Replace(":","_")+" {"+this.activeTab+"} ";
                    this.cssStyle += " #AELITabSeparator {height:1px;width:100%;border-top:1px solid #ddd;margin-top:2px;margin-bottom:8px}";
                }
            }
            if (this.paging) {
                // Pages are counted with integer division as (total - 1) / pageSize + 1. With 45
                // items at 20 per page, the last index is 2 and the text reads Page 1 of 3. When
                // one page holds every item, the whole pager is hidden.
                if (this.totalItemCount > this.pageSize && this.pageSize>0) {
                    if (this.pageNbr == 0)
                        this.prev.Enabled = false;
                    if (this.pageNbr >= (this.totalItemCount - 1) / this.pageSize) 
                        this.next.Enabled = false;

                    this.pager.Text = "<span style='"+HttpUtility.HtmlAttributeEncode(this.pagerTextStyle)+"'>  "+ HttpUtility.HtmlEncode(this.pageCaption)+" " + (this.pageNbr+1) + " " + HttpUtility.HtmlEncode(this.pageCaptionOf) + " " + ((this.totalItemCount - 1) / this.pageSize + 1) + "&nbsp;</span>";
                } else {
                    this.prev.Visible = false;
                    this.pager.Visible = false;
                    this.next.Visible = false;
                }
            }
            this.EnsureChildControls();
            // pagerBottom moves the child controls, search bar and pager alike, below the
            // collected scripts instead of above them.
            if (!this.pagerBottom)	
                this.RenderChildren(writer);

            // Makes the tab markup and its CSS class names unique per instance.
            string uniquePrefix = "AELI"+this.wpInstance;

            // add tab structure if needed
            if (!string.IsNullOrEmpty(this.tabColumn))
            {
                // Assigning rather than appending starts lit afresh, so text gathered in lit
                // earlier in the request is not written when tabs are on.
                lit = "<div class='tabset"+uniquePrefix+"'>";
                for (int a=0;a<this.tabTits.Count;a++)
                {
                    string aChecked = "";
                    // The first tab starts checked, so its panel shows on load.
                    if (a==0)
                        aChecked=" checked";
                    // An empty title is replaced by nine non-breaking spaces.
                    if (string.IsNullOrEmpty(tabTits[a].ToString()))
                        tabTits[a] = "&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;";
                    // Each tab adds a radio input and its label, so tab a+1's input is child 2a+1
                    // of the tab set. The CSS below relies on that pairing.
                    this.lit += "<input type='radio' name='tabset"+uniquePrefix+"' id='aetab"+(a+1)+uniquePrefix+"' aria-controls='aeli"+(a+1)+uniquePrefix+"'"+aChecked+"><label for='aetab"+(a+1)+uniquePrefix+"'>"+tabTits[a]+"</label>";
                }
                lit += "<div class='tab-panels"+uniquePrefix+"'>";
                for (int b=0;b<this.tabTits.Count;b++)
                {
                    string content = "<table class=AELITabsContainer border=0 cellpadding=2 cellspacing=0 style='width:100%'>";
                    if (!string.IsNullOrEmpty(this.tableHeader)) {
                        content=content+"<tr>";
                        // Header cells come from the semicolon-separated tableheader option and
                        // are written unencoded.
                        string[] head = this.tableHeader.Split(';');
                        this.dmp +="<li>header="+head.Length;
                        for (int c=0;c<head.Length;c++) {
                            content = content + "<th>"+head[c]+"</th>";
                        }
                        content=content+"</tr>";
                    }
                    content = content + this.tabDivs[b]+"</table>";
                    this.lit += "<section id='aeli"+(b+1)+uniquePrefix+"' class='tab-panel'>"+content+"</section>";
                }
                lit += "</div></div>";

                // Tabs work in CSS alone: a checked radio shows the panel at the same position.
                // The loop writes selectors for tabs 2 to FilterNumber-1, e.g. d=3 pairs input
                // nth-child(5) with panel nth-child(3). The first tab is covered by the
                // first-child selector above.
                this.cssStyle += @" 
                        .tabset > input[type='radio'] {position: absolute; left: -200vw}
                        .tabset .tab-panel {display: none;}
                        .tabset > input:first-child:checked ~ .tab-panels > .tab-panel:first-child,";
                for (int d=2;d<FilterNumber;d++)
                {
                    this.cssStyle += ".tabset > input:nth-child("+((2*d)-1)+"):checked ~ .tab-panels > .tab-panel:nth-child("+d+")";
                    if (d<FilterNumber-1)
                        this.cssStyle += ", ";
                }
                this.cssStyle += @"
                         {display: block}
                        .tabset > label {position: relative;display: inline-block;padding: 5px 5px 5px;border: 1px solid transparent;border-bottom: 0;cursor: pointer}
                        .tabset > label:hover,
                        .tabset > input:focus + label {color: #06c;background:#eee}
                        .tabset > input:checked + label {border-color:#ccc;border-bottom:1px solid #fff;margin-bottom:-1px;background:[tabcolor];color:inherit}
                        .tab-panel {padding: 10px 0; border-top:1px solid #ccc}";
                // Class names get uniquePrefix and [tabcolor] gets the tabcolor option, so several
                // instances on one page keep separate tab styles.
                this.cssStyle = this.cssStyle.Replace(".tabset",".tabset"+uniquePrefix).Replace("[tabcolor]",this.tabColor).Replace("tab-panels","tab-panels"+uniquePrefix);
            }

            bool createdDiv = false;
            // Shown only when the add-new setting allows it and the user may add list items. The
            // link opens the list's new form in a modal dialog and passes the dialog result to
            // RefreshPage.
            if (this.addNewItem && this.isListAuthor) {
                string command = "javascript:function openAELINewItemDialog(){SP.UI.ModalDialog.showModalDialog({url:'"+ this.newItemURL +"', title:'"+HttpUtility.HtmlAttributeEncode(SPHttpUtility.EcmaScriptStringLiteralEncode(this.addNewItemCaption))+"', dialogReturnValueCallback: function(dialogResult){SP.UI.ModalDialog.RefreshPage(dialogResult)}})}openAELINewItemDialog();\"";
                writer.Write("<div style='margin-bottom:6px'><a class='ms-addnew' ID='idHomePageNewLink' href='#' onclick=\""+command+"><span style='font-size:18px'>+</span>&nbsp;"+HttpUtility.HtmlEncode(this.addNewItemCaption)+"..</a>");
                // Records that a div is still open. Every branch below either closes it or
                // continues it with the edit link.
                createdDiv = true;
            }

            // From version 15 on, the dialog and client object model scripts are loaded on demand
            // before the dialog functions below use them.
            if (this.SPVersion >= 15)
            {
                this.lit += "<script type=\"text/javascript\">\n";
                this.lit += "SP.SOD.executeFunc('sp.ui.dialog.js', 'SP.UI.ModalDialog.showModalDialog', null);\n";
                this.lit += "SP.SOD.executeFunc('sp.js', 'SP.ClientContext', null);\n";
                this.lit += "</script>\n";
            }
            this.lit += "<script type='text/javascript'>";
            // Both functions show HTML text in a modal dialog; the PDF variant also takes a title
            // and a size.
            this.lit += @"function openAELIDetailsDialog(s) {
                            var htmlElement = document.createElement('p');
                            var div = document.createElement('div');
                            div.innerHTML = s;
                            div.style.padding = '10px';
                            div.className = 'AEPopup';
                            htmlElement.appendChild(div);
                            var options = SP.UI.$create_DialogOptions();
                            options.title = 'Details';
                            options.html = htmlElement;
                            SP.UI.ModalDialog.showModalDialog(options);
                          }";
            this.lit += @"function openAELIPDFDialog(s,title,width,height) {
                            var htmlElement = document.createElement('p');
                            var div = document.createElement('div');
                            div.innerHTML = s;
                            div.style.padding = '10px';
                            div.className = 'AEPopup';
                            htmlElement.appendChild(div);
                            var options = SP.UI.$create_DialogOptions();
                            options.title = title;
                            options.html = htmlElement;
                            options.width = width;
                            options.height = height;
                            SP.UI.ModalDialog.showModalDialog(options);
                          }";
            this.lit += "</script>";

            // support registration
            if (this.SPVersion >= 14) {
                string myURL = HttpContext.Current.Request.Url.AbsoluteUri;
                this.lit = this.lit + "<script type=\"text/javascript\">\n";
                // Adds a window.onload handler that either posts back __ICAL with iRegEventArg
                // behind a loading notice, or reloads the current URL.
                if (this.iRegPostback) {
                    this.lit = this.lit + "window.onload=function() {\n";
                    if (this.doIcalPostback) {
                        this.lit += "  console.log('issue ICAL postback..');";
                        this.lit += "  SP.UI.Notify.showLoadingNotification();\n"; 
                        lit += "  __doPostBack('__ICAL', "+this.iRegEventArg+");_spFormOnSubmitCalled=false;return false;\n"; 
                    } else {
                        this.lit += "  console.log('already registered, refresh..');";
                        this.lit += "  u = location.href;";
                        this.lit += "  location.href = u;";
                    }
                    this.lit = this.lit + "};\n";
                }
                // The first callback refreshes through the dialog framework. The second posts back
                // __ICOX instead.
                this.lit = this.lit + "function AEEMRefreshCallback(dialogResult, returnValue) {\n";
                this.lit = this.lit + "  SP.UI.ModalDialog.RefreshPage(dialogResult);\n};\n";
                this.lit = this.lit + "function AEEMRefreshCallback2(dialogResult, returnValue) {\n";
                this.lit += "  __doPostBack('__ICOX', 'nix');_spFormOnSubmitCalled=false;return false;\n";
                this.lit = this.lit + "};\n";
                this.lit = this.lit + "</script>\n";
            }

            // support refresh timer
            if (this.pageReload > 0) {
                this.lit = this.lit + "<script type=\"text/javascript\">\n";
                this.lit = this.lit + "function AELIpageReload"+this.wpInstance+"() {\n";
                this.lit += "  u = location.href;";
                this.lit += "  location.href = u;";
                this.lit = this.lit + "}\n";
                this.lit = this.lit + "setTimeout(\"AELIpageReload"+this.wpInstance+"();\","+this.pageReload*1000+");\n";
                this.lit = this.lit + "</script>\n";
            }

            if (!this.isSPFx) {
                // Skipped inside an iframe host. Otherwise the link needs the edit flag on or an
                // empty Template, plus permission to add and customize pages.
                if (this._EditButton || string.IsNullOrEmpty(this._Template)) {
                    if (SPContext.Current.Web.DoesUserHavePermissions(SPBasePermissions.AddAndCustomizePages)) {
                        string code = "<script type='text/javascript'>";
                        // Each ?? is replaced with wpInstance below, so every instance gets its
                        // own open and save functions.
                        code += @"function openAEEditTemplateDialog??(s,tit,prop) {
                            var htmlElement = document.createElement('p');
                            var div = document.createElement('div');
                            var tex = s.replace(/squot/g, '\'');
                            tex = tex.replace(/´/g, '\r\n');
                            tex+= '<div align=right style=\'margin-top:16px\'><span style=\'display:block;padding:7px;font-size:11px;border:1px solid #ababab;text-align:center;height:13px;width:60px\' class=AELSsave><a style=\'color:#404040\' href=\'javascript:saveAEEditTemplateDialog??(""' + prop + '"")\'>Save</a></span></div>';
                            div.innerHTML = tex;
                            div.style.padding = '10px';
                            div.className = 'AEPopup';
                            htmlElement.appendChild(div);
                            var options = SP.UI.$create_DialogOptions();
                            options.title = tit;
                            options.html = htmlElement;
                            SP.UI.ModalDialog.showModalDialog(options);
                          }";
                        code += "\n";
                        code += "function saveAEEditTemplateDialog??(prop) {\n";
                        // The argument starts with webPartID, so CreateChildControls can tell this
                        // instance's template save apart from other postbacks.
                        code += "  var rc = '" + this.webPartID + "' + document.getElementById('AELStex').value;\n";
                        // The target is a fixed control path followed by the property name, which
                        // CreateChildControls cuts off at that path's length.
                        code += "  __doPostBack('ctl00$m$g_9e53b597_b17e_4e20_bcef_ac36959260ac$g_9e53b597_b17e_4e20_bcef_ac36959260ac' + prop,rc);\n";
                        code += "}\n";
                        code += "</script>\n";
                        code = code.Replace("EditTemplateDialog??","EditTemplateDialog"+this.wpInstance);
                        writer.Write(code);
                        // Continues the add-new div with a separator, or opens a new div when
                        // there is no add-new link.
                        if (createdDiv)
                            writer.Write(" | ");
                        else
                            writer.Write("<div style='margin-bottom:6px'>");
                        // squot stands for a single quote so the markup fits inside the
                        // single-quoted JavaScript argument. The dialog function turns squot back
                        // into quotes and ´ back into line breaks, so the textarea's ID becomes
                        // AELStex, which the save function reads.
                        string content = "<textarea id=squotAELStexsquot rows=40 cols=110 style=squotfont:12px Consolas;background:#f0f0f0;border:nonesquot>";
                        // Double quotes become &quot; so they do not end the onclick attribute.
                        string pc = content + this._Template.Replace("'","squot").Replace("\"","&quot;") + "</textarea>";
                        string edit = "onclick=\"javascript:openAEEditTemplateDialog"+wpInstance+"('" + pc + "','Edit Template','Template');\" href='#'>";
                        writer.Write("<a style='color:#666' class=AELIEditButton "+edit + "&nbsp;<img src='" + this.imagePath + "SyroMex/edittemplate.gif' border=0 title='Edit template..'>&nbsp;Edit Template</a>");
                        writer.Write("</div>");
                        // Prepended so the save button's hover rule comes before the other
                        // collected rules.
                        this.cssStyle =  ".AELSsave:hover {background:#e6f2fa} "+this.cssStyle;
                    } else {
                        if (createdDiv)
                            writer.Write("</div>");
                    }
                } else {
                    if (createdDiv)
                        writer.Write("</div>");
                }
            } else {
                if (createdDiv)
                    writer.Write("</div>");
            }
            // Writes the tab panels, dialog functions and other scripts collected so far.
            writer.Write(this.lit);
            if (this.pagerBottom)	
                this.RenderChildren(writer);
            // Rules for group headings, date backdrops and status messages, added after any tab
            // CSS and written in one style element below.
            this.cssStyle += " .AELIgroup {clear:both;width:100%;font-size:15px;padding-top:24px;border-bottom:1px solid #ddd;font-weight:bold}";
            this.cssStyle += " .AELIbackdrop {position:relative;width:100%;height:120px;padding:0} .AELImonth {font-size:14px;text-transform:uppercase} .AELIday {font-size:22px;font-weight:600;line-height:19px}";
            this.cssStyle += " .AELImessage {position:absolute;right:15px;bottom:5px;padding:2px 8px 2px 8px;color:white;background:gray}";
            this.cssStyle += " #notificationArea {position:static;width:125px;margin:0 auto}";
            // As with the part CSS, </ is escaped so the collected rules cannot end the style
            // element.
            writer.Write("<style>.AELIbody {color:#444} .AELIbody P {margin:0 0 4px 0 !important} .AELink {color:inherit !important} " +this.cssStyle.Replace("</","<\\/")+"</style>");
            if (this.lic != "")
                writer.Write("<div style='clear:both'>"+this.lic+"</div>");
            // Sizes the hosting iframe, whose element ID is AEIF_ plus the ifr parameter. It uses
            // the h parameter when given, otherwise this part's scrollHeight after load. openItem
            // passes the measured height on by replacing &hh=0 in the target URL with an encoded h
            // parameter.
            if (this.isSPFx) {
                string ifr = SPHttpUtility.EcmaScriptStringLiteralEncode(HttpContext.Current.Request.QueryString["ifr"]);
                string h = "";
                if (HttpContext.Current.Request.QueryString["h"] != null)
                    h = SPHttpUtility.EcmaScriptStringLiteralEncode(HttpContext.Current.Request.QueryString["h"]);
                string script = "<script type=\"text/javascript\">\n";
                script = script + "var ifh = '';\n" ;
                if (!string.IsNullOrEmpty(h))
                    script = script + "window.onload=function() {window.parent.document.getElementById('AEIF_"+ifr+"').height='"+h+"'};\n" ;
                else {
                    script = script + "window.onload=function() {\n" ;
                    script = script + "ifh = document.getElementById('" + this.ClientID + "').scrollHeight;\n";
                    script = script + "window.parent.document.getElementById('AEIF_"+ifr+"').height = ifh};\n" ;
                }
                script = script + "function openItem(url) {\n";
                script = script + "  if (ifh !='') url = url.replace('&hh=0','%26h=' + ifh);\n";
                script = script + "  window.location.href = url;\n";
                script = script + "};\n";
                script = script + "</script>\n" ;
                writer.Write(script);
            }
            // In tile mode, a Licensed value of zero adds an evaluation notice with links below
            // the content.
            if (this.isTile && this.Licensed==0) {
                writer.Write("<div style='clear:both;font-size:12px;line-height:17px;box-sizing:border-box;width:100%;margin-top:28px;background:#eee;padding:8px'><a href='http://www.torvatec.example/apps/page.asp?Q=5852' target=_blank><font color=#c00>Evaluation Version</font></a><br>&copy; 2025 <a href='http://www.torvatec.example' target=_blank>TORVATEC ENGINEERING AG</a></div>");
            }
            // The trace buffer is written last, as a yellow list, so it shows every entry
            // collected during the request.
            if (this.trace)
                writer.Write("<ul style='font:8pt Consolas;color:black;background-color:#ffffcc;padding-left:1.5em;text-align:left;clear:both'>"+this.dmp+"</ul>");
        }

    }
}
