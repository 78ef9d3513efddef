// Stand-in for Xamarin.Essentials: Launcher. Not the real library.
// There is no browser or other app to open an address with: the device keeps every address it was
// asked to open in OpenedUris, in order, so that the device program can show it.
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static ConcurrentQueue<string> OpenedUris { get; } = new ConcurrentQueue<string>();

        /// <summary>
        /// Throws for a blank or malformed address, as the real one does.
        /// </summary>
        public static Task<bool> TryOpenAsync(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri))
            {
                throw new ArgumentNullException(nameof(uri));
            }

            // Parsing checks the address; it is kept as it was given.
            _ = new Uri(uri);
            OpenedUris.Enqueue(uri);
            return Task.FromResult(true);
        }
    }
}
