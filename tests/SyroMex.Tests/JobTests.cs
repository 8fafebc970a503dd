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
    }
}
