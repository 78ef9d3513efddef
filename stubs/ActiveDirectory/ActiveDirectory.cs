// Stand-in for ADAL (Microsoft.IdentityModel.Clients.ActiveDirectory): authentication context, token
// cache, results and errors. Sign-in is not rebuilt: an interactive sign-in signs in as the account
// named in the environment variable BELLATIA_SIGNIN_ACCOUNT, and is cancelled
// ("authentication_canceled") when it is unset. Not the real library.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Microsoft.IdentityModel.Clients.ActiveDirectory
{
    #region Platform parameters

    public interface IPlatformParameters
    {
    }

    public class PlatformParameters : IPlatformParameters
    {
        public PlatformParameters(Android.App.Activity callerActivity)
        {
            CallerActivity = callerActivity;
        }

        public Android.App.Activity CallerActivity { get; }
    }

    /// <summary>Finishes an interactive sign-in that returned through the activity's OnActivityResult.</summary>
    public static class AuthenticationAgentContinuationHelper
    {
        /// <summary>The stand-in signs in without a web view, so no sign-in waits for an activity result.</summary>
        public static void SetAuthenticationAgentContinuationEventArgs(int requestCode, Android.App.Result resultCode, Android.Content.Intent data)
        {
        }
    }

    #endregion

    #region AuthenticationContext

    public class AuthenticationContext
    {
        public AuthenticationContext(string authority)
        {
            if (string.IsNullOrWhiteSpace(authority))
            {
                throw new ArgumentNullException(nameof(authority));
            }

            Authority = authority.TrimEnd('/');
            TokenCache = TokenCache.DefaultShared;
        }

        public string Authority { get; }

        public TokenCache TokenCache { get; }

        /// <summary>
        /// Returns a valid cached token of this authority, resource and client; otherwise signs in as
        /// BELLATIA_SIGNIN_ACCOUNT (cancelled when unset) and caches the result for one hour.
        /// </summary>
        public Task<AuthenticationResult> AcquireTokenAsync(string resource, string clientId, Uri redirectUri, IPlatformParameters parameters)
        {
            var cached = TokenCache?.ReadItems().FirstOrDefault(i =>
                Matches(i.Authority) && i.Resource == resource && i.ClientId == clientId && i.ExpiresOn > DateTimeOffset.UtcNow.AddMinutes(5));
            if (cached != null)
            {
                return Task.FromResult(cached.ToResult());
            }

            var account = Environment.GetEnvironmentVariable("BELLATIA_SIGNIN_ACCOUNT");
            if (string.IsNullOrWhiteSpace(account))
            {
                return Task.FromException<AuthenticationResult>(new AdalServiceException("authentication_canceled", "User canceled authentication"));
            }

            account = account.Trim();
            var tenant = Tenant(account);
            var expires = DateTimeOffset.UtcNow.AddHours(1);
            var item = new TokenCacheItem
            {
                Authority = "https://login.windows.net/" + tenant,
                ClientId = clientId,
                Resource = resource,
                DisplayableId = account,
                UniqueId = Guid(account).ToString(),
                TenantId = tenant,
                ExpiresOn = expires,
                AccessToken = Token(account, tenant, resource, clientId, expires)
            };

            TokenCache?.Store(item);
            return Task.FromResult(item.ToResult());
        }

        private bool Matches(string authority)
        {
            return string.Equals(authority, Authority, StringComparison.OrdinalIgnoreCase) || Authority.EndsWith("/common", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The tenant of the authority, or for the common endpoint one derived from the account's domain.</summary>
        private string Tenant(string account)
        {
            var last = Authority.Substring(Authority.LastIndexOf('/') + 1);
            if (!last.Equals("common", StringComparison.OrdinalIgnoreCase))
            {
                return last;
            }

            // Every account of one domain therefore gets the same tenant id here, whereas ADAL
            // reports the tenant that Azure AD returns.
            return Guid(account.Substring(account.IndexOf('@') + 1).ToLowerInvariant()).ToString();
        }

        private static Guid Guid(string text)
        {
            return new Guid(MD5.HashData(Encoding.UTF8.GetBytes(text)));
        }

        /// <summary>An unsigned JWT naming the account.</summary>
        private static string Token(string account, string tenant, string resource, string clientId, DateTimeOffset expires)
        {
            static string Part(object value) => Convert.ToBase64String(JsonSerializer.SerializeToUtf8Bytes(value)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

            var header = new Dictionary<string, object> { ["typ"] = "JWT", ["alg"] = "none" };
            var payload = new Dictionary<string, object>
            {
                ["aud"] = resource,
                ["iss"] = $"https://sts.windows.net/{tenant}/",
                ["appid"] = clientId,
                ["tid"] = tenant,
                ["upn"] = account,
                ["unique_name"] = account,
                ["exp"] = expires.ToUnixTimeSeconds()
            };
            return Part(header) + "." + Part(payload) + ".";
        }
    }

    #endregion

    #region Results and cache

    public sealed class UserInfo
    {
        public string DisplayableId { get; internal set; }

        public string UniqueId { get; internal set; }
    }

    public sealed class AuthenticationResult
    {
        public string AccessToken { get; internal set; }

        public string AccessTokenType { get; internal set; }

        public DateTimeOffset ExpiresOn { get; internal set; }

        public string TenantId { get; internal set; }

        public UserInfo UserInfo { get; internal set; }
    }

    public sealed class TokenCacheItem
    {
        public string Authority { get; internal set; }

        public string ClientId { get; internal set; }

        public string Resource { get; internal set; }

        public string DisplayableId { get; internal set; }

        public string UniqueId { get; internal set; }

        public string TenantId { get; internal set; }

        public DateTimeOffset ExpiresOn { get; internal set; }

        public string AccessToken { get; internal set; }

        internal AuthenticationResult ToResult()
        {
            return new AuthenticationResult
            {
                AccessToken = AccessToken,
                AccessTokenType = "Bearer",
                ExpiresOn = ExpiresOn,
                TenantId = TenantId,
                UserInfo = new UserInfo { DisplayableId = DisplayableId, UniqueId = UniqueId }
            };
        }
    }

    /// <summary>Kept in memory for the life of the process.</summary>
    public class TokenCache
    {
        /// <summary>
        /// ADAL on Android keeps the default shared cache in the app's shared preferences. Nothing
        /// here outlives the process, so after a restart AcquireTokenAsync signs in again.
        /// </summary>
        private readonly List<TokenCacheItem> _items = new List<TokenCacheItem>();

        public static TokenCache DefaultShared { get; } = new TokenCache();

        public IEnumerable<TokenCacheItem> ReadItems()
        {
            lock (_items)
            {
                return _items.ToList();
            }
        }

        public virtual void Clear()
        {
            lock (_items)
            {
                _items.Clear();
            }
        }

        internal void Store(TokenCacheItem item)
        {
            lock (_items)
            {
                _items.RemoveAll(i => i.Authority == item.Authority && i.Resource == item.Resource && i.ClientId == item.ClientId && i.DisplayableId == item.DisplayableId);
                _items.Add(item);
            }
        }
    }

    #endregion

    #region Errors

    public class AdalException : Exception
    {
        public AdalException(string errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public string ErrorCode { get; }
    }

    public class AdalServiceException : AdalException
    {
        public AdalServiceException(string errorCode, string message) : base(errorCode, message)
        {
        }
    }

    #endregion
}
