using System;

namespace Plugin.Chat
{
    /// <summary>
    /// Global domain event argument.
    /// </summary>
    public class GlobalDomainEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the ID of the workspace.
        /// </summary>
        /// <value>The workspace identifier.</value>
        public string WorkspaceId { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Plugin.Chat.GlobalDomainEventArgs"/> class.
        /// </summary>
        /// <param name="workspaceId">Workspace identifier.</param>
        public GlobalDomainEventArgs(string workspaceId)
        {
            // Set only here. Each Global* event wrapper passes its workspace ID through this
            // constructor.
            WorkspaceId = workspaceId;
        }
    }
}
