using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using ManicTime.Office365Calendar.Models;

namespace ManicTime.Office365Calendar
{
    /// <summary>
    /// Reads the signed-in user's calendar from Microsoft Graph with the bearer token.
    /// </summary>
    public class DataAccessApi
    {
        private static readonly HttpClient HttpClient = new HttpClient();
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        /// <summary>Microsoft Graph's base address; runs point it at a stand-in.</summary>
        public string BaseAddress { get; set; } = "https://graph.microsoft.com/v1.0/";

        /// <summary>The events between two local times, each occurrence of a series on its own.</summary>
        public async Task<CalendarItem[]> GetCalendarItems(string accessToken, DateTime from, DateTime to)
        {
            var items = new List<CalendarItem>();
            var url = BaseAddress + "me/calendarView?startDateTime=" + Uri.EscapeDataString(from.ToUniversalTime().ToString("o"))
                + "&endDateTime=" + Uri.EscapeDataString(to.ToUniversalTime().ToString("o"));
            while (url != null)
            {
                var page = await GetJson(accessToken, url).ConfigureAwait(false);
                items.AddRange(page["value"].Deserialize<CalendarItem[]>(JsonOptions));
                url = (string)page["@odata.nextLink"];
            }

            return items.ToArray();
        }

        public async Task<Office365TimeZone> GetCalendarTimeZoneSetting(string accessToken)
        {
            var setting = await GetJson(accessToken, BaseAddress + "me/mailboxSettings/timeZone").ConfigureAwait(false);
            return new Office365TimeZone { TimeZone = (string)setting["value"] };
        }

        private static async Task<JsonNode> GetJson(string accessToken, string url)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            using var response = await HttpClient.SendAsync(request).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return JsonNode.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
        }
    }
}
