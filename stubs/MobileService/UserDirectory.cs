// Stand-in for the directory's user query (GET /me of the Graph service behind the Azure AD sign-in), which the
// client's Intune registration asks for the signed-in user's attributes: the account is read from the bearer
// token that the sign-in stand-in issued, and that user's object is served from directory.json in the data
// folder. Not the real directory.

using System.Buffers.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace MobileService
{
    internal sealed class UserDirectory
    {
        #region Fields

        private readonly ServiceData _data;

        #endregion

        public UserDirectory(ServiceData data)
        {
            _data = data;
        }

        #region Routes

        public void Map(WebApplication app) => app.MapGet("/me", Me);

        /// <summary>
        /// The user whose userPrincipalName is the token's account, as the data file gives it; 401 without a
        /// readable bearer token, 404 for an account the directory does not hold.
        /// </summary>
        private IResult Me(HttpContext context)
        {
            var account = Account(context.Request.Headers.Authorization.ToString());
            var user = account == null ? null : Users().FirstOrDefault(u => string.Equals((string?)u?["userPrincipalName"], account, StringComparison.OrdinalIgnoreCase));
            if (user == null)
            {
                var status = account == null ? 401 : 404;
                Api.Log("REFUSED", $"GET /me: {status} {(account == null ? "no bearer token" : $"user {account} unknown")}");
                return Results.StatusCode(status);
            }
            Api.Log("DIRECTORY", $"user {account}");
            return Results.Content(user.ToJsonString(), "application/json");
        }

        #endregion

        #region Reading

        /// <summary>The account ("upn") of the token, an unsigned JWT as the sign-in stand-in issues it; null when there is none.</summary>
        private static string? Account(string authorization)
        {
            var parts = authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? authorization[7..].Trim().Split('.') : [];
            if (parts.Length < 2)
            {
                return null;
            }
            try
            {
                return (string?)JsonNode.Parse(Base64Url.DecodeFromChars(parts[1]))?["upn"];
            }
            catch (Exception e) when (e is FormatException or JsonException or InvalidOperationException)
            {
                return null;
            }
        }

        /// <summary>directory.json: a list of user objects, read on every request.</summary>
        private JsonArray Users()
        {
            var file = Path.Combine(_data.Folder, "directory.json");
            return File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file))!.AsArray() : [];
        }

        #endregion
    }
}
