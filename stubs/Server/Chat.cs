// Stand-in for the chat API and its push channel, under /chat/api on the web port: the team and its
// users (the "chat" section of data.json), channels with their members, posts with read marks and
// cancels, files, voice-session subscriptions, and one WebSocket per connected workspace carrying
// the pushes. Every request needs an Authorization header. State lives in memory.
using System.Net.WebSockets;
using System.Text;
using System.Threading.Channels;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StubServer;

sealed class ChatServer
{
	const string Prefix = "/chat/api";

	sealed class ChatChannel
	{
		public string Id, Type, Name, SearchKey;
		public List<string> Members = new List<string>();
	}

	sealed class ChatPost
	{
		public string Id, ChannelId, UserId, Text, Props;
		public long Time;
		public List<string> FileIds;
		public HashSet<string> Readers = new HashSet<string>();
		public long? CanceledTime;
		public JObject Admin;
	}

	sealed class Connection
	{
		public string UserId;
		public Channel<string> Queue = Channel.CreateUnbounded<string>();
	}

	readonly object gate = new object();
	readonly string teamId, teamName;
	readonly Dictionary<string, string> users = new Dictionary<string, string>();
	readonly Dictionary<string, ChatChannel> channels = new Dictionary<string, ChatChannel>();
	readonly Dictionary<string, ChatPost> posts = new Dictionary<string, ChatPost>();
	readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
	readonly Dictionary<string, HashSet<string>> voip = new Dictionary<string, HashSet<string>>();
	readonly List<Connection> connections = new List<Connection>();

	ChatServer(JObject data)
	{
		teamId = (string)data.SelectToken("team.id");
		teamName = (string)data.SelectToken("team.name");
		foreach (var u in data["users"] ?? new JArray())
			users[(string)u["id"]] = (string)u["name"];
	}

	public static void Attach(ServerHost host, WebApplication app, int basePort)
	{
		new ChatServer(host.Data["chat"] as JObject ?? new JObject()).Map(app);
	}

	static IResult Json(object value) => Results.Content(JsonConvert.SerializeObject(value), "application/json");

	static async Task<JObject> Body(HttpContext ctx)
	{
		using var reader = new StreamReader(ctx.Request.Body);
		var text = await reader.ReadToEndAsync();
		return string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
	}

	static JToken Get(JObject o, string name) => o.GetValue(name, StringComparison.OrdinalIgnoreCase);

	static long Now() => DateTimeOffset.UtcNow.UtcTicks;

	/// <summary>The channel in the shape of ChannelCreated.</summary>
	static object ChannelJson(ChatChannel c) =>
		new { ChannelId = c.Id, ChannelType = c.Type, c.Name, MemberIds = c.Members.ToArray(), c.SearchKey };

	/// <summary>The post in the shape of PostCreated, as the given user sees it.</summary>
	static object PostJson(ChatPost p, string userId) =>
		new { p.ChannelId, PostId = p.Id, p.UserId, p.Time, p.Text, p.FileIds, ReadUserNum = p.Readers.Count, p.Props, IsAlreadyRead = p.UserId == userId || p.Readers.Contains(userId) };

	static object ReadJson(ChatPost p, long time) => new { p.ChannelId, PostId = p.Id, Time = time, ReadUserNum = p.Readers.Count };

	/// <summary>A user's own read-only channel, made on first use. Call under the gate.</summary>
	ChatChannel SelfChannel(string userId)
	{
		var id = "U@" + userId;
		if (!channels.TryGetValue(id, out var c))
			channels[id] = c = new ChatChannel { Id = id, Type = "U", Name = id, Members = { userId } };
		return c;
	}

	/// <summary>Queues a push for every connection of the given users. Call under the gate.</summary>
	void Push(IEnumerable<string> userIds, string type, Func<string, object> data)
	{
		var to = new HashSet<string>(userIds);
		foreach (var c in connections.Where(c => to.Contains(c.UserId)))
			c.Queue.Writer.TryWrite(JsonConvert.SerializeObject(new { Type = type, Data = data(c.UserId) }));
	}

