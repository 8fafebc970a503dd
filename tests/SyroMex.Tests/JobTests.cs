using Xunit;

namespace SyroMex.Tests
{
    /// <summary>One short test a job of ../shared/jobs.md, through the example page.</summary>
    [Collection("example")]
    public class JobTests
    {
        private ExampleSite site;

        public JobTests(ExampleSite site)
        {
            this.site = site;
        }

        [Fact]
        public void J1_ShowsThePart()
        {
            string page = this.site.Get("?wpcss=color:red");
            Assert.Contains("<div id=\"EventManager\" class=\"AEEM AEWebpart AELIEventManager\">", page);
            Assert.Contains("'AELITab_Upcoming Events'", page);
            Assert.Contains("'AELITab_Past Events'", page);
            Assert.Contains("'AELITab_My Events'", page);
            Assert.Contains("function openAELIDetailsDialog(s)", page);
            Assert.Contains("function AEEMRefreshCallback(dialogResult, returnValue)", page);
            Assert.Contains("<style>.AELIEventManager {color:red}</style>", page);
            Assert.Contains("<style>.AELIbody {color:#444}", page);
        }

        [Fact]
        public void J7_PagesThroughTheCalendar()
        {
            string page = this.site.Get("?pagesize=2");
            Assert.Contains("Page 1 of 3", page);
            Assert.Contains("<a id=\"EventManager_AELIprev\" class=\"aspNetDisabled AELIpager\"", page);
            page = this.site.PostBack("?pagesize=2", page, "EventManager$AELInext", "");
            Assert.Contains("Page 2 of 3", page);
            page = this.site.PostBack("?pagesize=2", page, "EventManager$AELInext", "");
            Assert.Contains("Page 3 of 3", page);
            Assert.Contains("<a id=\"EventManager_AELInext\" class=\"aspNetDisabled AELIpager\"", page);
            page = this.site.PostBack("?pagesize=2", page, "EventManager$AELIprev", "");
            Assert.Contains("Page 2 of 3", page);
            Assert.DoesNotContain("AELIpagercontainer", this.site.Get("?pagesize=0"));
        }

        [Fact]
        public void J10_AddsANewItem()
        {
            string page = this.site.Get("");
            Assert.Contains("showModalDialog({url:'http://127.0.0.1:8080/Lists/AEEvents/NewForm.aspx', title:'Add new event'", page);
            Assert.Contains("&nbsp;Add new event..</a>", page);
            Assert.DoesNotContain("ms-addnew", this.site.Get("?addnew=no"));
            Assert.Contains("&nbsp;New meeting..</a>", this.site.Get("?options=addnew=New%20meeting"));
        }
    }
}
