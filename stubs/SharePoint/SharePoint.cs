// Stand-in for SharePoint's server object model (Microsoft.SharePoint.dll), the host program that
// loads the web part and that cannot be had here. Only the members that FilterWebPart.cs and
// FieldsEditorPart.cs call, as plain in-memory classes: the site comes from the request's URL,
// and the web is the SPWeb that the hosting page puts in HttpContext.Items[typeof(SPWeb)].
using System;
using System.Collections.Generic;
using System.Web;

namespace Microsoft.SharePoint
{
    public class SPSite
    {
        /// <summary>
        /// Only records the URL's host and looks nothing up, so any URL works here, unlike
        /// SharePoint, whose constructor throws when no site collection exists at the URL.
        /// </summary>
        public SPSite(Uri url)
        {
            HostName = url.Host;
        }

        public string HostName { get; private set; }
    }

    public class SPWeb
    {
        public Dictionary<Guid, SPList> Lists { get; } = new Dictionary<Guid, SPList>();
    }

    public class SPList
    {
        public SPFieldCollection Fields { get; } = new SPFieldCollection();
        public Dictionary<Guid, SPView> Views { get; } = new Dictionary<Guid, SPView>();
        public List<SPListItem> Items { get; } = new List<SPListItem>();
    }

    /// <summary>
    /// Reading a field the item lacks throws KeyNotFoundException here, unlike SharePoint, whose
    /// item indexer throws ArgumentException for an unknown field name.
    /// </summary>
    public class SPListItem : Dictionary<string, object>
    {
    }

    public class SPView
    {
        public List<string> ViewFields { get; } = new List<string>();
    }

    public class SPFieldCollection : List<SPField>
    {
        public SPField GetField(string name)
        {
            return Find(field => field.Title == name || field.InternalName == name) ?? throw new ArgumentException(name);
        }

        public SPField GetFieldByInternalName(string internalName)
        {
            return Find(field => field.InternalName == internalName) ?? throw new ArgumentException(internalName);
        }
    }

    public class SPField
    {
        public string Title { get; set; }
        public string InternalName { get; set; }
    }

    public class SPFieldComputed : SPField
    {
        public string[] FieldReferences { get; set; }
    }

    public class SPFieldMultiChoice : SPField
    {
        public List<string> Choices { get; } = new List<string>();
    }

    public class SPFieldChoice : SPFieldMultiChoice
    {
    }

    public class SPQuery
    {
        public string Query { get; set; }
    }
}

namespace Microsoft.SharePoint.WebControls
{
    public static class SPControl
    {
        public static SPSite GetContextSite(HttpContext context)
        {
            return new SPSite(context.Request.Url);
        }

        public static SPWeb GetContextWeb(HttpContext context)
        {
            return context.Items[typeof(SPWeb)] as SPWeb;
        }
    }
}

namespace Microsoft.SharePoint.WebPartPages
{
    public class SPWebPartManager : System.Web.UI.WebControls.WebParts.WebPartManager
    {
        public List<SPWebPartConnection> SPWebPartConnections { get; } = new List<SPWebPartConnection>();
    }

    public class SPWebPartConnection
    {
        public System.Web.UI.WebControls.WebParts.WebPart Provider { get; set; }
        public System.Web.UI.WebControls.WebParts.WebPart Consumer { get; set; }
    }

    public class ListViewWebPart : System.Web.UI.WebControls.WebParts.WebPart
    {
        public string ListName { get; set; }
        public string ViewGuid { get; set; }
        public string ListViewXml { get; set; }
    }
}
