/*
 * Builds Shell navigation URIs from a named route segment, an optional chain of parent elements,
 * optional explicit parent segments and query parameters. All four public getters delegate to one
 * builder and differ only in whether the result starts with "//" and whether explicit parents are
 * passed; the element can also register its name against a page type with Xamarin.Forms Routing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace PRIRADEX.bellatia.MobileClient.Shell.Models
{
    public class RouteElement
    {
        public string Name { get; }
        /// <summary>
        /// Parent links form a chain toward the root; only absolute routes walk it, and only when
        /// no explicit parents are passed.
        /// </summary>
        public RouteElement Parent;

        public RouteElement(string name, RouteElement parent = null)
        {
            Name = name;
            Parent = parent;
        }

        public string GetRelativeRoute(string[] parents, params KeyValuePair<string, string>[] parameters)
        {
            return BuildRoute(false, parents, parameters);
        }

        public string GetRelativeRoute(params KeyValuePair<string, string>[] parameters)
        {
            return BuildRoute(false, null, parameters);
        }

        public string GetAbsoluteRoute(string[] parents, params KeyValuePair<string, string>[] parameters)
        {
            return BuildRoute(true, parents, parameters);
        }

        public string GetAbsoluteRoute(params KeyValuePair<string, string>[] parameters)
        {
            return BuildRoute(true, null, parameters);
        }

        /// <summary>
        /// Name and query string come first, then prefixes are inserted at the front; e.g. "active"
        /// with parent "remarks" and pair (id, 5) gives "active?id=5" relative and
        /// "//remarks/active?id=5" absolute.
        /// </summary>
        private string BuildRoute(bool isAbsoluteRoute, string[] parents, params KeyValuePair<string, string>[] parameters)
        {
            var builder = new StringBuilder();
            builder.Append(Name);

            if (parameters != null && parameters.Any())
            {
                builder.Append("?");
                builder.Append(string.Join("&", parameters.Select(parameter => parameter.Key + "=" + parameter.Value)));
            }

            var parentString = parents != null && parents.Any() ? string.Join("/", parents) : string.Empty;
            if (!string.IsNullOrWhiteSpace(parentString))
            {
                builder.Insert(0, "/");
                builder.Insert(0, parentString);
            }

            if (isAbsoluteRoute)
            {
                if (Parent != null && string.IsNullOrWhiteSpace(parentString))
                {
                    // Each ancestor is inserted at the front, so the nearest parent goes in first
                    // and the root ends up leftmost.
                    for (var route = Parent; route != null; route = route.Parent)
                    {
                        builder.Insert(0, "/");
                        builder.Insert(0, route.Name);
                    }
                }
                builder.Insert(0, "//");
            }

            return builder.ToString();
        }

        public void RegisterRoute(System.Type pageType)
        {
            Routing.RegisterRoute(Name, pageType);
        }
    }
}
