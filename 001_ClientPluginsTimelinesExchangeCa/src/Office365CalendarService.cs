/*
 * Fetches calendar items and the calendar time zone setting through DataAccessApi, always using
 * the access token held in the shared Office365Credentials object. Before every call,
 * RefreshUserTokenIfNeeded renews that token when it is near expiry. It does this either by full
 * authentication or by a silent refresh through Office365Authentication, which is expected to
 * update the same credentials object. When a timeline is passed in, the renewed token data is
 * copied onto it and saved through TimelinesMessageClient.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Shared.Helpers;
using ManicTime.Office365Calendar;
using ManicTime.Office365Calendar.Models;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class Office365CalendarService
    {
        private readonly Office365Authentication _authentication;
        private readonly Office365Credentials _globCredentials;
        private readonly TimelinesMessageClient _timelinesMessageClient;
        private readonly DataAccessApi _dataAccessApi;

        public Office365CalendarService(Office365Credentials globCredentials,
            Office365Authentication authentication,
            TimelinesMessageClient timelinesMessageClient,
            DataAccessApi dataAccessApi)
        {
            _globCredentials = globCredentials;
            _authentication = authentication;
            _timelinesMessageClient = timelinesMessageClient;
            _dataAccessApi = dataAccessApi;
        }

        public async Task<CalendarItem[]> GetCalendarItems(DateTime from, DateTime to, ExchangeCalendarTimeline timeline = null)
        {
            // The refresh must finish first, because the token is read from _globCredentials only
            // after this await.
            await RefreshUserTokenIfNeeded(timeline).ConfigureAwait(false);

            return await _dataAccessApi.GetCalendarItems(_globCredentials.AccessToken, from, to).ConfigureAwait(false);
        }

        public async Task<Office365TimeZone> GetTimezoneSetting(ExchangeCalendarTimeline timeline = null)
        {
            await RefreshUserTokenIfNeeded(timeline).ConfigureAwait(false);

            return await _dataAccessApi.GetCalendarTimeZoneSetting(_globCredentials.AccessToken).ConfigureAwait(false);
        }

        private async Task RefreshUserTokenIfNeeded(ExchangeCalendarTimeline timeline)
        {
            // Two-minute margin, for example: valid until 10:01 with now at 10:00 gives 10:01 <
            // 10:02, so a refresh happens.
            var tokenExpiresSoon =
                _globCredentials.ValidUntilUtc < DateTime.UtcNow.Add(TimeSpan.FromMinutes(2));

            if (tokenExpiresSoon)
            {
                // Without a serialized token cache there is nothing to refresh silently from, so
                // full authentication runs instead.
                if (_globCredentials.SerializedTokenCache == null)
                {
                    await _authentication.AuthenticateAsync().ConfigureAwait(false);
                }
                else
                {
                    await _authentication.RefreshTokenSilentlyAsync(false).ConfigureAwait(false);
                }

                // Renewed credentials are persisted only when the caller supplied a timeline.
                if (timeline != null)
                {
                    SaveUserToken(timeline);
                }
            }
        }

        private void SaveUserToken(ExchangeCalendarTimeline timeline)
        {
            timeline.AccessToken = _globCredentials.AccessToken;
            timeline.ValidUntilUtc = SharedDateTimeHelper.FormatIso8601(_globCredentials.ValidUntilUtc);
            // Each cache element is cast to int to fill the timeline's int array.
            timeline.SerializedTokenCache = _globCredentials.SerializedTokenCache.Select(a => (int)a).ToArray();
            timeline.SerializedTokenCacheFormat = _globCredentials.SerializedTokenCacheFormat;

            var updatedTimelineInstance = _timelinesMessageClient.SaveTimeline(timeline, CancellationToken.None).Result;
            // The saved instance's timestamp is copied back so the in-memory timeline matches what
            // was stored.
            timeline.Timestamp = updatedTimelineInstance.Timestamp;
        }
    }
}
