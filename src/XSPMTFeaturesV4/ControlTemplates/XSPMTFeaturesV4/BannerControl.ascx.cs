/*
 * Renders a site-wide banner ahead of the control's normal output. For GET requests to .aspx pages
 * other than vsmenu.aspx, it resolves the current site collection from the request URL, then loads
 * or creates that site's BannerConfigItem. It writes the stored HTML only when that row is
 * activated.
 */
using System;
using Microsoft.SharePoint;
using System.Web.UI.WebControls;
using System.Web.UI;
using Dorvinex.Sharepoint.XSPMT.BannerFeatures;
using System.Web;

namespace XSPMTFeaturesV4.ControlTemplates.XSPMTFeaturesV4
{
    public class BannerControl : UserControl
    {

        protected void Page_Load(object sender, EventArgs e)
        {
        }

         public override void RenderControl(HtmlTextWriter writer)
         {
             try
             {
                 if (!Request.RawUrl.Contains("_layouts/vsmenu.aspx"))
                 {
                     if (Request.RawUrl.Contains(".aspx") && Request.RequestType != "POST")
                     {
                         BannerConfigItem ConfigItem = null;
                         Guid CurrentSiteId = Guid.Empty;
                         string CurrentSiteUrl = "";

                         // The SPSite is disposed before the config lookup, which opens its own
                         // elevated objects.
                         using (SPSite site = new SPSite(Request.Url.AbsoluteUri))
                         {
                             CurrentSiteId = site.ID;
                             CurrentSiteUrl = site.Url;
                         }
                         ConfigItem = new BannerConfigItem(CurrentSiteId, CurrentSiteUrl);
                         if (ConfigItem.Activated)
                         {
                             // The text is HTML-decoded first, so entity-encoded markup stored in
                             // the list renders as markup.
                             writer.Write(HttpUtility.HtmlDecode(ConfigItem.BannerHTML));
                         }
                     }
                 }
             }
             catch (Exception)
             {
             }
             // Any failure above, such as a missing config list, is swallowed, so the base control
             // still renders.
             base.RenderControl(writer);
         }

    }
}
