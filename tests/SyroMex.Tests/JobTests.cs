/*
 * Checks the part's behaviours through the running example: every test requests the page from the
 * one shared ExampleSite, mostly with query parameters, and asserts on the returned HTML by
 * substring or regex. Tests that post back first Get a page and hand it to PostBack, so that
 * page's hidden fields travel with the request; the paging and tab tests chain further postbacks
 * from each response. Expected text depends on the example's data and on the SharePoint stubs,
 * such as the 16.0 build the farm reports.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace SyroMex.Tests
{
    /// <summary>One short test a job of ../shared/jobs.md, through the example page, then the rules they rest on.</summary>
    [Collection("example")]
    public class JobTests
    {
        private ExampleSite site;

        /// <summary>
        /// xUnit passes in the single ExampleSite of the "example" collection, so all tests here
        /// hit the same running site.
        /// </summary>
        public JobTests(ExampleSite site)
        {
            this.site = site;
        }

        [Fact]
        public void ShowsThePart()
        {
            // wpcss=color:red is expected wrapped as the rule .AELIEventManager {color:red}.
            string page = this.site.Get("?wpcss=color:red");
            Assert.Contains("<div id=\"EventManager\" class=\"AEEM AEWebpart AELIEventManager\">", page);
            Assert.Contains("'AELITab_Upcoming Events'", page);
            Assert.Contains("'AELITab_Past Events'", page);
            Assert.Contains("'AELITab_My Events'", page);
            Assert.Contains("function openAELIDetailsDialog(s)", page);
            Assert.Contains("function AEEMRefreshCallback(dialogResult, returnValue)", page);
            Assert.Contains("<style>.AELIEventManager {color:red}</style>", page);
            Assert.Contains("<style>.AELIbody {color:#444}", page);
            // A value holding </style> must come back as <\/style>, so it cannot end the style
            // element early.
            Assert.Contains("<style>.x:after{content:'<\\/style>'}</style>", this.site.Get("?wpcss=.x:after{content:'</style>'}"));
        }

        [Fact]
        public void DisablesThePart()
        {
            // AEdisabled=1 leaves only the empty container, with an empty class.
            Assert.Contains("<div id=\"EventManager\" class=\"\"></div>", this.site.Get("?AEdisabled=1"));
        }

        [Fact]
        public void TakesOptions()
        {
            // Options are split on '|' into name=value pairs: header comes back HTML-encoded,
            // "empty" without '=' is traced with an empty value, wpclass replaces the div's class,
            // the quotes in pagertextstyle become &#39; and css lands after the .AELIbody rules.
            string page = this.site.Get("?aetrace=1&pagesize=2&options=header=<h2>Hi</h2>|empty|wpclass=Mine|css=.x{color:red}|pagertextstyle=font-family:'Segoe UI'");
            Assert.Contains("<div id=\"EventManager\" class=\"Mine\">&lt;h2&gt;Hi&lt;/h2&gt;", page);
            Assert.Contains("<li>Option header=&lt;h2&gt;Hi&lt;/h2&gt;", page);
            Assert.Contains("<li>Option empty=<li>", page);
            Assert.Contains("<span style='font-family:&#39;Segoe UI&#39;'>", page);
            Assert.Matches("<style>\\.AELIbody [^<]*\\.x\\{color:red\\}", page);
        }

        [Fact]
        public void ShowsTheSearchBoxAndPostsItBack()
        {
            // %23 is the encoded '#', so the fields are Title, @Category and #EventDate; the
            // asserted markup shows a text box, a dropdown (combo1) and a date input (dtc2),
            // numbered by position from 0, with Title=abc filling the box.
            string query = "?aetrace=1&searchbox=Title;@Category;%23EventDate&Title=abc";
            string page = this.site.Get(query);
            Assert.Contains("<table class=AELIsearch", page);
            Assert.Contains("<input type=\"text\" value=\"abc\"", page);
            Assert.Contains("<select name=\"EventManager$AELIcombo1\"", page);
            Assert.Contains("<input type=\"date\" id=\"EventManager_AELIEventManagerdtc2\"", page);
            Assert.Contains("<input type=\"submit\" name=\"EventManager$FilterButton\" value=\" Search \"", page);
            // No event target is given; the button's name and caption are sent as a form field, as
            // a browser submits a submit button.
            Assert.Contains("<li>FilterButtonClicked", this.site.PostBack(query, page, "", "", "EventManager$FilterButton", " Search "));
            // An empty searchbox yields no search area.
            Assert.DoesNotContain("AELIsearch", this.site.Get("?searchbox="));
        }

        [Fact]
        public void SearchBoxSyntax_TitleCaptionDefaultWidthHiddenAndNoBlank()
        {
            // "Title|Event title=Party:120" gives caption "Event title", default "Party" and width
            // 120px; "$Free" must not appear; "/title=" sets the heading, HTML-encoded.
            string page = this.site.Get("?searchbox=Title|Event title=Party:120;@Category/noblank;$Free/title=Find <events>");
            Assert.Contains("<p class=AELIsearch style='padding:3px;margin-top:5px;margin-bottom:4px;text-align:right'><span class=AELItitle style='float:left;font-size:17px'>Find &lt;events&gt;</span>", page);
            Assert.Contains("<span>Event title:&nbsp;</span><input type=\"text\" value=\"Party\"", page);
            Assert.Contains("style=\"width:120px;\"", page);
            Assert.Contains("<span>&nbsp;&nbsp;Category:&nbsp;</span><select", page);
            Assert.DoesNotContain("Free:", page);
        }

        [Fact]
        public void FiltersTheItemFromTheUrl()
        {
            // Braces name a URL parameter: {id} is filled from ID=7 and {cat} from cat=Social,
            // which the trace shows as listID=Social.
            Assert.Contains("<li>UsesID=True", this.site.Get("?aetrace=1&searchbox=ID={id}&ID=7"));
            string page = this.site.Get("?aetrace=1&searchbox=Category={cat}&cat=Social");
            Assert.Contains("<li>listID=Social<li>UsesID=True", page);
            // {url1} is expected to yield text starting with Default.aspx?.
            Assert.Contains("<li>listID=Default.aspx?", this.site.Get("?aetrace=1&searchbox=Category={url1}"));
        }

        [Fact]
        public void ShowsViewTabsAndMarksTheClickedOne()
        {
            // Views are separated by ';', and '|' gives a view its caption, here "Caption B".
            string page = this.site.Get("?view=A;B|Caption B");
            Assert.Contains("<td id='AELItabEventManager_A'", page);
            Assert.Contains("__doPostBack('EventManager', 'AELITab_B');javascript:return false;\">Caption B</td>", page);
            Assert.DoesNotContain("#AELItabEventManager_B {background:#0078d7", page);
            // Posting back with target EventManager and argument AELITab_B must highlight tab B,
            // which the first response did not.
            page = this.site.PostBack("?view=A;B|Caption B", page, "EventManager", "AELITab_B");
            Assert.Contains("#AELItabEventManager_B {background:#0078d7 !important;color:white !important}", page);
            // tab=A in the URL selects tab A without a postback.
            Assert.Contains("#AELItabEventManager_A {background:#0078d7", this.site.Get("?view=A;B&tab=A"));
            page = this.site.Get("?view=A;Bob's|Bob's <view>&tab=B</style>");
            Assert.Contains("__doPostBack('EventManager', 'AELITab_Bob\\u0027s');javascript:return false;\">Bob&#39;s &lt;view&gt;</td>", page);
            Assert.Contains("#AELItabEventManager_B<\\/style> {", page);
        }

        [Fact]
        public void PagesThroughTheCalendar()
        {
            // With two items per page the example data gives three pages; on page 1 the prev link
            // renders disabled.
            string page = this.site.Get("?pagesize=2");
            Assert.Contains("Page 1 of 3", page);
            Assert.Contains("<a id=\"EventManager_AELIprev\" class=\"aspNetDisabled AELIpager\"", page);
            // Each postback is fed the previous response so its hidden fields go with it; next
            // twice reaches page 3, where next is disabled, and prev returns to page 2.
            page = this.site.PostBack("?pagesize=2", page, "EventManager$AELInext", "");
            Assert.Contains("Page 2 of 3", page);
            page = this.site.PostBack("?pagesize=2", page, "EventManager$AELInext", "");
            Assert.Contains("Page 3 of 3", page);
            Assert.Contains("<a id=\"EventManager_AELInext\" class=\"aspNetDisabled AELIpager\"", page);
            page = this.site.PostBack("?pagesize=2", page, "EventManager$AELIprev", "");
            Assert.Contains("Page 2 of 3", page);
            // pagesize=0 removes the pager entirely.
            Assert.DoesNotContain("AELIpagercontainer", this.site.Get("?pagesize=0"));
        }

        [Fact]
        public void ReadsTheTemplateFile()
        {
            // The template is fetched by URL; the trace shows its text, and the same page includes
            // AEUpdate.js.
            string page = this.site.Get("?aetrace=1&template=http://127.0.0.1:8080/testdata/template.txt");
            Assert.Contains("TEMPLATE=<b>{Title}</b> [update]", page);
            Assert.Contains("<script language='javascript' src='/_layouts/15/images/SyroMex/AEUpdate.js'></script>", page);
            // A bare file name is looked up under \Features\SyroMex\, as the message shows.
            Assert.Contains("Template File not found: \\Features\\SyroMex\\nothere.txt", this.site.Get("?template=nothere.txt"));
            // Climbing out with ../.. toward the same template file served above must still give
            // not found.
            Assert.Contains("Template File not found", this.site.Get("?template=../.." + this.site.Root + "/example/testdata/template.txt"));
        }

        [Fact]
        public void OffersTheTemplateEditor()
        {
            string page = this.site.Get("");
            // Function names carry a numeric suffix, hence \d+ in the patterns.
            Assert.Matches("function saveAEEditTemplateDialog\\d+\\(prop\\) \\{\\n  var rc = 'AELIEventManager' \\+ document.getElementById\\('AELStex'\\).value;", page);
            Assert.Matches("onclick=\"javascript:openAEEditTemplateDialog\\d+\\('<textarea id=squotAELStexsquot[^\"]*\\{Title\\}[^\"]*','Edit Template','Template'\\);\" href='#'>", page);
            Assert.Contains("&nbsp;Edit Template</a>", page);
        }

        [Fact]
        public void AddsANewItem()
        {
            string page = this.site.Get("");
            // By default the part offers "Add new event" opening the AEEvents list's NewForm.aspx
            // in a dialog.
            Assert.Contains("showModalDialog({url:'http://127.0.0.1:8080/Lists/AEEvents/NewForm.aspx', title:'Add new event'", page);
            Assert.Contains("&nbsp;Add new event..</a>", page);
            // addnew=no removes the link.
            Assert.DoesNotContain("ms-addnew", this.site.Get("?addnew=no"));
            page = this.site.Get("?options=addnew=Tom's meeting");
            Assert.Contains("title:'Tom\\u0027s meeting'", page);
            Assert.Contains("&nbsp;Tom&#39;s meeting..</a>", page);
        }

        [Fact]
        public void ReloadsThePage()
        {
            // refresh=30 seconds becomes a setTimeout of 30000 milliseconds.
            Assert.Matches("setTimeout\\(\"AELIpageReload\\d+\\(\\);\",30000\\);", this.site.Get("?options=refresh=30"));
        }

        [Fact]
        public void SizesTheParentFrame()
        {
            // ifr names the parent's frame, prefixed AEIF_ and script-escaped; h=500 fixes its
            // height.
            Assert.Contains("window.parent.document.getElementById('AEIF_x\\u0027y').height='500'", this.site.Get("?ifr=x'y&h=500"));
            // Without h the height is taken from the computed ifh.
            Assert.Contains("window.parent.document.getElementById('AEIF_NAME').height = ifh", this.site.Get("?ifr=NAME"));
        }

        [Fact]
        public void ShowsTheEvaluationNoticeAsATile()
        {
            // wp=1 shows the evaluation notice, which a plain request does not.
            Assert.Contains("Evaluation Version", this.site.Get("?wp=1"));
            Assert.DoesNotContain("Evaluation Version", this.site.Get(""));
        }

        [Fact]
        public void Traces()
        {
            // aetrace=1 opens the trace as a styled list.
            Assert.Contains("<ul style='font:8pt Consolas;color:black;background-color:#ffffcc;padding-left:1.5em;text-align:left;clear:both'><li>", this.site.Get("?aetrace=1"));
            // trace=2 in options adds version lines; "SP Version=16|" follows from the 16.0 build
            // the farm stub reports.
            string page = this.site.Get("?options=trace=2");
            Assert.Contains("<li>Version=1.0.19<li>SP Version=16|", page);
            Assert.DoesNotContain("<li>Version=1.0.19", this.site.Get(""));
        }

        [Fact]
        public void ReceivesTheConnectedField()
        {
            // field=hello stands for the value a connected part sends, reported by the trace.
            Assert.Contains("<li>Value received=hello", this.site.Get("?aetrace=1&field=hello"));
        }

        [Fact]
        public void GivesTheFilterProviderItsParameters()
        {
            string page = this.site.Get("");
            // Exactly 20 filter parameters are expected, numbered {1} to {20}.
            Assert.Equal(20, Regex.Matches(page, "<li>Filter Value \\{\\d+\\}</li>").Count);
            Assert.Contains("<li>Filter Value {1}</li>", page);
            Assert.Contains("<li>Filter Value {20}</li>", page);
        }

        [Fact]
        public void ShowsTheEditorPart()
        {
            string page = this.site.Get("");
            Assert.Contains("<div id=\"EventManager_editorPart\" class=\"ToolPane\">Event Manager<br>&copy; 2025", page);
            Assert.Contains("<span style='color:gray'>Version 1.0.19</span>&nbsp;<a href='http://www.vendor.example/apps/page.asp?Q=5852' target=_blank>(Details..)</a></div>", page);
        }

        [Fact]
        public void ShowsTabsByColumn()
        {
            // tabs=Category builds a tab set, and tabcolor=red colours the checked tab's label.
            string page = this.site.Get("?options=tabs=Category|tabcolor=red|tableheader=A;B");
            Assert.Matches("<div class='tabsetAELI\\d+'><div class='tab-panelsAELI\\d+'></div></div>", page);
            Assert.Matches("\\.tabsetAELI\\d+ > input:checked \\+ label \\{[^}]*background:red;color:inherit\\}", page);
        }

        [Fact]
        public void LocalizesTheSearchButton()
        {
            // The first localization entry replaces the search button's caption.
            Assert.Contains("value=\" Suchen \"", this.site.Get("?localization=Suchen;Abmelden&searchbox=Title;Location"));
        }
    }
}
