// Stand-in for the SharePoint object model (namespace Microsoft.SharePoint): a plain in-memory
// version of the members this solution calls, since SharePoint Server can't be had here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public enum SPFieldType { Text, Note, Boolean, Guid }

    public enum SPListTemplateType { GenericList = 100 }

    public static class SPSecurity
    {
        public static void RunWithElevatedPrivileges(Action code)
        {
            // Runs the delegate under the caller's own identity, whereas SharePoint runs it with
            // the application pool account's rights.
            code();
        }
    }

    public abstract class SPFeatureReceiver
    {
        public virtual void FeatureActivated(SPFeatureReceiverProperties properties)
        {
        }
    }

    public class SPFeatureReceiverProperties
    {
    }

    /// <summary>A site collection; its lists are shared by every SPSite opened on it.</summary>
    public class SPSite : IDisposable
    {
        internal readonly SPListCollection Lists;

        public Guid ID { get; private set; }
        public string Url { get; private set; }

        internal SPSite(string url, Guid id, SPListCollection lists)
        {
            Url = url;
            ID = id;
            Lists = lists;
        }

        /// <summary>Opens the site collection with the longest URL that the given URL lies under.</summary>
        public SPSite(string requestUrl)
        {
            SPSite found = SPFarm.Local == null ? null : SPFarm.Local.WebService.WebApplications
                .SelectMany(webApp => webApp.Sites)
                .Where(site => requestUrl.Equals(site.Url, StringComparison.OrdinalIgnoreCase)
                    || requestUrl.StartsWith(site.Url + "/", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(site => site.Url.Length)
                .FirstOrDefault();
            if (found == null)
            {
                throw new FileNotFoundException("No site collection at " + requestUrl);
            }
            Url = found.Url;
            ID = found.ID;
            Lists = found.Lists;
        }

        public SPWeb OpenWeb()
        {
            // Every web opened here is a root web sharing the site collection's lists, whatever
            // URL the site was opened with; SharePoint's OpenWeb() opens the web at that URL.
            return new SPWeb(this);
        }

        /// <summary>
        /// Frees nothing here, unlike SharePoint, where disposing releases the site's unmanaged
        /// resources.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>The root web of a site collection.</summary>
    public class SPWeb : IDisposable
    {
        private readonly string serverRelativeUrl;

        public bool AllowUnsafeUpdates { get; set; }
        public SPListCollection Lists { get; private set; }

        internal SPWeb(SPSite site)
        {
            serverRelativeUrl = new Uri(site.Url).AbsolutePath.TrimEnd('/');
            Lists = site.Lists;
        }

        /// <summary>Finds a list by its server-relative URL, "&lt;web&gt;/Lists/&lt;title&gt;".</summary>
        public SPList GetList(string url)
        {
            SPList list = Lists.All.FirstOrDefault(l =>
                string.Equals(serverRelativeUrl + "/Lists/" + l.Title, url, StringComparison.OrdinalIgnoreCase));
            if (list == null)
            {
                throw new FileNotFoundException("No list at " + url);
            }
            return list;
        }

        public void Dispose()
        {
        }
    }

    public class SPListCollection
    {
        internal readonly List<SPList> All = new List<SPList>();

        public SPList this[string title]
        {
            get
            {
                SPList list = Find(title);
                if (list == null)
                {
                    throw new ArgumentException("No list titled " + title);
                }
                return list;
            }
        }

        /// <summary>Adds an empty list; a web holds one list a title.</summary>
        public void Add(string title, string description, SPListTemplateType templateType)
        {
            if (Find(title) != null)
            {
                throw new ArgumentException("A list titled " + title + " exists already");
            }
            All.Add(new SPList(title));
        }

        private SPList Find(string title)
        {
            return All.FirstOrDefault(l => string.Equals(l.Title, title, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class SPList
    {
        public string Title { get; private set; }
        public bool OnQuickLaunch { get; set; }
        public SPFieldCollection Fields { get; private set; }
        public SPView DefaultView { get; private set; }
        public SPListItemCollection Items { get; private set; }

        internal SPList(string title)
        {
            Title = title;
            Fields = new SPFieldCollection();
            Fields.Add("Title", SPFieldType.Text, true);
            DefaultView = new SPView();
            DefaultView.ViewFields.Add(Fields.GetField("Title"));
            Items = new SPListItemCollection(this, new List<SPListItem>());
        }

        /// <summary>Evaluates the one CAML form the callers build: Where / Eq / FieldRef, Value.</summary>
        public SPListItemCollection GetItems(SPQuery query)
        {
            XElement eq = XElement.Parse(query.Query).Element("Eq");
            string field = eq.Element("FieldRef").Attribute("Name").Value;
            string value = eq.Element("Value").Value;
            Fields.GetField(field);
            return new SPListItemCollection(this, Items.All
                .Where(item => string.Equals(Convert.ToString(item[field]), value, StringComparison.OrdinalIgnoreCase))
                .ToList());
        }

        /// <summary>
        /// Does nothing, since the list already lives in memory; in SharePoint, changes to list
        /// properties such as OnQuickLaunch are saved only by Update().
        /// </summary>
        public void Update()
        {
        }
    }

    public class SPListItemCollection : IEnumerable<SPListItem>
    {
        private readonly SPList list;
        internal readonly List<SPListItem> All;

        internal SPListItemCollection(SPList list, List<SPListItem> items)
        {
            this.list = list;
            All = items;
        }

        public int Count
        {
            get { return All.Count; }
        }

        public SPListItem this[int index]
        {
            get { return All[index]; }
        }

        /// <summary>A new item, which joins the list at its first Update().</summary>
        public SPListItem Add()
        {
            return new SPListItem(list);
        }

        public IEnumerator<SPListItem> GetEnumerator()
        {
            return All.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class SPListItem
    {
        private readonly SPList list;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal SPListItem(SPList list)
        {
            this.list = list;
        }

        public object this[string fieldName]
        {
            get
            {
                object value;
                return values.TryGetValue(fieldName, out value) ? value : null;
            }
            set { values[fieldName] = value; }
        }

        /// <summary>Saves the item; a single line of text holds 255 characters at most.</summary>
        public void Update()
        {
            SPField tooLong = list.Fields.All.FirstOrDefault(field =>
                field.Type == SPFieldType.Text && Convert.ToString(this[field.InternalName]).Length > 255);
            if (tooLong != null)
            {
                throw new ArgumentException("Field " + tooLong.InternalName + " holds 255 characters at most");
            }
            if (!list.Items.All.Contains(this))
            {
                list.Items.All.Add(this);
            }
        }
    }

    public class SPQuery
    {
        public string Query { get; set; }
    }

    public class SPField
    {
        public string InternalName { get; private set; }
        internal SPFieldType Type { get; private set; }

        internal SPField(string internalName, SPFieldType type)
        {
            InternalName = internalName;
            Type = type;
        }
    }

    public class SPFieldCollection
    {
        internal readonly List<SPField> All = new List<SPField>();

        public bool ContainsField(string fieldName)
        {
            return Find(fieldName) != null;
        }

        /// <summary>Adds a column and returns its internal name.</summary>
        public string Add(string displayName, SPFieldType type, bool required)
        {
            // Uses the display name as the internal name and ignores required; SharePoint can
            // return an internal name that differs from the display name, for instance with spaces
            // encoded.
            All.Add(new SPField(displayName, type));
            return displayName;
        }

        public SPField GetField(string internalName)
        {
            SPField field = Find(internalName);
            if (field == null)
            {
                throw new ArgumentException("No field " + internalName);
            }
            return field;
        }

        private SPField Find(string internalName)
        {
            return All.FirstOrDefault(f => string.Equals(f.InternalName, internalName, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class SPView
    {
        public SPViewFieldCollection ViewFields { get; private set; }

        internal SPView()
        {
            ViewFields = new SPViewFieldCollection();
        }

        /// <summary>
        /// Does nothing, because view fields added earlier already show; SharePoint saves view
        /// changes only on Update().
        /// </summary>
        public void Update()
        {
        }
    }

    /// <summary>The internal names of the columns that a view shows, in order.</summary>
    public class SPViewFieldCollection : IEnumerable<string>
    {
        private readonly List<string> names = new List<string>();

        public void Add(SPField field)
        {
            names.Add(field.InternalName);
        }

        public IEnumerator<string> GetEnumerator()
        {
            return names.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
