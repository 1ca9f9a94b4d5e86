// Stand-in for MAUI's MessagingCenter, which MAUI 10 keeps internal: a public replacement with
// Send, Subscribe and Unsubscribe. A message reaches every subscriber of its name, sender type and
// argument type (and of its sender, where one was given); subscribers are held weakly.
namespace Microsoft.Maui.Controls
{
    public static class MessagingCenter
    {
        sealed class Subscription
        {
            public WeakReference Subscriber;
            public object Source;
            public Action<object, object> Callback;
        }

        static readonly Dictionary<(string, Type, Type), List<Subscription>> subscriptions = new Dictionary<(string, Type, Type), List<Subscription>>();

        public static void Send<TSender>(TSender sender, string message) where TSender : class
            => Deliver(message, typeof(TSender), null, sender, null);

        /// <summary>
        /// A null callback is taken here without a check and fails only when a message is
        /// delivered, with a NullReferenceException; MAUI's Subscribe throws ArgumentNullException
        /// for it at once.
        /// </summary>
        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
            => Add(subscriber, message, typeof(TSender), null, source, (s, a) => callback((TSender)s));

        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
            => Remove(subscriber, message, typeof(TSender), null);

        static void Add(object subscriber, string message, Type sender, Type args, object source, Action<object, object> callback)
        {
            if (subscriber == null)
                throw new ArgumentNullException(nameof(subscriber));
            lock (subscriptions)
            {
                if (!subscriptions.TryGetValue((message, sender, args), out var list))
                    subscriptions[(message, sender, args)] = list = new List<Subscription>();
                list.Add(new Subscription { Subscriber = new WeakReference(subscriber), Source = source, Callback = callback });
            }
        }

        static void Remove(object subscriber, string message, Type sender, Type args)
        {
            lock (subscriptions)
            {
                if (subscriptions.TryGetValue((message, sender, args), out var list))
                    list.RemoveAll(s => !s.Subscriber.IsAlive || s.Subscriber.Target == subscriber);
            }
        }

        static void Deliver(string message, Type senderType, Type argsType, object sender, object args)
        {
            List<Subscription> targets;
            lock (subscriptions)
            {
                if (!subscriptions.TryGetValue((message, senderType, argsType), out var list))
                    return;
                list.RemoveAll(s => !s.Subscriber.IsAlive);
                targets = list.Where(s => s.Source == null || s.Source == sender).ToList();
            }
            foreach (var s in targets)
                s.Callback(sender, args);
        }
    }
}
