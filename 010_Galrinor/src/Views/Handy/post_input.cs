/*
 * View model for a post input area. It holds the message text and the selected channel, exposes a
 * send command that is enabled only while the message is non-empty, and decides whether the
 * channel accepts posts. Text goes through Send, which clears the message only after a successful
 * post. Files go through SendFile, which may convert MP4 files first, checks the size limit,
 * raises FileUploading, then posts with the current location and any typed text. Send and SendFile
 * report failures as toasts instead of throwing.
 */
using Plugin.Chat;
using Plugin.Chat.Models;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.ViewHelpers;
using Galrinor.Shared.Resx;
using System.IO;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Plugin.XamarinUtil.IO;
using Plugin.XamarinUtil.Logging;

namespace Galrinor.Views.Handy;

public class PostInputViewModel : ViewModelBase, IDisposable
{
	// 投稿の文字列
	private string? _message;

	// 選択中のチャンネルのID
	private string? _channelId;

	// ファイルアップロード中に発生するイベント
	internal event EventHandler<FileUploadingEventArgs>? FileUploading;

	private float _inProgress = 0;
	/// <summary>
	/// Conversion progress as a fraction from 0 to 1. A change is raised only when the value
	/// actually differs.
	/// </summary>
	public float InProgress
	{
		get { return _inProgress; }
		set
		{
			if (_inProgress != value)
			{
				_inProgress = value;
				OnPropertyChanged(nameof(InProgress));
			}
		}
	}
	public string InProgressLabel { get { return AppResources.Label_InProgress; } }

	// コンストラクタ
	public PostInputViewModel(string workspaceId, string channelId)
	{
		Workspace = CrossChat.Current.GetWorkspace(workspaceId);
		ChannelId = channelId;

		// 送信コマンドを設定
		SendCommand = new Command(_ =>
		{
			Send();
		},
		_ =>
		{
			// The command can run only while Message is non-empty. The Message setter calls
			// ChangeCanExecute so bound buttons re-query this.
			return !string.IsNullOrEmpty(Message);
		});
	}

	// リソースの解放
	public void Dispose()
	{
	}

	// ワークスペース
	public IWorkspace Workspace { get; private set; }

	// チャンネルID
	public string? ChannelId
	{
		get => _channelId;
		set
		{
			if (_channelId != value)
			{
				_channelId = value;
				OnPropertyChanged(nameof(ChannelId));  // ChannelIdのプロパティ変更通知を発行
				// CanPost is computed from the channel, so changing ChannelId must also notify
				// CanPost.
				OnPropertyChanged(nameof(CanPost));    // CanPostのプロパティ変更通知を発行
			}
		}
	}

	// メッセージ本文
	public string? Message
	{
		get => _message;
		set
		{
			_message = value;
			OnPropertyChanged(nameof(Message));    // Messageのプロパティ変更通知を発行
			((Command)SendCommand).ChangeCanExecute();   // SendCommandのCanExecuteメソッドの再評価を発行
		}
	}

	// 送信コマンド
	public ICommand? SendCommand { get; private set; }

	// 投稿が可能か
	public bool CanPost
	{
		get
		{
			// チャンネル未選択の場合は投稿不可
			if (string.IsNullOrEmpty(_channelId))
				return false;

			// チームを取得
			Team team = Workspace.Team;

			// 選択中のチャンネルを取得
			Channel channel = team.GetChannel(ChannelId);

			// When this restriction flag is false, a direct channel ("D") with any member ID
			// starting with "MLOCA-" (case-insensitive) cannot be posted to. Exceptions from this
			// check are swallowed, so evaluation falls through to the read-only test.
			if (Settings.AdminSettings.FunctionRestrictions.MLocaChat == false)
			{
				try
				{
					if (channel.Type == "D" && !string.IsNullOrEmpty(channel.DirectMemberIds.Where(q => q.ToUpper().StartsWith("MLOCA-")).FirstOrDefault()))
						return false;
				}
				catch { }
			}

			// In every other case, postability depends only on the channel not being read-only.
			return !channel.IsReadonly;
		}
	}

	// 現在の入力対象が入力フィールドかどうか
	public bool FocusIsInputField { get; internal set; }

	// メッセージ送信
	private void Send()
	{
		// チームを取得
		Team team = Workspace.Team;

		// 選択中のチャンネルを取得
		Channel channel = team.GetChannel(ChannelId);

		try
		{
			// メッセージを投稿する
			channel.Post(Workspace.Me.Id, Message);
		}
		catch
		{
			// タイムラインにメッセージを投稿できなかったことを通知する
			var msg = AppResources.Msg_PostError;
			// On failure the typed message is kept, because the early return skips clearing it.
			// The second argument is true only in the Single layout.
			DependencyService.Get<IEntryAlertService>().ShowToast(msg, ViewSettings.Layout == GalrinorViewLayouts.Single);
			return;
		}

		// 投稿の文字列を初期化する
		Message = string.Empty;
	}

