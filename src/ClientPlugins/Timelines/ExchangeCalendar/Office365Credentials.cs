/*
 * Holds an Office 365 access token, its UTC expiry, the account email and a serialized token
 * cache, filled from an MSAL AuthenticationResult or from string options stored on an
 * ExchangeCalendarTimeline. Private setters mean values change only through a constructor or the
 * two Set methods.
 */
using System;
using System.Linq;
using Microsoft.Identity.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
	public class Office365Credentials
	{
		internal DateTimeOffset ValidUntilUtc { get; private set; }
		internal string AccessToken { get; private set; }
		internal string Email { get; private set; }
		internal byte[] SerializedTokenCache { get; private set; }

		internal string SerializedTokenCacheFormat { get; private set; }

		public Office365Credentials(DateTimeOffset validUntilUtc, string accessToken, string email, byte[] serializedTokenCache)
		{
			ValidUntilUtc = validUntilUtc;
			AccessToken = accessToken;
			Email = email;
			SerializedTokenCache = serializedTokenCache;
		}

		public Office365Credentials()
		{

		}

		public void SetGlobalCredentials(AuthenticationResult authResult, byte[] serializedTokenCache, string serializedTokenCacheFormat)
		{
			// The expiry is converted to UTC so that it matches ValidUntilUtc.
			ValidUntilUtc = authResult.ExpiresOn.ToUniversalTime();
			AccessToken = authResult.AccessToken;
			Email = authResult.Account.Username;
			SerializedTokenCache = serializedTokenCache;
			SerializedTokenCacheFormat = serializedTokenCacheFormat;
		}

		/// <summary>
		/// Email is not read from the timeline here and keeps its previous value.
		/// </summary>
		public void SetGlobalCredentialsFromTimelineOptions(ExchangeCalendarTimeline timeline)
		{
			try
			{
				ValidUntilUtc = DateTimeOffset.Parse(timeline.ValidUntilUtc);
			}
			catch (System.FormatException)
			{
				// An unparseable expiry becomes the earliest possible time.
				ValidUntilUtc = DateTimeOffset.MinValue;
			}

			AccessToken = timeline.AccessToken;
			// Each character of the stored cache string is cast to one byte, keeping only its low
			// 8 bits. A null cache stays null.
			SerializedTokenCache = timeline.SerializedTokenCache?.Select(x => (byte)x).ToArray();
			SerializedTokenCacheFormat = timeline.SerializedTokenCacheFormat;
		}
	}
}
