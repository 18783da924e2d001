using Microsoft.Exchange.WebServices.Data;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace ACDMiniClient
{
    public class ExchangePublicFolderWorker
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Keys are the literal numberType strings that callers pass, matched exactly as spelled.
        /// An unknown key makes the indexer throw KeyNotFoundException.
        /// </summary>
        private static Dictionary<string, IndexedPropertyDefinition> PhoneNumberTypeMapping = new Dictionary<string, IndexedPropertyDefinition>() {
            { "AssistantTelephoneNumber", ContactSchema.AssistantPhone },
            { "BusinessTelephonNumber", ContactSchema.BusinessPhone },
            { "Business2TelephonNumber", ContactSchema.BusinessPhone2 },
            { "BusinessFaxNumber", ContactSchema.BusinessFax },
            { "CallbackTelephoneNumber", ContactSchema.Callback },
            { "CarTelephoneNumber", ContactSchema.CarPhone },
            { "CompanyMainTelephoneNumber", ContactSchema.CompanyMainPhone },
            { "HomeTelephoneNumber", ContactSchema.HomePhone },
            { "Home2TelephoneNumber", ContactSchema.HomePhone2 },
            { "HomeFaxNumber", ContactSchema.HomeFax },
            { "ISDNNumber", ContactSchema.Isdn },
            { "MobileTelephoneNumber", ContactSchema.MobilePhone },
            { "OtherTelephoneNumber", ContactSchema.OtherTelephone },
            { "OtherFaxNumber", ContactSchema.OtherFax },
            { "PagerNumber", ContactSchema.Pager },
            { "PrimaryTelephoneNumber", ContactSchema.PrimaryPhone },
            { "RadioTelephoneNumber", ContactSchema.RadioPhone },
            { "TelexNumber", ContactSchema.Telex },
            { "TTYTDDTelephoneNumber", ContactSchema.TtyTddPhone },
        };


        private ExchangeService Server;

        public ExchangePublicFolderWorker( string exchangeUri )
        {
            InitializeServer( exchangeUri, "", "");
        }

        public ExchangePublicFolderWorker( string exchangeUri, string user, string password )
        {
            InitializeServer( exchangeUri, user, password);
        }

        private void InitializeServer( string exchangeUri, string user, string password)
        {
            // This replaces the process-wide callback, so every HTTPS request in the process then
            // accepts only certificates without policy errors.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = ( sender, certificate, chain, sslPolicyErrors ) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;

            // Requests use the Exchange 2007 SP1 schema.
            Server = new ExchangeService( ExchangeVersion.Exchange2007_SP1 );
            Server.Url = new Uri( exchangeUri );

            // If either the user or the password is empty, the logged-on Windows account is used
            // instead of explicit credentials.
            if( user.Equals(string.Empty) || password.Equals( string.Empty ) )
            {
                Server.UseDefaultCredentials = true;
            } else
            {
                Server.Credentials = new System.Net.NetworkCredential( user, password );
            }
        }

        /// <summary>
        /// Walks a backslash-separated path below the public folders root, so "Sales\Contacts"
        /// finds Contacts inside Sales. Each part must match a display name exactly, including
        /// case, and only the first 100 subfolders of each level are looked at. Returns the EWS
        /// unique id of the last folder.
        /// </summary>
        public string GetFolderByName(string foldername)
        {
            // split foldername into parts
            string[] subfolders = foldername.Split( '\\' );

            // define view for folder searching, view contains up to 100 folder, a couple of folders should not exceed this number
            // granted that this is a public folder
            FolderView view = new FolderView( 100 );

            // define properties for display (here the display name)
            view.PropertySet = new PropertySet( BasePropertySet.IdOnly );
            view.PropertySet.Add( FolderSchema.DisplayName );
            // only the direct subfolders of a folder are searched
            view.Traversal = FolderTraversal.Shallow;

            // empty outlook folder holder
            Folder folder = null;

            // search for all folderparts
            for ( int subfoldercount = 0; subfoldercount < subfolders.Length; subfoldercount++)
            {
                //Assign folder id to a place holder
                FolderId folderId = null;

                //Check if we are currently at the first folder in folder path
                if( subfoldercount == 0 )
                {
                    //Bind to the Public Folders root folder
                    try
                    {
                        // Only this first bind has its connection failures translated; errors from
                        // the later FindFolders calls pass through unchanged.
                        folderId = Folder.Bind( Server, WellKnownFolderName.PublicFoldersRoot ).Id;
                    }
                    //this exception will be thrown if the server is not available, or not answering to connection request
                    catch( Exception e )
                    {
                        // Connection-level failures become ExchangeFolderFinderException, and any
                        // other exception is rethrown with its stack intact.
                        if( e is ServiceRequestException || e is ServiceXmlDeserializationException)
                            throw new ExchangeFolderFinderException( "Server not found or not accessible" );
                        throw;
                    }
                }
                else
                {
                    // if folder is not defined at this point, then subfolder beginning from the root folder was not found, so break the search operation
                    if( folder == null )
                        break;
                    else
                    // else search for subfolders is to be resumed at this point, so make the current folder's id to be the folder to search in
                        folderId = folder.Id;
                }

                // search for the current folder part among the subfolders of the current folder
                folder = getFolder( Server, folderId, view, subfolders[subfoldercount] );
            }

            // Also reached when the loop broke early because an intermediate part was not found.
            if(folder == null)
            {
                throw new ExchangeFolderFinderException( "Folder not found" );
            }
            //If we found a folder we return its id
            return folder.Id.UniqueId;
        }

        /// <summary>
        /// Searches the direct subfolders of a folder for a folder with the given name
        /// </summary>
        /// <param name="server">Server to connect to </param>
        /// <param name="parent">Folder id to search in</param>
        /// <param name="view">View used for the folder search</param>
        /// <param name="searchFolder">Folder to search for</param>
        /// <returns>the folder found <code>searchFolder</code> in <code>parent</code></returns>
        private Folder getFolder( ExchangeService server, FolderId parent, FolderView view, string searchFolder )
        {
            // search for folders in the current folder, parameter <code>parent</code>
            FindFoldersResults findResults = server.FindFolders( parent, view );

            // iterate results, and search for <code>searchFolder</code> in these
            foreach( Folder folder in findResults )
            {
                // if the <code>searchFolder</code> is found, return this folder
                if( folder.DisplayName.Equals( searchFolder ) )
                    return folder;
            }

            // if <code>searchFolder</code> was not found, return null
            return null;
        }

        public string FindContactByPhonenumberInFolder(string folder, string number, string numberType)
        {
            logger.Info( "Looking for {0} in {1}", number, folder );
            // One server query on the given phone field; a contact matches if that field contains
            // number anywhere as a substring.
            var result = FindItemInFolder( new FolderId( folder ),
                new SearchFilter.ContainsSubstring( PhoneNumberTypeMapping[numberType], number ) );
            if( result == null )
                return null;
            return GetOutlookEntryIdFromExchangeId(folder, result);
        }

        public string FindContactByPhonenumberInFolder(string folder, string number )
        {
            logger.Info( "Looking for {0} in {1}", number, folder );
            string result = null;
            // Tries each phone field in turn, one server query each, and stops at the first hit,
            // so a miss costs 19 queries.
            foreach( string numberType in PhoneNumberTypeMapping.Keys )
            {
                result = FindItemInFolder( new FolderId( folder ),
                    new SearchFilter.ContainsSubstring( PhoneNumberTypeMapping[numberType], number ) );
                if( result != null )
                    break;
            }
            if( result == null )
                return null;
            return GetOutlookEntryIdFromExchangeId( folder, result );

        }


        private string FindItemInFolder(FolderId folder, SearchFilter filter)
        {
            // limit 10 Items <- We should be pretty safe here, since its going to be used for contacts only
            // As long as we dont "reach" distant contacts of coworkers we should be pretty safe :<
            ItemView view = new ItemView( 10 );

            // Only the first item found is used, and at most 10 are fetched.
            FindItemsResults<Item> items = Server.FindItems( folder, filter, view );

            foreach( Item item in items )
            {
                Contact contact = item as Contact;
                logger.Info( "Found: {0}", contact.Id );
                return contact.Id.UniqueId;
            }
            return null;
        }

        /// <summary>
        /// Converts an EWS item id inside the given public folder into an Outlook entry id written
        /// as uppercase hex. Returns an empty string, not null, when the server answers with a
        /// different id kind.
        /// </summary>
        string GetOutlookEntryIdFromExchangeId(string folderId, string id)
        {
            AlternateIdBase alternateIdBase = new AlternatePublicFolderItemId( IdFormat.EwsId, folderId, id );
            AlternateIdBase item = Server.ConvertId( alternateIdBase, IdFormat.EntryId );
            var alternateIdObject = item as AlternatePublicFolderItemId;
            if( alternateIdObject == null )
            {
                logger.Info( "Item {0} could not be converted to Outlook item", id );
                return string.Empty;
            }
            logger.Info( "Item {0} converted to {1}", id, alternateIdObject.ItemId );
            return Base64StringToHexString( alternateIdObject.ItemId );
        }


        /* base64 string -> hex string */
        private static string Base64StringToHexString( string base64String )
        {
            // Each byte becomes two uppercase hex digits, so bytes 0x0A and 0xFF give "0AFF".
            byte[] bytes = Convert.FromBase64String( base64String );
            StringBuilder hex = new StringBuilder();
            for( int i = 0; i < bytes.Length; i++ )
            {
                hex.Append( bytes[i].ToString( "X2" ) );
            }
            return hex.ToString();
        }
    }
}
