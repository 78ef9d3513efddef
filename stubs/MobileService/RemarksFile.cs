// Stand-in for the bellatia mobile web service: turns a remark group's unsigned remarks.xml into the
// served remarks file (its own version, else 1.6.0.6; relative times resolved, signed, encrypted if the group asks). Not the real server.

using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace MobileService
{
    internal static class RemarksFile
    {
        #region Constants

        public const string FileVersion = "1.6.0.6";

        /// <summary>The client's placeholder key (all zero, as in the client's XmlSecurity).</summary>
        private static readonly byte[] XmlKey = new byte[32];

        private static readonly Regex Relative = new(@"^now((?:[+-]\d+[dhms])*)$", RegexOptions.IgnoreCase);
        private static readonly Regex Term = new(@"([+-])(\d+)([dhms])", RegexOptions.IgnoreCase);

        #endregion

        #region Building

        /// <summary>
        /// Builds the text served for one group: every lastUpdate is set to the version time,
        /// countServiceUrl to this service, times like "now-2h" are resolved against the version
        /// time, then the file is encrypted (PBKDF2 of the group id) and signed as the client checks it.
        /// </summary>
        public static string Build(RemarkGroup group, string sourceFile, DateTime version, string countServiceUrl)
        {
            var doc = XDocument.Load(sourceFile);
            var root = doc.Root ?? throw new InvalidDataException("remarks.xml has no root element");
            doc.DescendantNodes().OfType<XComment>().Remove();
            root.SetAttributeValue("sec", null);
            root.SetAttributeValue("checksum", null);
            var fileVersion = (string?)root.Attribute("version") ?? FileVersion;
            root.SetAttributeValue("version", fileVersion);

            var lastUpdate = version.ToString("MMddHHmmss", CultureInfo.InvariantCulture);
            var settings = root.Element("settings") ?? throw new InvalidDataException("remarks.xml has no settings element");
            SetFirst(settings, "lastUpdate", lastUpdate);
            settings.SetElementValue("countServiceUrl", countServiceUrl);
            foreach (var remark in root.Descendants("remark"))
            {
                SetFirst(remark, "lastUpdate", lastUpdate);
            }
            foreach (var time in root.Descendants().Where(e => e.Name == "startTime" || e.Name == "endTime"))
            {
                time.Value = ResolveTime(time.Value.Trim(), (string?)time.Attribute("type"), version);
            }

            var iv = RandomNumberGenerator.GetBytes(16);
            var sec = Convert.ToBase64String(iv);
            if (group.Encrypted)
            {
                var key = Rfc2898DeriveBytes.Pbkdf2(group.Id.ToString(), iv, 1000, HashAlgorithmName.SHA1, 32);
                var cipher = Encrypt(key, iv, Encoding.UTF8.GetBytes(Serialize(doc)));
                doc = new XDocument(new XElement(root.Name, new XAttribute("version", fileVersion), new XAttribute("sec", sec), Convert.ToBase64String(cipher)));
            }
            else
            {
                root.SetAttributeValue("sec", sec);
            }

            var signedText = Serialize(doc);
            var hash = Convert.ToBase64String(SHA1.HashData(Encoding.Unicode.GetBytes(signedText)));
            var checksum = Convert.ToBase64String(Encrypt(XmlKey, iv, Encoding.UTF8.GetBytes(hash)));
            var secAttribute = $"sec=\"{sec}\"";
            var at = signedText.IndexOf(secAttribute, StringComparison.Ordinal) + secAttribute.Length;
            return signedText.Insert(at, $" checksum=\"{checksum}\"");
        }

        #endregion

        #region Helpers

        private static void SetFirst(XElement parent, string name, string value)
        {
            var element = parent.Element(name);
            if (element == null)
            {
                parent.AddFirst(element = new XElement(name));
            }
            element.Value = value;
        }

        /// <summary>"now", "now+1d", "now-2h30m" ... become a time the client reads; other text stays.</summary>
        private static string ResolveTime(string text, string? type, DateTime version)
        {
            var match = Relative.Match(text);
            if (!match.Success)
            {
                return text;
            }
            var time = version;
            foreach (Match term in Term.Matches(match.Groups[1].Value))
            {
                var amount = int.Parse(term.Groups[2].Value, CultureInfo.InvariantCulture) * (term.Groups[1].Value == "-" ? -1 : 1);
                time += char.ToLowerInvariant(term.Groups[3].Value[0]) switch
                {
                    'd' => TimeSpan.FromDays(amount),
                    'h' => TimeSpan.FromHours(amount),
                    'm' => TimeSpan.FromMinutes(amount),
                    _ => TimeSpan.FromSeconds(amount)
                };
            }
            // type="Utc" is read as UTC wall clock without a zone; "Local" gets an explicit offset.
            var isUtc = string.Equals(type, "Utc", StringComparison.OrdinalIgnoreCase) || type == "1";
            return isUtc
                ? time.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)
                : new DateTimeOffset(time).ToLocalTime().ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture);
        }

        private static byte[] Encrypt(byte[] key, byte[] iv, byte[] plain)
        {
            using var aes = Aes.Create();
            aes.Key = key;
            return aes.EncryptCbc(plain, iv, PaddingMode.PKCS7);
        }

        /// <summary>UTF-8 without BOM, LF line ends, two-space indent, final LF.</summary>
        private static string Serialize(XDocument doc)
        {
            var settings = new XmlWriterSettings { Indent = true, NewLineChars = "\n", Encoding = new UTF8Encoding(false) };
            using var stream = new MemoryStream();
            using (var writer = XmlWriter.Create(stream, settings))
            {
                doc.Save(writer);
            }
            return Encoding.UTF8.GetString(stream.ToArray()) + "\n";
        }

        #endregion
    }
}
