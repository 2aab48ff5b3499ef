/*
 * Keeps one banner setting per site collection in a list on the central administration site, and
 * loads the setting for a given site collection. CreateConfigList builds the list once, adds its
 * three extra columns to the list and its default view, and seeds a disabled row for every site
 * collection in each non-administration web application. Constructing a BannerConfigItem queries
 * that list by site ID. When no row matches, it adds a disabled row with the default banner text,
 * then copies the row's values into the properties. Both paths open the first site collection of
 * the central administration web application with elevated privileges.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System;

namespace Dorvinex.Sharepoint.XSPMT.BannerFeatures
{
    class BannerConfigItem
    {
        #region Public Properties

        /// <summary>
        /// Filled only from the stored row, so it holds the URL the row was created with, which
        /// need not match the caller's current URL.
        /// </summary>
        public string Title { get; private set; }
        /// <summary>
        /// Nothing in this class writes changes to these properties back to the list.
        /// </summary>
        public bool Activated { get; set; }
        public string BannerHTML { get; set; }
        public Guid SiteID { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// The lookup, and possibly an insert, runs inside the constructor, so each instance costs
        /// a list query and relies on CreateConfigList having made the list.
        /// </summary>
        public BannerConfigItem(Guid siteId, string siteUrl)
        {
            GetOrCreateItem(siteId, siteUrl);
        }

        #endregion

        #region Private Methods

        private void GetOrCreateItem(Guid siteId, string siteUrl)
        {
            // Sites[0] is the first site collection of central administration, the same one
            // CreateConfigList uses.
            var centralWeb = SPAdministrationWebApplication.Local;
            SPListItem item=null;
            SPListItemCollection itemsCollection=null;

            SPQuery query = new SPQuery();
            // Results leave the elevated delegate only through the captured locals and the
            // properties set inside it.
            SPSecurity.RunWithElevatedPrivileges(() =>
            {
                using (var site = centralWeb.Sites[0])
                using (var xspmtweb = site.OpenWeb())
                {
                    try
                    {
                        // This lets item.Update succeed during a GET request. The finally block
                        // resets it even when the query, the insert or a conversion throws.
                        xspmtweb.AllowUnsafeUpdates = true;
                        var list = xspmtweb.GetList("/Lists/XSPMT Config");
                        query.Query = "<Where><Eq>";
                        if (siteId != Guid.Empty)
                        {
                            // For a site ID g, the query becomes <Where><Eq><FieldRef
                            // Name='SiteID' /><Value Type='Guid'>g</Value></Eq></Where>.
                            query.Query += "<FieldRef Name='SiteID' />";
                            query.Query += "<Value Type='Guid'>" + siteId.ToString() + "</Value>";
                        }
                        else
                        {
                            query.Query += "<FieldRef Name='Title' />";

                            query.Query += "<Value Type='Text'>" + siteId.ToString() + "</Value>";
                        }
                        query.Query += "</Eq></Where>";

                        // A failing query is swallowed and leaves itemsCollection null, so control
                        // falls through to creating a new row.
                        try
                        { itemsCollection = list.GetItems(query); }
                        catch { }
                        if (itemsCollection != null && itemsCollection.Count > 0)
                        {
                            // If several rows share the site ID, only the first is used.
                            item = itemsCollection[0];
                        }
                        if (item == null)
                        {
                            // A new row starts with Activated false, so no banner shows until it
                            // is switched on in the list.
                            item = list.Items.Add();
                            item["Title"] = siteUrl;
                            item["Activated"] = false;
                            
                            item["BannerHTML"] = @"<div align=""center"" style=""border:3px;background-color:yellow;""><font face=""Arial""><br/>Final Migration of <a href=""http://www.abc.com/"">http://www.abc.com/</a> to <a href=""http://www.xyz.com/"">http://www.xyz.com/</a> is scheduled on <br/>{Start time here} to {End time here}.<br/><br/>Thank you for your co-operation.</font></div>";
                            item["SiteID"] = siteId;
                            item.Update();
                        }
                        // Convert turns a null Title into an empty string and a null Activated
                        // into false. The Guid constructor throws when the stored SiteID text is
                        // not a Guid.
                        Title = Convert.ToString(item["Title"]);
                        Activated = Convert.ToBoolean(item["Activated"]);
                        BannerHTML = Convert.ToString(item["BannerHTML"]);
                        SiteID = new Guid(Convert.ToString(item["SiteID"]));
                    }
                    finally { xspmtweb.AllowUnsafeUpdates = false; }
                }
            });
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Does nothing when a list titled XSPMT Config already exists. The Lists indexer throws
        /// for a missing title, and the empty catch turns that into null.
        /// </summary>
        public static void CreateConfigList()
        {
            var centralWeb = SPAdministrationWebApplication.Local;
            SPSecurity.RunWithElevatedPrivileges(() =>
            {
                using (var site = centralWeb.Sites[0])
                using (var web = site.OpenWeb())
                {
                    SPList configList = null;
                    try
                    {
                        configList = web.Lists["XSPMT Config"];
                    }
                    catch { }
                    if (configList == null)
                    {
                        web.AllowUnsafeUpdates = true;
                        // Add returns the new list's ID rather than the list, so the list is
                        // fetched again by title.
                        web.Lists.Add("XSPMT Config", "Configurations for XSPMT Banner", SPListTemplateType.GenericList);
                        configList = web.Lists["XSPMT Config"];

                        // These names match the fields that GetOrCreateItem reads and writes.
                        AddField("Activated", configList, SPFieldType.Boolean);
                        AddField("BannerHTML", configList, SPFieldType.Note);
                        AddField("SiteID", configList, SPFieldType.Guid);

                        configList.OnQuickLaunch = false;
                        configList.Update();

                        // Seeding happens only when the list is first created. Site collections
                        // added later get their rows from the constructor when first requested.
                        InitializeConfigList(configList);
                        web.AllowUnsafeUpdates = false;
                    }
                }
            });
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// An existing field name is skipped. Add returns the internal name, which can differ from
        /// the display name, so the field is fetched by that name before being added to the default
        /// view.
        /// </summary>
        private static void AddField(string pFieldName, SPList configList, SPFieldType pFieldType)
        {
            var fields = configList.Fields;
            if (!fields.ContainsField(pFieldName))
            {
                var internalColumnName = configList.Fields.Add(pFieldName, pFieldType, true);
                var field = fields.GetField(internalColumnName);
                var view = configList.DefaultView;
                var viewFields = view.ViewFields;
                viewFields.Add(field);
                view.Update();
            }
        }

        private static void InitializeConfigList(SPList configList)
        {
            var farm = SPFarm.Local;
            if (farm != null)
            {
                SPListItem item;
                var websvc = farm.Services.GetValue<SPWebService>(string.Empty);
                foreach (SPWebApplication webapp in websvc.WebApplications)
                {
                    if (!webapp.IsAdministrationWebApplication)
                    {
                        foreach (SPSite site in webapp.Sites)
                        {
                            // Each seeded row stores the site URL as Title and the site ID, with
                            // the banner disabled.
                            item = configList.Items.Add();
                            item["Title"] = site.Url;
                            item["Activated"] = false;
                            item["BannerHTML"] = @"<div align=""center"" style=""border:3px;background-color:yellow;""><font face=""Arial""><br/>Final Migration of <a href=""http://www.abc.com/"">http://www.abc.com/</a> to <a href=""http://www.xyz.com/"">http://www.xyz.com/</a> is scheduled on <br/>{Start time here} to {End time here}.<br/><br/>Thank you for your co-operation.</font></div>";
                            item["SiteID"] = site.ID;
                            item.Update();
                            // Each SPSite yielded by the enumeration is disposed once its row is
                            // written.
                            site.Dispose();
                        }
                    }
                }
            }
        }
        #endregion
    }
}
