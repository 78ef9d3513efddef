// Stand-in for the bellatia mobile web service: the endpoints E1-E17 of the client's contract and
// the in-memory state behind them (registrations, tokens, attempts, subscriptions, confirmations). Not the real server.

using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace MobileService
{
    internal sealed class Registration
    {
        public Guid Id;
        public string Method = "Mail"; // Mail, Managed or Code
        public string Email = "";
        public string? Code, Label, Region, Token, Device;
        public bool Demo, Completed;
        public Guid? RemarkGroupId;
        public HashSet<string> Subscriptions = new(StringComparer.Ordinal);
    }

    internal sealed class Api
    {
        #region Fields

        private const int MaxTokenAttempts = 3, MaxCodeAttempts = 5, BlockSeconds = 60;
        private const string Client = "/api/v2/client/";

        private static readonly JsonSerializerOptions Json = new() { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };

        private readonly ServiceData _data;
        private readonly Dictionary<Guid, Registration> _registrations = new();
        private readonly Dictionary<string, (int Count, DateTime BlockedUntil)> _attempts = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, JsonNode> _confirmations = new(StringComparer.Ordinal);
        private readonly Dictionary<(Guid, string), (DateTime Version, string Text)> _files = new();

        #endregion

        public Api(ServiceData data)
        {
            _data = data;
        }

        #region Routes

        /// <summary>Each call reads its JSON body and the data folder, then runs under one lock.</summary>
        public void Map(WebApplication app)
        {
            void On(string method, string path, Func<Call, IResult> handler)
                => app.MapMethods(path, [method], async context =>
                {
                    JsonNode? body = null;
                    try
                    {
                        body = JsonNode.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync());
                    }
                    catch (JsonException)
                    {
                    }
                    IResult result;
                    lock (_registrations)
                    {
                        result = handler(new Call(context, body, _data.Load()));
                    }
                    await result.ExecuteAsync(context);
                });

            On("POST", Client + "devices", RegisterMail);                                     // E1
            On("PUT", Client + "devices/{reg:guid}", ConfirmMail);                            // E2
            On("PUT", Client + "remarkgroups/{rg:guid}/devices/{reg:guid}", ConfirmMail);     // E3
            On("GET", Client + "devices/{reg:guid}", Verify);                                 // E4
            On("GET", Client + "devices/{reg:guid}/codes", Verify);                           // E5
            On("DELETE", Client + "devices/{reg:guid}", Unregister);                          // E6
            On("PATCH", Client + "devices/{reg:guid}", UpdateVersion);                        // E7
            On("POST", Client + "manageddevices", RegisterManaged);                           // E8
            On("POST", Client + "remarkgroups/{rg:guid}/manageddevices", RegisterManaged);    // E9
            On("POST", Client + "devices/codes", RegisterCode);                               // E10
            On("GET", Client + "devices/{reg:guid}/subscriptions", Subscriptions);            // E11
            On("PUT", Client + "devices/{reg:guid}/categories", Subscribe);                   // E12
            On("GET", Client + "remarkgroups/{rg:guid}/categorization/actualization", Actualization); // E13
            On("GET", Client + "remarkgroups/{rg:guid}/categorization", Categorization);      // E14
            On("HEAD", "/api/v2/remarkfiles/{rg:guid}.xml", RemarksFileHandler);              // E15
            On("GET", "/api/v2/remarkfiles/{rg:guid}.xml", RemarksFileHandler);               // E16
            On("PUT", "/api/v2/remarks/confirmations", Confirmations);                        // E17
        }

        private sealed record Call(HttpContext Context, JsonNode? Body, Config Config)
        {
            public Guid Route(string name) => Guid.Parse((string)Context.Request.RouteValues[name]!);

            public bool Has(string name) => Context.Request.RouteValues.ContainsKey(name);

            public Guid DeviceId(string? fromBody)
                => Guid.TryParse(fromBody, out var id) || Guid.TryParse(Context.Request.Headers["DeviceId"], out id) ? id : Guid.Empty;

            public RemarkGroup? Group(Guid id) => Config.RemarkGroups.FirstOrDefault(x => x.Id == id);

            public MailDomain? Domain(string email)
            {
                var at = email.LastIndexOf('@');
                return at < 1 ? null : Config.Domains.FirstOrDefault(x => string.Equals(x.Domain, email[(at + 1)..], StringComparison.OrdinalIgnoreCase));
            }

            public List<MailRegion> Regions(MailDomain? domain) => domain?.Regions.Where(x => Group(x.RemarkGroup) != null).ToList() ?? [];

            public string BaseUrl => $"{Context.Request.Scheme}://{Context.Request.Host}";
        }

        #endregion

        #region E-mail registration (E1, E2, E3)

        private IResult RegisterMail(Call c)
        {
            var email = Str(c.Body, "email")?.Trim() ?? "";
            var id = c.DeviceId(Str(c.Body, "deviceid"));
            var domain = c.Domain(email);
            var refused = domain == null ? Error(c, 404, "DomainNotFound") : Blocked(c, domain, email);
            if (refused != null)
            {
                return refused;
            }
            var r = _registrations[id] = new Registration { Id = id, Email = email, Demo = domain!.Demo };
            Log("REGISTRATION", $"{id} e-mail {email} ({(r.Demo ? "demo domain, no token" : "waiting for the token")})");
            if (!r.Demo)
            {
                r.Token = new string(Enumerable.Range(0, 6).Select(_ => "ABCDEFGHJKLMNPQRSTUVWXYZ23456789"[RandomNumberGenerator.GetInt32(32)]).ToArray());
                var mail = $"----- {DateTime.UtcNow:yyyy-MM-ddTHH:mm:ssZ}\nTo: {email}\nSubject: Your bellatia verification code\n"
                    + $"Content-Language: {Str(c.Body, "culture") ?? c.Context.Request.Headers.AcceptLanguage.ToString()}\n\n"
                    + $"Your verification code is {r.Token}.\nEnter it in the app to finish the registration.\n\n";
                _data.AppendOutbox(mail);
                Log("MAIL", $"to {email}: verification code {r.Token}\n{mail.TrimEnd()}");
            }
            return Results.Json(new { IsDemoUser = r.Demo }, Json);
        }

        /// <summary>E2 (token, then the regions or the registration) and E3 (token and chosen region).</summary>
        private IResult ConfirmMail(Call c)
        {
            if (!_registrations.TryGetValue(c.Route("reg"), out var r) || r.Method != "Mail")
            {
                return Error(c, 404, "DeviceNotFound");
            }
            var domain = c.Domain(r.Email);
            var refused = domain == null ? Error(c, 404, "DomainNotFound") : Blocked(c, domain, r.Email) ?? CheckToken(c, r, Str(c.Body, "token"));
            if (refused != null)
            {
                return refused;
            }
            var regions = c.Regions(domain);
            if (c.Has("rg"))
            {
                regions = regions.Where(x => x.RemarkGroup == c.Route("rg")).ToList();
            }
            else
            {
                r.Device = DeviceText(c.Body);
            }
            return regions.Count == 0 ? Error(c, 404, "RemarkgroupNotFound")
                : regions.Count >= 2 && !r.Demo ? RegionList(r, regions)
                : Complete(c, r, regions[0].RemarkGroup, regions[0].Region);
        }

        #endregion

        #region Managed and code registration (E8, E9, E10)

        /// <summary>E8 (the domain decides the remark group) and E9 (the group is in the path).</summary>
        private IResult RegisterManaged(Call c)
        {
            var email = Str(Get(c.Body, "user"), "email")?.Trim() ?? "";
            var id = c.DeviceId(Str(Get(c.Body, "device"), "id"));
            var domain = c.Domain(email);
            var group = c.Has("rg") ? c.Group(c.Route("rg")) : null;
            var regions = c.Regions(domain);
            if (!c.Has("rg") && string.IsNullOrEmpty(Str(c.Body, "token")))
            {
                return Error(c, 401, "RecipientUnknown");
            }
            var missing = c.Has("rg") ? group == null : regions.Count == 0;
            var refused = (domain == null ? null : Blocked(c, domain, email))
                ?? (missing ? Error(c, 404, domain == null && !c.Has("rg") ? "DomainNotFound" : "RemarkgroupNotFound") : null);
            if (refused != null)
            {
                return refused;
            }
            var r = _registrations.TryGetValue(id, out var known) && known.Method == "Managed" ? known : new Registration { Id = id, Method = "Managed" };
            _registrations[id] = r;
            r.Email = email;
            r.Device = DeviceText(c.Body);
            return group != null ? Complete(c, r, group.Id, regions.FirstOrDefault(x => x.RemarkGroup == group.Id)?.Region ?? group.Name)
                : regions.Count >= 2 ? RegionList(r, regions)
                : Complete(c, r, regions[0].RemarkGroup, regions[0].Region);
        }

        private IResult RegisterCode(Call c)
        {
            var code = Str(c.Body, "RegistrationCode")?.Trim() ?? "";
            var id = c.DeviceId(Str(Get(c.Body, "device"), "id"));
            var key = "code:" + id;
            if (_attempts.TryGetValue(key, out var a) && a.BlockedUntil > DateTime.UtcNow)
            {
                return Error(c, 429, "MaximumAttemptsReached", a.BlockedUntil);
            }
            var entry = c.Config.Codes.FirstOrDefault(x => string.Equals(x.Code, code, StringComparison.OrdinalIgnoreCase));
            if (entry == null)
            {
                return Failed(c, key, MaxCodeAttempts, 404, "CodeInvalid");
            }
            _attempts.Remove(key);
            if (c.Group(entry.RemarkGroup) == null)
            {
                return Error(c, 404, "RemarkgroupNotFound");
            }
            var r = _registrations[id] = new Registration { Id = id, Method = "Code", Code = entry.Code, Label = entry.Label, Device = DeviceText(c.Body) };
            return Complete(c, r, entry.RemarkGroup, null);
        }

        #endregion

        #region Registration upkeep (E4, E5, E6, E7)

        /// <summary>Still valid if registered here and its remark group (and code) are still in the data.</summary>
        private IResult Verify(Call c)
        {
            if (!_registrations.TryGetValue(c.Route("reg"), out var r) || !r.Completed || c.Group(r.RemarkGroupId!.Value) == null)
            {
                return Error(c, 404, "DeviceNotFound");
            }
            if (r.Method == "Code")
            {
                var entry = c.Config.Codes.FirstOrDefault(x => string.Equals(x.Code, r.Code, StringComparison.OrdinalIgnoreCase));
                if (entry == null || entry.RemarkGroup != r.RemarkGroupId)
                {
                    return Error(c, 404, "CodeInvalid");
                }
                r.Label = entry.Label;
            }
            return Info(c, r, 200);
        }

        private IResult Unregister(Call c)
        {
            var id = c.Route("reg");
            if (!_registrations.Remove(id))
            {
                return Error(c, 404, "DeviceNotFound");
            }
            Log("UNREGISTERED", id.ToString());
            return Results.Ok();
        }

        private IResult UpdateVersion(Call c)
        {
            var id = c.Route("reg");
            if (!_registrations.ContainsKey(id))
            {
                return Error(c, 404, "DeviceNotFound");
            }
            Log("VERSION", $"{id} now runs \"{c.Context.Request.Headers.UserAgent}\"");
            return Results.Ok();
        }

        #endregion

        #region Categories and subscriptions (E11, E12, E13, E14)

        /// <summary>The forced categories of the group, then the device's own that are in the tree.</summary>
        private IResult Subscriptions(Call c)
        {
            if (!_registrations.TryGetValue(c.Route("reg"), out var r))
            {
                return Error(c, 404, "DeviceNotFound");
            }
            if (r.RemarkGroupId == null || c.Group(r.RemarkGroupId.Value) == null)
            {
                return Results.Json(Array.Empty<object>(), Json);
            }
            var tree = _data.Categories(r.RemarkGroupId.Value);
            return Results.Json(tree.Forced.Select(x => new { CategoryId = x, Forced = true })
                .Concat(r.Subscriptions.Where(x => tree.Ids.Contains(x) && !tree.Forced.Contains(x)).Select(x => new { CategoryId = x, Forced = false })), Json);
        }

        private IResult Subscribe(Call c)
        {
            if (!_registrations.TryGetValue(c.Route("reg"), out var r))
            {
                return Error(c, 404, "DeviceNotFound");
            }
            if (Get(c.Body, "categories") is not JsonArray array)
            {
                return Error(c, 400, "An error has occurred.");
            }
            var wanted = array.Select(x => x?.ToString()).OfType<string>().ToHashSet(StringComparer.Ordinal);
            var changes = wanted.Except(r.Subscriptions).Select(x => "+" + x).Concat(r.Subscriptions.Except(wanted).Select(x => "-" + x)).ToList();
            r.Subscriptions = wanted;
            Log("SUBSCRIPTIONS", $"{r.Id} {(changes.Count == 0 ? "unchanged" : string.Join(" ", changes))}; now [{string.Join(", ", wanted)}]");
            return Results.Ok();
        }

        private IResult Actualization(Call c)
        {
            if (c.Group(c.Route("rg")) == null)
            {
                return Error(c, 404, "RemarkgroupNotFound");
            }
            var tree = _data.Categories(c.Route("rg"));
            return Results.Json(new { LastCreatedOn = (DateTime?)tree.LastCreatedOn, LastUpdatedOn = (DateTime?)tree.Version, LastDeletedOn = (DateTime?)null }, Json);
        }

        private IResult Categorization(Call c)
            => c.Group(c.Route("rg")) == null
                ? Error(c, 404, "RemarkgroupNotFound")
                : Results.Text(_data.Categories(c.Route("rg")).Json.ToJsonString(), "application/json; charset=utf-8");

        #endregion

        #region Remarks file and confirmations (E15, E16, E17)

        /// <summary>Built once per version and host; HEAD gets the same headers without the body.</summary>
        private IResult RemarksFileHandler(Call c)
        {
            var group = c.Group(c.Route("rg"));
            var source = group == null ? "" : _data.GroupFile(group.Id, "remarks.xml");
            if (group == null || !File.Exists(source))
            {
                return Results.NotFound();
            }
            var version = _data.VersionOf(source, _data.ConfigFile);
            if (!_files.TryGetValue((group.Id, c.BaseUrl), out var file) || file.Version != version)
            {
                _files[(group.Id, c.BaseUrl)] = file = (version, RemarksFile.Build(group, source, version, c.BaseUrl + "/api"));
            }
            return Results.Bytes(Encoding.UTF8.GetBytes(file.Text), "application/xml; charset=utf-8", lastModified: version);
        }

        /// <summary>Stored by (recipient, remark, fragment, state); the device is found from the recipient hash.</summary>
        private IResult Confirmations(Call c)
        {
            if (c.Body is not JsonArray array)
            {
                return Results.BadRequest();
            }
            foreach (var item in array.OfType<JsonObject>())
            {
                var recipient = Str(item, "RecipientId") ?? "";
                var remark = Str(item, "RemarkId") ?? "";
                var state = Str(item, "State");
                var type = Str(Get(item, "Fragment"), "Type") ?? "Remark";
                var fragment = Str(Get(item, "Fragment"), "Id");
                var again = _confirmations.ContainsKey(string.Join("|", recipient, remark.ToLowerInvariant(), type, fragment, state));
                _confirmations[string.Join("|", recipient, remark.ToLowerInvariant(), type, fragment, state)] = item;
                var device = Guid.TryParse(remark, out var remarkId)
                    ? _registrations.Keys.FirstOrDefault(x => Convert.ToBase64String(SHA256.HashData(Encoding.Unicode.GetBytes($"{x:D}{remarkId:D}"))) == recipient)
                    : Guid.Empty;
                Log("CONFIRMATION", $"{state} {type}{(fragment == null ? "" : " " + fragment)} of remark {remark} at {Str(item, "Timestamp") ?? "(no time)"} "
                    + $"from {(device == Guid.Empty ? "unknown device" : device)} (recipient {recipient}, customer \"{Str(item, "CustomerId")}\"){(again ? " again" : "")}");
            }
            return Results.Ok();
        }

        #endregion

        #region Helpers

        /// <summary>Marks a registration complete and answers with the RegistrationInfo (201).</summary>
        private static IResult Complete(Call c, Registration r, Guid group, string? region)
        {
            r.RemarkGroupId = group;
            r.Region = region;
            r.Completed = true;
            var what = r.Method == "Code" ? $"code {r.Code} (label \"{r.Label}\")" : $"{r.Method.ToLowerInvariant()} {r.Email}, region {region}";
            Log("REGISTERED", $"{r.Id} by {what} -> remark group {c.Group(group)!.Name} ({group}); device {r.Device ?? "(not described)"}");
            return Info(c, r, 201);
        }

        private static IResult Info(Call c, Registration r, int status)
            => Results.Json(new
            {
                RemarkGroupId = r.RemarkGroupId.ToString(),
                RemarksFile = new { Path = $"{c.BaseUrl}/api/v2/remarkfiles/{r.RemarkGroupId}.xml", c.Group(r.RemarkGroupId!.Value)!.ValidityPeriod },
                Region = r.Method == "Code" ? null : r.Region,
                CodeLabel = r.Method == "Code" ? r.Label : null
            }, Json, statusCode: status);

        /// <summary>The 200 answer of E2 and E8: the regions to choose from.</summary>
        private static IResult RegionList(Registration r, List<MailRegion> regions)
        {
            Log("REGIONS", $"{r.Id} {r.Email} chooses one of: {string.Join(", ", regions.Select(x => x.Region))}");
            return Results.Json(new { RemarkGroupRegions = regions.Select(x => new { x.Region, RemarkGroup = new { Id = x.RemarkGroup.ToString() } }) }, Json);
        }

        private IResult? Blocked(Call c, MailDomain domain, string email)
            => domain.Blocked.Contains(email, StringComparer.OrdinalIgnoreCase) ? Error(c, 403, "UserBlocked")
                : _attempts.TryGetValue("mail:" + email, out var a) && a.BlockedUntil > DateTime.UtcNow ? Error(c, 429, "UserBlocked", a.BlockedUntil)
                : null;

        private IResult? CheckToken(Call c, Registration r, string? token)
        {
            if (r.Demo || (r.Token != null && string.Equals(token?.Trim(), r.Token, StringComparison.OrdinalIgnoreCase)))
            {
                _attempts.Remove("mail:" + r.Email);
                return null;
            }
            return Failed(c, "mail:" + r.Email, MaxTokenAttempts, 400, "TokenInvalid");
        }

        /// <summary>Counts a wrong token or code; the last allowed one blocks for BlockSeconds.</summary>
        private IResult Failed(Call c, string key, int max, int status, string message)
        {
            var count = _attempts.TryGetValue(key, out var a) && a.BlockedUntil == default ? a.Count + 1 : 1;
            if (count < max)
            {
                _attempts[key] = (count, default);
                return Error(c, status, message);
            }
            _attempts[key] = (0, DateTime.UtcNow.AddSeconds(BlockSeconds));
            return Error(c, 429, "MaximumAttemptsReached", _attempts[key].BlockedUntil);
        }

        /// <summary>{"Message": key} with Retry-After in seconds while blocked.</summary>
        private static IResult Error(Call c, int status, string message, DateTime? retryUntil = null)
        {
            var retry = retryUntil == null ? (int?)null : Math.Max(1, (int)Math.Ceiling((retryUntil.Value - DateTime.UtcNow).TotalSeconds));
            if (retry != null)
            {
                c.Context.Response.Headers.RetryAfter = retry.Value.ToString();
            }
            Log("REFUSED", $"{c.Context.Request.Method} {c.Context.Request.Path}: {status} {message}{(retry == null ? "" : $", Retry-After {retry} s")}");
            return Results.Json(new { Message = message }, Json, statusCode: status);
        }

        private static string DeviceText(JsonNode? body)
            => $"\"{Str(Get(body, "device"), "model")}\" {Str(Get(body, "device"), "operatingsystem")} \"{Str(Get(body, "device"), "description")}\"";

        /// <summary>A property by name, ignoring case, as the client reads its own JSON.</summary>
        private static JsonNode? Get(JsonNode? node, string name)
            => node is JsonObject o ? o.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value : null;

        private static string? Str(JsonNode? node, string name) => Get(node, name) is JsonValue v ? v.ToString() : null;

        internal static void Log(string kind, string text) => Console.WriteLine($"{DateTime.Now:HH:mm:ss} {kind,-13} {text}");

        #endregion
    }
}
