/*
 * Layouts application page that prepares client-side access to the taxomatic service. While
 * building its controls, it makes sure the page has a ScriptManager, creating one if needed. It
 * then registers a ServiceReference to the service endpoint so that script on the page gets a
 * proxy for calling it.
 */
namespace Privolix.SharePoint.Taxomatic {
    using System;
    using System.Security.Permissions;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.WebControls;
    using System.Web.Script.Serialization;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;

    public class Taxomatic : LayoutsPageBase
    {
        #region Event Handlers

        protected void Page_Load(object sender, EventArgs e)
        {
        }
        #endregion

        protected override void CreateChildControls()
        {
            //http://msdn.microsoft.com/en-us/library/ee231536.aspx
            ScriptManager scriptManager = ScriptManager.GetCurrent(this.Page);
            // A page can have only one ScriptManager, so one from the master page is reused when
            // present.
            if (scriptManager == null)
            {
                scriptManager = new ScriptManager();
                scriptManager.ID = "ScriptManager1";
                // Inserted at index 0 of the form so it comes before any control that depends on
                // it.
                Page.Form.Controls.AddAt(0, scriptManager);
            }
            // The "~" path is resolved against the application root, which points the reference at
            // the service under _vti_bin.
            scriptManager.Services.Add(new ServiceReference("~/_vti_bin/Privolix.SharePoint.Taxomatic/TaxomaticService.svc"));


            // Called after the reference is registered, so the base control tree is built with the
            // service already in place.
            base.CreateChildControls();
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
        }
    }
}
