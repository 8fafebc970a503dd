// Stand-in for SharePoint's server object model (Microsoft.SharePoint.Administration): the farm reports a 16.0 build.
using System;

namespace Microsoft.SharePoint.Administration
{
    public class SPFarm
    {
        public static SPFarm Local
        {
            get { return new SPFarm(); }
        }

        public Version BuildVersion
        {
            get { return new Version(16, 0, 5000, 1000); }
        }
    }
}
