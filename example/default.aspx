<%@ Page Language="C#" %>
<%@ Register TagPrefix="KeywordsSpellChecker" Namespace="KeywordsSpellChecker_CN" Assembly="KeywordsSpellChecker_CN" %>
<%@ Register TagPrefix="SearchPlusSolution" Namespace="SearchPlusSolution" Assembly="SearchPlusSolution" %>
<%@ Register TagPrefix="SearchList" Namespace="SearchListWebPart" Assembly="SearchListWebPart" %>
<%-- Plays MOSS's search results page: its search box, its result statistics and the SearchPlus web parts. --%>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        // The search box posts the form; MOSS answers with the results page for that query.
        string k = Request.Form["ctl00$SearchBox$InputKeywords"];
        if (k != null) Response.Redirect("default.aspx?k=" + HttpUtility.UrlEncode(k));
    }
</script>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>Search</title>
    <script>
        // SearchListWebPart's script calls Internet Explorer's document.all.tags.
        if (!document.all.tags) document.all.tags = function (name) { return document.getElementsByTagName(name); };
    </script>
</head>
<body>
    <form id="aspnetForm" runat="server">
        <input type="text" name="ctl00$SearchBox$InputKeywords" value="<%: Request.QueryString["k"] %>" />
        <input type="submit" name="ctl00$SearchBox$Go" value="Search" />
        <div id="SRST">Results 1-10 of about 2,345. Your search took 0.25 seconds.</div>
        <KeywordsSpellChecker:KeywordsSpellChecker_CN runat="server" ID="KeywordsSpellChecker"
            SearchPlusConnectionString="server=127.0.0.1;database=SearchPlus;user id=searchplus;password=searchplus" />
        <SearchPlusSolution:KeywordsSpellChecker_CN runat="server" ID="SearchPlusSolution"
            SearchPlusConnectionString="server=127.0.0.1;database=SearchPlus;user id=searchplus;password=searchplus" />
        <%-- SaveResultWebPart's script counts with a global i, which SearchListWebPart's script then sets for itself. --%>
        <SearchList:SaveResultWebPart runat="server" ID="SaveResult" ServiceURL="SearchList.ashx" />
        <SearchList:SearchListWebPart runat="server" ID="SearchList" ServiceURL="SearchList.ashx" />
    </form>
</body>
</html>
