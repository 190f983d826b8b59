/*
 * Tests Wnl's feed reading and HTML rendering against XML served by a real loopback HTTP listener.
 * Serve stores XML under a fresh path in a shared dictionary and returns its URL. Item and Feed
 * build RSS text with escaped entities, a fixed pubDate and an optional media block, and Items
 * reads it back through Wnl.ReadXml. Rendering tests run kingNews inside InPage and check the HTML
 * by counting substrings.
 */
using MELVODEX;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Hosting;
using System.Xml.Linq;
using Xunit;

namespace MELVODEX.Tests {
    public class WnlTests {
        // A loopback listener serves each feed at its own path; any other path answers 404.
        static readonly ConcurrentDictionary<string, string> feeds = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Static initializers run in textual order, so feeds exists before the listener loop reads
        /// it; every test shares this one listener and prefix.
        /// </summary>
        static readonly string prefix = StartListener();

        static string StartListener() {
            // Binding to port 0 lets the OS pick a free port; the probe is stopped at once so
            // HttpListener can bind the same number.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            HttpListener listener = new HttpListener();
            // HttpListener requires each prefix to end in a slash.
            string _prefix = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(_prefix);
            listener.Start();
            Task.Run(() => {
                while (listener.IsListening) {
                    // GetContext blocks until a request arrives, so requests are answered one at a
                    // time on this background task.
                    HttpListenerContext ctx = listener.GetContext();
                    string xml;
                    // AbsolutePath leaves out any query string, so the key is just "/feed0.xml"
                    // and the like.
                    if (feeds.TryGetValue(ctx.Request.Url.AbsolutePath, out xml)) {
                        byte[] body = Encoding.UTF8.GetBytes(xml);
                        ctx.Response.ContentType = "text/xml";
                        ctx.Response.OutputStream.Write(body, 0, body.Length);
                    } else {
                        ctx.Response.StatusCode = 404;
                    }
                    // Closing sends the response; the 404 case goes out with an empty body.
                    ctx.Response.Close();
                }
            });
            return _prefix;
        }

        static string Serve(string xml) {
            // The path comes from the current count: the first call gives "/feed0.xml", the next
            // "/feed1.xml".
            string path = "/feed" + feeds.Count + ".xml";
            feeds[path] = xml;
            // prefix ends in "/" and path starts with one, so trimming avoids a double slash.
            return prefix.TrimEnd('/') + path;
        }

        static string Item(int n, string category, bool media) {
            // Escaped entities let tests check decoded values such as "Title 1 & more" and their
            // re-escaped form in HTML; category may hold a comma-separated list.
            return "<item><title>Title " + n + " &amp; more</title><link>http://example.test/" + n + "?a=1&amp;b=2</link>"
                + "<description>&lt;b&gt;text " + n + "&lt;/b&gt;</description><author>Ann &lt;a@b&gt;</author>"
                + "<category>" + category + "</category><pubDate>13 Dec 2026 10:00:00</pubDate>"
                + (media ? "<media:content url=\"http://img.test/" + n + ".jpg\"><media:title>mt</media:title>"
                    + "<media:thumbnail url=\"http://img.test/t" + n + ".jpg\"/></media:content>" : "")
                + "</item>";
        }

        static string Feed(params string[] items) {
            // The root declares the media prefix so media:content and its children parse.
            return "<rss xmlns:media=\"http://search.yahoo.com/mrss/\"><channel>" + string.Join("", items) + "</channel></rss>";
        }

        static List<XElement> Items(params string[] items) {
            // A cap of 100 is above every item count used here.
            return Wnl.ReadXml(Serve(Feed(items)), "item", 100);
        }

        // kingNews reads HttpContext.Current.Request.Url, as in a page; set it only while the HTML is written.
        static string InPage(Func<string> write) {
            // A request for news.aspx at application path "/" with an empty query; its output goes
            // to a discarded StringWriter.
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("/", Path.GetTempPath(), "news.aspx", "", new StringWriter()));
            try {
                return write();
            } finally {
                HttpContext.Current = null;
            }
        }

        static int Count(string text, string part) {
            // Splitting and subtracting one counts non-overlapping hits: "a<divb<div" splits into
            // 3 pieces, giving 2.
            return text.Split(new[] { part }, StringSplitOptions.None).Length - 1;
        }

        // Every div is closed, and each newsPage holds the given number of articles.
        static void AssertPages(string html, params int[] articles) {
            Assert.Equal(Count(html, "<div"), Count(html, "</div>"));
            Assert.EndsWith("</div><div id=\"paging\" class=\"text-center\"></div>", html);
            // The piece before the first page opener holds no page, so Skip(1) drops it; five
            // items give pieces [lead, page1, page2] and counts 4, 1.
            string[] pages = html.Split(new[] { "<div class=\"newsPage\" >" }, StringSplitOptions.None);
            Assert.Equal(articles, Array.ConvertAll(pages, page => Count(page, "<article class=\"post\">")).Skip(1));
        }

