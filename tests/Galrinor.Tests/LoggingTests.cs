/*
 * Both tests drive the static EventLogger through a ListAdapter that serves as its own logger and
 * keeps every batch it is given. Start reinitializes the logger, adds the adapter, then flushes
 * and clears, so each test starts with no batches. The shared "EventLogger" collection keeps these
 * tests from running in parallel with the chat tests, which log through the same static logger.
 */
using Newtonsoft.Json;
using Plugin.XamarinUtil.Logging;

namespace Galrinor.Tests;

[Collection("EventLogger")]
public class LoggingTests
{
	class ListAdapter : IEventLogAdapter, IEventLogger
	{
		public readonly List<EventLog[]> Batches = new List<EventLog[]>();
		public IEventLogger NewLogger() => this;
		public void Write(EventLog[] e) { lock (Batches) Batches.Add(e); }
	}

	static ListAdapter Start(bool buffer)
	{
		var adapter = new ListAdapter();
		EventLogger.Init(new EventLogSource { DeviceId = "IMEI:1", ProductName = "IM550", OrgId = "C001" }, buffer);
		EventLogger.AddAdapter(adapter);
		EventLogger.Flush();
		adapter.Batches.Clear();
		return adapter;
	}

	[Fact]
	public void BufferedEventsReachTheAdapterOnlyWhenFlushed()
	{
		var adapter = Start(buffer: true);
		EventLogger.LogInfo("c_test", "hello");
		EventLogger.LogStartApp("product");
		// With buffering on, nothing is written until Flush.
		Assert.Empty(adapter.Batches);

		EventLogger.Flush();
		var batch = Assert.Single(adapter.Batches);
		Assert.Equal(new[] { "c_test", "c_app_start" }, batch.Select(e => e.Tag));
		Assert.Equal("info", batch[0].Level.ToLower());
		var json = JsonConvert.SerializeObject(batch[1]);
		Assert.Contains("\"device_id\":\"IMEI:1\"", json);
		Assert.Contains("\"platform\":\"Android\"", json);

		// A second flush with nothing queued writes no new batch.
		EventLogger.Flush();
		Assert.Single(adapter.Batches);
	}

	[Fact]
	public void ErrorsCarryTheStackTraceAndNetworkOnlyWhenAsked()
	{
		// Without buffering, each call is written at once as its own one-event batch, which gives
		// the two batches below.
		var adapter = Start(buffer: false);
		Exception ex;
		try { throw new InvalidOperationException("boom"); } catch (Exception e) { ex = e; }

		EventLogger.LogError("iMESH", "failed", ex, addStackTrace: false);
		EventLogger.LogError("iMESH", "failed", ex, withNetworkInfo: true);

		Assert.Equal(2, adapter.Batches.Count);
		var plain = adapter.Batches[0].Single();
		var full = adapter.Batches[1].Single();
		Assert.Equal("ERROR", plain.Level);
		Assert.DoesNotContain("StackTrace", JsonConvert.SerializeObject(plain));
		Assert.Contains("StackTrace", JsonConvert.SerializeObject(full));
		Assert.False(plain.Contents.ContainsKey("c_network"));
		Assert.Contains("\"network_access\":\"Internet\"", JsonConvert.SerializeObject(full.Contents["c_network"]));
	}
}
