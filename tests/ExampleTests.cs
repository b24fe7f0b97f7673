/*
 * Tests the connected link-list and page-viewer parts in two ways. ExampleSite starts the
 * example's serve script under bash and polls its page until it answers. IClassFixture makes xUnit
 * build one ExampleSite for all of ExampleTests and dispose it after them. ExampleTests read that
 * first page and send Microsoft Ajax partial postbacks built by hand. PartTests need no server:
 * they create parts directly, render them, or run a bare Page through its lifecycle.
 */
namespace AjaxConnectedPageViewer.Tests
{
    using System;
    using System.Collections.Specialized;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using Microsoft.SharePoint.WebPartPages.Communication;
    using Xunit;

    // Serves example/ on loopback, as its README command does, for the tests of the jobs.
    public sealed class ExampleSite : IDisposable
    {
        public const string Url = "http://127.0.0.1:8080/Default.aspx";
        public readonly string Page;
        private readonly Process serve;

        public ExampleSite()
        {
            // The path climbs four directories from the test build output to reach example/serve.
            string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../example/serve");
            serve = Process.Start(new ProcessStartInfo("bash", script) { UseShellExecute = false });
            // The page is fetched every 500 ms until it succeeds. After two minutes the when
            // filter stops catching WebException, so construction throws and every fixture test
            // fails.
            for (DateTime until = DateTime.Now.AddMinutes(2); Page == null; Thread.Sleep(500))
            {
                try { Page = new WebClient().DownloadString(Url); }
                catch (WebException) when (DateTime.Now < until) { }
            }
        }

        public void Dispose()
        {
            // kill sends its default signal to the bash process only, then the fixture waits for
            // that process to exit.
            Process.Start("kill", serve.Id.ToString()).WaitForExit();
            serve.WaitForExit();
        }
    }

    public class ExampleTests : IClassFixture<ExampleSite>
    {
        private readonly ExampleSite site;

        public ExampleTests(ExampleSite site) { this.site = site; }

        [Fact]
        public void ProviderShowsTheLinksAndViewerIsEmptyBeforeAPick()
        {
            Assert.Contains("<b>Choose a link from below:</b>", site.Page);
            Assert.Contains("value=\"http://www.norrelor.com\"", site.Page);
            Assert.Contains("value=\"http://www.yahoo.com\"", site.Page);
            Assert.Contains("value=\"http://www.google.com\"", site.Page);
            // Before any pick, the viewer shows "Empty" and an IFRAME with no src attribute.
            Assert.Contains("<b>Empty</b><IFRAME id=\"PageViewer_iFramePageViewer\" width=\"100%\" height=\"100%\" frameborder=\"0\"></IFRAME>", site.Page);
        }

        [Fact]
        public void EachPickRefreshesTheViewerAsynchronously()
        {
            string page = site.Page;
            foreach (string pick in new[] { "yahoo", "google" })
            {
                // The radio comes from the first full page, which never changes, and its id, name
                // and URL value are captured.
                Match radio = Regex.Match(site.Page, "id=\"(UrlList_\\w+)\" type=\"radio\" name=\"(UrlList\\$\\w+)\" value=\"(http://www\\." + pick + "\\.com)\"");
                NameValueCollection form = new NameValueCollection();
                // The pattern matches both full-page hidden inputs and the
                // |hiddenField|name|value| records of a delta response. This lets the second pick
                // reuse the __ fields returned by the first async reply. Values stop at a quote or
                // pipe, and HtmlDecode undoes entity encoding from the markup.
                foreach (Match field in Regex.Matches(page, "(?:name=\"|\\|hiddenField\\|)(__\\w+)(?:\" id=\"\\w+\" value=\"|\\|)([^\"|]*)"))
                    form[field.Groups[1].Value] = WebUtility.HtmlDecode(field.Groups[2].Value);
                form[radio.Groups[2].Value] = radio.Groups[3].Value;
                // The value names the update panel and the triggering control, as partial
                // postbacks send it. With __ASYNCPOST and the X-MicrosoftAjax header, the server
                // answers in pipe-delimited delta format instead of a whole page.
                form["ScriptManager"] = "UrlList$updatePanel1|" + radio.Groups[1].Value;
                form["__EVENTTARGET"] = radio.Groups[1].Value;
                form["__ASYNCPOST"] = "true";
                WebClient client = new WebClient();
                client.Headers["X-MicrosoftAjax"] = "Delta=true";
                page = Encoding.UTF8.GetString(client.UploadValues(ExampleSite.Url, form));
                // The viewer's updatePanel record in the delta must hold an IFRAME whose src is
                // the URL just picked.
                Assert.Matches("\\|updatePanel\\|PageViewer_updatePanel2\\|[^|]*src=\"" + radio.Groups[3].Value + "\"", page);
            }
        }

