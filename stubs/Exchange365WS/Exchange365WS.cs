// Replacement for the Exchange web service reference (namespace Exchange365WS), which isn't here:
// the client answers FindItem from the mailboxes a run seeds, not from a server.
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace Exchange365WS
{
    /// <summary>The mailboxes the client answers from: user name, password and calendar items.</summary>
    public static class ExchangeMailboxes
    {
        private static readonly Dictionary<string, (string Password, CalendarItemType[] Items)> Mailboxes = new(StringComparer.OrdinalIgnoreCase);

        public static void Seed(string userName, string password, params CalendarItemType[] items)
        {
            lock (Mailboxes)
                Mailboxes[userName] = (password, items);
        }

        internal static CalendarItemType[] Find(string userName, string password)
        {
            lock (Mailboxes)
                return Mailboxes.TryGetValue(userName ?? "", out var mailbox) && mailbox.Password == password ? mailbox.Items : null;
        }
    }

    public class ExchangeServicePortTypeClient
    {
        public ExchangeServicePortTypeClient(Binding binding, EndpointAddress remoteAddress)
        {
        }

        public ClientCredentials ClientCredentials { get; } = new ClientCredentials();

        /// <summary>The calendar items that overlap the request's calendar view, at most MaxEntriesReturned.</summary>
        public FindItemResponse FindItem(FindItemRequest request)
        {
            var items = ExchangeMailboxes.Find(ClientCredentials.UserName.UserName, ClientCredentials.UserName.Password);
            if (items == null)
            {
                return new FindItemResponse(new ResponseMessageType
                {
                    ResponseClass = ResponseClassType.Error,
                    ResponseCode = ResponseCodeType.ErrorAccessDenied,
                    MessageText = "The user name or password is incorrect."
                });
            }

            var view = (CalendarViewType)request.FindItem.Item;
            var found = items.Where(i => i.End > view.StartDate && i.Start < view.EndDate).OrderBy(i => i.Start)
                .Take(view.MaxEntriesReturnedSpecified ? view.MaxEntriesReturned : int.MaxValue)
                .ToArray();
            return new FindItemResponse(new FindItemResponseMessageType
            {
                ResponseClass = ResponseClassType.Success,
                ResponseCode = ResponseCodeType.NoError,
                RootFolder = new FindItemParentType { Item = new ArrayOfRealItemsType { Items = found.Length == 0 ? null : found } }
            });
        }
    }

    public class FindItemRequest
    {
        public FindItemRequest(object exchangeImpersonation, object managementRole, object requestServerVersion, object timeZoneContext,
            DateTimePrecisionType dateTimePrecision, object sharingFolder, FindItemType findItem)
        {
            DateTimePrecision = dateTimePrecision;
            FindItem = findItem;
        }

        public DateTimePrecisionType DateTimePrecision { get; }
        public FindItemType FindItem { get; }
    }

    public class FindItemResponse(ResponseMessageType message)
    {
        public FindItemResponseType FindItemResponse1 { get; } = new() { ResponseMessages = new ArrayOfResponseMessagesType { Items = [message] } };
    }

    public class FindItemResponseType
    {
        public ArrayOfResponseMessagesType ResponseMessages { get; set; }
    }

    public class ArrayOfResponseMessagesType
    {
        public ResponseMessageType[] Items { get; set; }
    }

    public class ResponseMessageType
    {
        public ResponseClassType ResponseClass { get; set; }
        public ResponseCodeType ResponseCode { get; set; }
        public string MessageText { get; set; }
    }

    public class FindItemResponseMessageType : ResponseMessageType
    {
        public FindItemParentType RootFolder { get; set; }
    }

    public class FindItemParentType
    {
        public ArrayOfRealItemsType Item { get; set; }
    }

    public class ArrayOfRealItemsType
    {
        public ItemType[] Items { get; set; }
    }

    public class ItemType
    {
        public ItemIdType ItemId { get; set; }
        public string Subject { get; set; }
        public string[] Categories { get; set; }
    }

    public class ItemIdType
    {
        public string Id { get; set; }
    }

    public class CalendarItemType : ItemType
    {
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public bool IsAllDayEvent { get; set; }
        public string Location { get; set; }
    }

    public class FindItemType
    {
        public ItemQueryTraversalType Traversal { get; set; }
        public BaseFolderIdType[] ParentFolderIds { get; set; }
        public ItemResponseShapeType ItemShape { get; set; }
        public object Item { get; set; }
    }

    public class CalendarViewType
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int MaxEntriesReturned { get; set; }
        public bool MaxEntriesReturnedSpecified { get; set; }
    }

    public class BaseFolderIdType
    {
    }

    public class DistinguishedFolderIdType : BaseFolderIdType
    {
        public DistinguishedFolderIdNameType Id { get; set; }
    }

    public class ItemResponseShapeType
    {
        public DefaultShapeNamesType BaseShape { get; set; }
    }

    public enum DistinguishedFolderIdNameType { calendar }

    public enum ItemQueryTraversalType { Shallow }

    public enum DefaultShapeNamesType { AllProperties }

    public enum DateTimePrecisionType { Seconds }

    public enum ResponseClassType { Success, Error }

    public enum ResponseCodeType { NoError, ErrorAccessDenied }
}
