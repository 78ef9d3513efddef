/*
 * Keeps the known client versions in a linked list, oldest first, filled once when an instance is
 * built, and answers which version is newest and which one follows a given version.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRADEX.bellatia.MobileClient.Remarks
{
    public class VersionHistory
    {

        private readonly LinkedList<Version> _versionHistory;

        private static VersionHistory _instance;

        /// <summary>
        /// Created lazily on first access, though the public constructor still allows separate
        /// instances.
        /// </summary>
        public static VersionHistory Instance => _instance ?? (_instance = new VersionHistory());

        public VersionHistory()
        {
            _versionHistory = new LinkedList<Version>();
            LoadVersionHistory();
        }

        public Version GetLatestVersion()
        {
            return _versionHistory.Last();
        }

        public Version NextVersion(Version currentVersion)
        {
            for (LinkedListNode<Version> v = _versionHistory.First; v.Next != null; v = v.Next)
            {
                if (v.Value.CompareTo(currentVersion) == 0)
                {
                    return v.Next.Value;
                }
            }

            return null;
        }

        private void LoadVersionHistory()
        {
            _versionHistory.AddFirst(new Version(1, 6, 0, 6));
            _versionHistory.AddFirst(new Version(1, 5, 0, 5));
            _versionHistory.AddFirst(new Version(1, 4, 0, 4));
            _versionHistory.AddFirst(new Version(1, 3, 0, 3));
            _versionHistory.AddFirst(new Version(1, 2, 0, 2));
            _versionHistory.AddFirst(new Version(1, 1, 0, 1));
            _versionHistory.AddFirst(new Version(1, 0, 0, 0));
        }
    }
}
