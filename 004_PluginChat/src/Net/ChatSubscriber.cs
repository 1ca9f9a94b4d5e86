/*
 * Keeps a WebSocket to the chat service open and turns each complete text message into a Received
 * event. ConnectAsync sets the authorization header, waits at most 30 seconds for the handshake,
 * stores the socket and starts ReceiveLoopAsync on the thread pool for that socket. The loop
 * gathers frames into one message, parses it as PushMessage JSON and raises Received. Any
 * exception from receiving or parsing ends the loop and raises Error, unless Close asked for the
 * stop. Close cancels the shared token before it aborts the socket.
 */
using Newtonsoft.Json;
using Plugin.Chat.Messages;
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.Chat.Net
{
    /// <summary>
    /// The chat service's push channel: one WebSocket whose text messages are PushMessage JSON.
    /// </summary>
    internal class ChatSubscriber : IChatSubscriber
    {
        /// <summary>
        /// Set only after a handshake succeeds, so IsConnected never sees a socket that is still
        /// connecting.
        /// </summary>
        private ClientWebSocket _socket;
        /// <summary>
        /// Shared by every receive; once it is cancelled, the loop's catch stays silent.
        /// </summary>
        private CancellationTokenSource _cancel = new CancellationTokenSource();

        public event EventHandler<ChatEventArgs> Received;

        public event EventHandler<SubscribeErrorEventArgs> Error;

        public bool IsConnected
        {
            get { return this._socket != null && this._socket.State == WebSocketState.Open; }
        }

        public async Task ConnectAsync(Uri uri, string authToken)
        {
            var socket = new ClientWebSocket();
            socket.Options.SetRequestHeader("Authorization", authToken);
            using (var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30)))
            {
                await socket.ConnectAsync(uri, timeout.Token).ConfigureAwait(false);
            }
            this._socket = socket;
            // Not awaited: the loop runs until the socket closes, and its failures come out
            // through Error, not through this task.
            _ = Task.Run(() => this.ReceiveLoopAsync(socket));
        }

        private async Task ReceiveLoopAsync(ClientWebSocket socket)
        {
            var buffer = new byte[8192];
            // A message larger than the buffer arrives in several receives, and all of them are
            // written here before parsing: 20000 bytes come as 8192, 8192 and 3616.
            var message = new MemoryStream();
            try
            {
                // Ends when the server closes the socket; IsConnected then reads false and the
                // background check connects again.
                while (socket.State == WebSocketState.Open)
                {
                    var result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), this._cancel.Token).ConfigureAwait(false);
                    if (result.MessageType == WebSocketMessageType.Close) { break; }
                    message.Write(buffer, 0, result.Count);
                    if (!result.EndOfMessage) { continue; }

                    var push = JsonConvert.DeserializeObject<PushMessage>(Encoding.UTF8.GetString(message.ToArray()));
                    // Emptied after each message so that the next one starts from zero bytes.
                    message.SetLength(0);
                    this.Received?.Invoke(this, new ChatEventArgs(push.Type, push.Data));
                }
            }
            catch (Exception e)
            {
                // Close() cancels the receive on purpose: that is no error.
                if (!this._cancel.IsCancellationRequested)
                {
                    this.Error?.Invoke(this, new SubscribeErrorEventArgs(null, null, e));
                }
            }
        }

        public void Close()
        {
            // Cancelling first matters: the aborted receive throws, and the catch checks this
            // token to tell a requested stop from a failure.
            this._cancel.Cancel();
            this._socket?.Abort();
            this._socket?.Dispose();
        }
    }
}
