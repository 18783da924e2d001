// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices) and the Exchange server it talks to,
// which no package registry here serves. The server's public folders are the XML file that ExchangeService.Url names:
//   <PublicFolders><Folder Name="Contacts"><Contact Id="anna" BusinessPhone="+49 30 1234567"/></Folder></PublicFolders>
// A folder's id is the path of its names below the root, joined by '\'; a contact's id is its Id attribute,
// and a ContactSchema property is the contact's attribute of that name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum ExchangeVersion { Exchange2007_SP1 }
    public enum WellKnownFolderName { PublicFoldersRoot }
    public enum BasePropertySet { IdOnly }
    public enum FolderTraversal { Shallow }
    public enum IdFormat { EwsId, EntryId }

    public class ExchangeService
    {
        // one version of the server's answers only
        public ExchangeService(ExchangeVersion requestedServerVersion)
        {
        }

        public Uri Url { get; set; }
        public bool UseDefaultCredentials { get; set; }
        public ICredentials Credentials { get; set; }

        public FindFoldersResults FindFolders(FolderId parentFolderId, FolderView view)
        {
            var results = new FindFoldersResults();
            foreach (XElement folder in GetFolder(parentFolderId).Elements("Folder").Take(view.PageSize))
            {
                string name = (string)folder.Attribute("Name");
                results.Add(new Folder(new FolderId((parentFolderId.UniqueId + "\\" + name).TrimStart('\\')), name));
            }
            return results;
        }

        public FindItemsResults<Item> FindItems(FolderId parentFolderId, SearchFilter searchFilter, ItemView view)
        {
            var results = new FindItemsResults<Item>();
            foreach (XElement contact in GetFolder(parentFolderId).Elements("Contact").Where(searchFilter.Matches).Take(view.PageSize))
                results.Add(new Contact(new ItemId((string)contact.Attribute("Id"))));
            return results;
        }

        // the entry id of a public folder item: its folder's and its own id
        public AlternateIdBase ConvertId(AlternateIdBase id, IdFormat destinationFormat)
        {
            var itemId = (AlternatePublicFolderItemId)id;
            string entryId = Convert.ToBase64String(Encoding.UTF8.GetBytes(itemId.FolderId + "/" + itemId.ItemId));
            return new AlternatePublicFolderItemId(destinationFormat, itemId.FolderId, entryId);
        }

        internal XElement GetFolder(FolderId folderId)
        {
            XElement folder;
            try
            {
                folder = XDocument.Load(Url.LocalPath).Root;
            }
            catch (XmlException e)
            {
                throw new ServiceXmlDeserializationException(e.Message, e);
            }
            catch (Exception e)
            {
                throw new ServiceRequestException(e.Message, e);
            }
            foreach (string name in folderId.UniqueId.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
                folder = folder.Elements("Folder").First(f => (string)f.Attribute("Name") == name);
            return folder;
        }
    }

    public class Folder
    {
        internal Folder(FolderId id, string displayName)
        {
            Id = id;
            DisplayName = displayName;
        }

        public FolderId Id { get; }
        public string DisplayName { get; }

        public static Folder Bind(ExchangeService service, WellKnownFolderName name)
        {
            var root = new FolderId("");
            service.GetFolder(root);
            return new Folder(root, name.ToString());
        }
    }

    public class Item
    {
        internal Item(ItemId id)
        {
            Id = id;
        }

        public ItemId Id { get; }
    }

    public class Contact : Item
    {
        internal Contact(ItemId id) : base(id)
        {
        }
    }

    public abstract class ServiceId
    {
        protected ServiceId(string uniqueId)
        {
            UniqueId = uniqueId;
        }

        public string UniqueId { get; }
    }

    public sealed class FolderId : ServiceId
    {
        public FolderId(string uniqueId) : base(uniqueId)
        {
        }
    }

    public sealed class ItemId : ServiceId
    {
        public ItemId(string uniqueId) : base(uniqueId)
        {
        }
    }

    public abstract class AlternateIdBase
    {
        protected AlternateIdBase(IdFormat format)
        {
            Format = format;
        }

        public IdFormat Format { get; }
    }

    public class AlternatePublicFolderItemId : AlternateIdBase
    {
        public AlternatePublicFolderItemId(IdFormat format, string folderId, string itemId) : base(format)
        {
            FolderId = folderId;
            ItemId = itemId;
        }

        public string FolderId { get; }
        public string ItemId { get; }
    }

    public sealed class FindFoldersResults : List<Folder>
    {
    }

    public sealed class FindItemsResults<TItem> : List<TItem> where TItem : Item
    {
    }

    public abstract class PagedView
    {
        protected PagedView(int pageSize)
        {
            PageSize = pageSize;
        }

        public int PageSize { get; }
    }

    public class FolderView : PagedView
    {
        public FolderView(int pageSize) : base(pageSize)
        {
        }

        public PropertySet PropertySet { get; set; }
        public FolderTraversal Traversal { get; set; }
    }

    public class ItemView : PagedView
    {
        public ItemView(int pageSize) : base(pageSize)
        {
        }
    }

    public class PropertySet : List<PropertyDefinitionBase>
    {
        // a folder's name and id are always there
        public PropertySet(BasePropertySet basePropertySet)
        {
        }
    }

    public abstract class SearchFilter
    {
        internal abstract bool Matches(XElement item);

        // the property's value holds the text, ignoring case
        public sealed class ContainsSubstring : SearchFilter
        {
            private readonly PropertyDefinitionBase propertyDefinition;
            private readonly string value;

            public ContainsSubstring(PropertyDefinitionBase propertyDefinition, string value)
            {
                this.propertyDefinition = propertyDefinition;
                this.value = value;
            }

            internal override bool Matches(XElement item)
            {
                string propertyValue = (string)item.Attribute(propertyDefinition.Name) ?? "";
                return propertyValue.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }
    }

    public class ServiceRequestException : Exception
    {
        public ServiceRequestException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class ServiceXmlDeserializationException : Exception
    {
        public ServiceXmlDeserializationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
