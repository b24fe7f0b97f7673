// Stands in for SharePoint: the web part base class, as a Panel (Mono's WebParts.WebPart does not render).
namespace Microsoft.SharePoint.WebPartPages
{
    using System;
    using System.Collections.Generic;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using Microsoft.SharePoint.WebPartPages.Communication;

    public class WebPart : Panel, INamingContainer
    {
        internal readonly Dictionary<String, Object> interfaces = new Dictionary<String, Object>();

        public virtual void EnsureInterfaces() { }

        public virtual ConnectionRunAt CanRunAt() { return ConnectionRunAt.Client; }

        public virtual void PartCommunicationConnect(String interfaceName, WebPart connectedPart, String connectedInterfaceName, ConnectionRunAt runAt) { }

        public virtual void PartCommunicationInit() { }

        public virtual void PartCommunicationMain() { }

        protected void RegisterInterface(String interfaceName, String interfaceType, int maxConnections, ConnectionRunAt runAtOptions,
            Object interfaceObject, String interfaceClientReference, String menuLabel, String description)
        {
            // Every argument except the name and the object is ignored, while SharePoint keeps the
            // type, connection limit, labels and description.
            interfaces[interfaceName] = interfaceObject;
        }

        protected override void RenderContents(HtmlTextWriter writer) { RenderWebPart(writer); }

        protected virtual void RenderWebPart(HtmlTextWriter output) { base.RenderContents(output); }
    }

    // Stands in for SharePoint: what its web part manager does for a saved connection of a cell provider to a cell consumer.
    public static class SPWebPartConnection
    {
        public static void Connect(WebPart provider, String providerInterfaceName, WebPart consumer, String consumerInterfaceName)
        {
            provider.EnsureInterfaces();
            consumer.EnsureInterfaces();
            provider.PartCommunicationConnect(providerInterfaceName, consumer, consumerInterfaceName, provider.CanRunAt());
            consumer.PartCommunicationConnect(consumerInterfaceName, provider, providerInterfaceName, consumer.CanRunAt());
            ICellProvider cellProvider = (ICellProvider)provider.interfaces[providerInterfaceName];
            ICellConsumer cellConsumer = (ICellConsumer)consumer.interfaces[consumerInterfaceName];
            cellProvider.CellProviderInit += cellConsumer.CellProviderInit;
            cellProvider.CellReady += cellConsumer.CellReady;
            cellConsumer.CellConsumerInit += cellProvider.CellConsumerInit;
            provider.Page.Load += delegate { provider.PartCommunicationInit(); consumer.PartCommunicationInit(); };
            provider.Page.LoadComplete += delegate { provider.PartCommunicationMain(); consumer.PartCommunicationMain(); };
        }
    }
}
