/*
 * Holds the OAuth access token, its UTC expiry, the account email and the serialized token cache
 * with its format for Office365 access. The properties have private setters and change only
 * through the constructor or the two setter methods. One setter takes a fresh MSAL authentication
 * result, and the other restores values stored on an ExchangeCalendarTimeline.
 */
using System;
using System.Linq;
using Microsoft.Identity.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// Credentials for authentication against Office365.
    /// </summary>
    public class Office365Credentials
    {
        // Token expiry time in UTC.
        internal DateTimeOffset ValidUntilUtc { get; private set; }

        // OAuth2 access token.
        internal string AccessToken { get; private set; }

        // Email address of the signed-in account.
        internal string Email { get; private set; }

        // Microsoft Identity API cache.
        internal byte[] SerializedTokenCache { get; private set; }

        // Microsoft Identity API cache serialization format.
        internal string SerializedTokenCacheFormat { get; private set; }

        /// <summary>
        /// Initializes a new instance of Office365Credentials.
        /// </summary>
        public Office365Credentials(DateTimeOffset validUntilUtc, string accessToken, string email, byte[] serializedTokenCache)
        {
            // This constructor never sets SerializedTokenCacheFormat, so it stays null.
            ValidUntilUtc = validUntilUtc;
            AccessToken = accessToken;
            Email = email;
            SerializedTokenCache = serializedTokenCache;
        }

        /// <summary>
        /// Initializes an empty instance of Office365Credentials.
        /// </summary>
        public Office365Credentials()
        {
        }

        /// <summary>
        /// Sets credentials for global use across Office365 calendars.
        /// </summary>
        public void SetGlobalCredentials(AuthenticationResult authResult, byte[] serializedTokenCache, string serializedTokenCacheFormat)
        {
            // ExpiresOn is converted to UTC so the stored expiry matches the UTC meaning of
            // ValidUntilUtc whatever offset it arrived with.
            ValidUntilUtc = authResult.ExpiresOn.ToUniversalTime();
            AccessToken = authResult.AccessToken;
            // The email is taken from the signed-in account's Username.
            Email = authResult.Account.Username;
            SerializedTokenCache = serializedTokenCache;
            SerializedTokenCacheFormat = serializedTokenCacheFormat;
        }

        /// <summary>
        /// Sets credentials for global use across Office365 calendars from serialized ExchangeCalendarTimeline.
        /// </summary>
        public void SetGlobalCredentialsFromTimelineOptions(ExchangeCalendarTimeline timeline)
        {
            // Attempt to parse the stored expiry time.
            try
            {
                // The stored expiry is text, so it must be parsed back into a DateTimeOffset.
                ValidUntilUtc = DateTimeOffset.Parse(timeline.ValidUntilUtc);
            }
            catch (FormatException)
            {
                // An unparseable expiry falls back to the earliest representable time, which lies
                // before any real time.
                ValidUntilUtc = DateTimeOffset.MinValue;
            }

            // Email is not restored here and keeps whatever value the instance already had.
            AccessToken = timeline.AccessToken;
            // Each stored element is cast to byte, which builds a new array.
            SerializedTokenCache = timeline.SerializedTokenCache.Select(b => (byte)b).ToArray();
            SerializedTokenCacheFormat = timeline.SerializedTokenCacheFormat;
        }
    }
}
