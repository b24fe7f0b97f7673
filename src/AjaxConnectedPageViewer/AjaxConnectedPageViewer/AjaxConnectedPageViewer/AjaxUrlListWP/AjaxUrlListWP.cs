namespace AjaxConnectedPageViewer
{
    #region Namespaces
    using System;
    using System.Runtime.CompilerServices;
    using System.Web.UI;
    using Microsoft.SharePoint.WebPartPages;
    using Microsoft.SharePoint.WebPartPages.Communication;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    #endregion  // Namespaces



    /// <summary>
    /// Provider half of the connection. It offers the value of the selected radio item as a cell
    /// under the field name "MyURL".
    /// </summary>
    public class AjaxUrlListWP : WebPart, ICellProvider
    {
        #region Private members (for storing property states)
        // Event handler for creation of the list of known consumers.
        private event CellProviderInitEventHandler cellProviderInitHandler;

        // Event will fire when the provider has data for a consumer.
        private event CellReadyEventHandler cellReadyHandler;
        private bool webpartConnected;
        private bool send_data = false;
        private RadioButtonList MyURLs;
        private UpdatePanel updatePanel1;
        #endregion


        #region Implementation of ICellProvider
        public event CellProviderInitEventHandler CellProviderInit
        {
            // Synchronized locks the instance, so concurrent add and remove calls on each handler
            // field cannot lose a subscription.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { cellProviderInitHandler += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { cellProviderInitHandler -= value; }
        }

        public event CellReadyEventHandler CellReady
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { cellReadyHandler += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { cellReadyHandler -= value; }
        }


        // This event handler receives connected consumers and their field names.
        // If a provider cannot deal with all requesting consumers, the provider
        // can ask for only those it feels it can successfully supply.
        public void CellConsumerInit(object sender, CellConsumerInitEventArgs cellConsumerInitEventArgs)
        {
        }


        public override void EnsureInterfaces()
        {
            // The part only counts as connected if this interface name matches the string tested
            // in PartCommunicationConnect.
            this.RegisterInterface("Cell_Provider_Interface_WPQ_", "ICellProvider", -1, ConnectionRunAt.Client, this, "Cell_Provider_Client_Interface_WPQ_", "Cell Provider", "Cell Provider Description");
        }

        public override ConnectionRunAt CanRunAt()
        {
            return ConnectionRunAt.Client;
        }

        public override void PartCommunicationConnect(String interfaceName, WebPart connectedPart, String connectedInterfaceName, ConnectionRunAt runAt)
        {
            if (interfaceName == "Cell_Provider_Interface_WPQ_")
            {
                webpartConnected = true;
            }
        }

        public override void PartCommunicationInit()
        {
            if (webpartConnected && cellProviderInitHandler != null)
            {
                CellProviderInitEventArgs eventArgs = new CellProviderInitEventArgs();
                // Consumers receive this name in their CellProviderInit and send it back in their
                // own init event.
                eventArgs.FieldName = "MyURL";
                cellProviderInitHandler(this, eventArgs);
            }
        }

        public override void PartCommunicationMain()
        {
            if (webpartConnected && cellReadyHandler != null)
            {
                CellReadyEventArgs eventArgs = new CellReadyEventArgs();
                // send_data is set only by the list's SelectedIndexChanged handler. A plain page
                // load or an unrelated postback therefore sends no link.
                if (send_data && !String.IsNullOrEmpty(MyURLs.SelectedValue))
                {
                    // Supply a string as the cell.
                    eventArgs.Cell = MyURLs.SelectedValue;
                }
                else
                {
                    // An empty string is sent rather than null. The consumer skips a null cell but
                    // stores an empty one, clearing its link, so controls it builds afterwards
                    // show its "Empty" view.
                    eventArgs.Cell = "";
                }
                cellReadyHandler(this, eventArgs);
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
            EnsureUpdatePanelFixups();

            updatePanel1 = new UpdatePanel();
            updatePanel1.ID = "updatePanel1";
            // Conditional means this panel refreshes only when its own controls post back, not on
            // every asynchronous postback on the page.
            updatePanel1.UpdateMode = UpdatePanelUpdateMode.Conditional;
            MyURLs = new RadioButtonList();
            MyURLs.Items.Add(new ListItem("NorreLor, Inc.", "http://www.norrelor.com"));
            MyURLs.Items.Add(new ListItem("Yahoo", "http://www.yahoo.com"));
            MyURLs.Items.Add(new ListItem("Google", "http://www.google.com"));
            // AutoPostBack posts on each selection change. Inside the UpdatePanel that postback is
            // asynchronous, and it is what raises the handler that sets send_data.
            MyURLs.AutoPostBack = true;
            MyURLs.SelectedIndexChanged += new System.EventHandler(MyURLs_SelectedIndexChanged);

            updatePanel1.ContentTemplateContainer.Controls.Add(new LiteralControl("<img height='70' src='/_layouts/images/NorreLorLogo.jpg'></br>"));
            updatePanel1.ContentTemplateContainer.Controls.Add(new LiteralControl("<b>Choose a link from below:</b></br>"));
            // Supply your controls to the UpdatePanel controls.ContentTemplateContainer collection.
            updatePanel1.ContentTemplateContainer.Controls.Add(MyURLs);

            this.Controls.Add(updatePanel1);
        }

        protected override void RenderWebPart(HtmlTextWriter output)
        {
            // An unconnected part renders only a warning. Its list is still built but never
            // written.
            if (webpartConnected)
            {
                updatePanel1.RenderControl(output);
            }
            else
            {
                output.Write("<FONT COLOR='RED'>Not Connected.</FONT>");
            }
        }

        private void MyURLs_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The flag is an instance field, so it starts false on each request and is true only
            // after a real selection change.
            send_data = true;
        }
    }
}
