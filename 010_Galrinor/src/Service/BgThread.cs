using System.Collections.Concurrent;
using System.Windows.Input;
using Plugin.XamarinUtil.Logging;

namespace Galrinor.Service
{
    /// <summary>
    /// One background worker for screen commands whose work must not hold the UI thread (playback,
    /// calls). The handlers run one at a time, in the order of the presses.
    /// </summary>
    public static class BgThread
    {
        private static readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();

        static BgThread()
        {
            var thread = new Thread(() =>
            {
                foreach (var action in _queue.GetConsumingEnumerable())
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        EventLogger.LogError("iMESH", "BgThread: command failed.", ex);
                    }
                }
            }) { IsBackground = true, Name = "BgThread" };
            thread.Start();
        }

        /// <summary>
        /// Makes the command run the handler on the worker with the command's parameter.
        /// </summary>
        public static void RegisterCommand(BgCommand command, Action<object> handler)
        {
            command.Handler = handler;
        }

        internal static void Post(Action action)
        {
            _queue.Add(action);
        }
    }

    /// <summary>
    /// A command whose handler (set by <see cref="BgThread.RegisterCommand"/>) runs on the worker.
    /// </summary>
    public class BgCommand : ICommand
    {
        internal Action<object> Handler { get; set; }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => Handler != null;

        public void Execute(object parameter)
        {
            var handler = Handler;
            if (handler != null)
            {
                BgThread.Post(() => handler(parameter));
            }
        }
    }
}