        public WnlTests() {
            // Fixes date text such as "Dec 13, 2026" and "12/13/2026" regardless of machine
            // culture.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        [Fact]
        public void ReadXml_ReturnsNamedElementsInOrder_CappedByQty() {
            string url = Serve("<rss><channel><item><title>a</title></item><item><title>b</title></item><item><title>c</title></item><item><title>d</title></item></channel></rss>");
            // Elements come back in document order, and qty keeps only the first ones.
            Assert.Equal(new[] { "a", "b", "c", "d" }, Wnl.ReadXml(url, "item", 10).ConvertAll(e => e.Element("title").Value));
            Assert.Equal(new[] { "a", "b" }, Wnl.ReadXml(url, "item", 2).ConvertAll(e => e.Element("title").Value));
        }

        [Fact]
        public void ReadXml_CountsItems() {
            // The one-argument overload returns the item count instead of the elements.
            Assert.Equal(3, Wnl.ReadXml(Serve(Feed(Item(1, "a", true), Item(2, "b", false), Item(3, "c", false)))));
        }

        [Fact]
        public void LoadXml_SelectsByXPath_IgnoringDtd_CappedByQty() {
            // The inline DOCTYPE checks that LoadXml still parses; the predicate matches category
            // text exactly, so only items 1 and 3 qualify.
            string url = Serve("<!DOCTYPE rss [<!ELEMENT rss ANY>]>" + Feed(Item(1, "Arts", false), Item(2, "News", false), Item(3, "Arts", false)));
            Assert.Equal(new[] { "Title 1 & more", "Title 3 & more" }, Wnl.LoadXml(url, "//item[category='Arts']", 10).ConvertAll(e => e.Element("title").Value));
            Assert.Single(Wnl.LoadXml(url, "//item", 1));
        }

        [Fact]
        public void UnreadableFeed_GivesEmptyResult() {
            string bad = Serve("not xml");
            // prefix ends in a slash, so this asks for an unregistered path and gets 404;
            // "~/news.xml" is app-relative and no HttpContext is set here.
            string missing = prefix + "missing.xml";
            foreach (string url in new[] { bad, missing, "~/news.xml" }) {
                Assert.Empty(Wnl.ReadXml(url, "item", 10));
                Assert.Equal(0, Wnl.ReadXml(url));
                Assert.Empty(Wnl.LoadXml(url, "//item", 10));
            }
        }

        [Fact]
        public void YahooRssItem_ReadsFieldsDatesAndMedia_WithFallbacks() {
            // A full item with media and two categories, a bare item with an ISO date and no link,
            // and an item with only a title.
            List<XElement> items = Items(Item(1, "News,Sports", true), "<item><title>bare</title><pubDate>2026-01-05</pubDate></item>",
                "<item><title>undated</title></item>");
            Wnl.YahooRssItem full = new Wnl.YahooRssItem(items[0]);
            Assert.Equal("Title 1 & more", full.title);
            // The description is entity-decoded once, so "&lt;b&gt;" becomes "<b>".
            Assert.Equal("<b>text 1</b>", full.description);
            Assert.Equal("http://example.test/1?a=1&b=2", full.link);
            Assert.Equal("Dec 13, 2026", full.pubDate);
            // The pubDate "13 Dec 2026 10:00:00" parses to a Sunday.
            Assert.Equal("Sunday, 13 December 2026", full.longdate);
            Assert.Equal("12/13/2026", full.shortdate);
            Assert.Equal("Dec", full.month);
            Assert.Equal("13", full.twodigitday);
            Assert.Equal("2026", full.year);
            Assert.True(full.hasMedia);
            Assert.Equal("http://img.test/1.jpg", full.murl);
            Assert.Equal("mt", full.mtitle);
            // Where the feed lacks an element, the expected value is the field or element name
            // itself: mdesc and mkey here, link and category on bare, pubDate on the undated item.
            Assert.Equal("mdesc", full.mdesc);
            Assert.Equal("http://img.test/t1.jpg", full.mthumb);
            Assert.Equal("mkey", full.mkey);
            // original is a separate element whose XML text equals the source item.
            Assert.NotSame(items[0], full.original);
            Assert.Equal(items[0].ToString(), full.original.ToString());
            Assert.Equal("<li><a href=\"/a\">b</a></li>", full.ToListItemWithLink("/a", "b"));

            Wnl.YahooRssItem bare = new Wnl.YahooRssItem(items[1]);
            Assert.False(bare.hasMedia);
            Assert.Null(bare.murl);
            // The ISO date "2026-01-05" is reformatted to the same short form.
            Assert.Equal("Jan 05, 2026", bare.pubDate);
            Assert.Equal("link", bare.link);
            Assert.Equal("category", bare.childNodeValue("category"));
            Assert.True(bare.elementExists("title"));
            Assert.False(bare.elementExists("link"));
            Assert.Equal("pubDate", new Wnl.YahooRssItem(items[2]).pubDate);
        }

        [Fact]
        public void DisplayNews_All_WritesEveryItemInPagesOfFour() {
            List<XElement> items = Items(Item(1, "News,Sports", true), Item(2, "a", false), Item(3, "b", false), Item(4, "c", false), Item(5, "d", false));
            string html = InPage(() => new Wnl.kingNews().displayNews(items, "all"));
            Assert.StartsWith("<div class=\"news\"><div class=\"newsPage\" >", html);
            // Five items fill one page of four and one of one.
            AssertPages(html, 4, 1);
            // Link and title are re-escaped in attributes and text, while the description is
            // emitted as raw markup.
            Assert.Contains("<a href=\"http://example.test/1?a=1&amp;b=2\" class=\"transicion\">Title 1 &amp; more</a>", html);
            Assert.Contains("<img src=\"http://img.test/1.jpg\" class=\"img-responsive\" alt=\"Title 1 &amp; more\">", html);
            Assert.Contains("<p><b>text 1</b></p>", html);
            Assert.Contains("Dec 13, 2026<i class=\"fa fa-user\"> </i ><a href=\"#\">Ann &lt;a@b&gt;</a>", html);
            // "News,Sports" splits on the comma into one link each, joined by ", " and closed with
            // a period.
            Assert.Contains("<a class=\"nw_cat\" href=\"#\">News</a>, <a class=\"nw_cat\" href=\"#\">Sports</a>.", html);
            // "All" matches "all" regardless of case and yields identical output.
            Assert.Equal(html, InPage(() => new Wnl.kingNews().displayNews(items, "All")));

            // Exactly four items give one full page and no empty page after it.
            AssertPages(InPage(() => new Wnl.kingNews().displayNews(items.GetRange(0, 4), "all")), 4);
        }

        [Fact]
        public void DisplayNews_Category_KeepsMatchingItemsOnly() {
            List<XElement> items = Items(Item(1, "News,Sports", true), Item(2, "sports", false), Item(3, "Arts", false),
                Item(4, "Sports", false), Item(5, "Sports", false), Item(6, "sports", false));
            // Items 1, 2, 4, 5 and 6 match: case is ignored and each comma-separated category
            // counts, so five items give pages of 4 and 1.
            string html = InPage(() => new Wnl.kingNews().displayNews(items, "Sports"));
            AssertPages(html, 4, 1);
            Assert.DoesNotContain("Title 3 ", html);
            Assert.Contains("Title 2 &amp; more", html);
            // With no match the news div stays empty, with no newsPage inside.
            Assert.Equal("<div class=\"news\"></div><div id=\"paging\" class=\"text-center\"></div>",
                InPage(() => new Wnl.kingNews().displayNews(items, "Weather")));
        }

        [Fact]
        public void FooterHighlights_ThumbnailOnlyWithMedia() {
            // Called without InPage, so no HttpContext is needed; each item gets a media div, but
            // only item 1 has a thumbnail image at 75×75.
            string html = new Wnl.kingNews().footerHighlights(Items(Item(1, "a", true), Item(2, "b", false)));
            Assert.Equal(2, Count(html, "<div class=\"media\">"));
            Assert.Equal(1, Count(html, "<img"));
            Assert.Contains("<a class=\"pull-left\" href=\"http://example.test/1?a=1&amp;b=2\"><img class=\"media-object\" src=\"http://img.test/t1.jpg\" width=\"75\" height=\"75\" alt=\"Title 1 &amp; more\"></a>", html);
            Assert.Contains("<small>Dec 13, 2026</small>", html);
        }

        [Fact]
        public void PostHighlights_ThumbnailOnlyWithMedia() {
            // Same shape as the footer, but with list items and an 80×80 thumbnail.
            string html = new Wnl.kingNews().postHighlights(Items(Item(1, "a", true), Item(2, "b", false)));
            Assert.Equal(2, Count(html, "<li class=\"media\">"));
            Assert.Equal(1, Count(html, "<img"));
            Assert.Contains("<a class=\"pull-left\" href=\"http://example.test/1?a=1&amp;b=2\"><img class=\"media-object\" src=\"http://img.test/t1.jpg\" width=\"80\" height=\"80\" alt=\"Title 1 &amp; more\"></a>", html);
        }

        [Fact]
        public void Library_ListsLinkedTitlesAndDescriptions() {
            // One item renders as a link around an h4 title, followed by the raw description in a
            // paragraph.
            Assert.Equal("<a href=\"http://example.test/1?a=1&amp;b=2\"><h4>Title 1 &amp; more</h4></a><p><b>text 1</b></p>",
                new Wnl.kingNews().library(Items(Item(1, "a", true))));
        }
    }
}
