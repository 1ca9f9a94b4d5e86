/*
 * Defines the shapes of pushed chat events and the EventArgs that carry them to handlers. Plain
 * types such as PostCreated, PostCanceled, PostRead, ChannelCreated and AdminPostCreated hold raw
 * fields with public setters, while most EventArgs wrap a model object such as Post or Channel and
 * set it only in the constructor. Each Global* type pairs one of those EventArgs with the
 * workspace ID inherited from GlobalDomainEventArgs, so a single handler can tell workspaces
 * apart. Upload and download progress, completion and subscription errors have their own argument
 * types.
 */
using Plugin.Chat.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Plugin.XamarinUtil.Logging;

namespace Plugin.Chat
{
    public class ChannelCreated
    {
        public string ChannelId { get; set; }
        public string ChannelType { get; set; }
        public string Name { get; set; }
        public string[] MemberIds { get; set; }
        public string SearchKey { get; set; }
    }

    public class PostCreated
    {
        public string ChannelId { get; set; }

        public string PostId { get; set; }

        public string UserId { get; set; }

        /// <summary>
        /// Time stays a raw long here, while PostCanceledEventArgs carries its time as a
        /// DateTimeOffset.
        /// </summary>
        public long Time { get; set; }

        public string Text { get; set; }

        public List<string> FileIds { get; set; }

        public int ReadUserNum { get; set; }

        /// <summary>
        /// Props arrives as an unparsed string; nothing here reads its contents.
        /// </summary>
        public string Props { get; set; }

        /// <summary>
        /// Nullable, so a payload without this field leaves it null, which is distinct from false.
        /// </summary>
        public bool? IsAlreadyRead { get; set; }
    }

    public class PostCanceled
    {
        public string ChannelId { get; set; }

        public string PostId { get; set; }

        public string UserId { get; set; }

        public long Time { get; set; }
    }

    public class PostRead
    {
        public string ChannelId { get; set; }

        public string PostId { get; set; }

        public long Time { get; set; }

        public int ReadUserNum { get; set; }
    }

	/// <summary>
	/// The Post is fixed at construction; handlers receive the same object reference the raiser
	/// passed in.
	/// </summary>
	public class PostCreatedEventArgs : EventArgs {
        public Post Post { get; private set; }

        public PostCreatedEventArgs(Post post) {
            Post = post;
        }
    }

    public class PostUpdatedEventArgs : EventArgs {
        public Post Post { get; private set; }

        public PostUpdatedEventArgs(Post post) {
            Post = post;
        }
    }

    /// <summary>
    /// Unlike the other EventArgs here, its properties have public setters, so a handler can change
    /// them after the event is raised.
    /// </summary>
    public class PostCanceledEventArgs : EventArgs
    {
        public string ChannelId { get; set; }

        public string UserId { get; set; }

        public string PostId { get; set; }

        public DateTimeOffset Time { get; set; }

        public PostCanceledEventArgs(string channelId, string userId, string postId, DateTimeOffset time)
        {
            ChannelId = channelId;
            UserId = userId;
            PostId = postId;
            Time = time;
        }
    }

    public class AdminPostCreated
    {
        public string PostId { get; set; }

        /// <summary>
        /// Unlike PostCreated, the author is a full AdminUser object instead of a user ID, and the
        /// only channel field is SelfChannelId.
        /// </summary>
        public AdminUser User { get; set; }

        public long Time { get; set; }

        public string Text { get; set; }

        public List<string> FileIds { get; set; }

        public int ReadUserNum { get; set; }

        public string Props { get; set; }

        public string SelfChannelId { get; set; }

        public bool? IsAlreadyRead { get; set; }
    }

    public class PostReadEventArgs : EventArgs {
		public Post Post { get; private set; }

		public PostReadEventArgs(Post post) {
			Post = post;
		}
	}

    /// <summary>
    /// Keeps the PostReadEventArgs unchanged under Event; the workspace ID comes from the base
    /// class.
    /// </summary>
    public class GlobalPostReadEventArgs : GlobalDomainEventArgs
    {
        public PostReadEventArgs Event { get; private set; }

        public GlobalPostReadEventArgs(string workspaceId, PostReadEventArgs e) : base(workspaceId)
        {
            this.Event = e;
        }
    }

    /// <summary>
    /// Time is kept as a raw long, as in PostCreated, with no conversion.
    /// </summary>
    public class CommandRecievedEventArgs : EventArgs
    {
        public string Id { get; private set; }

        public string Command { get; private set; }

        public string Text { get; private set; }

        public long Time { get; private set; }

        public CommandRecievedEventArgs(string id, string command, string text, long time)
        {
            this.Id = id;
            this.Command = command;
            this.Text = text;
            this.Time = time;
        }
    }

	public class ChannelCreatedEventArgs : EventArgs
	{
		public Channel Channel { get; private set; }

