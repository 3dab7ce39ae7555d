/*
 * Defines an application page that adds nothing of its own: creating child controls defers to the
 * base class, and loading does nothing.
 */
namespace Privolix.SharePoint.Taxomatic.Layouts.Privolix.SharePoint.Taxomatic
{
    using Microsoft.SharePoint.WebControls;
    using System;
    using System.Web.UI;

    public class Version : LayoutsPageBase
    {
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
