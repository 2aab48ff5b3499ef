/*
 * Drives both banner parts through BannerHost, each test on a fresh host laid out by NewHost, and
 * checks page output through Render and the config list through ListView. Rows splits that listing
 * into a header line followed by one line per item, so most assertions compare whole rows or their
 * leading columns.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>Each job of both parts, driven through the example's host on a new, empty farm.</summary>
public class BannerJobsTests
{
    private const string Content = "<p>Page content</p>";
    private const string Hr = "http://intranet/sites/hr";

    private static BannerHost NewHost(params string[] sites)
    {
        // The parent of the test's base directory, so that its bin folder holds the assemblies as
        // Start expects.
        BannerHost host = BannerHost.Start(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\')));
        foreach (string site in sites)
        {
            host.AddSite(site);
        }
        return host;
    }

    private static string[] Rows(BannerHost host)
    {
        return host.ListView().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
    }

    [Theory, InlineData(BannerHost.OlderPart), InlineData(BannerHost.V4Part)]
    public void ActivationBuildsTheListOnceWithASwitchedOffRowPerContentSite(string part)
    {
        BannerHost host = NewHost("http://intranet", Hr);
        host.Activate(part);
        string[] rows = Rows(host);
        Assert.Equal("Title | Activated | BannerHTML | SiteID", rows[0]);
        Assert.Equal(new[] { "http://intranet | False", Hr + " | False" },
            rows.Skip(1).Select(row => string.Join(" | ", row.Split(new[] { " | " }, StringSplitOptions.None).Take(2))));

        // Activating again, by either part, must leave the list and its rows exactly as they were.
        host.Activate(BannerHost.OlderPart);
        host.Activate(BannerHost.V4Part);
        Assert.Equal(rows, Rows(host));
    }

    [Theory, InlineData(BannerHost.OlderPart), InlineData(BannerHost.V4Part)]
    public void BannerShowsDecodedOnlyOnGetsOfTheSwitchedOnSitesAspxPages(string part)
    {
        BannerHost host = NewHost("http://intranet", Hr);
        host.Activate(part);
        host.SwitchOn(Hr, "&lt;b&gt;Moving on Friday&lt;/b&gt;");
        Assert.Equal("<b>Moving on Friday</b>" + Content, host.Render(part, "GET", Hr + "/default.aspx"));

        Assert.Equal(Content, host.Render(part, "GET", "http://intranet/default.aspx"));
        Assert.Equal(Content, host.Render(part, "POST", Hr + "/default.aspx"));
        Assert.Equal(Content, host.Render(part, "GET", Hr + "/_layouts/vsmenu.aspx"));
        Assert.Equal(Content, host.Render(part, "GET", Hr + "/Shared Documents/plan.docx"));
    }

    [Theory, InlineData(BannerHost.OlderPart), InlineData(BannerHost.V4Part)]
    public void NewSiteGetsOneSwitchedOffDefaultRowOnItsFirstView(string part)
    {
        BannerHost host = NewHost("http://intranet");
        host.Activate(part);
        host.AddSite("http://intranet/sites/projects");
        Assert.Equal(Content, host.Render(part, "GET", "http://intranet/sites/projects/default.aspx"));
        host.Render(part, "GET", "http://intranet/sites/projects/Pages/home.aspx");

        string[] rows = Rows(host);
        // Three rows are the header, intranet and projects, so the second view of projects added
        // no row of its own.
        Assert.Equal(3, rows.Length);
        Assert.StartsWith("http://intranet/sites/projects | False | <div align=\"center\"", rows[2]);
        Assert.Contains("Final Migration of", rows[2]);
    }

    [Theory, InlineData(BannerHost.OlderPart), InlineData(BannerHost.V4Part)]
    public void PageStillRendersWithoutTheListOrASiteCollection(string part)
    {
        BannerHost host = NewHost("http://intranet");
        // Before activation the list doesn't exist, yet the page still renders its content alone.
        Assert.Equal(Content, host.Render(part, "GET", "http://intranet/default.aspx"));

        host.Activate(part);
        // A URL under no site collection must render only the content and add no row.
        Assert.Equal(Content, host.Render(part, "GET", "http://elsewhere/default.aspx"));
        Assert.Equal(2, Rows(host).Length);
    }
}
