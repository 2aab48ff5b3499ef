/*
 * Writes a site collection's banner HTML ahead of this control's normal output on GET requests for
 * .aspx pages, using the config row loaded through BannerConfigItem.
 */
using System;
using System.Web;
using Microsoft.SharePoint;
using System.Web.UI.WebControls;
using System.Web.UI;

namespace Dorvinex.Sharepoint.XSPMT.BannerFeatures
{
    /// <summary>
    /// User control to create Banner
    /// </summary>
    public class BannerControl : UserControl
    {
        public override void RenderControl(HtmlTextWriter writer)
        {
            try
            {
                // The banner is skipped for vsmenu.aspx, for non-.aspx URLs and for POST requests.
                if (!(Request.RawUrl.Contains("_layouts/vsmenu.aspx")) && Request.RawUrl.Contains(".aspx") && Request.RequestType != "POST")
                {
                    BannerConfigItem bannerConfigItem = null;

                    Guid siteId = Guid.Empty;
                    string siteUrl = "";
                    // The SPSite is opened only to read the current site collection's ID and URL
                    // and is disposed before the config lookup.
                    using(SPSite site = new SPSite(Request.Url.AbsoluteUri))
                    {
                        siteId = site.ID;
                        siteUrl = site.Url;
                    }

                    bannerConfigItem = new BannerConfigItem(siteId, siteUrl);
                    if (bannerConfigItem.Activated)
                    {
                        // The stored HTML is decoded first, so entity-encoded markup in the list
                        // is written as real tags.
                        writer.Write(HttpUtility.HtmlDecode(bannerConfigItem.BannerHTML));
                    }
                    else
                    {
                        //Do nothing
                    }
                }
            }
            catch (Exception)
            {
            }

            // This runs even when the banner step throws, because that exception is swallowed
            // above.
            base.RenderControl(writer);
        }
    }
}
