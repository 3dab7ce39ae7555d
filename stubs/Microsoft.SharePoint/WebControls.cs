// A stand-in for SharePoint's web controls (Microsoft.SharePoint.WebControls), not SharePoint: the
// base of the application pages, and the web of a request (see SharePoint.cs).
namespace Microsoft.SharePoint.WebControls
{
    using System.Web;
    using System.Web.UI;

    public class LayoutsPageBase : Page
    {
    }

    public class SPControl
    {
        public static SPWeb GetContextWeb(HttpContext context)
        {
            return new SPWeb(new SPSite(context.Request.Url.AbsoluteUri));
        }
    }
}
