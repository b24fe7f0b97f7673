<%@ Page Language="C#" %>
<%@ Register TagPrefix="wp" Namespace="AjaxConnectedPageViewer" Assembly="AjaxConnectedPageViewer" %>
<%@ Import Namespace="Microsoft.SharePoint.WebPartPages" %>
<script runat="server">
    // Does SharePoint's part for a page that holds both web parts and a saved connection between them.
    protected void Page_Init(object sender, EventArgs e)
    {
        SPWebPartConnection.Connect(UrlList, "Cell_Provider_Interface_WPQ_", PageViewer, "Cell_Consumer_Interface_WPQ_");
    }
</script>
<html>
<head><title>AjaxConnectedPageViewer</title></head>
<body>
    <form runat="server">
        <asp:ScriptManager ID="ScriptManager" runat="server" />
        <wp:AjaxUrlListWP ID="UrlList" runat="server" />
        <wp:AjaxPageViewerWP ID="PageViewer" runat="server" Height="600" />
    </form>
</body>
</html>
