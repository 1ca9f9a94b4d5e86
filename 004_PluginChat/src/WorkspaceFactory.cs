/*
 * Holds a process-wide map from chat user id to Workspace, guarded by one lock. Initialize must
 * run first: Create builds the workspace folder from the data folder it stored, and Path.Combine
 * throws on a null path. GetInstance and GetAllInstance only read the map.
 */
using Plugin.Chat.Internals;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Plugin.Chat
{
    /// <summary>
    /// Keeps one workspace per chat user for the whole process; each has its own folder under the
    /// app data folder.
    /// </summary>
    internal static class WorkspaceFactory
    {
        private static object _lock = new object();
        /// <summary>
        /// Keyed by chat user id; no method removes an entry.
        /// </summary>
        private static Dictionary<string, Workspace> _instances = new Dictionary<string, Workspace>();
        private static string _apiBaseUri;
        private static string _appDataDir;

        public static void Initialize(string apiBaseUri, string appDataDir)
        {
            _apiBaseUri = apiBaseUri;
            _appDataDir = appDataDir;
        }

        /// <summary>
        /// Starting the same user again gives the workspace made before.
        /// </summary>
        public static IWorkspace Create(IChatTeamAuth teamAuth, string chatUserId, Func<IChatSubscriber> subscriberFactory, Func<string, IFileDownloader> downloaderFactory, Uri defaultProfileImage)
        {
            lock (_lock)
            {
                Workspace ws;
                if (!_instances.TryGetValue(chatUserId, out ws))
                {
                    // Only the first call for a user uses the other arguments; later calls get
                    // that workspace whatever they pass.
                    ws = new Workspace(_apiBaseUri, Path.Combine(_appDataDir, chatUserId), teamAuth, chatUserId, subscriberFactory, downloaderFactory, defaultProfileImage);
                    _instances[chatUserId] = ws;
                }
                return ws;
            }
        }

        public static IWorkspace[] GetAllInstance()
        {
            // A copy of the values, so callers can walk it while other threads add workspaces.
            lock (_lock) { return _instances.Values.ToArray<IWorkspace>(); }
        }

        public static IWorkspace GetInstance(string workspaceId)
        {
            lock (_lock)
            {
                Workspace ws;
                // Looks up under the key Create used, the chat user id; null when no workspace was
                // made for it.
                return _instances.TryGetValue(workspaceId, out ws) ? ws : null;
            }
        }
    }
}