	// ファイル送信
	internal async void SendFile(string filePath, int? plotSettingId = null)
	{
		// チームを取得
		Team team = Workspace.Team;

		// 選択中のチャンネルを取得
		Channel channel = team.GetChannel(ChannelId);

		string message = string.Empty;

		IFileUploader uploader;

		try
		{
			// Only files with an .mp4 extension, in any letter case, go through the duration check
			// and conversion.
			if (Path.GetExtension(filePath).ToUpper() == ".MP4")
			{
				var isUncheckFileSize = false;

				if (Settings.VideoDurationEnabled == true)
				{
					// 動画時間取得
					try
					{
						using var fileStream = new FileStream(filePath, FileMode.Open);
						TimeSpan duration = VideoHelper.GetVideoDuration(fileStream);

						// A video of 71 seconds or longer is rejected with the size-over toast
						// before any conversion.
						if (duration.TotalSeconds >= 71)
						{
							// タイムラインにファイルがアップロードできなかったことを通知する
							var warn = AppResources.Msg_FileSizeOver;
							DependencyService.Get<IEntryAlertService>().ShowToast(warn, ViewSettings.Layout == GalrinorViewLayouts.Single);
							return;
						}

						// A positive, valid duration marks the upload to skip the file-size check.
						// Errors reading the duration leave the flag false.
						if (TimeSpan.MinValue.Equals(duration) == false && duration.TotalSeconds > 0)
						{

							isUncheckFileSize = true;
						}
					}
					catch { }
				}

				// 動画を変換する
				try
				{
					StartBusy();
					InProgress = 0;

					var act = new Action<int, int>((c, m) =>
					{
						// The callback is marshalled to the UI thread, and c is treated as a
						// percentage: c = 50 gives InProgress 0.5.
						Application.Current.Dispatcher.Dispatch(() =>
						{
							try { InProgress = (float)c / 100; } catch { }
						});
					});
					var output = await DependencyService
						.Get<Galrinor.IApplicationService>()
						.ConvertFileAsync(filePath, act);

					// The size-check skip is cancelled if conversion returned the same path or a
					// file no smaller than the original.
					if (output == filePath)
						isUncheckFileSize = false;

					if (new FileInfo(output).Length >= new FileInfo(filePath).Length)
						isUncheckFileSize = false;

					try
					{
						if (output != filePath)
						{
							// The original file is deleted only when conversion produced a
							// different file. A failed delete is logged, and the upload continues.
							FilePcl.Delete(filePath);
						}
					}
					catch (Exception ex)
					{
						// 削除失敗しても以降は継続
						EventLogger.LogError($"iMESH", $"Plugin.XamarinUtil.IO.FilePcl.Delete Failed.", ex);
					}

					uploader = CrossChat.Current.CreateFileUploader(ChannelId, output, Workspace.Id);
					uploader.IsUncheckFileSize = isUncheckFileSize;
				}
				catch
				{
					// If conversion fails, the original file is uploaded with the default
					// size-check setting.
					uploader = CrossChat.Current.CreateFileUploader(ChannelId, filePath, Workspace.Id);
				}
				finally
				{
					EndBusy();
				}
			}
			else
			{
				uploader = CrossChat.Current.CreateFileUploader(ChannelId, filePath, Workspace.Id);
			}

			// ファイルサイズが取得上限を超えていないことを確認する
			if (channel.IsFileSizeOver(uploader))
			{
				// タイムラインにファイルがアップロードできなかったことを通知する
				var warn = AppResources.Msg_FileSizeOver;
				DependencyService.Get<IEntryAlertService>().ShowToast(warn, ViewSettings.Layout == GalrinorViewLayouts.Single);
				return;
			}

			// ファイルをアップロード中であることを通知する
			var msg = AppResources.Msg_Uploading;
			DependencyService.Get<IEntryAlertService>().ShowToast(msg, ViewSettings.Layout == GalrinorViewLayouts.Single);

			// The location is fetched only after the size check passes, and it is sent along with
			// the post.
			var gps = await ChatUtils.GetCurrentLocationAsync();

			// ファイルアップロードの開始を通知する
			try
			{
				// Exceptions from handlers are swallowed so that the upload still proceeds.
				FileUploading?.Invoke(this, new FileUploadingEventArgs(channel, Workspace.Me, uploader));
			}
			catch { }

			// 投稿にファイル情報を設定する
			if (!string.IsNullOrEmpty(Message))
			{
				// Any typed text is posted with the file; otherwise the post text stays empty.
				message = Message;
			}

			// ファイルを投稿する
			await channel.PostAsync(Workspace.Me.Id, message, uploader, gps, plotSettingId);

			// 投稿の文字列を初期化する
			Message = string.Empty;
		}
		catch (Exception ex)
		{
			// ファイルを投稿できなかった場合

			// ログ出力
			EventLogger.LogError($"iMESH", $"PostInputViewModel.SendFile() Failed.", ex);

			// タイムラインにファイルを投稿できなかったことを通知する
			var msg = AppResources.Msg_PostError;
			DependencyService.Get<IEntryAlertService>().ShowToast(msg, ViewSettings.Layout == GalrinorViewLayouts.Single);
		}
	}

	/// <summary>
	/// プロットフラグ対象ルームか
	/// </summary>
	/// <returns></returns>
	public bool IsPlotSettingRequired()
	{
		// Returns true for channels whose names start with MLOCA, or with the team's group prefix,
		// in any letter case. Any exception, such as a missing team, yields false.
		try
		{
			// チームを取得
			Team team = Workspace.Team;

			// 選択中のチャンネルを取得
			Channel channel = team.GetChannel(ChannelId);

			// 団体通信かMLOCA宛メッセージバックの場合
			if (channel?.Name.ToUpper().StartsWith("MLOCA") == true)
				return true;

			// The group prefix holds the team ID, so team "T1" matches names starting with
			// "GALRINOR/T1/G/".
			if (channel?.Name.ToUpper().StartsWith(("GALRINOR/" + team.Id + "/G/").ToUpper()) == true)
				return true;
		}
		catch
		{
		}
		return false;
	}
}

/// <summary>
/// Carries the target channel, the posting user and the uploader to FileUploading handlers, which
/// are raised just before the post starts.
/// </summary>
public class FileUploadingEventArgs : EventArgs
{
	public Channel Channel { get; private set; }
	public User User { get; private set; }
	public IFileUploader Uploader { get; private set; }
	public FileUploadingEventArgs(Channel channel, User user, IFileUploader uploader)
	{
		Channel = channel;
		User = user;
		Uploader = uploader;
	}
}
