// The example: does SharePoint's part for the two banner parts, on the SharePoint stand-in in
// stubs/, with real ASP.NET pages.
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

/// <summary>
/// A farm and its pages in one ASP.NET app domain; each member is one thing a farm administrator
/// or a visitor does.
/// </summary>
public class BannerHost : MarshalByRefObject
{
    /// <summary>The parts, each named by its assembly.</summary>
    public const string OlderPart = "Dorvinex.Sharepoint.XSPMT.BannerFeatures", V4Part = "XSPMTFeaturesV4";

    private readonly SPWebApplication intranet = new SPWebApplication();

    /// <summary>
    /// An empty farm: Central Administration at http://ca:2013 with one site collection, and the
    /// content web application http://intranet.
    /// </summary>
    public BannerHost()
    {
        SPAdministrationWebApplication centralAdministration = new SPAdministrationWebApplication();
        centralAdministration.Sites.Add("http://ca:2013");
        SPFarm.Local = new SPFarm();
        SPFarm.Local.Services.GetValue<SPWebService>(string.Empty).WebApplications.AddRange(new[] { centralAdministration, intranet });
    }

    /// <summary>A new host in an ASP.NET hosting environment whose physicalFolder/bin holds the assemblies.</summary>
    public static BannerHost Start(string physicalFolder)
    {
        return (BannerHost)ApplicationHost.CreateApplicationHost(typeof(BannerHost), "/", physicalFolder);
    }

    public void AddSite(string url)
    {
        intranet.Sites.Add(url);
    }

    /// <summary>Runs the feature receiver of OlderPart or V4Part, as SharePoint does on activation.</summary>
    public void Activate(string part)
    {
        SPFeatureReceiver receiver = part == OlderPart
            ? new Dorvinex.Sharepoint.XSPMT.BannerFeatures.BannerFeatureReceiver()
            : (SPFeatureReceiver)new XSPMTFeaturesV4.Features.BannerFeature.BannerFeatureEventReceiver();
        receiver.FeatureActivated(new SPFeatureReceiverProperties());
    }

    /// <summary>What an administrator does in the list's edit form for the row of siteUrl.</summary>
    public void SwitchOn(string siteUrl, string html)
    {
        foreach (SPListItem item in ConfigList().Items.Where(item => Convert.ToString(item["Title"]) == siteUrl))
        {
            item["Activated"] = true;
            item["BannerHTML"] = html;
            item.Update();
        }
    }

    /// <summary>A GET or POST for url, through a page that holds the part's banner control and a line of content.</summary>
    public string Render(string part, string method, string url)
    {
        Page page = new Page();
        page.Controls.Add(part == OlderPart
            ? new Dorvinex.Sharepoint.XSPMT.BannerFeatures.BannerControl()
            : (Control)new XSPMTFeaturesV4.ControlTemplates.XSPMTFeaturesV4.BannerControl());
        page.Controls.Add(new LiteralControl("<p>Page content</p>"));
        Uri uri = new Uri(url);
        StringWriter output = new StringWriter();
        HttpContext context = new HttpContext(
            new HttpRequest(uri.AbsolutePath, uri.GetLeftPart(UriPartial.Path), uri.Query.TrimStart('?')),
            new HttpResponse(output));
        context.Request.RequestType = method;
        page.ProcessRequest(context);
        context.Response.Flush();
        return output.ToString();
    }

    /// <summary>The rows of "XSPMT Config" as its default view shows them, under a header of its columns.</summary>
    public string ListView()
    {
        SPList list = ConfigList();
        string[] columns = list.DefaultView.ViewFields.ToArray();
        return string.Join(Environment.NewLine, new[] { string.Join(" | ", columns) }
            .Concat(list.Items.Select(item => string.Join(" | ", columns.Select(column => item[column])))));
    }

    private static SPList ConfigList()
    {
        return SPAdministrationWebApplication.Local.Sites[0].OpenWeb().Lists["XSPMT Config"];
    }

    /// <summary>Renders each URL given (one after the word POST as a POST) through both parts.</summary>
    public static void Main(string[] args)
    {
        BannerHost host = Start(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\')));
        host.AddSite("http://intranet");
        host.AddSite("http://intranet/sites/hr");
        host.Activate(OlderPart);
        host.Activate(V4Part);
        host.SwitchOn("http://intranet/sites/hr", "&lt;b&gt;HR moves to the new farm on Friday&lt;/b&gt;");
        host.AddSite("http://intranet/sites/projects");
        string method = "GET";
        foreach (string arg in args)
        {
            if (arg == "POST")
            {
                method = "POST";
                continue;
            }
            foreach (string part in new[] { OlderPart, V4Part })
            {
                Console.WriteLine("{0} {1} {2}: {3}", part, method, arg, host.Render(part, method, arg));
            }
            method = "GET";
        }
        Console.WriteLine(host.ListView());
    }
}
