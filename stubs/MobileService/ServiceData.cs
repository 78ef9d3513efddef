// Stand-in for the bellatia mobile web service: reads the operator's data folder (service.json,
// remarkgroups/<id>/remarks.xml and categories.json) and keeps the version time of each file. Not the real server.

using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace MobileService
{
    #region Data model (service.json)

    internal sealed class Config
    {
        public List<RemarkGroup> RemarkGroups { get; set; } = [];
        public List<RegistrationCode> Codes { get; set; } = [];
        public List<MailDomain> Domains { get; set; } = [];
    }

    internal sealed class RemarkGroup
    {
        public Guid Id { get; set; }
        public string Name { get; set; } = "";
        public bool Encrypted { get; set; }
        public string ValidityPeriod { get; set; } = "01:00:00";
    }

    internal sealed class RegistrationCode
    {
        public string Code { get; set; } = "";
        public Guid RemarkGroup { get; set; }
        public string? Label { get; set; }
    }

    internal sealed class MailDomain
    {
        public string Domain { get; set; } = "";
        public bool Demo { get; set; }
        public List<MailRegion> Regions { get; set; } = [];
        public List<string> Blocked { get; set; } = [];
    }

    internal sealed class MailRegion
    {
        public string Region { get; set; } = "";
        public Guid RemarkGroup { get; set; }
    }

    /// <summary>The category tree of one remark group as served (E14), with what E11 and E13 need.</summary>
    internal sealed record CategoryTree(JsonObject Json, DateTime Version, DateTime LastCreatedOn, HashSet<string> Ids, List<string> Forced);

    #endregion

    internal sealed class ServiceData
    {
        #region Fields

        private static readonly JsonSerializerOptions Options = new()
        {
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true
        };

        private readonly Dictionary<string, (DateTime Stamp, DateTime Version)> _versions = new();

        #endregion

        #region Construction

        public ServiceData(string folder)
        {
            Folder = Path.GetFullPath(folder);
        }

        public string Folder { get; }

        /// <summary>The data folder beside the executable, else the nearest one above it (the project's own).</summary>
        public static string DefaultFolder()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                var candidate = Path.Combine(dir.FullName, "data");
                if (File.Exists(Path.Combine(candidate, "service.json")))
                {
                    return candidate;
                }
            }
            return Path.Combine(AppContext.BaseDirectory, "data");
        }

        #endregion

        #region Reading

        /// <summary>Read on every request, so edits take effect at once.</summary>
        public Config Load()
            => JsonSerializer.Deserialize<Config>(File.ReadAllText(ConfigFile), Options) ?? new Config();

        public string ConfigFile => Path.Combine(Folder, "service.json");

        public string GroupFile(Guid group, string name) => Path.Combine(Folder, "remarkgroups", group.ToString(), name);

        public void AppendOutbox(string text) => File.AppendAllText(Path.Combine(Folder, "outbox.txt"), text);

        /// <summary>
        /// The version time of a set of files: the moment this server first saw their current
        /// content, in whole seconds and strictly increasing per set. It is "now" for relative
        /// remark times, the lastUpdate values and Last-Modified.
        /// </summary>
        public DateTime VersionOf(params string[] files)
        {
            var key = string.Join("|", files);
            var stamp = files.Max(File.GetLastWriteTimeUtc);
            lock (_versions)
            {
                if (_versions.TryGetValue(key, out var known) && known.Stamp == stamp)
                {
                    return known.Version;
                }
                var now = DateTime.UtcNow;
                var version = new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
                if (_versions.ContainsKey(key) && version <= known.Version)
                {
                    version = known.Version.AddSeconds(1);
                }
                _versions[key] = (stamp, version);
                return version;
            }
        }

        /// <summary>
        /// categories.json in the E14 format; missing CreatedOn/UpdatedOn become the file's version
        /// time, and "Forced" is taken out (it feeds E11).
        /// </summary>
        public CategoryTree Categories(Guid group)
        {
            var file = GroupFile(group, "categories.json");
            var json = File.Exists(file)
                ? JsonNode.Parse(File.ReadAllText(file), new JsonNodeOptions { PropertyNameCaseInsensitive = true },
                    new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true })!.AsObject()
                : new JsonObject();
            var version = File.Exists(file) ? VersionOf(file) : VersionOf(ConfigFile);
            var stamp = version.ToString("yyyy-MM-ddTHH:mm:ssZ");
            var tree = new CategoryTree(json, version, DateTime.MinValue, [], []);
            var lastCreated = DateTime.MinValue;

            void Walk(JsonObject node, bool isCategory)
            {
                node["CreatedOn"] ??= stamp;
                node["UpdatedOn"] ??= stamp;
                var created = DateTime.Parse((string)node["CreatedOn"]!, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                lastCreated = created > lastCreated ? created : lastCreated;
                if (isCategory)
                {
                    var id = (string)node["Id"]!;
                    tree.Ids.Add(id);
                    if (node["Forced"]?.GetValue<bool>() == true)
                    {
                        tree.Forced.Add(id);
                    }
                    node.Remove("Forced");
                }
                Children(node);
            }

            void Children(JsonObject node)
            {
                foreach (var group in node["CategoryGroups"]?.AsArray() ?? [])
                {
                    Walk(group!.AsObject(), false);
                }
                foreach (var category in node["Categories"]?.AsArray() ?? [])
                {
                    Walk(category!.AsObject(), true);
                }
            }

            Children(json);
            return tree with { LastCreatedOn = lastCreated };
        }

        #endregion
    }
}
