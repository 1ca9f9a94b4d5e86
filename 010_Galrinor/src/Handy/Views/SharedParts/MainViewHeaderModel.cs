/*
 * Keeps a header view's current date and time up to date by reformatting them about once a second
 * on a background task, and exposes values read from Settings. The constructor subscribes to two
 * MessagingCenter messages and then starts the refresh loop with a token from _refreshCts. Dispose
 * unsubscribes and cancels that token, which ends the loop at its next check or delay. The message
 * handlers carry no data; they only raise change notifications, so bound views re-read the
 * Settings-based properties.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.Resx;


namespace Galrinor.Handy.Views.SharedParts
{
    internal class MainViewHeaderModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Its token is the only way to stop the refresh loop started in the constructor.
        /// </summary>
        private CancellationTokenSource _refreshCts;

        public MainViewHeaderModel()
        {
            SubsribeEvents();

            _refreshCts = new CancellationTokenSource();
            StartTimeRefresh(_refreshCts.Token);
        }

        public void Dispose()
        {
            UnsubscribeEvents();
            _refreshCts.Cancel();
        }

        private void SubsribeEvents()
        {
            Microsoft.Maui.Controls.MessagingCenter.Subscribe<string>(this, "GalrinorNoChanged", (sender) =>
            {
                OnPropertyChanged(nameof(this.UserAgentCd));
            });

            Microsoft.Maui.Controls.MessagingCenter.Subscribe<string>(this, "MainGroupChanged", (sender) =>
            {
                OnPropertyChanged(nameof(this.MainGroup));
                OnPropertyChanged(nameof(this.IsMainGroup));
            });
        }

        private void UnsubscribeEvents()
        {
            Microsoft.Maui.Controls.MessagingCenter.Unsubscribe<string>(this, "GalrinorNoChanged");
            Microsoft.Maui.Controls.MessagingCenter.Unsubscribe<string>(this, "MainGroupChanged");
        }

        private void StartTimeRefresh(CancellationToken cancellationToken)
        {
            // The task is started and not awaited, so the constructor returns at once and the loop
            // keeps running until cancellation.
            Task.Run(async () =>
            {
                ILocalize? localize = null;
                CultureInfo? cultureInfo = null;

                while (!cancellationToken.IsCancellationRequested)
                {
                    // The localizer and culture are looked up only once. If DependencyService.Get
                    // throws or returns null, the loop waits a second and retries. A cancellation
                    // during that wait leaves the loop.
                    if (localize == null || cultureInfo == null)
                    {
                        try
                        {
                            localize = Microsoft.Maui.Controls.DependencyService.Get<ILocalize>()
                                ?? throw new InvalidOperationException();
                        }
                        catch
                        {
                            try
                            {
                                await Task.Delay(1000, cancellationToken);
                            }
                            catch (OperationCanceledException)
                            {
                                break;
                            }
                            continue;
                        }

                        cultureInfo = localize.GetCurrentCultureInfo();

                        // For ja-JP, the date and time are formatted with the Japanese era
                        // calendar instead of the Gregorian one.
                        if (cultureInfo.Name == "ja-JP")
                        {
                            cultureInfo.DateTimeFormat.Calendar = new JapaneseCalendar();
                        }
                    }
                    // These setters raise PropertyChanged only when the formatted text changes, so
                    // CurrentDate notifies about once a day even though it is set every second.
                    CurrentDate = DateTime.Today.ToString(AppResources.Label_CurrentDate_Format, cultureInfo);
                    CurrentTime = DateTime.Now.ToString(AppResources.Label_CurrentTime_Format, cultureInfo);

                    try
                    {
                        await Task.Delay(1000, cancellationToken);
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }
                }
            });
        }

        private string? _currentDate;
        public string? CurrentDate
        {
            get => _currentDate;
            set
            {
                if (_currentDate != value)
                {
                    _currentDate = value;
                    OnPropertyChanged(nameof(CurrentDate));
                }
            }
        }

        private string? _currentTime;
        public string? CurrentTime
        {
            get => _currentTime;
            set
            {
                if (_currentTime != value)
                {
                    _currentTime = value;
                    OnPropertyChanged(nameof(CurrentTime));
                }
            }
        }

        public string UserAgentCd => Settings.UserAgentCd.ToString();

        /// <summary>
        /// True whenever MainGroupCd differs from its type's default value.
        /// </summary>
        public bool IsMainGroup => Settings.MainGroupCd != default;

        public string MainGroup => Settings.MainGroupCd.ToString();
    }
}
