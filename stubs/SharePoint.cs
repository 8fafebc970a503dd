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
            get { return SPControlMode.Display; }
        }
    }

    public class SPContext
    {
        public static SPContext Current
        {
            get { return new SPContext(); }
        }

        public SPWeb Web
        {
            get { return new SPWeb(HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority) + HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/'), HttpRuntime.AppDomainAppPath); }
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

        public void Dispose()
        {
        }
    }

    public class SPWeb : IDisposable
    {
        private string folder;

        internal SPWeb(string url, string folder)
        {
            this.Url = url;
            this.folder = folder;
        }

        public string Url { get; private set; }

        public CultureInfo Locale
        {
            get { return CultureInfo.CurrentCulture; }
        }

        public bool DoesUserHavePermissions(SPBasePermissions permissions)
        {
            string granted = ConfigurationManager.AppSettings["SPUserPermissions"];
            if (string.IsNullOrEmpty(granted))
                return false;
            return (((SPBasePermissions)Enum.Parse(typeof(SPBasePermissions), granted)) & permissions) == permissions;
        }

        public SPFile GetFile(string url)
        {
            string path = new Uri(new Uri(this.Url + "/"), url).AbsolutePath.Substring(HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/').Length);
            return new SPFile(Path.Combine(this.folder, Uri.UnescapeDataString(path).TrimStart('/')));
        }

        public void Dispose()
        {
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
            secureCode();
        }
    }
}
