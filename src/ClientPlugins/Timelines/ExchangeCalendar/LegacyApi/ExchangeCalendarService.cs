/*
 * Fetches the calendar items that fall in a time window from an Exchange Web Services endpoint,
 * signing in with Basic credentials. The public method sets up the SOAP client, the credentials
 * and a calendar view capped at 200 entries. It then hands them to the private overload, which
 * sends one FindItem request against the calendar folder, checks the reply and returns the items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Exchange365WS;
using System.ServiceModel;

namespace ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;

public class ExchangeCalendarService
{
    public static IEnumerable<CalendarItemType> GetCalendarItems(string username, string password, DateTime from, DateTime to)
    {
        // The setting EXCHANGE_EWS_ADDRESS, from the environment, points it at another endpoint.
        var address = new Uri(Environment.GetEnvironmentVariable("EXCHANGE_EWS_ADDRESS") ?? @"https://legacy.ews.outlook.com/EWS/Exchange.asmx");
        // Transport mode needs an https address, and the Basic user name and password set below
        // travel in the HTTP authorization header.
        var binding = new BasicHttpBinding { Security = { Mode = BasicHttpSecurityMode.Transport, Transport = { ClientCredentialType = HttpClientCredentialType.Basic } } };
        var endpointAddress = new EndpointAddress(address);
        // Closed when the call returns, so its channel is not left open.
        using var client = new ExchangeServicePortTypeClient(binding, endpointAddress);

        client.ClientCredentials.UserName.UserName = username;
        client.ClientCredentials.UserName.Password = password;

        var calendarView = new CalendarViewType
        {
            StartDate = @from,
            EndDate = to,
            MaxEntriesReturned = 200,
            MaxEntriesReturnedSpecified = true
        };
        return GetCalendarItems(client, calendarView);
    }

    private static IEnumerable<CalendarItemType> GetCalendarItems(ExchangeServicePortTypeClient client, CalendarViewType calendarView)
    {
        // Shallow traversal reads only the calendar folder's own items, not its subfolders.
        var findItemRequest = new FindItemType()
        {
            Traversal = ItemQueryTraversalType.Shallow,

            ItemShape = new ItemResponseShapeType()
            {
                BaseShape = DefaultShapeNamesType.Default
            },

            ParentFolderIds = [
                new DistinguishedFolderIdType()
                {
                    Id = DistinguishedFolderIdNameType.calendar
                }
            ],

            Item = calendarView
        };

        //execute FindItem Operation
        var findItemResponse = client.FindItem(new FindItemRequest(null, null, null, null, DateTimePrecisionType.Seconds, null, findItemRequest));

        // One request names one folder, so only the first response message is checked, and a
        // failure throws with its code and text.
        if (findItemResponse.FindItemResponse1.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Success)
        {
            throw new Exception($"EWS encountered error while retreiving calendar events. ResponseCode: {findItemResponse.FindItemResponse1.ResponseMessages.Items[0].ResponseCode}, MessageText: {findItemResponse.FindItemResponse1.ResponseMessages.Items[0].MessageText}");
        }

        var calendarItems = (ArrayOfRealItemsType)((FindItemResponseMessageType)findItemResponse.FindItemResponse1.ResponseMessages.Items[0]).RootFolder.Item;

        // An empty window leaves Items null, and this returns an empty sequence rather than
        // letting Cast throw.
        if (calendarItems.Items is null)
        {
            return [];
        }

        // Cast is lazy, so an item that isn't a calendar item throws only when the caller
        // enumerates it.
        return calendarItems.Items.Cast<CalendarItemType>();
    }
}