        [Fact]
        public void FixupScriptStandsOnceWithBothParts()
        {
            // Both parts put the fixup on the page, yet the script must appear exactly once.
            Assert.Single(Regex.Matches(site.Page, "_spOriginalFormAction = document.forms\\[0\\].action; _spSuppressFormOnSubmitWrapper=true;"));
        }
    }

    public class PartTests
    {
        // A page that runs its parts' lifecycle up to PreRender, and renders nothing.
        private class PageNotRendered : Page
        {
            /// <summary>
            /// Base OnPreRenderComplete is not called, so the PreRenderComplete event never fires,
            /// and Render writes nothing to the response.
            /// </summary>
            protected override void OnPreRenderComplete(EventArgs e) { }
            protected override void Render(HtmlTextWriter writer) { }
        }

        [Theory]
        [InlineData(typeof(AjaxUrlListWP))]
        [InlineData(typeof(AjaxPageViewerWP))]
        public void PartNotConnectedRendersOnlyNotConnected(Type part)
        {
            StringWriter html = new StringWriter();
            ((Control)Activator.CreateInstance(part)).RenderControl(new HtmlTextWriter(html));
            Assert.Contains("<FONT COLOR='RED'>Not Connected.</FONT>", html.ToString());
        }

        [Fact]
        public void ViewerBuiltBeforeTheCellCameShowsTheLink()
        {
            AjaxPageViewerWP viewer = new AjaxPageViewerWP();
            new Page().Controls.Add(viewer);
            // The connected part is null. Only the interface names and run location matter for the
            // viewer's state here.
            viewer.PartCommunicationConnect("Cell_Consumer_Interface_WPQ_", null, "Cell_Provider_Interface_WPQ_", ConnectionRunAt.Client);
            // Control.FindControl calls EnsureChildControls, so the IFRAME is built before the
            // cell arrives. The test checks that a later CellReady still reaches the built
            // control.
            viewer.FindControl("iFramePageViewer");
            viewer.CellReady(null, new CellReadyEventArgs { Cell = "http://www.yahoo.com" });
            StringWriter html = new StringWriter();
            viewer.RenderControl(new HtmlTextWriter(html));
            Assert.Contains("frameborder=\"0\" src=\"http://www.yahoo.com\"></IFRAME>", html.ToString());
            Assert.DoesNotContain("Empty", html.ToString());
        }

        [Theory]
        [InlineData(typeof(AjaxUrlListWP))]
        [InlineData(typeof(AjaxPageViewerWP))]
        public void FixupRewritesSharePointsFormOnSubmit(Type part)
        {
            Page page = new PageNotRendered();
            HtmlForm form = new HtmlForm();
            form.Attributes["onsubmit"] = "return _spFormOnSubmitWrapper();";
            page.Controls.Add(form);
            form.Controls.Add(new ScriptManager());
            form.Controls.Add((Control)Activator.CreateInstance(part));
            // ProcessRequest runs the page lifecycle on a synthetic request, and the response is
            // written to TextWriter.Null.
            page.ProcessRequest(new HttpContext(new HttpRequest("Default.aspx", "http://127.0.0.1/Default.aspx", ""), new HttpResponse(TextWriter.Null)));
            // The leading "return " must be removed from SharePoint's handler, leaving only the
            // wrapper call.
            Assert.Equal("_spFormOnSubmitWrapper();", form.Attributes["onsubmit"]);
        }
    }
}
