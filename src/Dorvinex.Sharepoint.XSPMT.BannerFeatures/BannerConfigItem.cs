/*
 * Keeps one banner setting per site collection in a generic list on the first site collection of
 * the Central Administration web application, and loads one row into a BannerConfigItem.
 * CreateConfigList builds that list, adds its columns to the default view and seeds an inactive
 * row for each site collection of the non-administration web applications. The constructor then
 * looks up a site's row, adds an inactive row when none is found, and copies the row into the
 * properties. All list access runs with elevated privileges.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Dorvinex.Sharepoint.XSPMT.BannerFeatures
{
    internal class BannerConfigItem
    {
        /// <summary>
        /// Site URL
        /// </summary>
        public string Title { get; private set; }

        /// <summary>
        /// If banner is activated or not
        /// </summary>
        public bool Activated { get; set; }

        /// <summary>
        /// HTML of the Banner
        /// </summary>
        public string BannerHTML { get; set; }

        /// <summary>
        /// Site GUID
        /// </summary>
        public Guid SiteID { get; set; }

        /// <summary>
        /// Create Banner Config Item
        /// </summary>
        public BannerConfigItem(Guid siteId, string siteUrl)
        {
            // The properties are filled inside the lookup, so they hold the stored values as soon
            // as the constructor returns.
            GetOrCreateItem(siteId, siteUrl);
        }

        private void GetOrCreateItem(Guid siteId, string siteUrl)
        {
            SPAdministrationWebApplication centralWeb = SPAdministrationWebApplication.Local;
            SPListItem item = null;
            SPListItemCollection itemsCollection = null;
            SPQuery query = new SPQuery();
            // Elevation lets page users without rights on Central Administration read and add
            // config rows; the SPSite and SPWeb are opened inside the delegate so they carry those
            // rights.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                // The config list lives on the first site collection of the Central Administration
                // web application, the same place CreateConfigList builds it.
                using (SPSite site = centralWeb.Sites[0])
                using (SPWeb web = site.OpenWeb())
                {
                    try
                    {
                        web.AllowUnsafeUpdates = true;
                        SPList configList = web.GetList("/Lists/XSPMT Config");
                        // A non-empty site ID selects the row by its SiteID column.
                        if (siteId != Guid.Empty)
                        {
                            query.Query = "<Where><Eq><FieldRef Name='SiteID' /><Value Type='Guid'>" + siteId.ToString() + "</Value></Eq></Where>";
                        }
                        else
                        {
                            query.Query = "<Where><Eq><FieldRef Name='Title' /><Value Type='Text'>" + siteId.ToString() + "</Value></Eq></Where>";
                        }

                        // If the query throws, itemsCollection stays null and the code falls
                        // through to adding a new row.
                        try
                        {
                            itemsCollection = configList.GetItems(query);
                        }
                        catch
                        {
                        }

                        if (itemsCollection != null && itemsCollection.Count > 0)
                        {
                            // Only the first match is used if several rows share a SiteID.
                            item = itemsCollection[0];
                        }
                        else
                        {
                            // A new row starts with Activated false, so a site shows no banner
                            // until that column is switched on in the list.
                            item = configList.Items.Add();
                            item["Title"] = siteUrl;
                            item["Activated"] = false;
                            item["BannerHTML"] = "<div align=\"center\" style=\"border:3px;background-color:yellow;\"><font face=\"Arial\"><br/>Final Migration of <a href=\"http://www.abc.com/\">http://www.abc.com/</a> to <a href=\"http://www.xyz.com/\">http://www.xyz.com/</a> is scheduled on <br/>{Start time here} to {End time here}.<br/><br/>Thank you for your co-operation.</font></div>";
                            item["SiteID"] = siteId;
                            item.Update();
                        }
                        Title = Convert.ToString(item["Title"]);
                        Activated = Convert.ToBoolean(item["Activated"]);
                        BannerHTML = Convert.ToString(item["BannerHTML"]);
                        // SiteID must hold a GUID string; an empty or malformed value makes the
                        // Guid constructor throw.
                        SiteID = new Guid(Convert.ToString(item["SiteID"]));
                    }
                    finally
                    {
                        // The finally block turns unsafe updates back off even when a step above
                        // throws.
                        web.AllowUnsafeUpdates = false;
                    }
                }
            });
        }

        /// <summary>
        /// Static method to create config list
        /// </summary>
        public static void CreateConfigList()
        {
            SPAdministrationWebApplication centralWeb = SPAdministrationWebApplication.Local;
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite site = centralWeb.Sites[0])
                using (SPWeb web = site.OpenWeb())
                {
                    SPList configList = null;
                    // Looking a list up by title throws when it does not exist; the catch leaves
                    // configList null so the list is created.
                    try
                    {
                        configList = web.Lists["XSPMT Config"];
                    }
                    catch
                    {
                    }

                    if (configList == null)
                    {
                        // Create the list.
                        web.AllowUnsafeUpdates = true;
                        web.Lists.Add("XSPMT Config", "Configurations for XSPMT Banner", SPListTemplateType.GenericList);
                        // The list is fetched again after Add so the new columns and settings are
                        // applied to the created list.
                        configList = web.Lists["XSPMT Config"];
                        AddField("Activated", configList, SPFieldType.Boolean);
                        AddField("BannerHTML", configList, SPFieldType.Note);
                        AddField("SiteID", configList, SPFieldType.Guid);
                        configList.OnQuickLaunch = false;
                        configList.Update();
                        // Seeding happens only when the list is first created, so site collections
                        // added later get their rows from the constructor.
                        InitializeConfigList(configList);
                        web.AllowUnsafeUpdates = false;
                    }
                }
            });
        }

        private static void AddField(string pFieldName, SPList configList, SPFieldType pFieldType)
        {
            SPFieldCollection fields = configList.Fields;
            // Existing columns are skipped, so calling this twice does not add a duplicate field.
            if (!fields.ContainsField(pFieldName))
            {
                // Add returns the internal column name, which GetField needs to find the new
                // field; the column is created as required.
                string internalColumnName = configList.Fields.Add(pFieldName, pFieldType, true);
                SPField field = fields.GetField(internalColumnName);
                SPView view = configList.DefaultView;
                SPViewFieldCollection viewFields = view.ViewFields;
                viewFields.Add(field);
                view.Update();
            }
        }

        private static void InitializeConfigList(SPList configList)
        {
            SPFarm farm = SPFarm.Local;
            if (farm != null)
            {
                SPListItem item;
                // An empty name selects the farm's default web service, whose web applications are
                // walked below.
                SPWebService service = farm.Services.GetValue<SPWebService>(string.Empty);
                foreach (SPWebApplication webApp in service.WebApplications)
                {
                    if (!webApp.IsAdministrationWebApplication)
                    {
                        foreach (SPSite site in webApp.Sites)
                        {
                            item = configList.Items.Add();
                            item["Title"] = site.Url;
                            item["Activated"] = false;
                            item["BannerHTML"] = "<div align=\"center\" style=\"border:3px;background-color:yellow;\"><font face=\"Arial\"><br/>Final Migration of <a href=\"http://www.abc.com/\">http://www.abc.com/</a> to <a href=\"http://www.xyz.com/\">http://www.xyz.com/</a> is scheduled on <br/>{Start time here} to {End time here}.<br/><br/>Thank you for your co-operation.</font></div>";
                            item["SiteID"] = site.ID;
                            item.Update();
                            // Each SPSite from the enumeration is disposed once its row is saved.
                            site.Dispose();
                        }
                    }
                }
            }
        }
    }
}
