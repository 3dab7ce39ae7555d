/*
 * Code-behind for a SharePoint application page whose load handler does nothing.
 */
using System;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Taxonomy;

namespace Privolix.SharePoint.Taxomatic.Layouts.Privolix.SharePoint.Taxomatic
{
    public partial class ImportTaxonomy : LayoutsPageBase
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
