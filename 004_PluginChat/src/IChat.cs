using Plugin.Chat.IO;
using Plugin.Chat.Models;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.Chat
{
    /// <summary>
    /// The chat plugin: set up once, then one workspace per signed-in chat user.
    /// </summary>
    public interface IChat
    {
        void Initialize(string apiBaseUri);

        void Initialize(string apiBaseUri, ChatSettings opt);

        Task StartBackground(CancellationToken token);

        IWorkspace Start(IChatTeamAuth teamAuth, string chatUserId);

        IWorkspace GetWorkspace(string workspaceId);

        IFileUploader CreateFileUploader(string channelId, string filePath, string workspaceId);

        IFileDownloader CreateFileDownloader(string workspaceId);

        /// <summary>
        /// Folder for the chat's files; it ends with "/".
        /// </summary>
        string GetChatAppDataFolderPath();
    }

    /// <summary>
    /// One chat user's session with the chat service. Its ID is the chat user ID.
    /// </summary>
    public interface IWorkspace
    {
        string Id { get; }

        User Me { get; }

        Team Team { get; }

        /// <summary>
        /// How long the user and channel lists are kept before they are loaded again.
        /// </summary>
        TimeSpan CacheRefreshSpan { get; set; }

        bool Initialized { get; }

        /// <summary>
        /// Signs in (team, users) and opens the push channel; throws on failure.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Opens the push channel again if it is closed.
        /// </summary>
        Task CheckWebSocketConnectionAsync();

        /// <summary>
        /// Asks for the speech-to-text commands of a voice session.
        /// </summary>
        void StartVoipSessionSubscribe(Guid sessionId);

        event EventHandler<PostCreatedEventArgs> PostCreated;

        event EventHandler<PostReadEventArgs> PostRead;

        event EventHandler<PostUpdatedEventArgs> PostUpdated;

        event EventHandler<PostCanceledEventArgs> PostCanceled;

        event EventHandler<SubscribeErrorEventArgs> SubscribeError;

        event EventHandler<CommandRecievedEventArgs> CommandRecieved;
    }

    /// <summary>
    /// Gives the token the chat service takes as its Authorization header.
    /// </summary>
    public interface IChatTeamAuth
    {
        string GetToken();
    }

    public interface IChannelDiaplayNameConverter
    {
        string ConvertTo(string channelId, string channelName, string type, string searchKey, string[] directMemberIds);
    }

    public interface IUserDiaplayNameConverter
    {
        string ConvertTo(string userId, string userName, string type);
    }

    public interface IUser
    {
        string Id { get; }

        string Name { get; }

        string DisplayName { get; }

        Uri ProfileImage { get; }

        /// <summary>
        /// "N" for a user, "A" for an administrator.
        /// </summary>
        string Type { get; }
    }

    public interface IReadOnlyObservableList<T> : IReadOnlyList<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
    }

    public interface IFileUploadProgress
    {
        bool IsCompleted { get; }

        event EventHandler<UploadFileProgressChangedEventArgs> ProgressChanged;

        event EventHandler<UploadFileCompletedEventArgs> Completed;
    }

    public interface IFileUploader : IFileUploadProgress
    {
        bool IsUncheckFileSize { get; set; }

        string FileId { get; }

        string UploadedFilePath { get; }

        Task Start();

        long GetFileSize();

        string GetFileExifGPS();

        string GetFileExifDateTimeOriginal();
    }

    public interface IFileDownloadProgress
    {
        bool IsCompleted { get; }

        event EventHandler<DownloadFileProgressChangedEventArgs> ProgressChanged;

        event EventHandler<DownloadFileCompletedEventArgs> Completed;
    }

    public interface IFileDownloader
    {
        /// <summary>
        /// Saves the file to filePath, reporting to progress; progress completes either way.
        /// </summary>
        Task DownloadAsync(string fileId, string filePath, FileDownloadProgress progress);
    }

    /// <summary>
    /// The push channel of one workspace.
    /// </summary>
    public interface IChatSubscriber
    {
        bool IsConnected { get; }

        /// <summary>
        /// A push: EventType is its name, Data its JSON body.
        /// </summary>
        event EventHandler<ChatEventArgs> Received;

        /// <summary>
        /// The channel broke off with an error.
        /// </summary>
        event EventHandler<SubscribeErrorEventArgs> Error;

        Task ConnectAsync(Uri uri, string authToken);

        void Close();
    }
}
