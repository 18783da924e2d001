// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices), which no package registry here serves:
// the properties that ExchangePublicFolderWorker reads; each names an attribute of the stand-in server's XML file.
namespace Microsoft.Exchange.WebServices.Data
{
    public class PropertyDefinitionBase
    {
        internal PropertyDefinitionBase(string name)
        {
            Name = name;
        }

        internal string Name { get; }
    }

    public sealed class IndexedPropertyDefinition : PropertyDefinitionBase
    {
        internal IndexedPropertyDefinition(string name) : base(name)
        {
        }
    }

    public static class FolderSchema
    {
        public static readonly PropertyDefinitionBase DisplayName = new PropertyDefinitionBase("Name");
    }

    public static class ContactSchema
    {
        public static readonly IndexedPropertyDefinition AssistantPhone = new IndexedPropertyDefinition("AssistantPhone");
        public static readonly IndexedPropertyDefinition BusinessFax = new IndexedPropertyDefinition("BusinessFax");
        public static readonly IndexedPropertyDefinition BusinessPhone = new IndexedPropertyDefinition("BusinessPhone");
        public static readonly IndexedPropertyDefinition BusinessPhone2 = new IndexedPropertyDefinition("BusinessPhone2");
        public static readonly IndexedPropertyDefinition Callback = new IndexedPropertyDefinition("Callback");
        public static readonly IndexedPropertyDefinition CarPhone = new IndexedPropertyDefinition("CarPhone");
        public static readonly IndexedPropertyDefinition CompanyMainPhone = new IndexedPropertyDefinition("CompanyMainPhone");
        public static readonly IndexedPropertyDefinition HomeFax = new IndexedPropertyDefinition("HomeFax");
        public static readonly IndexedPropertyDefinition HomePhone = new IndexedPropertyDefinition("HomePhone");
        public static readonly IndexedPropertyDefinition HomePhone2 = new IndexedPropertyDefinition("HomePhone2");
        public static readonly IndexedPropertyDefinition Isdn = new IndexedPropertyDefinition("Isdn");
        public static readonly IndexedPropertyDefinition MobilePhone = new IndexedPropertyDefinition("MobilePhone");
        public static readonly IndexedPropertyDefinition OtherFax = new IndexedPropertyDefinition("OtherFax");
        public static readonly IndexedPropertyDefinition OtherTelephone = new IndexedPropertyDefinition("OtherTelephone");
        public static readonly IndexedPropertyDefinition Pager = new IndexedPropertyDefinition("Pager");
        public static readonly IndexedPropertyDefinition PrimaryPhone = new IndexedPropertyDefinition("PrimaryPhone");
        public static readonly IndexedPropertyDefinition RadioPhone = new IndexedPropertyDefinition("RadioPhone");
        public static readonly IndexedPropertyDefinition Telex = new IndexedPropertyDefinition("Telex");
        public static readonly IndexedPropertyDefinition TtyTddPhone = new IndexedPropertyDefinition("TtyTddPhone");
    }
}
