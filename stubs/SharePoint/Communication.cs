// Stands in for SharePoint: the cell interfaces by which connected web parts talk.
namespace Microsoft.SharePoint.WebPartPages.Communication
{
    using System;

    /// <summary>
    /// Only Client is defined here, while SharePoint's enum also has Server, ServerAndClient and
    /// None.
    /// </summary>
    public enum ConnectionRunAt { Client }

    public class CellProviderInitEventArgs : EventArgs { public String FieldName; }

    public class CellConsumerInitEventArgs : EventArgs { public String FieldName; }

    public class CellReadyEventArgs : EventArgs { public Object Cell; }

    public delegate void CellProviderInitEventHandler(Object sender, CellProviderInitEventArgs cellProviderInitArgs);

    public delegate void CellConsumerInitEventHandler(Object sender, CellConsumerInitEventArgs cellConsumerInitArgs);

    public delegate void CellReadyEventHandler(Object sender, CellReadyEventArgs cellReadyArgs);

    public interface ICellProvider
    {
        event CellProviderInitEventHandler CellProviderInit;
        event CellReadyEventHandler CellReady;
        void CellConsumerInit(Object sender, CellConsumerInitEventArgs cellConsumerInitEventArgs);
    }

    public interface ICellConsumer
    {
        event CellConsumerInitEventHandler CellConsumerInit;
        void CellProviderInit(Object sender, CellProviderInitEventArgs cellProviderInitArgs);
        void CellReady(Object sender, CellReadyEventArgs cellReadyArgs);
    }
}

namespace Microsoft.SharePoint.Utilities
{
    using System;
    using System.Web;

    // Stands in for SharePoint's encoder, handing on to ASP.NET's.
    public static class SPEncode
    {
        public static String HtmlEncode(String value) { return HttpUtility.HtmlEncode(value); }
    }
}
