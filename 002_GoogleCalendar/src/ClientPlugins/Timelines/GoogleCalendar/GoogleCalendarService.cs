using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Util.Store;
using ManicTime.GoogleCalendar;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public static class GoogleAuthenticationConstants
    {
        // The client id and secret identify the application to Google's sign-in.
        public const string ClientId = "YOUR_CLIENT_ID";
        public const string ClientSecret = "YOUR_CLIENT_SECRET";
        public static readonly string[] Scopes = { "https://www.googleapis.com/auth/calendar.readonly" };
    }

    /// <summary>
    /// Signs in to Google accounts, keeping each account's token in the content folder under its key,
    /// and reads their calendars and events from the Google Calendar REST API.
    /// </summary>
    public class GoogleCalendarService
    {
        private static readonly HttpClient HttpClient = new();
        private readonly string _contentDir;

        public GoogleCalendarService(string contentDir)
        {
            _contentDir = contentDir;
        }

        /// <summary>The Calendar API's base address; runs point it at a stand-in.</summary>
        public string BaseAddress { get; set; } = "https://www.googleapis.com/calendar/v3/";

        private FileDataStore TokenStore => new FileDataStore(_contentDir, true);

        private static ClientSecrets Secrets => new ClientSecrets
        {
            ClientId = GoogleAuthenticationConstants.ClientId,
            ClientSecret = GoogleAuthenticationConstants.ClientSecret
        };

        /// <summary>Interactive sign-in; the token is kept under the key.</summary>
        public Task<UserCredential> GetCredentialsAsync(string key, CancellationToken cancellationToken) =>
            GoogleWebAuthorizationBroker.AuthorizeAsync(Secrets, GoogleAuthenticationConstants.Scopes, key, cancellationToken, TokenStore);

        public async Task<GoogleCalendarListItem[]> GetCalendarList(string key)
        {
            var calendars = await GetCalendars(key).ConfigureAwait(false);
            return calendars.Select(calendar => new GoogleCalendarListItem
            {
                Id = (string)calendar["id"],
                Summary = (string)calendar["summary"],
                Description = (string)calendar["description"],
                BackgroundColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString((string)calendar["backgroundColor"] ?? "#FFFFFF"))
            }).ToArray();
        }

        /// <summary>The events between from and to of the chosen calendars, one group a calendar.</summary>
        public async Task<CalendarEventGroup[]> GetCalendarEvents(string key, DateTime from, DateTime to, string[] calendarIds)
        {
            var calendars = (await GetCalendars(key).ConfigureAwait(false))
                .Where(calendar => calendarIds != null && calendarIds.Contains((string)calendar["id"]));

            var groups = calendars.Select(async calendar =>
            {
                var id = (string)calendar["id"];
                var events = await GetJson(key,
                    $"calendars/{Uri.EscapeDataString(id)}/events?singleEvents=true&timeMin={Uri.EscapeDataString(new DateTimeOffset(from).ToString("o"))}&timeMax={Uri.EscapeDataString(new DateTimeOffset(to).ToString("o"))}").ConfigureAwait(false);
                return new CalendarEventGroup(id, (string)calendar["summary"], ParseColor((string)calendar["backgroundColor"]),
                    events["items"].AsArray().Select(CalendarEvent.FromJson).ToArray());
            });

            return await Task.WhenAll(groups).ConfigureAwait(false);
        }

        private async Task<JsonNode[]> GetCalendars(string key) =>
            (await GetJson(key, "users/me/calendarList").ConfigureAwait(false))["items"].AsArray().ToArray();

        private async Task<JsonNode> GetJson(string key, string path)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, BaseAddress + path);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await GetAccessToken(key).ConfigureAwait(false));
            using var response = await HttpClient.SendAsync(request).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return JsonNode.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
        }

        private async Task<string> GetAccessToken(string key)
        {
            var flow = new GoogleAuthorizationCodeFlow(new GoogleAuthorizationCodeFlow.Initializer
            {
                ClientSecrets = Secrets,
                Scopes = GoogleAuthenticationConstants.Scopes,
                DataStore = TokenStore
            });
            var token = await flow.LoadTokenAsync(key, CancellationToken.None).ConfigureAwait(false)
                ?? throw new InvalidOperationException($"No Google account is signed in under '{key}'.");
            return await new UserCredential(flow, key, token).GetAccessTokenForRequestAsync().ConfigureAwait(false);
        }

        private static int ParseColor(string color) =>
            string.IsNullOrEmpty(color) ? 0xFFFFFF : Convert.ToInt32(color.TrimStart('#'), 16);
    }
}
