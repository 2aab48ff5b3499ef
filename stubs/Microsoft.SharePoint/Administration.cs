// Stand-in for the SharePoint object model (namespace Microsoft.SharePoint.Administration): a plain
// in-memory farm of web applications and site collections, laid out by the host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>The farm; Local stays null until the host lays one out.</summary>
    public class SPFarm
    {
        internal readonly SPWebService WebService = new SPWebService();

        public static SPFarm Local { get; set; }

        public SPServiceCollection Services
        {
            get { return new SPServiceCollection(this); }
        }
    }

    public class SPServiceCollection
    {
        private readonly SPFarm farm;

        internal SPServiceCollection(SPFarm farm)
        {
            this.farm = farm;
        }

        /// <summary>The farm's one web service goes by the empty name.</summary>
        public T GetValue<T>(string name) where T : class
        {
            return name == string.Empty ? farm.WebService as T : null;
        }
    }

    /// <summary>Lists every web application of the farm, Central Administration included.</summary>
    public class SPWebService
    {
        public List<SPWebApplication> WebApplications { get; private set; }

        internal SPWebService()
        {
            WebApplications = new List<SPWebApplication>();
        }
    }

    public class SPWebApplication
    {
        public SPSiteCollection Sites { get; private set; }

        public SPWebApplication()
        {
            Sites = new SPSiteCollection();
        }

        public bool IsAdministrationWebApplication
        {
            get { return this is SPAdministrationWebApplication; }
        }
    }

    public class SPAdministrationWebApplication : SPWebApplication
    {
        /// <summary>The Central Administration web application of the local farm.</summary>
        public static SPAdministrationWebApplication Local
        {
            get
            {
                return SPFarm.Local == null ? null
                    : SPFarm.Local.WebService.WebApplications.OfType<SPAdministrationWebApplication>().FirstOrDefault();
            }
        }
    }

    public class SPSiteCollection : IEnumerable<SPSite>
    {
        private readonly List<SPSite> sites = new List<SPSite>();

        public SPSite this[int index]
        {
            get { return sites[index]; }
        }

        /// <summary>Adds a site collection at the given URL, with a new ID and no lists.</summary>
        public SPSite Add(string url)
        {
            SPSite site = new SPSite(url.TrimEnd('/'), Guid.NewGuid(), new SPListCollection());
            sites.Add(site);
            return site;
        }

        public IEnumerator<SPSite> GetEnumerator()
        {
            return sites.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
