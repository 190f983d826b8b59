<%@ Page Language="C#" %>
<%@ Import Namespace="MELVODEX" %>
<%@ Import Namespace="System.Collections.Generic" %>
<%@ Import Namespace="System.Xml.Linq" %>
<%
    string path = "news.xml";
    string cat = Request.QueryString["cat"] ?? "all";
    List<XElement> items = Wnl.ReadXml(path, "item", 20);
    Wnl.kingNews news = new Wnl.kingNews();
%>
<!DOCTYPE html>
<html>
<head><title>News</title></head>
<body>
<p>Items in the feed: <%= Wnl.ReadXml(path) %>. Items with media: <%= Wnl.LoadXml(path, "//item[*[local-name()='content']]", 20).Count %>.</p>
<%= news.displayNews(items, cat) %>
<ul><%= news.postHighlights(items) %></ul>
<%= news.footerHighlights(items) %>
<%= news.library(items) %>
</body>
</html>
