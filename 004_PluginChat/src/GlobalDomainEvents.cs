/*
 * Relays post events between all workspaces in the process. Each Raise method wraps a workspace's
 * own event args together with that workspace's ID and invokes the matching static event. Every
 * workspace subscribes to all four events and passes on only the ones whose ID equals its own.
 */
using System;

namespace Plugin.Chat
{
    /// <summary>
    /// Events of every workspace in the process. Each workspace passes on the ones carrying its own
    /// ID as its own events.
    /// </summary>
    internal static class GlobalDomainEvents
    {
        public static event EventHandler<GlobalPostReadEventArgs> PostRead;

        public static event EventHandler<GlobalLocalPostCreatedEventArgs> LocalPostCreated;

        public static event EventHandler<GlobalLocalPostUpdatedEventArgs> LocalPostUpdated;

        public static event EventHandler<GlobalLocalPostCanceledEventArgs> LocalPostCanceled;

        public static void RaisePostRead(object sender, string workspaceId, PostReadEventArgs e)
        {
            // With no subscriber the whole call is skipped, including building the wrapper args;
            // the sender is passed through unchanged.
            PostRead?.Invoke(sender, new GlobalPostReadEventArgs(workspaceId, e));
        }

        public static void RaiseLocalPostCreated(object sender, string workspaceId, PostCreatedEventArgs e)
        {
            LocalPostCreated?.Invoke(sender, new GlobalLocalPostCreatedEventArgs(workspaceId, e));
        }

        public static void RaiseLocalPostUpdated(object sender, string workspaceId, PostUpdatedEventArgs e)
        {
            LocalPostUpdated?.Invoke(sender, new GlobalLocalPostUpdatedEventArgs(workspaceId, e));
        }

        public static void RaiseLocalPostCanceled(object sender, string workspaceId, PostCanceledEventArgs e)
        {
            LocalPostCanceled?.Invoke(sender, new GlobalLocalPostCanceledEventArgs(workspaceId, e));
        }
    }
}
