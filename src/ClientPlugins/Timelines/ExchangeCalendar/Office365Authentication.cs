using Finkit.ManicTime.Shared.Logging;
using Microsoft.Identity.Client;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public static class AuthenticationConstants
{
    public const string ClientId = "00000000-0000-0000-0000-000000000000";

    public const string ReplyUri = "http://localhost";

    public static string[] GraphScopes =
    {
        "User.Read",
        "Calendars.Read",
        "offline_access",
        "profile",
    };
}

/// <summary>
/// Signs in to Microsoft with MSAL and hands the result and the serialized token cache to the
/// shared Office365Credentials.
/// </summary>
public class Office365Authentication
{
    private readonly Office365Credentials globalCredentials;
    /// <summary>
    /// Holds the cache bytes between MSAL's before-access and after-access callbacks. It is an
    /// instance field, so it depends on this class being registered as a singleton.
    /// </summary>
    private byte[]? readerSerializedCacheBytes;

    private const string MsalCacheFormat = "MsalV3";

    public Office365Authentication(Office365Credentials globalCredentials)
    {
        this.globalCredentials = globalCredentials;
    }

    /// <summary>
    /// Authenticate 
    /// </summary>
    public async Task AuthenticateAsync(CancellationToken cancellationToken)
    {
        try 
        { 
            IPublicClientApplication app = PublicClientApplicationBuilder.Create(AuthenticationConstants.ClientId)
            .WithAuthority(AadAuthorityAudience.AzureAdAndPersonalMicrosoftAccount, true)
            .WithRedirectUri(AuthenticationConstants.ReplyUri)
            .Build();

            // Registered before acquiring the token, so the refreshed cache bytes are captured
            // before they are passed on.
            app.UserTokenCache.SetAfterAccess(AfterAccessNotification);

            AuthenticationResult result = await app
                .AcquireTokenInteractive(AuthenticationConstants.GraphScopes)
                .ExecuteAsync(cancellationToken);

            globalCredentials.SetGlobalCredentials(result, readerSerializedCacheBytes, MsalCacheFormat);
        }
        catch (Exception ex)
        {
            ApplicationLog.WriteError(ex);
            throw;
        }
    }

    /// <summary>
    /// Refresh the token silently. Optionally, it will call Authenticate method when failing.
    /// </summary>
    public async Task RefreshTokenSilentlyAsync(bool shouldAuthenticate, CancellationToken cancellationToken)
    {
        try { 
            // Must be loaded before the app is built, because BeforeAccessNotification
            // deserializes from this field.
            readerSerializedCacheBytes = globalCredentials.SerializedTokenCache;

            if (shouldAuthenticate) await AuthenticateAsync(cancellationToken).ConfigureAwait(false);

            IPublicClientApplication app = PublicClientApplicationBuilder
                .Create(AuthenticationConstants.ClientId)
                .WithRedirectUri(AuthenticationConstants.ReplyUri)
                .Build();

            // Registered before GetAccountsAsync, which reads the cache; without it no saved
            // account would be found. The after-access handler captures the renewed cache.
            app.UserTokenCache.SetBeforeAccess(BeforeAccessNotification);
            app.UserTokenCache.SetAfterAccess(AfterAccessNotification);
            var account = await app.GetAccountsAsync().ConfigureAwait(false);
            AuthenticationResult result = await app
                .AcquireTokenSilent(AuthenticationConstants.GraphScopes, account.FirstOrDefault())
                .ExecuteAsync();

            globalCredentials.SetGlobalCredentials(result, readerSerializedCacheBytes, MsalCacheFormat);
            app = null;
        }
        catch (Exception exc)
        {
            // Only a UI-required error falls back to interactive sign-in. Any other error is
            // logged and passed on, so the caller does not go on with the old token.
            if (!(exc is MsalUiRequiredException))
            {
                ApplicationLog.WriteError(exc);
                throw;
            }
            else {
                await AuthenticateAsync(cancellationToken).ConfigureAwait(false);
            }
            
        }
    }

    /// <summary>
    /// Get the existing token cache the users signed in.
    /// </summary>
    /// <param name="args"></param>
    private void BeforeAccessNotification(TokenCacheNotificationArgs args)
    {
        if (readerSerializedCacheBytes != null)
        {
            try
            {
                // Reads the cache as MSAL v3 first and falls back to ADAL v3. If both fail, the
                // errors are only logged and the cache stays empty.
                args.TokenCache.DeserializeMsalV3(readerSerializedCacheBytes);
            }
            catch (Exception exc)
            {
                ApplicationLog.WriteError(exc);
                try
                {
                    args.TokenCache.DeserializeAdalV3(readerSerializedCacheBytes);
                }
                catch (Exception exc2)
                {
                    ApplicationLog.WriteError(exc2);
                }
            }

        }
    }

    /// <summary>
    /// Add the existing token cache the users signed in.
    /// </summary>
    /// <param name="args"></param>
    private void AfterAccessNotification(TokenCacheNotificationArgs args)
    {
        // Reserializes only when MSAL changed the cache, which avoids needless rewrites.
        if (args.HasStateChanged)
            readerSerializedCacheBytes = args.TokenCache.SerializeMsalV3();
    }
}
