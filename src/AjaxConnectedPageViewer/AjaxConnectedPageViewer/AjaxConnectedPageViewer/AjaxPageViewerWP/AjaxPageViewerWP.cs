namespace AjaxConnectedPageViewer
{
    #region Namespaces
    using System;
    using System.Runtime.CompilerServices;
    using System.Web.UI;
    using Microsoft.SharePoint.Utilities;
    using Microsoft.SharePoint.WebPartPages;
    using Microsoft.SharePoint.WebPartPages.Communication;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    #endregion  // Namespaces


    /// <summary>
    /// Consumer half of a client-side cell connection. It shows the URL it receives from the
    /// provider in an IFRAME inside an UpdatePanel.
    /// </summary>
    public class AjaxPageViewerWP : WebPart, ICellConsumer
    {
        #region Private members (for storing property states)
        // Event handler for creation of the list of known providers.
        private event CellConsumerInitEventHandler cellConsumerInitHandler;
        private bool webpartConnected;
        private String connectedFieldName;
        private String ContentLink;
        private UpdatePanel updatePanel2;
        #endregion


        #region Implementation of ICellConsumer

        public event CellConsumerInitEventHandler CellConsumerInit
        {
            // Synchronized locks the instance, so concurrent add and remove calls on the handler
            // field cannot lose a subscription.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { cellConsumerInitHandler += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { cellConsumerInitHandler -= value; }
        }


        public override void EnsureInterfaces()
        {
            // The part only counts as connected if this interface name matches the string tested
            // in PartCommunicationConnect.
            this.RegisterInterface("Cell_Consumer_Interface_WPQ_", "ICellConsumer", -1, ConnectionRunAt.Client, this, "Cell_Consumer_Client_Interface_WPQ_", "Cell Consumer", "Cell Consumer Description");
        }

        public override ConnectionRunAt CanRunAt()
        {
            return ConnectionRunAt.Client;
        }

        public override void PartCommunicationConnect(String interfaceName, WebPart connectedPart, String connectedInterfaceName, ConnectionRunAt runAt)
        {
            if (interfaceName == "Cell_Consumer_Interface_WPQ_")
            {
                webpartConnected = true;
            }
        }

        // This method is called by the provider to pass initialization data.  All known
        // consumers then fire the consumer init event, passing this data to interested
        // consumers in their own Web Parts.
        public void CellProviderInit(object sender, CellProviderInitEventArgs cellProviderInitArgs)
        {
            // The provider's field name is HTML-encoded before it is stored and passed back out in
            // PartCommunicationInit.
            connectedFieldName = SPEncode.HtmlEncode(cellProviderInitArgs.FieldName);
        }


        public override void PartCommunicationInit()
        {
            // Init data goes out only when a connection exists and someone is subscribed.
            // Otherwise there is no one to notify.
            if (webpartConnected && cellConsumerInitHandler != null)
            {
                CellConsumerInitEventArgs eventArgs = new CellConsumerInitEventArgs();
                eventArgs.FieldName = connectedFieldName;
                cellConsumerInitHandler(this, eventArgs);
            }
        }

        // Called by the provider to supply data.
        public void CellReady(object sender, CellReadyEventArgs cellReadyArgs)
        {
            // If your provider can pass some sort of unknown cell data that you would like
            // to display, you can store it locally and convert it to a string in the RenderWebPart
            // method.  This sample is passing only strings, so we will just store the cell.
            if (cellReadyArgs.Cell != null)
            {
                ContentLink = cellReadyArgs.Cell.ToString();
                // If child controls are not built yet, CreateChildControls reads ContentLink
                // itself. An empty link leaves the current view as it is.
                if (ChildControlsCreated && !String.IsNullOrEmpty(ContentLink))
                {
                    // Controls built before the cell came show "Empty" and an IFRAME with no src: give it the link.
                    HtmlGenericControl iFramePageViewer = (HtmlGenericControl)FindControl("iFramePageViewer");
                    // A missing src means the controls were built with the "Empty" literal at
                    // index 1, after the logo at index 0. That literal is removed once, before src
                    // is set, so later cells do not remove the IFRAME.
                    if (iFramePageViewer.Attributes["src"] == null)
                        updatePanel2.ContentTemplateContainer.Controls.RemoveAt(1);
                    iFramePageViewer.Attributes["src"] = ContentLink;
                }
            }
        }
        #endregion


        /// <summary>
        /// Makes sure the AJAX UpdatePanelkScriptRegistration is run correctly.
        /// </summary>
        private void EnsureUpdatePanelFixups()
        {
            if (this.Page.Form != null)
            {
                // The "return _spFormOnSubmitWrapper();" is fine with initial UpdatePanel load 
                // but causes problems when the Event is triggered... as it does a full postback.
                // Alternative we can remove the onsubmit handler function and _spFormOnSubmitWrapper()
                // will be called after _spSuppressFormOnSubmitWrapper flag is set below.
                if (this.Page.Form.Attributes["onsubmit"] == "return _spFormOnSubmitWrapper();")
                    this.Page.Form.Attributes["onsubmit"] = "_spFormOnSubmitWrapper();";
            }

            // The _spSuppressFormOnSubmitWrapper flag suppresses a native OnSubmit
            // which causes the form post to occur normally (not Ajax). The flag gets cleared by
            // SharePoint after each use _spFormOnSubmitWrapper.
            //
            // See: http://blogs.msdn.com/sharepoint/archive/2008/01/31/update-panels-in-sharepoint-web-parts.aspx
            //
            ScriptManager.RegisterStartupScript(this, typeof(AjaxUrlListWP),
                "UpdatePanelFixup", @"_spOriginalFormAction = document.forms[0].action; _spSuppressFormOnSubmitWrapper=true;", true);
        }

        // Web Parts with ASP.net UpdatePanel controls must call ScriptManager.RegisterStartupScript()
        // in order for them to work in SharePoint. You should never call RegisterStartupScript in Web Parts
        // because that method is for non-SharePoint ASP.net using Page PostBack's. 
        //
        // See: http://blogs.msdn.com/sharepoint/archive/2008/01/31/update-panels-in-sharepoint-web-parts.aspx
        //
        protected override void CreateChildControls()
        {
            // Both parts register the fixup script under the same type and key, so ScriptManager
            // emits it once per page even when both parts are present.
            EnsureUpdatePanelFixups();

            updatePanel2 = new UpdatePanel();
            updatePanel2.ID = "updatePanel2";
            // Always refreshes this panel on every asynchronous postback, including the one raised
            // by the provider's list. That is how a new link reaches the IFRAME.
            updatePanel2.UpdateMode = UpdatePanelUpdateMode.Always;
            updatePanel2.ContentTemplateContainer.Controls.Add(new LiteralControl("<img height='70' src='/_layouts/images/NorreLorLogo.jpg'></br>"));
            // Create an IFRAME to represent the content from the SelectedURL data.
            HtmlGenericControl iFramePageViewer = new HtmlGenericControl("IFRAME");
            iFramePageViewer.ID = "iFramePageViewer";
            iFramePageViewer.Attributes.Add("width", "100%");
            iFramePageViewer.Attributes.Add("height", "100%");
            iFramePageViewer.Attributes.Add("frameborder", "0");
            // The order matters here. With no link, the "Empty" literal is added before the
            // IFRAME, at the index CellReady removes.
            if (!String.IsNullOrEmpty(ContentLink))
            {
                iFramePageViewer.Attributes.Add("src", ContentLink);
            }
            else
            {
                updatePanel2.ContentTemplateContainer.Controls.Add(new LiteralControl("<b>Empty</b>"));
            }
            updatePanel2.ContentTemplateContainer.Controls.Add(iFramePageViewer);


            this.Controls.Add(updatePanel2);
        }

        protected override void RenderWebPart(HtmlTextWriter output)
        {
            // An unconnected part renders only a warning. Its panel is still built but never
            // written.
            if (webpartConnected)
            {
                updatePanel2.RenderControl(output);
            }
            else
            {
                output.Write("<FONT COLOR='RED'>Not Connected.</FONT>");
            }
        }
    }
}
