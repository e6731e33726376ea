/*
 * Signs the user in to Microsoft Graph through MSAL and passes the token result and the serialized
 * token cache to Office365Credentials. RefreshTokenSilentlyAsync first copies the stored cache
 * bytes into _serializedCache. CacheBeforeAccess loads those bytes into MSAL's cache before the
 * accounts are read, and CacheAfterAccess captures any updated cache that SetGlobalCredentials
 * then receives. Interactive sign-in runs when the caller asks for it or when MSAL reports that
 * user interaction is needed. Other errors are logged and swallowed.
 */
using Finkit.ManicTime.Shared.Logging;
using Microsoft.Identity.Client;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
	public static class AuthenticationConstants
	{
		// The Client ID is used by the application to uniquely identify itself to the authentication endpoint.
		public const string ClientId = "YOUR_CLIENT_ID";
		public const string ReplyUri = "http://localhost";
		public static string[] GraphScopes = {
			"Calendars.Read",
			"openid",
			"offline_access",
			"User.Read"
		};
	}

	public class Office365Authentication
	{
		private readonly Office365Credentials _globalCredentials;

		/// <summary>
		/// Format tag sent along with the cache bytes. It matches the SerializeMsalV3 output that
		/// CacheAfterAccess produces.
		/// </summary>
		const string CredentialKey = "MsalV3";

		private byte[] _serializedCache;


		public Office365Authentication(Office365Credentials globalCredentials)
		{
			_globalCredentials = globalCredentials;
		}

		public async Task AuthenticateAsync()
		{
			IPublicClientApplication publicClientApp = PublicClientApplicationBuilder
				.Create(AuthenticationConstants.ClientId)
				.WithAuthority(AadAuthorityAudience.AzureAdAndPersonalMicrosoftAccount, true)
				.WithRedirectUri(AuthenticationConstants.ReplyUri)
				.Build();

			// Only the after-access hook is registered here, so interactive sign-in starts from an
			// empty cache and _serializedCache ends up holding the newly written cache.
			publicClientApp.UserTokenCache.SetAfterAccess(CacheAfterAccess);

			var authResult = await publicClientApp.AcquireTokenInteractive(AuthenticationConstants.GraphScopes).ExecuteAsync();

			_globalCredentials.SetGlobalCredentials(authResult, _serializedCache, CredentialKey);
		}

		public async Task RefreshTokenSilentlyAsync(bool shouldAuthenticate)
		{
			try
			{
				_serializedCache = _globalCredentials.SerializedTokenCache;

				if (shouldAuthenticate)
				{
					await AuthenticateAsync().ConfigureAwait(false);

					return;
				}

				IPublicClientApplication app = PublicClientApplicationBuilder
					.Create(AuthenticationConstants.ClientId)
					.WithRedirectUri(AuthenticationConstants.ReplyUri)
					.Build();

				app.UserTokenCache.SetBeforeAccess(CacheBeforeAccess);

				var accounts = await app.GetAccountsAsync().ConfigureAwait(false);

				// The after-access hook is added only after the accounts are listed, so the cache
				// changes it captures come from the token acquisition.
				app.UserTokenCache.SetAfterAccess(CacheAfterAccess);

				// If no account is cached, FirstOrDefault returns null, MSAL throws
				// MsalUiRequiredException, and the catch block falls back to interactive sign-in.
				var authResult = await app.AcquireTokenSilent(AuthenticationConstants.GraphScopes, accounts.FirstOrDefault())
					.ExecuteAsync();

				_globalCredentials.SetGlobalCredentials(authResult, _serializedCache, CredentialKey);
			}
			catch (Exception exception)
			{
				if (exception is MsalUiRequiredException)
				{
					await AuthenticateAsync().ConfigureAwait(false);

					return;
				}

				ApplicationLog.WriteError(exception);
			}
		}

		void CacheBeforeAccess(TokenCacheNotificationArgs args)
		{
			if (_serializedCache == null)
			{
				return;
			}
			try
			{
				args.TokenCache.DeserializeMsalV3(_serializedCache);
			}
			catch (Exception exception)
			{
				ApplicationLog.WriteError(exception);
				try
				{
					// Bytes that are not in MSAL v3 format are tried as ADAL v3. If that also
					// fails, the error is logged and the cache stays empty.
					args.TokenCache.DeserializeAdalV3(_serializedCache);
				}
				catch (Exception e)
				{
					ApplicationLog.WriteError(e);
				}
			}
		}

		void CacheAfterAccess(TokenCacheNotificationArgs args)
		{
			// if the access operation resulted in a cache update
			if (!args.HasStateChanged)
			{
				return;
			}

			_serializedCache = args.TokenCache.SerializeMsalV3();
		}
	}
}