		public ChannelCreatedEventArgs(Channel channel) {
			Channel = channel;
		}
	}

    public class GlobalChannelCreatedEventArgs : GlobalDomainEventArgs
    {
        public ChannelCreatedEventArgs Event { get; private set; }

        public GlobalChannelCreatedEventArgs(string workspaceId, ChannelCreatedEventArgs e) : base(workspaceId)
        {
            this.Event = e;
        }
    }

    /// <summary>
    /// MemberIds travels beside the Channel as its own array; the reference is stored as given, not
    /// copied.
    /// </summary>
    public class ChannelJoinedEventArgs : EventArgs
	{
		public Channel Channel { get; private set; }

        public string[] MemberIds { get; private set; }

        public ChannelJoinedEventArgs(Channel channel, string[] memberIds)
		{
			Channel = channel;
            MemberIds = memberIds;
        }
	}

    public class GlobalChannelJoinedEventArgs : GlobalDomainEventArgs
    {
        public ChannelJoinedEventArgs Event { get; private set; }

        public GlobalChannelJoinedEventArgs(string workspaceId, ChannelJoinedEventArgs e) : base(workspaceId)
        {
            this.Event = e;
        }
    }

    /// <summary>
    /// Same shape as ChannelJoinedEventArgs: a Channel plus a separate member ID array stored as
    /// given.
    /// </summary>
    public class ChannelLeftEventArgs : EventArgs
	{
		public Channel Channel { get; private set; }

        public string[] MemberIds { get; private set; }

        public ChannelLeftEventArgs(Channel channel, string[] memberIds)
        {
			Channel = channel;
            MemberIds = memberIds;
        }
	}

    public class GlobalChannelLeftEventArgs : GlobalDomainEventArgs
    {
        public ChannelLeftEventArgs Event { get; private set; }

        public GlobalChannelLeftEventArgs(string workspaceId, ChannelLeftEventArgs e) : base(workspaceId)
        {
            this.Event = e;
        }
    }

    /// <summary>
    /// The three Local* wrappers reuse the created, updated and canceled post EventArgs, each
    /// tagged with its workspace.
    /// </summary>
    public class GlobalLocalPostCreatedEventArgs : GlobalDomainEventArgs
    {
        public PostCreatedEventArgs Event { get; private set; }

        public GlobalLocalPostCreatedEventArgs(string workspaceId, PostCreatedEventArgs e) : base(workspaceId)
        {
            this.Event = e;
        }
    }

    public class GlobalLocalPostUpdatedEventArgs : GlobalDomainEventArgs
    {
        public PostUpdatedEventArgs Event { get; private set; }

        public GlobalLocalPostUpdatedEventArgs(string workspaceId, PostUpdatedEventArgs e) : base(workspaceId)
        {
            this.Event = e;
        }
    }

    public class GlobalLocalPostCanceledEventArgs : GlobalDomainEventArgs
    {
        public PostCanceledEventArgs Event { get; private set; }

        public GlobalLocalPostCanceledEventArgs(string workspaceId, PostCanceledEventArgs e) : base(workspaceId)
        {
            this.Event = e;
        }
    }

    /// <summary>
    /// ProgressPercentage is set once; no range check is made here, so values outside 0 to 100 pass
    /// through.
    /// </summary>
    public class UploadFileProgressChangedEventArgs : EventArgs
    {
        public int ProgressPercentage { get; private set; }

        public UploadFileProgressChangedEventArgs(int progressPercentage)
        {
            this.ProgressPercentage = progressPercentage;
        }

    }

    /// <summary>
    /// Completed and failed uploads carry no data; only which event is raised tells them apart.
    /// </summary>
    public class UploadFileCompletedEventArgs : EventArgs
    {

    }

    public class UploadFileFailedEventArgs : EventArgs
    {

    }

    public class DownloadFileProgressChangedEventArgs : EventArgs
    {
        public int ProgressPercentage { get; private set; }

        public DownloadFileProgressChangedEventArgs(int progressPercentage)
        {
            this.ProgressPercentage = progressPercentage;
        }
    }

    /// <summary>
    /// Download completion instead reports its outcome through the Success flag rather than a
    /// separate failed type.
    /// </summary>
    public class DownloadFileCompletedEventArgs : EventArgs
    {
        public DownloadFileCompletedEventArgs(bool success)
        {
            this.Success = success;
        }

        public bool Success { get; private set; }
    }

    /// <summary>
    /// Error holds the exception as passed in, alongside the channel and user IDs given to the
    /// constructor.
    /// </summary>
    public class SubscribeErrorEventArgs : EventArgs
    {
        public string ChannelId { get; private set; }

        public string UserId { get; private set; }

        public Exception Error { get; private set; }

        public SubscribeErrorEventArgs(string channelId, string userId, Exception exception)
        {
            this.ChannelId = channelId;
            this.UserId = userId;
            this.Error = exception;
        }
    }
}
