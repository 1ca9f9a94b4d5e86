/*
 * Uploads a local file to a chat service as multipart/form-data, reports progress, then moves the
 * file into a subclass-chosen folder under the id returned by the server. Start drives the flow:
 * it awaits UploadFileAsync, reads fileId from the JSON reply, relocates the file, sets the state
 * flags and raises Completed. If the upload or parsing fails, it posts Failed to the
 * synchronization context captured at the start and rethrows. ProgressableStreamContent copies the
 * multipart body in chunks and reports bytes sent against the declared length; UploadFileAsync
 * turns these into percentages posted as ProgressChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Plugin.XamarinUtil.Logging;
using System.IO;
using System.Threading;
using Newtonsoft.Json;

namespace Plugin.Chat.IO
{
	/// <summary>
	/// チャットサービスへのファイルアップロード実装基底クラス
	/// </summary>
	public abstract class FileUploaderBase : IFileUploader, IFileUploadProgress
	{
		private string _url;
		private string _channelId;
		/// <summary>
		/// Invoked once per Start, so the token is fetched when the upload begins rather than at
		/// construction.
		/// </summary>
		private Func<string> _authToken;

		/// <summary>
		/// 元となるファイルのパス
		/// </summary>
		public string OriginalFilePath { get; private set; }
		/// <summary>
		/// チャットサービスへのアップロードが完了したファイルパス。
		/// 完了していない場合はnull。
		/// </summary>
		public string UploadedFilePath { get; private set; }
		/// <summary>
		/// アップロードが完了したかどうか
		/// </summary>
		public bool IsCompleted { get; private set; }
		/// <summary>
		/// アップロードが開始されたかどうか
		/// </summary>
		public bool IsStarted { get; private set; }
		/// <summary>
		/// ファイルのiD。
		/// </summary>
		public string FileId { get; private set; }
		/// <summary>
		/// ファイルサイズのチェックを行わないかどうか。
		/// 送信できないサイズのファイルであっても、チャットサービスのサーバへ送信し受信自体は行われる。
		/// 自前で対応しているなら、有効にして送信サイズチェックを関係なくすればよい。
		/// </summary>
		public bool IsUncheckFileSize { get; set; }


		/// <summary>
		/// 保存先のフォルダを取得。
		/// 末尾は "/" で終わっていることが前提。
		/// </summary>
		/// <returns></returns>
		protected abstract string GetSaveFolder();

		/// <summary>
		/// ファイルをコピーする
		/// </summary>
		/// <param name="from"></param>
		/// <param name="to"></param>
		protected abstract void CopyFile(string from, string to);

		/// <summary>
		/// ファイルを移動する。移動に失敗した場合は、何も起きずスルーされる。
		/// </summary>
		/// <param name="from"></param>
		/// <param name="to"></param>
		protected abstract void MoveFile(string from, string to);

		/// <summary>
		/// ファイルをリクエスト用のStreamにラップして返す。
		/// </summary>
		/// <param name="filePath"></param>
		/// <returns></returns>
		protected abstract StreamContent CreateFileStream(string filePath);

		/// <summary>
		/// ファイルのサイズを返す。
		/// </summary>
		/// <returns></returns>
		public abstract long GetFileSize();

		/// <summary>
		/// ファイルのEXIF情報から、GPS情報を返す。
		/// </summary>
		/// <returns></returns>
		public abstract string GetFileExifGPS();

		/// <summary>
		/// ファイルのEXIF情報から、撮影された日時を返す。
		/// </summary>
		/// <returns></returns>
		public abstract string GetFileExifDateTimeOriginal();

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="url"></param>
		/// <param name="channelId"></param>
		/// <param name="filePath"></param>
		public FileUploaderBase(string url, string channelId, string filePath, Func<string> authToken)
		{
			this._url = url;
			this._channelId = channelId;
			this._authToken = authToken;
			this.OriginalFilePath = filePath;
			this.IsUncheckFileSize = false;
		}

		/// <summary>
		/// Starts the operation.
		/// </summary>
		public async Task Start()
		{
			// post同期処理用のコンテキスト保存
			var context = System.Threading.SynchronizationContext.Current;

			// IsStarted stays true even if the upload fails, while IsCompleted is set only on the
			// success path below.
			IsStarted = true;
			try
			{
				// A null token from the delegate means no Authorization header is sent.
				var content = await UploadFileAsync(_authToken.Invoke());

				var anonymous = new
				{
					fileId = string.Empty
				};
				// Only the fileId member of the response JSON is read; any other fields are
				// ignored.
				var obj = JsonConvert.DeserializeAnonymousType(content, anonymous);

				// 完了したらFileIdを保持しておく。
				this.FileId = obj.fileId;

				// 返信したファイルはアプリ側から消される場合が多いので、
				// 送信済みファイル置き場へ、該当ファイルを移動する。
				try
				{
					var saveFolder = GetSaveFolder();
					// For example "/data/sent" becomes "/data/sent/", so that with fileId "abc"
					// the target is "/data/sent/abc".
					if (!saveFolder.EndsWith("/"))
					{
						saveFolder += "/";
					}
					// The saved file is named by the server id alone, so the original file name
					// and extension are not kept.
					var saveFile = saveFolder + this.FileId;

					// ファイルの移動
					MoveFile(this.OriginalFilePath, saveFile);

					//ファイル転送完了フラグ
					this.UploadedFilePath = saveFile;

					// 送信元ファイルパスを更新する
					this.OriginalFilePath = saveFile;
				}
				catch
				{
					//ファイル転送完了フラグ
					this.UploadedFilePath = this.OriginalFilePath;
				}
			}
			catch (Exception ex)
			{
				EventLogger.LogError("ChatXamarinSDK", "チャットサービスへのファイルの登録に失敗しました。", ex);
				// Failed is queued on the captured context and runs later; exceptions thrown by
				// its handlers are swallowed there.
				context.Post((state) =>
				{
					try
					{
						if (Failed != null)
						{
							Failed(this, new UploadFileCompletedEventArgs());
						}
					}
					catch
					{
					}
				}, null);
				// Rethrowing lets the awaiting caller see the error and skips the Completed path
				// below.
				throw;
			}

			this.IsCompleted = true;
			try
			{
				// Completed runs synchronously on whatever thread resumed after the await; a
				// handler exception is logged and not rethrown.
				if (Completed != null) Completed(this, new UploadFileCompletedEventArgs());
			}
			catch (Exception ex)
			{
				EventLogger.LogError("ChatXamarinSDK", "FileUploader.Client_UploadFileCompleted. Completedイベント時にエラーが発生しました。", ex);
			}
		}

		/// <summary>
		/// ファイルを実際にアップロードする。
		/// </summary>
		/// <param name="authToken"></param>
		/// <returns></returns>
		private async Task<string> UploadFileAsync(string authToken = null)
		{
			// post同期処理用のコンテキスト保存
			var context = System.Threading.SynchronizationContext.Current;

			// A new client is created per upload and disposed once the response body has been
			// read.
			using (var cli = new HttpClient())
			{
				// 認証トークンがある場合
				if (authToken != null)
				{
					// 認証トークンをヘッダーに設定する
					cli.DefaultRequestHeaders.Add("Authorization", authToken);
				}

				// ヘッダーにチャンネルIDを設定
				cli.DefaultRequestHeaders.Add("ChannelId", _channelId);

				// multipart/form-data.
				using (var requestContents = new MultipartFormDataContent())
				{
					// ファイルのパスとファイルの名前を指定する
					var bytes = CreateFileStream(this.OriginalFilePath);
					requestContents.Add(bytes, "file", Path.GetFileName(this.OriginalFilePath));
					// The multipart body is read into a stream before it is wrapped; this result
					// is discarded, and the wrapper reads the content again when it sends it.
					await requestContents.ReadAsStreamAsync().ConfigureAwait(false);

					// Chunks of up to 5,120,000 bytes: a 12,000,000-byte body read in full chunks
					// reports 43%, 85% and then 100%.
					ProgressableStreamContent progressContent = new ProgressableStreamContent(requestContents, 5120000, (sent, total) =>
					{
						try
						{
							// If total is 0, 0/0 gives NaN, which Convert.ToInt32 rejects; the
							// exception is logged and no event is posted for that chunk.
							int progressPercentage = Convert.ToInt32((double)sent / (double)total * 100);
							context.Post((state) =>
							{
								if (ProgressChanged != null) ProgressChanged(this, new UploadFileProgressChangedEventArgs((int)state));
							}, progressPercentage);
						}
						catch (Exception ex)
						{
							EventLogger.LogError("ChatXamarinSDK", "FileUploader.Client_UploadProgressChanged. ProgressChangedイベント時にエラーが発生しました。", ex);
						}
					});

					var httpRequest = new HttpRequestMessage(HttpMethod.Post, _url);
					httpRequest.Content = progressContent;

					//タイムアウト時間を５分に設定
					cli.Timeout = TimeSpan.FromMinutes(5);

					//httpPost のレスポンスを返却する
					var httpResponse = (await cli.SendAsync(httpRequest).ConfigureAwait(false));
					// A non-success status throws here, which sends Start into its Failed path.
					httpResponse.EnsureSuccessStatusCode();
					return await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
				}
			}
		}

		/// <summary>
		/// アップロードの進捗情報。
		/// </summary>
		public event EventHandler<UploadFileProgressChangedEventArgs> ProgressChanged;

		/// <summary>
		/// アップロードが完了したときに発生します。
		/// </summary>
		public event EventHandler<UploadFileCompletedEventArgs> Completed;

		/// <summary>
		/// アップロードが失敗したときに発生します。
		/// </summary>
		public event EventHandler<UploadFileCompletedEventArgs> Failed;
	}

	/// <summary>
	/// Wraps another HttpContent and streams it out in fixed-size chunks, calling a progress
	/// callback with cumulative and total bytes.
	/// </summary>
	class ProgressableStreamContent : HttpContent
	{
		/// <summary>
		/// 20,480 bytes, used by the two-argument constructor.
		/// </summary>
		private const int defaultBufferSize = 4096 * 5;
		private HttpContent content;
		private int bufferSize;
		private Action<long, long> progress;

		public ProgressableStreamContent(HttpContent content, Action<long, long> progress) : this(content, defaultBufferSize, progress) { }

		public ProgressableStreamContent(HttpContent content, int bufferSize, Action<long, long> progress)
		{
			if (content == null)
			{
				throw new ArgumentNullException("content");
			}
			if (bufferSize <= 0)
			{
				throw new ArgumentOutOfRangeException("bufferSize");
			}

			this.content = content;
			this.bufferSize = bufferSize;
			this.progress = progress;

			// Copying the headers keeps the inner Content-Type, including the multipart boundary,
			// on the wrapper.
			foreach (var h in content.Headers)
			{
				this.Headers.Add(h.Key, h.Value);
			}
		}

		protected override async Task SerializeToStreamAsync(Stream stream, System.Net.TransportContext context)
		{
			var buffer = new Byte[this.bufferSize];
			long size;

			// The return value is ignored; size is 0 when the inner content has no Content-Length.
			TryComputeLength(out size);
			var uploaded = 0;

			using (var sinput = await content.ReadAsStreamAsync().ConfigureAwait(false))
			{
				while (true)
				{
					var length = sinput.Read(buffer, 0, buffer.Length);
					if (length <= 0) break;

					uploaded += length;
					// Progress is reported before each chunk is written, so 100% can be reported
					// before the last write finishes.
					progress?.Invoke(uploaded, size);

					stream.Write(buffer, 0, length);
					stream.Flush();
				}
			}
			stream.Flush();
		}

		protected override bool TryComputeLength(out long length)
		{
			// Always returns true, so a missing inner length is reported as 0 instead of being
			// left unknown.
			length = content.Headers.ContentLength.GetValueOrDefault();
			return true;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Disposing the wrapper also disposes the wrapped content.
				content.Dispose();
			}
			base.Dispose(disposing);
		}
	}

}
