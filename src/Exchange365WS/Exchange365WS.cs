/*
 * Maps one FindItem call onto WCF message types and XML-serializer types. A caller fills a
 * FindItemRequest, whose fields become SOAP headers and whose FindItem body asks for a calendar
 * view of a distinguished folder. ExchangeServicePortTypeClient hands it to the channel that WCF
 * builds from the contract interface. The reply is read back through a nested chain: the response,
 * its response messages, each message's root folder, that folder's item array, and finally the
 * calendar items. Which XML element lands in which field depends on the element names and on the
 * messages or types namespace that each class is given.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;

// The Exchange Web Services client that ExchangeCalendarService uses: the FindItem operation of EWS's
// SOAP interface, over WCF with the XML serializer, with the members that the service calls.
namespace Exchange365WS
{
    /// <summary>
    /// Operation elements (FindItem, the response and its messages) belong to the messages
    /// namespace, and data types belong to the types namespace. On reading, the XmlSerializer skips
    /// an element whose namespace does not match, so a wrong namespace on a class leaves its field
    /// unset rather than failing.
    /// </summary>
    internal static class EwsNamespaces
    {
        public const string Messages = "http://schemas.microsoft.com/exchange/services/2006/messages";
        public const string Types = "http://schemas.microsoft.com/exchange/services/2006/types";
    }

    /// <summary>
    /// XmlSerializerFormat makes WCF serialize with XmlSerializer, so the XmlElement, XmlAttribute
    /// and XmlType attributes below shape the wire format; DataContract rules do not apply.
    /// </summary>
    [ServiceContract(Namespace = EwsNamespaces.Messages)]
    [XmlSerializerFormat]
    public interface ExchangeServicePortType
    {
        /// <summary>
        /// Action is sent as the SOAP action of the request; ReplyAction "*" lets any reply action
        /// through.
        /// </summary>
        [OperationContract(Action = EwsNamespaces.Messages + "/FindItem", ReplyAction = "*")]
        FindItemResponse FindItem(FindItemRequest request);
    }

    /// <summary>
    /// Each call goes through the channel that ClientBase builds from the given binding and
    /// endpoint address.
    /// </summary>
    public class ExchangeServicePortTypeClient : ClientBase<ExchangeServicePortType>
    {
        public ExchangeServicePortTypeClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public FindItemResponse FindItem(FindItemRequest request) => Channel.FindItem(request);
    }

    /// <summary>
    /// Unwrapped: the FindItem element sits directly in the SOAP body, with no operation wrapper
    /// around it, and each MessageHeader field is sent as its own SOAP header.
    /// </summary>
    [MessageContract(IsWrapped = false)]
    public class FindItemRequest
    {
        [MessageHeader(Namespace = EwsNamespaces.Types)]
        public ExchangeImpersonationType? ExchangeImpersonation;

        [MessageHeader(Namespace = EwsNamespaces.Types)]
        public SerializedSecurityContextType? SerializedSecurityContext;

        [MessageHeader(Namespace = EwsNamespaces.Types)]
        public MailboxCultureType? MailboxCulture;

        [MessageHeader(Namespace = EwsNamespaces.Types)]
        public RequestServerVersion? RequestServerVersion;

        /// <summary>
        /// A non-nullable enum, so it always holds a value: Seconds, the first member, unless the
        /// caller sets another.
        /// </summary>
        [MessageHeader(Namespace = EwsNamespaces.Types)]
        public DateTimePrecisionType DateTimePrecision;

        [MessageHeader(Namespace = EwsNamespaces.Types)]
        public TimeZoneContextType? TimeZoneContext;

        [MessageBodyMember(Namespace = EwsNamespaces.Messages, Order = 0)]
        public FindItemType FindItem = null!;

        public FindItemRequest()
        {
        }

        public FindItemRequest(ExchangeImpersonationType? exchangeImpersonation, SerializedSecurityContextType? serializedSecurityContext,
            MailboxCultureType? mailboxCulture, RequestServerVersion? requestServerVersion, DateTimePrecisionType dateTimePrecision,
            TimeZoneContextType? timeZoneContext, FindItemType findItem)
        {
            ExchangeImpersonation = exchangeImpersonation;
            SerializedSecurityContext = serializedSecurityContext;
            MailboxCulture = mailboxCulture;
            RequestServerVersion = requestServerVersion;
            DateTimePrecision = dateTimePrecision;
            TimeZoneContext = timeZoneContext;
            FindItem = findItem;
        }
    }

    [MessageContract(IsWrapped = false)]
    public class FindItemResponse
    {
        /// <summary>
        /// The element is named FindItemResponse on the wire, but C# forbids a member named after
        /// its enclosing class, so the field carries a suffix.
        /// </summary>
        [MessageBodyMember(Name = "FindItemResponse", Namespace = EwsNamespaces.Messages, Order = 0)]
        public FindItemResponseType FindItemResponse1 = null!;
    }

    // The optional SOAP headers of a request; the service sends none of them.
    [XmlType(Namespace = EwsNamespaces.Types)]
    public class ExchangeImpersonationType
    {
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class SerializedSecurityContextType
    {
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class MailboxCultureType
    {
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class RequestServerVersion
    {
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class TimeZoneContextType
    {
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public enum DateTimePrecisionType
    {
        Seconds,
        Milliseconds
    }

    [XmlType(Namespace = EwsNamespaces.Messages)]
    public class FindItemType
    {
        /// <summary>
        /// XmlSerializer requires that when any member sets Order, every serialized element member
        /// sets it too. These orders fix the element sequence as ItemShape, CalendarView,
        /// ParentFolderIds.
        /// </summary>
        [XmlElement(Order = 0)]
        public ItemResponseShapeType ItemShape = null!;

        /// <summary>
        /// Typed as object, but only a CalendarViewType instance maps to an element (CalendarView);
        /// a value of any other type makes serialization throw.
        /// </summary>
        [XmlElement("CalendarView", typeof(CalendarViewType), Order = 1)]
        public object Item = null!;

        /// <summary>
        /// Written as a ParentFolderIds wrapper in the messages namespace, holding one
        /// DistinguishedFolderId element in the types namespace for each DistinguishedFolderIdType.
        /// </summary>
        [XmlArray(Order = 2)]
        [XmlArrayItem("DistinguishedFolderId", typeof(DistinguishedFolderIdType), Namespace = EwsNamespaces.Types)]
        public object[] ParentFolderIds = null!;

        /// <summary>
        /// Sent as an attribute; when left unset it is Shallow, the enum's first member.
        /// </summary>
        [XmlAttribute]
        public ItemQueryTraversalType Traversal;
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public enum ItemQueryTraversalType
    {
        Shallow,
        SoftDeleted,
        Associated
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class ItemResponseShapeType
    {
        /// <summary>
        /// When left unset it is IdOnly, the enum's first member.
        /// </summary>
        public DefaultShapeNamesType BaseShape;
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public enum DefaultShapeNamesType
    {
        IdOnly,
        Default,
        AllProperties
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class CalendarViewType
    {
        /// <summary>
        /// Written only when MaxEntriesReturnedSpecified is true.
        /// </summary>
        [XmlAttribute]
        public int MaxEntriesReturned;

        /// <summary>
        /// XmlSerializer's Specified convention: while this is false, the MaxEntriesReturned
        /// attribute is left out whatever its value, so the view has no entry limit on the request.
        /// </summary>
        [XmlIgnore]
        public bool MaxEntriesReturnedSpecified;

        /// <summary>
        /// XmlSerializer writes a DateTime according to its Kind: a Utc value gets a Z suffix, a
        /// Local value gets its offset, and an Unspecified value gets no zone at all.
        /// </summary>
        [XmlAttribute]
        public DateTime StartDate;

        [XmlAttribute]
        public DateTime EndDate;
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class DistinguishedFolderIdType
    {
        [XmlAttribute]
        public DistinguishedFolderIdNameType Id;
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public enum DistinguishedFolderIdNameType
    {
        /// <summary>
        /// Lower case because the enum member name is the text sent on the wire; renaming it
        /// changes the folder id in the request.
        /// </summary>
        calendar
    }

    [XmlType(Namespace = EwsNamespaces.Messages)]
    public class FindItemResponseType
    {
        public ArrayOfResponseMessagesType ResponseMessages = null!;
    }

    [XmlType(Namespace = EwsNamespaces.Messages)]
    public class ArrayOfResponseMessagesType
    {
        /// <summary>
        /// Each FindItemResponseMessage child of ResponseMessages becomes one
        /// FindItemResponseMessageType, with no extra wrapper element. Children with other names
        /// are not read into the array.
        /// </summary>
        [XmlElement("FindItemResponseMessage", typeof(FindItemResponseMessageType))]
        public ResponseMessageType[] Items = null!;
    }

    [XmlType(Namespace = EwsNamespaces.Messages)]
    [XmlInclude(typeof(FindItemResponseMessageType))]
    public class ResponseMessageType
    {
        public string? MessageText;

        public string? ResponseCode;

        [XmlAttribute]
        public ResponseClassType ResponseClass;
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public enum ResponseClassType
    {
        Success,
        Warning,
        Error
    }

    [XmlType(Namespace = EwsNamespaces.Messages)]
    public class FindItemResponseMessageType : ResponseMessageType
    {
        public FindItemParentType? RootFolder;
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class FindItemParentType
    {
        /// <summary>
        /// Filled from an Items element as an ArrayOfRealItemsType; stays null when the root folder
        /// has none.
        /// </summary>
        [XmlElement("Items", typeof(ArrayOfRealItemsType))]
        public object? Item;
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class ArrayOfRealItemsType
    {
        /// <summary>
        /// Only CalendarItem elements are read, each as a CalendarItemType; other kinds of items in
        /// the folder are not read into this array.
        /// </summary>
        [XmlElement("CalendarItem", typeof(CalendarItemType))]
        public ItemType[]? Items;
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    [XmlInclude(typeof(CalendarItemType))]
    public class ItemType
    {
        public ItemIdType ItemId = null!;

        public string? Subject;

        /// <summary>
        /// Read from a Categories wrapper holding one String element for each category.
        /// </summary>
        [XmlArrayItem("String")]
        public string[]? Categories;
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class ItemIdType
    {
        [XmlAttribute]
        public string Id = "";
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class CalendarItemType : ItemType
    {
        public DateTime Start;

        public DateTime End;

        /// <summary>
        /// False when the element is absent.
        /// </summary>
        public bool IsAllDayEvent;

        public string? Location;
    }
}
