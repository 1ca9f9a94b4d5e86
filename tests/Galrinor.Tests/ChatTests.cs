/*
 * A shared xUnit class fixture starts one server host, points CrossChat at its chat API and signs
 * in two workspaces, A and B, which every test in the class then uses. Each test therefore works
 * in its own channel under a fresh key. Next subscribes to a workspace event before the action
 * that should raise it, so a push that comes early is not missed. Send acts as the service side
 * for the cancel, administrator and voice pushes that no workspace sends itself. Every wait ends
 * after Wait.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using Plugin.Chat;
using Plugin.Chat.Models;

namespace Galrinor.Tests;

/// <summary>
/// Two chat users against the stub chat API, through CrossChat as the app starts and uses it.
/// The plugin logs its errors (e.g. a refused sign-in) through EventLogger: one collection with the
/// logging tests.
/// </summary>
[Collection("EventLogger")]
public class ChatTests : IClassFixture<ChatTests.ChatServer>
{
	/// <summary>
	/// Caps every wait for a push, download or join, so a lost event fails its test with a
	/// TimeoutException instead of hanging it.
	/// </summary>
	static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

	public sealed class ChatServer : IAsyncLifetime
	{
		public StubServer.ServerHost Host { get; private set; }
		public IWorkspace A { get; private set; }
		public IWorkspace B { get; private set; }

		public async Task InitializeAsync()
		{
			Host = await StubServer.ServerHost.StartAsync();
			// Initialize has to run before Start; Send calls the same "chat/api" prefix under the
			// host's base URI.
			CrossChat.Current.Initialize(Host.BaseUri + "chat/api", new ChatSettings(null, null));
			// Both workspaces stay signed in for the whole class; an unknown name or an empty
			// token would leave one uninitialized, as the sign-in test shows.
			A = CrossChat.Current.Start(new TeamAuth("token-a"), "GALRINOR-1-us");
			B = CrossChat.Current.Start(new TeamAuth("token-b"), "GALRINOR-2-us");
		}

		public async Task DisposeAsync() => await Host.DisposeAsync();
	}

	sealed class TeamAuth : IChatTeamAuth
	{
		readonly string token;
		public TeamAuth(string token) => this.token = token;
		public string GetToken() => token;
	}

	readonly ChatServer server;
	/// <summary>
	/// Handlers added to these shared workspaces are never removed, so each one filters on its own
	/// channel or post ID and ignores other tests' events.
	/// </summary>
	IWorkspace A => server.A;
	IWorkspace B => server.B;

	public ChatTests(ChatServer server) => this.server = server;

	/// <summary>Both users find or create the group's channel and join it, as the app's sync does.</summary>
	(Channel a, Channel b) JoinGroupChannel()
	{
		// A fresh GUID gives each call its own channel on the shared server.
		var key = "GALRINOR/C0001/G/" + Guid.NewGuid().ToString("N");
		// Lookup runs before creation, so B's lookup below finds the channel A just made instead
		// of creating a second one.
		var a = A.Team.GetChannelBySearchKey(key) ?? A.Team.CreatePublicChannel(key, key);
		A.Team.Join(a);
		var b = B.Team.GetChannelBySearchKey(key) ?? B.Team.CreatePublicChannel(key, key);
		B.Team.Join(b);
		Assert.Equal(a.Id, b.Id);
		return (a, b);
	}

	/// <summary>The first event args matching, raised after this call.</summary>
	static Task<T> Next<T>(Action<EventHandler<T>> add, Func<T, bool> match)
	{
		// TrySetResult lets later matching events pass without throwing, and asynchronous
		// continuations keep the awaiting test off the thread that raised the event.
		var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
		add((s, e) => { if (match(e)) done.TrySetResult(e); });
		// WaitAsync throws a TimeoutException if Wait passes with no match.
		return done.Task.WaitAsync(Wait);
	}

	[Fact]
	public async Task TextPostedInAGroupChannelReachesTheOtherUserAndTheirReadMarkComesBack()
	{
		var (chA, chB) = JoinGroupChannel();
		// Subscribed before the post, so a push that arrives before the await below is still
		// caught.
		var created = Next<PostCreatedEventArgs>(h => B.PostCreated += h, e => e.Post.ChannelId == chB.Id);

		chA.Post(A.Me.Id, "hello");

		var post = (await created).Post;
		Assert.Equal("hello", post.Content.Message);
		Assert.Equal(A.Me.Id, post.User.Id);
		Assert.False(post.IsAlreadyRead);
		Assert.True(chB.HasNewArrivalPost);

		// Only an event whose post already counts a reader is taken, so an earlier PostRead for
		// the same post cannot end the wait.
		var read = Next<PostReadEventArgs>(h => A.PostRead += h, e => e.Post.Id == post.Id && e.Post.ReadUserNum > 0);
		await post.MarkReadAsync(B.Me.Id);

		Assert.Equal(1, (await read).Post.ReadUserNum);
		// B's mark clears B's new-arrival flag and also updates the copy of the post in A's
		// channel.
		Assert.False(chB.HasNewArrivalPost);
		Assert.Contains(chA.Posts, p => p.Id == post.Id && p.ReadUserNum == 1);
	}

	[Fact]
	public async Task PhotoWithGpsExifIsDownloadedByTheOtherUserAsUploaded()
	{
		// A handset whose culture writes a decimal comma.
		System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
		var (chA, chB) = JoinGroupChannel();
		// 35°30'0" N and 139°45'0" E come out as 35 + 30/60 = 35.5 and 139 + 45/60 = 139.75.
		var jpeg = JpegWithGps(new uint[] { 35, 30, 0 }, 'N', new uint[] { 139, 45, 0 }, 'E');
		var path = Path.Combine(TestHost.NewFolder("photo"), "photo.jpg");
		System.IO.File.WriteAllBytes(path, jpeg);
		var created = Next<PostCreatedEventArgs>(h => B.PostCreated += h, e => e.Post.ChannelId == chB.Id);

		var uploader = CrossChat.Current.CreateFileUploader(chA.Id, path, A.Id);
		Assert.False(chA.IsFileSizeOver(uploader));
		// The position passed here is stored as "gps", separate from "exif-gps", which is read
		// from the photo itself.
		await chA.PostAsync(A.Me.Id, "", uploader, "35.1,139.1");

		var post = (await created).Post;
		var props = JObject.Parse(post.Props);
		Assert.Equal("35.5,139.75", (string)props["exif-gps"]);
		Assert.Equal("35.1,139.1", (string)props["gps"]);
		Assert.Equal("image/jpeg", (string)props["content-type"]);

		var file = Assert.IsType<PhotoFile>(post.Content.File);
		Assert.False(file.Exists());
		// Completed is hooked before Download starts, and its Success flag decides the test, not
		// only the end of Download's task.
		var downloaded = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
		file.DownloadProgress.Completed += (s, e) => downloaded.TrySetResult(e.Success);
		await file.Download().WaitAsync(Wait);
		Assert.True(await downloaded.Task.WaitAsync(Wait));
		Assert.Equal(jpeg, System.IO.File.ReadAllBytes(file.Uri.LocalPath));
	}

	[Fact]
	public void PostToAChannelTheUserHasLeftIsRefused()
	{
		var (chA, _) = JoinGroupChannel();
		// After Leave, the server answers a post to the channel with 403, which comes back as an
		// HttpRequestException carrying that status.
		A.Team.Leave(chA);

		Assert.DoesNotContain(A.Team.JoinedChannels, c => c.Id == chA.Id);
		var refused = Assert.Throws<HttpRequestException>(() => chA.Post(A.Me.Id, "after leaving"));
		Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);
	}

	[Fact]
	public async Task DirectChannelMadeByOneUserJoinsTheOtherAndIsFoundAgain()
	{
		// B's joined list changes on the push thread: watched as the app's lists watch it.
		var joined = new TaskCompletionSource<Channel>(TaskCreationOptions.RunContinuationsAsynchronously);
		// Hooked before A makes the channel; NewItems is null for changes that add nothing, which
		// the empty fallback covers.
		B.Team.JoinedChannels.CollectionChanged += (s, e) =>
		{
			foreach (Channel c in e.NewItems ?? new List<Channel>())
				if (c.Type == ChannelType.D) joined.TrySetResult(c);
		};

		var chA = A.Team.GetOrCreateDirectChannel(A.Me.Id, B.Me.Id);
		Assert.Equal(ChannelType.D, chA.Type);
		Assert.Equal(chA.Id, (await joined.Task.WaitAsync(Wait)).Id);
		// Whichever user asks, and in whichever order the IDs are given, the same direct channel
		// comes back.
		Assert.Equal(chA.Id, B.Team.GetOrCreateDirectChannel(B.Me.Id, A.Me.Id).Id);
		Assert.Equal(chA.Id, A.Team.GetOrCreateDirectChannel(A.Me.Id, B.Me.Id).Id);
	}

	[Fact]
	public async Task CancelAdminPostAndSpeechPushesReachTheWorkspace()
	{
		var (chA, chB) = JoinGroupChannel();
		var created = Next<PostCreatedEventArgs>(h => B.PostCreated += h, e => e.Post.ChannelId == chB.Id);
		chA.Post(A.Me.Id, "to be canceled");
		var post = (await created).Post;
		Assert.Contains(chB.Posts, p => p.Id == post.Id);

		var canceled = Next<PostCanceledEventArgs>(h => B.PostCanceled += h, e => e.PostId == post.Id);
		// The service-side delete of A's post reaches B as a PostCanceled for B's channel.
		await Send(HttpMethod.Delete, $"posts/{post.Id}?userId={A.Me.Id}");
		Assert.Equal(chB.Id, (await canceled).ChannelId);
		Assert.DoesNotContain(chB.Posts, p => p.Id == post.Id);

		// B's own channel ID, built as "U@" plus B's user ID; the administrator post is addressed
		// to it.
		var self = "U@" + B.Me.Id;
		var adminCreated = Next<PostCreatedEventArgs>(h => B.PostCreated += h, e => e.Post.ChannelId == self);
		await Send(HttpMethod.Post, "admin/posts", new { User = new { Id = "ADMIN-1", Name = "Dispatch" }, SelfChannelId = self, Text = "return to base" });
		var adminPost = (await adminCreated).Post;
		Assert.Equal(("A", "Dispatch", "return to base"), (adminPost.User.Type, adminPost.User.Name, adminPost.Content.Message));
		Assert.True(B.Team.GetChannel(self).IsReadonly);
		Assert.Throws<HttpRequestException>(() => B.Team.GetChannel(self).Post(B.Me.Id, "reply"));

		var session = Guid.NewGuid();
		var command = Next<CommandRecievedEventArgs>(h => B.CommandRecieved += h, e => e.Command == "speech");
		B.StartVoipSessionSubscribe(session);
		// The subscription goes out in the background: the voice side sends until it is heard.
		for (var i = 0; i < 50 && !command.IsCompleted; i++)
		{
			// The command is resent each round: 50 rounds of at most 100 ms give the subscription
			// about 5 s to take hold, and the await below still stops after Wait.
			await Send(HttpMethod.Post, $"voip/{session}/commands", new { Command = "speech", Text = "over" });
			await Task.WhenAny(command, Task.Delay(100));
		}
		Assert.Equal("over", (await command).Text);
	}

	[Fact]
	public void RenamedUserIsSeenByTheOtherAfterACacheRefresh()
	{
		// A fresh GUID keeps the name unique, so the check cannot pass on a name left by an
		// earlier run.
		var name = "[1001] " + Guid.NewGuid().ToString("N");
		A.Team.EditUsername(A.Me.Id, name);
		Assert.Equal(name, A.Me.Name);

		// B reads A's user through its cache, which is refreshed before the new name is checked.
		B.Team.RefreshCaches();
		Assert.Equal(name, B.Team.GetUser(A.Me.Id).Name);
	}

	[Fact]
	public void SignInOfAnUnknownUserOrWithoutATokenLeavesTheWorkspaceUninitialized()
	{
		Assert.False(CrossChat.Current.Start(new TeamAuth("token-x"), "GALRINOR-9999").Initialized);
		Assert.False(CrossChat.Current.Start(new TeamAuth(""), "GALRINOR-3-us").Initialized);
	}

	/// <summary>A call to the chat API from the service side (administrator, voice server).</summary>
	async Task Send(HttpMethod method, string path, object body = null)
	{
		using var client = new HttpClient { Timeout = Wait };
		using var request = new HttpRequestMessage(method, server.Host.BaseUri + "chat/api/" + path);
		// The fixed "service" header stands in for a user token; EnsureSuccessStatusCode below
		// makes any refused call fail the test.
		request.Headers.Add("Authorization", "service");
		if (body != null)
			request.Content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(body), System.Text.Encoding.UTF8, "application/json");
		(await client.SendAsync(request)).EnsureSuccessStatusCode();
	}

	/// <summary>
	/// A hand-made JPEG whose only content is an Exif block with a GPS IFD (big-endian TIFF).
	/// </summary>
	static byte[] JpegWithGps(uint[] lat, char latRef, uint[] lon, char lonRef)
	{
		var tiff = new List<byte>();
		// Big-endian writers for the "MM" byte order: U16 writes the high byte first, and U32
		// writes two U16 halves.
		void U16(int v) { tiff.Add((byte)(v >> 8)); tiff.Add((byte)v); }
		void U32(long v) { U16((int)(v >> 16)); U16((int)(v & 0xFFFF)); }
		// All offsets count from the "MM" here, so they stay valid after the Exif prefix is put in
		// front.
		tiff.AddRange("MM"u8.ToArray()); U16(42); U32(8);
		// IFD0 at 8: one entry, the GPS IFD pointer (0x8825) to offset 26.
		U16(1); U16(0x8825); U16(4); U32(1); U32(26); U32(0);
		// GPS IFD at 26: refs inline, the degree/minute/second rationals at 80 and 104.
		U16(4);
		// Each entry is tag, type, count and a 4-byte value or offset: the ASCII refs hold a
		// letter and a zero inline, padded to 4 bytes. The rationals go at 26 + 2 + 4×12 + 4 = 80,
		// just past this IFD.
		U16(1); U16(2); U32(2); tiff.AddRange(new byte[] { (byte)latRef, 0, 0, 0 });
		U16(2); U16(5); U32(3); U32(80);
		U16(3); U16(2); U32(2); tiff.AddRange(new byte[] { (byte)lonRef, 0, 0, 0 });
		U16(4); U16(5); U32(3); U32(104);
		// A next-IFD offset of 0 ends the chain.
		U32(0);
		// Each value is written as the rational v/1 (8 bytes), so latitude fills 80..103 and
		// longitude 104..127.
		foreach (var v in lat.Concat(lon)) { U32(v); U32(1); }
		var app1 = "Exif\0\0"u8.ToArray().Concat(tiff).ToArray();
		// The segment length counts its own two bytes and the payload, but not the marker before
		// it.
		var length = app1.Length + 2;
		return new byte[] { 0xFF, 0xD8, 0xFF, 0xE1, (byte)(length >> 8), (byte)length }.Concat(app1).Concat(new byte[] { 0xFF, 0xD9 }).ToArray();
	}
}
