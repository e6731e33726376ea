/*
 * Queries the Exchange Web Services SOAP endpoint for calendar items in a date range through a
 * one-off WCF client that sends a username and password over HTTPS. The single static method
 * builds the binding and client, fills a FindItem request for the calendar folder, and checks the
 * first response message. It then returns that message's items, so callers get either a sequence
 * of calendar items or an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Exchange365WS;

namespace ClientPlugins.Timelines.ExchangeCalendar.LegacyApi
{
  /// <summary>
  ///   Provides methods to retrieve calendar events from Exchange365.
  /// </summary>
  public class ExchangeCalendarService
  {
    /// <summary>
    ///   Gets calendar events in a time span.
    /// </summary>
    /// <param name="username">UserName to log into Exchange 365.</param>
    /// <param name="password">Password to log into Exchange 365.</param>
    /// <param name="from">Start date for calendar event search.</param>
    /// <param name="to">End date for calendar event search.</param>
    public static IEnumerable<CalendarItemType> GetCalendarItems(string username, string password, DateTime from, DateTime to)
    {
      var uri = new Uri(@"https://outlook.office365.com/EWS/Exchange.asmx");
      var basicHttpBinding = new BasicHttpBinding();
      // Transport mode makes WCF require an https address, and the Basic credential type sends the
      // username and password in an HTTP Basic header on each call.
      basicHttpBinding.Security.Mode = BasicHttpSecurityMode.Transport;
      basicHttpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Basic;
      var endpointAddress = new EndpointAddress(uri);
      var exchangeServicePortType = new ExchangeServicePortTypeClient(basicHttpBinding, endpointAddress);

      exchangeServicePortType.ClientCredentials.UserName.UserName = username;
      exchangeServicePortType.ClientCredentials.UserName.Password = password;
      var calendarViewType = new CalendarViewType
      {
        StartDate = from,
        EndDate = to,
      };
      // Caps the view at 5000 entries; the Specified flag must also be set, or the serializer
      // leaves MaxEntriesReturned out of the request.
      calendarViewType.MaxEntriesReturned = 5000;
      calendarViewType.MaxEntriesReturnedSpecified = true;

      var findItemType = new FindItemType();
      // Shallow traversal lists only items held directly in the default calendar folder, not items
      // in its subfolders.
      findItemType.Traversal = ItemQueryTraversalType.Shallow;
      findItemType.ParentFolderIds = new BaseFolderIdType[] { new DistinguishedFolderIdType() };
      ((DistinguishedFolderIdType)findItemType.ParentFolderIds[0]).Id = DistinguishedFolderIdNameType.calendar;
      findItemType.ItemShape = new ItemResponseShapeType
      {
        BaseShape = DefaultShapeNamesType.AllProperties
      };
      findItemType.Item = calendarViewType;

      // The null arguments leave the other request headers empty, so only the timestamp precision
      // (seconds) and the FindItem body are supplied.
      var calendarItems = exchangeServicePortType.FindItem(new FindItemRequest(null, null, null, null,
        DateTimePrecisionType.Seconds, null, findItemType));

      // Only the first response message is inspected, since the request names one folder; any
      // class other than Success becomes an exception that carries the returned code and message
      // text.
      if (calendarItems.FindItemResponse1.ResponseMessages.Items[0].ResponseClass !=
          ResponseClassType.Success)
      {
        throw new Exception($"Response code: {calendarItems.FindItemResponse1.ResponseMessages.Items[0].ResponseCode}, message: {calendarItems.FindItemResponse1.ResponseMessages.Items[0].MessageText}");
      }

      var items = ((FindItemResponseMessageType)calendarItems.FindItemResponse1.ResponseMessages.Items[0]).RootFolder.Item;

      // When the folder returns no Items array, an empty array is returned, so callers can
      // enumerate without a null check.
      return items.Items?.Cast<CalendarItemType>() ?? new CalendarItemType[0];
    }
  }
}
