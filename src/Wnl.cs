/*
 * Reads RSS-style XML from a web URL or a site-relative path and turns its items into HTML
 * fragments for a news page. Wnl's static readers return raw XElements, each capped at a requested
 * count; XmlItem and YahooRssItem copy one element and pull its text and media fields into
 * properties; kingNews feeds the element lists through YahooRssItem and concatenates markup. Every
 * reader needs a live HttpContext for relative paths, and kingNews methods read the request
 * context too. Reader failures are swallowed, so callers get an empty or partial list, or zero,
 * instead of an exception.
 */
using MELVODEX;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace MELVODEX {
    public class Wnl {
        /// <summary>
        /// Streams the document and collects up to _qty elements whose name equals _element, at any
        /// depth after the root; the reader never loads the whole file, so large feeds stay cheap
        /// when only a few items are wanted.
        /// </summary>
        public static List<XElement> ReadXml(string _url, string _element, int _qty) {
            List<XElement> xItems = new List<XElement>() { };
            try {
                // Anything starting with "http" is opened as a URL; anything else is treated as an
                // application-relative path and mapped to a physical file through the current
                // request's server, so a call outside a request fails and is swallowed below.
                string url = (_url.StartsWith("http")) ? _url : System.Web.HttpContext.Current.Server.MapPath(_url);
                using (XmlReader reader = XmlReader.Create(url)) {
                    reader.MoveToContent();
                    // The count check in both loops stops reading as soon as _qty elements are
                    // held; a _qty of zero or less returns an empty list without collecting
                    // anything.
                    while (reader.Read() && xItems.Count() < _qty) {

                        if (reader.NodeType == XmlNodeType.Element) {
                            // XNode.ReadFrom consumes the whole element and leaves the reader on
                            // the next node, so this inner loop keeps taking consecutive
                            // same-named siblings without going back through the outer Read.
                            while (reader.NodeType == XmlNodeType.Element && reader.Name == _element && xItems.Count() < _qty) {
                                // The result is a detached element with its full subtree, so it
                                // stays usable after the reader is disposed.
                                XElement el = XNode.ReadFrom(reader) as XElement;
                                if (el != null) {
                                    xItems.Add(el);
                                }
                            }
                        }
                    }
                }
            } catch (Exception e) { }
            // On any exception the list holds whatever was collected before the failure, so
            // callers cannot tell a short feed from a broken one.
            return xItems;
        }
        /// <summary>
        /// Counts every element named "item" anywhere below the root, using the same URL-or-path
        /// rule as above; returns 0 when the source cannot be opened and a partial count if reading
        /// fails midway.
        /// </summary>
        public static int ReadXml(string _url) {
            int count = 0;
            try {
                string url = (_url.StartsWith("http")) ? _url : System.Web.HttpContext.Current.Server.MapPath(_url);
                using (XmlReader reader = XmlReader.Create(url)) {
                    reader.MoveToContent();
                    while (reader.Read()) {
                        if (reader.NodeType == XmlNodeType.Element) {
                            if (reader.Name == "item") {
                                count += 1;
                            }
                        }
                    }
                }
            } catch (Exception e) { }
            return count ;
        }
        /// <summary>
        /// Loads the whole document into memory and applies an XPath query, then keeps the first
        /// _qty matches in document order; prefer this over the streaming reader when the selection
        /// depends on structure, not just a tag name.
        /// </summary>
        public static List<XElement> LoadXml(string _url, string _xpath, int _qty) {
            List<XElement> xItems = new List<XElement>() { };
            try{
                string url = (_url.StartsWith("http")) ? _url : System.Web.HttpContext.Current.Server.MapPath(_url);
                // Ignoring the DTD lets documents that declare one load without DTD processing
                // instead of the reader refusing them.
                using (XmlReader reader = XmlReader.Create(url, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore })) {
                    XDocument doc = XDocument.Load(reader);
                    // Take makes a _qty larger than the match count harmless: with 3 matches and
                    // _qty 10, three elements come back.
                    xItems.AddRange(doc.XPathSelectElements(_xpath).Take(_qty).ToList());
                }
            } catch(Exception e) {
            }
            return xItems;
        }
        /// <summary>
        /// Wraps one XML element and offers child lookups by local name; subclasses read their
        /// fields through these helpers.
        /// </summary>
        public class XmlItem {
            public XElement originalElement = null;
            public XElement original {
                get { return originalElement; }
            }
            public string childNodeValue(string _nodename) {
                // When the child is absent the node name itself is returned, so a missing title
                // yields the text "title"; callers see a non-null string in both cases.
                return originalElement.Element(_nodename) != null ? originalElement.Element(_nodename).Value : _nodename;
            }
            public bool elementExists(string ename) {
                return originalElement.Element(ename) != null ? true : false;
            }
            public XmlItem() {
            }
            /// <summary>
            /// The XElement copy constructor deep-copies the element, so later edits to the wrapper
            /// or the source do not affect each other.
            /// </summary>
            public XmlItem(XElement _originalElement) {
                originalElement = new XElement(_originalElement);

            }
            /// <summary>
            /// Builds a single list item from the two arguments exactly as passed.
            /// </summary>
            public string ToListItemWithLink(string _link, string _title) {
                return string.Format("<li><a href=\"{0}\">{1}</a></li>", _link, _title);
            }
        }
        /// <summary>
        /// Maps one RSS item element to string properties, including media-namespace content fields
        /// that are set only when the item has a media content child.
        /// </summary>
        public class YahooRssItem : XmlItem {
            public XElement media {
                get;
                set;
            }
            /// <summary>
            /// True exactly when the constructor found a content element in the media namespace;
            /// the m* properties stay null when this is false.
            /// </summary>
            public bool hasMedia {
                get {
                    return (media != null) ? true : false;
                }
            }
            public string title {
                get;
                set;
            }
            public string description {
                get;
                set;
            }
            public string link {
                get;
                set;
            }
            public string author {
                get;
                set;
            }
            public string category {
                get;
                set;
            }
            public string pubDate {
                get;
                set;
            }
            public string murl {
                get;
                set;
            }
            public string mtitle {
                get;
                set;
            }
            public string mdesc {
                get;
                set;
            }
            public string mkey {
                get;
                set;
            }
            public string mthumb {
                get;
                set;
            }
            /// <summary>
            /// Every date property below reparses pubDate on each call, using the current culture;
            /// after construction pubDate already holds the reformatted text, so these parse that
            /// text rather than the feed's original value.
            /// </summary>
            public DateTime DateObject {
                get{ return DateTime.Parse(pubDate); }
            }
            /// <summary>
            /// Produces the "MMM dd, yyyy" text that the constructor stores back into pubDate.
            /// </summary>
            public string monthyear {
                get { return DateObject.ToString("MMM dd, yyyy"); }
            }
            public string longdate {
                get { return DateObject.ToString("D"); }
            }
            public string shortdate {
                get { return DateObject.ToString("d"); }
            }
            public string month {
                get { return DateObject.ToString("MMM"); }
            }
            public string twodigitday {
                get { return DateObject.ToString("dd"); }
            }
            public string year {
                get { return DateObject.ToString("yyyy"); }
            }
            /// <summary>
            /// Field initializers run before the constructor body, so this namespace is ready when
            /// the constructor reads media children.
            /// </summary>
            public XNamespace yahooMediaNS = XNamespace.Get("http://search.yahoo.com/mrss/");
            public XNamespace MelvodexNS = XNamespace.Get("http://omniupdate.com/XSL/Variables");
            public YahooRssItem() : base() {
            }
            /// <summary>
            /// Each text property falls back to its own name when the matching child is missing,
            /// which is why rendered output can show words like "author" for absent data.
            /// </summary>
            public YahooRssItem(XElement item) : base(item) {
                title = childNodeValue("title");
                description = childNodeValue("description");
                link = childNodeValue("link");
                author = childNodeValue("author");
                category = childNodeValue("category");
                pubDate = childNodeValue("pubDate");
                // When a pubDate child exists its value is parsed and replaced by the "MMM dd,
                // yyyy" form; text that DateTime.Parse cannot read throws here and escapes the
                // constructor into the rendering method.
                pubDate = elementExists("pubDate") ? monthyear : pubDate;
                // Lookup is by the media namespace, so a plain content element without that
                // namespace leaves media null and hasMedia false.
                media = item.Element(yahooMediaNS + "content");
                if (hasMedia) {
                    // Missing media parts fall back to the property's own name, matching the
                    // childNodeValue convention.
                    murl = media.Attribute("url") != null ? media.Attribute("url").Value : "murl";
                    mtitle = media.Element(yahooMediaNS + "title") != null ? media.Element(yahooMediaNS + "title").Value : "mtitle";
                    mdesc = media.Element(yahooMediaNS + "description") != null ? media.Element(yahooMediaNS + "description").Value : "mdesc";
                    // Only the thumbnail element's presence is checked; its url attribute is then
                    // read directly.
                    mthumb = media.Element(yahooMediaNS + "thumbnail") != null ? media.Element(yahooMediaNS + "thumbnail").Attribute("url").Value : "mthumb";
                    mkey = media.Element(yahooMediaNS + "keyword") != null ? media.Element(yahooMediaNS + "keyword").Value : "mkey";
                }
            }
        }
        /// <summary>
        /// Renders lists of feed elements as HTML strings; each method wraps every element in a
        /// YahooRssItem and appends fixed markup.
        /// </summary>
        public class kingNews {
            public kingNews() {

            }
            /// <summary>
            /// Groups articles into pages of four inside newsPage divs and adds an empty paging
            /// div, presumably filled in on the client side.
            /// </summary>
            public string newsBox(List<XElement> elements) {
                string _output = "";
                string currentFolder = System.Web.HttpContext.Current.Request.Url.AbsolutePath; 
                int i = 0;
                _output += "<div class=\"news\">";
                foreach (var item in elements) {
                    //Call class inside Wnl that handles Yahoo RSS
                    Wnl.YahooRssItem xri = new Wnl.YahooRssItem(item);
                    // A page div opens before the first article of each group; i counts articles
                    // in the current page.
                    if (i == 0) {
                        _output += ("<div class=\"newsPage\" >");
                    }
                    i += 1;
                    
                    _output += "<article class=\"post\">";
                    _output += "        <div class=\"panel panel-primary\">";
                    _output += "            <div class=\"panel-heading\"><a href=\"" + System.Web.HttpUtility.HtmlEncode(xri.link) + "\" class=\"transicion\">" + System.Web.HttpUtility.HtmlEncode(xri.title) + "</a></div>";
                    if (xri.hasMedia) {
                        _output += "            <img src=\"" + System.Web.HttpUtility.HtmlEncode(xri.murl) + "\" class=\"img-responsive\" alt=\"" + System.Web.HttpUtility.HtmlEncode(xri.title) + "\">";
                    }
                    _output += "            <div class=\"panel-body\">";
                    _output += "                <p>" + xri.description + "</p>";
                    _output += "            </div>";

                    _output += "            <div class=\"panel-footer\">";
                    _output += "                <div class=\"row\">";
                    _output += "                    <div class=\"col-lg-10 col-md-9 col-sm-8\">";
                    _output += "                          <i class=\"fa fa-clock-o\"></i>" + xri.pubDate +
                               "<i class=\"fa fa-user\"> </i ><a href=\"#\">" + System.Web.HttpUtility.HtmlEncode(xri.author);
                    _output += "</a> <i class=\"fa fa-folder-open\"></i>";
                    // Categories are split on commas only, so surrounding spaces are kept in each
                    // label: "a, b" gives "a" and " b".
                    string[] cat = xri.category.Split(',');
                    for(int j = 0; j < cat.Length ; j++)
                    {
                        _output += "<a class=\"nw_cat\" href=\"#\">";
                        _output += System.Web.HttpUtility.HtmlEncode(cat[j]);
                        _output += "</a>";
                        // The last category is followed by a period and the others by a comma and
                        // space, so "a,b" renders as a, b.
                        if(j == (cat.Length - 1))
                            _output += ".";
                        else
                            _output += ", ";

                    }
                    _output += "                    </div>";
                    _output += "                    <div class=\"col-lg-2 col-md-3 col-sm-4\">";
                    _output += "                        <a href=\"" + System.Web.HttpUtility.HtmlEncode(xri.link) + "\" class=\"pull-right\">Read more &raquo;</a>";
                    _output += "                    </div>";
                    _output += "                </div>";
                    _output += "           </div>";

                    _output += "       </div>";
                    _output += "   </article>";

                    
                    // Closing at four and resetting keeps pages full: with six items, the first
                    // page closes here after four.
                    if (i == 4) {
                        _output += "</div>";
                        i = 0;
                    }
               
                }
                // Closes the last page when it has fewer than four articles, as with the remaining
                // two of six; with zero items no page div was opened, so none is closed.
                if ( i != 0) {
                    _output += "</div>";
                }
                _output += "</div>";
                // Emitted even when no articles were written, so the page always has the paging
                // container.
                _output += "<div id=\"paging\" class=\"text-center\"></div>";
                
                return _output;
            }

            /// <summary>
            /// Same page-of-four layout as newsBox, but only items whose category text matches cats
            /// are written and counted, so pages stay full after filtering.
            /// </summary>
            public string categoryBox(List<XElement> elements, string cats) {
                string _output = "";
                string currentFolder = System.Web.HttpContext.Current.Request.Url.AbsolutePath;
                int i = 0;
                _output += "<div class=\"news\">";
                foreach (var item in elements) {
                    //Call class inside Wnl that handles Yahoo RSS
                    Wnl.YahooRssItem xri = new Wnl.YahooRssItem(item);
                    // This is a substring test, tried first with cats lowercased and then as
                    // given: cats "Art" matches "art" and also "arts" or "Artists".
                    if ((xri.category.Contains(cats.ToLower()) || xri.category.Contains(cats)))
                    {
                        if (i == 0)
                        {
                            _output += ("<div class=\"newsPage\" >");
                        }
                        i += 1;

                        _output += "<article class=\"post\">";
                        _output += "        <div class=\"panel panel-primary\">";
                        _output += "            <div class=\"panel-heading\"><a href=\"" + System.Web.HttpUtility.HtmlEncode(xri.link) + "\" class=\"transicion\">" + System.Web.HttpUtility.HtmlEncode(xri.title) + "</a></div>";
                        if (xri.hasMedia)
                        {
                            _output += "            <img src=\"" + System.Web.HttpUtility.HtmlEncode(xri.murl) + "\" class=\"img-responsive\" alt=\"" + System.Web.HttpUtility.HtmlEncode(xri.title) + "\">";
                        }
                        _output += "            <div class=\"panel-body\">";
                        _output += "                <p>" + xri.description + "</p>";
                        _output += "            </div>";

                        _output += "            <div class=\"panel-footer\">";
                        _output += "                <div class=\"row\">";
                        _output += "                    <div class=\"col-lg-10 col-md-9 col-sm-8\">";
                        _output += "                          <i class=\"fa fa-clock-o\"></i>" + xri.pubDate +
                                   "<i class=\"fa fa-user\"> </i ><a href=\"#\">" + System.Web.HttpUtility.HtmlEncode(xri.author);
                        _output += "</a> <i class=\"fa fa-folder-open\"></i> ";
                        string[] cat = xri.category.Split(',');
                        for (int j = 0; j < cat.Length; j++)
                        {
                            _output += "<a class=\"nw_cat\" href=\"#\">";
                            _output += System.Web.HttpUtility.HtmlEncode(cat[j]);
                            _output += "</a>";

                            if (j == (cat.Length - 1))
                                _output += ".";
                            else
                                _output += ", ";
                        }
                        _output += "                    </div>";
                        _output += "                    <div class=\"col-lg-2 col-md-3 col-sm-4\">";
                        _output += "                        <a href=\"" + System.Web.HttpUtility.HtmlEncode(xri.link) + "\" class=\"pull-right\">Read more &raquo;</a>";
                        _output += "                    </div>";
                        _output += "                </div>";
                        _output += "           </div>";

                        _output += "       </div>";
                        _output += "   </article>";


                        if (i == 4)
                        {
                            _output += "</div>";
                            i = 0;
                        }
                    }
                }
                if (i != 0)
                {
                    _output += "</div>";
                }
                _output += "</div>";
                _output += "<div id=\"paging\" class=\"text-center\"></div>";


                return _output;
            }
            /// <summary>
            /// Only the exact strings "all" and "All" show every item; any other value, including
            /// "ALL", goes through the category filter.
            /// </summary>
            public string displayNews(List<XElement> elements, string cat) {
                if (cat == "all" || cat == "All")
                    return (newsBox(elements));

                else
                    return categoryBox(elements, cat);

            }
            /// <summary>
            /// Builds a flat list of media blocks with no paging; items with media get a 75 by 75
            /// thumbnail link, others get only the heading and date.
            /// </summary>
            public string footerHighlights(List<XElement> elements)
            {
                string _output = "";
                foreach (var item in elements)
                {
                    //Call class inside Wnl that handles Yahoo RSS
                    Wnl.YahooRssItem xri = new Wnl.YahooRssItem(item);
                    if(xri.hasMedia){
                        _output += "<div class=\"media\">";
                        _output += "            <a class=\"pull-left\" href=\"" + System.Web.HttpUtility.HtmlEncode(xri.link) + "\"><img class=\"media-object\" src=\"" + System.Web.HttpUtility.HtmlEncode(xri.mthumb) + "\" width=\"75\" height=\"75\" alt=\"" + System.Web.HttpUtility.HtmlEncode(xri.title) + "\"></a>";
                        _output += "            <div class=\"media-body\">";
                        _output += "                <h4 class=\"media-heading\"><a href=\"" + System.Web.HttpUtility.HtmlEncode(xri.link) + "\">" + System.Web.HttpUtility.HtmlEncode(xri.title) + "</a></h4>";
                        _output += "                <small>" + xri.pubDate + "</small>";
                        _output += "            </div>";
                        _output += " </div>";
                    } else{                      
                        _output += " <div class=\"media\">";
                        _output += "           <div class=\"media-body\">";
                        _output += "               <h4 class=\"media-heading\"><a href=\"" + System.Web.HttpUtility.HtmlEncode(xri.link) + "\">" + System.Web.HttpUtility.HtmlEncode(xri.title) + "</a></h4>";
                        _output += "               <small>" + xri.pubDate + "</small>";
                        _output += "          </div>";
                        _output += " </div>";
                    }
                }
                return _output;
            }
            /// <summary>
            /// Same as footerHighlights but emits list items, an 80 by 80 thumbnail and a paragraph
            /// heading, so the caller must supply the enclosing list element.
            /// </summary>
            public string postHighlights(List<XElement> elements)
            {
                string _output = "";
                foreach (var item in elements)
                {
                    //Call class inside Wnl that handles Yahoo RSS
                    Wnl.YahooRssItem xri = new Wnl.YahooRssItem(item);
                    if (xri.hasMedia)
                    {
                        _output += "<li class=\"media\">";
                        _output += "            <a class=\"pull-left\" href=\"" + System.Web.HttpUtility.HtmlEncode(xri.link) + "\"><img class=\"media-object\" src=\"" + System.Web.HttpUtility.HtmlEncode(xri.mthumb) + "\" width=\"80\" height=\"80\" alt=\"" + System.Web.HttpUtility.HtmlEncode(xri.title) + "\"></a>";
                        _output += "            <div class=\"media-body\">";
                        _output += "                <p class=\"media-heading\"><a href=\"" + System.Web.HttpUtility.HtmlEncode(xri.link) + "\">" + System.Web.HttpUtility.HtmlEncode(xri.title) + "</a></p>";
                        _output += "                <small>" + xri.pubDate + "</small>";
                        _output += "            </div>";
                        _output += " </li>";
                    }
                    else
                    {
                        _output += " <li class=\"media\">";
                        _output += "           <div class=\"media-body\">";
                        _output += "               <p class=\"media-heading\"><a href=\"" + System.Web.HttpUtility.HtmlEncode(xri.link) + "\">" + System.Web.HttpUtility.HtmlEncode(xri.title) + "</a></p>";
                        _output += "               <small>" + xri.pubDate + "</small>";
                        _output += "          </div>";
                        _output += " </li>";
                    }
                }
                return _output;
            }
            /// <summary>
            /// Emits a linked heading and the description for each item, with no grouping, media or
            /// date.
            /// </summary>
            public string library(List<XElement> elements)
            {
                string _output = "";
                foreach (var item in elements)
                {
                    //Call class inside Wnl that handles Yahoo RSS
                    Wnl.YahooRssItem xri = new Wnl.YahooRssItem(item);
                    _output += "<a href=\"" + System.Web.HttpUtility.HtmlEncode(xri.link) + "\"><h4>" + System.Web.HttpUtility.HtmlEncode(xri.title) + "</h4></a><p>" + xri.description + "</p>";

                }
                return _output;
            }


        }

    }
}
