/*
 * Code-behind for a SharePoint application page offering a file upload control and a button; its
 * load handler performs no work.
 */
using System;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Taxonomy;

namespace Privolix.SharePoint.Taxomatic.Layouts.Privolix.SharePoint.Taxomatic
{
    public partial class ConvertTaxonomy : LayoutsPageBase
    {
        /// <summary>
        /// ASP.NET binds these protected fields to the markup controls with matching IDs.
        /// </summary>
        protected FileUpload filUpload;
        protected Button btnUpload;

        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