	void Map(WebApplication app)
	{
		app.Use(async (ctx, next) =>
		{
			if (ctx.Request.Path.StartsWithSegments(Prefix) && string.IsNullOrEmpty(ctx.Request.Headers.Authorization))
				ctx.Response.StatusCode = StatusCodes.Status401Unauthorized;
			else
				await next();
		});

		app.MapGet(Prefix + "/team", () => Json(new { Id = teamId, Name = teamName }));

		app.MapGet(Prefix + "/users", () =>
		{
			lock (gate) return Json(users.Select(u => new { Id = u.Key, Name = u.Value }).ToArray());
		});

		app.MapPut(Prefix + "/users/{id}", async (HttpContext ctx, string id) =>
		{
			var name = (string)Get(await Body(ctx), "name");
			lock (gate)
			{
				if (!users.ContainsKey(id))
					return Results.NotFound();
				users[id] = name;
				return Json(new { Id = id, Name = name });
			}
		});

		// Every public channel, and the direct and own channels the user is a member of.
		app.MapGet(Prefix + "/channels", (string userId) =>
		{
			lock (gate)
			{
				if (userId == null || !users.ContainsKey(userId))
					return Results.NotFound();
				SelfChannel(userId);
				return Json(channels.Values.Where(c => c.Type == "P" || c.Members.Contains(userId)).Select(ChannelJson).ToArray());
			}
		});

		// A public channel of the same name, or a direct channel of the same two users, is returned
		// as it is; a new one is pushed as ChannelCreated to those who can see it.
		app.MapPost(Prefix + "/channels", async (HttpContext ctx) =>
		{
			var body = await Body(ctx);
			var type = (string)Get(body, "ChannelType");
			lock (gate)
			{
				ChatChannel c;
				if (type == "P")
				{
					var name = (string)Get(body, "Name");
					if (string.IsNullOrEmpty(name))
						return Results.BadRequest();
					c = channels.Values.FirstOrDefault(p => p.Type == "P" && p.Name == name);
					if (c != null)
						return Json(ChannelJson(c));
					c = new ChatChannel { Id = Guid.NewGuid().ToString("N"), Type = "P", Name = name, SearchKey = (string)Get(body, "SearchKey") };
				}
				else if (type == "D")
				{
					var members = Get(body, "MemberIds")?.ToObject<string[]>()?.Distinct().ToList();
					if (members == null || members.Count != 2)
						return Results.BadRequest();
					if (!members.All(users.ContainsKey))
						return Results.NotFound();
					c = channels.Values.FirstOrDefault(p => p.Type == "D" && p.Members.Count == 2 && members.All(p.Members.Contains));
					if (c != null)
						return Json(ChannelJson(c));
					c = new ChatChannel { Id = Guid.NewGuid().ToString("N"), Type = "D", Name = string.Join("__", members), Members = members };
				}
				else
				{
					return Results.BadRequest();
				}
				channels[c.Id] = c;
				Push(c.Type == "P" ? users.Keys : c.Members, "ChannelCreated", _ => ChannelJson(c));
				return Json(ChannelJson(c));
			}
		});

		// Join and leave: public channels only.
		app.MapPost(Prefix + "/channels/{id}/members", async (HttpContext ctx, string id) =>
		{
			var userId = (string)Get(await Body(ctx), "userId");
			lock (gate)
			{
				if (!channels.TryGetValue(id, out var c) || userId == null || !users.ContainsKey(userId))
					return Results.NotFound();
				if (c.Type != "P")
					return Results.StatusCode(StatusCodes.Status403Forbidden);
				if (!c.Members.Contains(userId))
					c.Members.Add(userId);
				return Json(ChannelJson(c));
			}
		});

		app.MapDelete(Prefix + "/channels/{id}/members/{userId}", (string id, string userId) =>
		{
			lock (gate)
			{
				if (!channels.TryGetValue(id, out var c))
					return Results.NotFound();
				if (c.Type != "P")
					return Results.StatusCode(StatusCodes.Status403Forbidden);
				c.Members.Remove(userId);
				return Json(ChannelJson(c));
			}
		});

		// Only a member posts, and nobody but the administrator posts to an own channel.
		app.MapPost(Prefix + "/posts", async (HttpContext ctx) =>
		{
			var body = await Body(ctx);
			var channelId = (string)Get(body, "ChannelId");
			var userId = (string)Get(body, "UserId");
			lock (gate)
			{
				if (channelId == null || !channels.TryGetValue(channelId, out var c) || userId == null || !users.ContainsKey(userId))
					return Results.NotFound();
				if (c.Type == "U" || !c.Members.Contains(userId))
					return Results.StatusCode(StatusCodes.Status403Forbidden);
				var fileIds = Get(body, "FileIds")?.ToObject<List<string>>();
				if (fileIds != null && !fileIds.All(files.ContainsKey))
					return Results.NotFound();
				var p = new ChatPost
				{
					Id = Guid.NewGuid().ToString("N"), ChannelId = c.Id, UserId = userId, Time = Now(),
					Text = (string)Get(body, "Text"), FileIds = fileIds, Props = (string)Get(body, "Props"),
				};
				posts[p.Id] = p;
				Push(c.Members, "PostCreated", u => PostJson(p, u));
				return Json(PostJson(p, userId));
			}
		});

		// An administrator's post to a user's own channel (body shaped as AdminPostCreated).
		app.MapPost(Prefix + "/admin/posts", async (HttpContext ctx) =>
		{
			var body = await Body(ctx);
			var admin = Get(body, "User") as JObject;
			var selfChannelId = (string)Get(body, "SelfChannelId");
			lock (gate)
			{
				var userId = selfChannelId?.StartsWith("U@") == true ? selfChannelId.Substring(2) : null;
				if (admin == null || userId == null || !users.ContainsKey(userId))
					return Results.NotFound();
				var c = SelfChannel(userId);
				var p = new ChatPost
				{
					Id = Guid.NewGuid().ToString("N"), ChannelId = c.Id, UserId = (string)Get(admin, "Id"), Time = Now(),
					Text = (string)Get(body, "Text"), Props = (string)Get(body, "Props"), Admin = admin,
				};
				posts[p.Id] = p;
				object Data(string u) => new { PostId = p.Id, User = admin, p.Time, p.Text, p.FileIds, ReadUserNum = p.Readers.Count, p.Props, SelfChannelId = c.Id, IsAlreadyRead = p.Readers.Contains(u) };
				Push(c.Members, "AdminPostCreated", Data);
				return Json(Data(userId));
			}
		});

		// The time-range searches: posts, read counts and canceled posts of one channel whose post
		// time lies in [from, to], for a member.
		IResult Search(HttpContext ctx, JObject body, Func<ChatPost, string, object> shape, bool canceled)
		{
			var userId = ctx.Request.Query["userId"].ToString();
			var channelId = (string)Get(body, "channelId");
			var from = (long?)Get(body, "from") ?? 0;
			var to = (long?)Get(body, "to") ?? long.MaxValue;
			lock (gate)
			{
				if (channelId == null || !channels.TryGetValue(channelId, out var c))
					return Results.NotFound();
				if (!c.Members.Contains(userId))
					return Results.StatusCode(StatusCodes.Status403Forbidden);
				return Json(posts.Values
					.Where(p => p.ChannelId == channelId && p.Time >= from && p.Time <= to && p.CanceledTime.HasValue == canceled)
					.OrderBy(p => p.Time).Select(p => shape(p, userId)).ToArray());
			}
		}

		// Block bodies: an expression-bodied async lambda over HttpContext binds as a RequestDelegate and drops its result.
		app.MapPost(Prefix + "/posts/search", async (HttpContext ctx) => { return Search(ctx, await Body(ctx), PostJson, false); });
		app.MapPost(Prefix + "/posts/readcounts", async (HttpContext ctx) => { return Search(ctx, await Body(ctx), (p, u) => ReadJson(p, p.Time), false); });
		app.MapPost(Prefix + "/posts/canceled", async (HttpContext ctx) =>
		{
			return Search(ctx, await Body(ctx), (p, u) => new { p.ChannelId, PostId = p.Id, p.UserId, Time = p.CanceledTime.Value }, true);
		});

		// A member other than the poster reads the post: the new count goes to every member.
		app.MapPost(Prefix + "/posts/{id}/read", async (HttpContext ctx, string id) =>
		{
			var userId = (string)Get(await Body(ctx), "userId");
			lock (gate)
			{
				if (!posts.TryGetValue(id, out var p) || p.CanceledTime.HasValue)
					return Results.NotFound();
				var c = channels[p.ChannelId];
				if (userId == null || !c.Members.Contains(userId))
					return Results.StatusCode(StatusCodes.Status403Forbidden);
				var time = Now();
				if (userId != p.UserId && p.Readers.Add(userId))
					Push(c.Members, "PostRead", _ => ReadJson(p, time));
				return Json(ReadJson(p, time));
			}
		});

		// The poster cancels a post: it goes to every member as PostCanceled.
		app.MapDelete(Prefix + "/posts/{id}", (string id, string userId) =>
		{
			lock (gate)
			{
				if (!posts.TryGetValue(id, out var p) || p.CanceledTime.HasValue)
					return Results.NotFound();
				if (p.UserId != userId)
					return Results.StatusCode(StatusCodes.Status403Forbidden);
				p.CanceledTime = Now();
				object Data(string u) => new { p.ChannelId, PostId = p.Id, p.UserId, Time = p.CanceledTime.Value };
				Push(channels[p.ChannelId].Members, "PostCanceled", Data);
				return Json(Data(userId));
			}
		});

		// Upload: multipart field "file", header ChannelId; the file ID keeps the extension.
		app.MapPost(Prefix + "/files", async (HttpContext ctx) =>
		{
			var channelId = ctx.Request.Headers["ChannelId"].ToString();
			if (!ctx.Request.HasFormContentType)
				return Results.BadRequest();
			var file = (await ctx.Request.ReadFormAsync()).Files["file"];
			if (file == null)
				return Results.BadRequest();
			using var data = new MemoryStream();
			await file.CopyToAsync(data);
			lock (gate)
			{
				if (!channels.ContainsKey(channelId))
					return Results.NotFound();
				var fileId = Guid.NewGuid().ToString("N") + Path.GetExtension(file.FileName);
				files[fileId] = data.ToArray();
				return Json(new { fileId });
			}
		});

		app.MapGet(Prefix + "/files/{fileId}", (string fileId) =>
		{
			lock (gate)
				return files.TryGetValue(fileId, out var data) ? Results.Bytes(data, "application/octet-stream") : Results.NotFound();
		});

		// Speech-to-text of a voice session: workspaces subscribe; the voice side posts the
		// commands, which go to the subscribers as Command pushes.
		app.MapPost(Prefix + "/voip/{sessionId}/subscribers", async (HttpContext ctx, string sessionId) =>
		{
			var userId = (string)Get(await Body(ctx), "userId");
			lock (gate)
			{
				if (userId == null || !users.ContainsKey(userId))
					return Results.NotFound();
				if (!voip.TryGetValue(sessionId, out var set))
					voip[sessionId] = set = new HashSet<string>();
				set.Add(userId);
				return Json(new { });
			}
		});

		app.MapPost(Prefix + "/voip/{sessionId}/commands", async (HttpContext ctx, string sessionId) =>
		{
			var body = await Body(ctx);
			lock (gate)
			{
				var to = voip.TryGetValue(sessionId, out var set) ? set : new HashSet<string>();
				var command = new { Id = Guid.NewGuid().ToString("N"), Command = (string)Get(body, "Command"), Text = (string)Get(body, "Text"), Time = Now() };
				Push(to, "Command", _ => command);
				return Json(command);
			}
		});

		// The push channel of one workspace: ws://.../chat/api/ws?userId=<id>.
		app.Map(Prefix + "/ws", async (HttpContext ctx) =>
		{
			var userId = ctx.Request.Query["userId"].ToString();
			bool known;
			lock (gate) known = users.ContainsKey(userId);
			if (!ctx.WebSockets.IsWebSocketRequest || !known)
			{
				ctx.Response.StatusCode = known ? StatusCodes.Status400BadRequest : StatusCodes.Status404NotFound;
				return;
			}
			using var socket = await ctx.WebSockets.AcceptWebSocketAsync();
			var conn = new Connection { UserId = userId };
			lock (gate) connections.Add(conn);
			var sending = Task.Run(async () =>
			{
				await foreach (var json in conn.Queue.Reader.ReadAllAsync())
					await socket.SendAsync(Encoding.UTF8.GetBytes(json), WebSocketMessageType.Text, true, CancellationToken.None);
			});
			try
			{
				var buffer = new byte[1024];
				while (socket.State == WebSocketState.Open)
				{
					var r = await socket.ReceiveAsync(buffer, ctx.RequestAborted);
					if (r.MessageType == WebSocketMessageType.Close)
					{
						await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
						break;
					}
				}
			}
			catch (Exception) when (ctx.RequestAborted.IsCancellationRequested || socket.State != WebSocketState.Open)
			{
			}
			finally
			{
				lock (gate) connections.Remove(conn);
				conn.Queue.Writer.TryComplete();
			}
			try { await sending; } catch (Exception) { }
		});
	}
}
