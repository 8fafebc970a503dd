using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace SyroMex
{
    /// <summary>
    /// A class to edit the event manager webpart.
    /// </summary>
#pragma warning disable CS1591
    public class MyEditor : EditorPart
    {
        protected override void RenderContents(HtmlTextWriter writer)
        {

            writer.Write("Event Manager");
            writer.Write("<br>&copy; 2025 <a href='http://www.vendor.example/sharepoint' title='Northwind Software Sharepoint Homepage'>NORTHWIND SOFTWARE</a>");

            writer.Write("<br><span style='color:gray'>Version " + SyroMexWebpart.version + "</span>&nbsp;");
            writer.Write("<a href='http://www.vendor.example/apps/page.asp?Q=5852' target=_blank>(Details..)</a>");
            
             // License Info
            if (SyroMexWebpart.licenseInfo != "") {
               // Written only when license text is present; an empty string skips the whole line.
               writer.Write("<br/><font color=green>" + SyroMexWebpart.licenseInfo +"</font>");         
            }
        }

        /// <summary>
        /// Left empty because the panel shows no editable values to load from the web part.
        /// </summary>
        public override void SyncChanges()
        {

        }

        /// <summary>
        /// Returning true tells the web part framework the apply succeeded; this panel has no
        /// fields, so nothing is copied back to the web part.
        /// </summary>
        public override bool ApplyChanges()
        {
            return true;
        }
    }
}
