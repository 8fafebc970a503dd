// Stand-in for SharePoint's server object model (Microsoft.SharePoint): only the members SyroMex calls.
// The site is the ASP.NET application that hosts the part; the user's permissions come from its
// appSettings key "SPUserPermissions" (names of SPBasePermissions, separated by commas).
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Web;

namespace Microsoft.SharePoint
{
    [Flags]
    public enum SPBasePermissions : ulong
    {
        AddListItems = 2,
        AddAndCustomizePages = 262144
    }

    public enum SPControlMode
    {
        Display = 1,
        Edit = 2
    }

    public class SPFormContext
    {
        public SPControlMode FormMode
        {
            // Always Display in this stub, whereas SharePoint reports the mode of the form
            // actually shown.
            get { return SPControlMode.Display; }
        }
    }

    public class SPContext
    {
        public static SPContext Current
        {
            get { return new SPContext(); }
        }

        public SPSite Site
        {
            get { return new SPSite(HttpContext.Current.Request.Url.AbsoluteUri); }
        }

        public SPWeb Web
        {
            get { return this.Site.OpenWeb(); }
        }

        public SPFormContext FormContext
        {
            get { return new SPFormContext(); }
        }
    }

    public class SPSite : IDisposable
    {
        private string url;

        public SPSite(string url)
        {
            this.url = url;
        }

        public SPWeb OpenWeb()
        {
            return new SPWeb(new Uri(this.url).GetLeftPart(UriPartial.Authority) + HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/'), HttpRuntime.AppDomainAppPath);
        }

        /// <summary>A subsite: the folder of that name in the site's folder.</summary>
        public SPWeb OpenWeb(string strUrl)
        {
            SPWeb root = this.OpenWeb();
            return new SPWeb(root.Url + "/" + strUrl, Path.Combine(root.Folder, strUrl));
        }

        /// <summary>
        /// Does nothing in this stub, while SharePoint's SPSite.Dispose releases the site's
        /// unmanaged resources.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class SPWeb : IDisposable
    {
        internal SPWeb(string url, string folder)
        {
            this.Url = url;
            this.Folder = folder;
        }

        public string Url { get; private set; }

        internal string Folder { get; private set; }

        public SPListCollection Lists
        {
            get { return new SPListCollection(this); }
        }

        public CultureInfo Locale
        {
            get { return CultureInfo.CurrentCulture; }
        }

        public bool DoesUserHavePermissions(SPBasePermissions permissions)
        {
            // The grant comes from appSettings, not from the current user's rights as in
            // SharePoint; a name outside this enum makes Enum.Parse throw.
            string granted = ConfigurationManager.AppSettings["SPUserPermissions"];
            if (string.IsNullOrEmpty(granted))
                return false;
            return (((SPBasePermissions)Enum.Parse(typeof(SPBasePermissions), granted)) & permissions) == permissions;
        }

        public SPFile GetFile(string url)
        {
            string path = new Uri(new Uri(this.Url + "/"), url).AbsolutePath.Substring(HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/').Length);
            string file = Path.GetFullPath(Path.Combine(this.Folder, Uri.UnescapeDataString(path).TrimStart('/').Replace('\\', '/')));
            // A file of the web lies in its folder; any other path names no file of it.
            return new SPFile(file.StartsWith(Path.GetFullPath(this.Folder + "/")) ? file : "");
        }

        public void Dispose()
        {
        }
    }

    public class SPListCollection
    {
        private SPWeb web;

        internal SPListCollection(SPWeb web)
        {
            this.web = web;
        }

        /// <summary>The list of that title, read from the web's Lists/{title}.txt, or null when there is none.</summary>
        public SPList TryGetList(string strListName)
        {
            string path = Path.Combine(this.web.Folder, "Lists", strListName + ".txt");
            if (!File.Exists(path))
                return null;
            return new SPList(this.web, strListName, path);
        }
    }

    /// <summary>A list whose items are the lines of a tab-separated file after its header line of column names.</summary>
    public class SPList
    {
        private SPWeb web;
        private string title;
        private string path;

        internal SPList(SPWeb web, string title, string path)
        {
            this.web = web;
            this.title = title;
            this.path = path;
        }

        public int ItemCount
        {
            get
            {
                int count = 0;
                foreach (string line in File.ReadAllLines(this.path))
                    if (line.Trim() != "")
                        count++;
                return Math.Max(count - 1, 0);
            }
        }

        public string DefaultNewFormUrl
        {
            get { return this.web.Url + "/Lists/" + this.title + "/NewForm.aspx"; }
        }

        public bool DoesUserHavePermissions(SPBasePermissions permissionMask)
        {
            return this.web.DoesUserHavePermissions(permissionMask);
        }
    }

    public class SPFile
    {
        private string path;

        internal SPFile(string path)
        {
            this.path = path;
        }

        public bool Exists
        {
            get { return File.Exists(this.path); }
        }

        public byte[] OpenBinary()
        {
            return File.ReadAllBytes(this.path);
        }
    }

    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            // Runs the delegate under the caller's own identity, unlike SharePoint, which runs it
            // with the application pool account's rights.
            secureCode();
        }
    }
}
