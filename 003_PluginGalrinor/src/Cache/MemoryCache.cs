/*
 * Keeps objects in memory by string key, each with an expiry time. Get returns default(T) for a
 * missing or expired key unless ignoreExpired is set. AddOrUpdate replaces both the object and its
 * expiry.
 */
using System;
using System.Collections.Generic;

namespace Plugin.Galrinor.Cache
{
	internal class MemoryCache
	{
		public class CacheObject
		{
			public object Obj { get; set; }
			public DateTime Expire { get; set; }
		}
		Dictionary<string, CacheObject> _caches = new Dictionary<string, CacheObject>();
		public T Get<T>(string key, bool ignoreExpired = false)
		{
			if (_caches.ContainsKey(key))
			{
				if (ignoreExpired || _caches[key].Expire > DateTime.Now)
					return (T)_caches[key].Obj;
			}
			return default(T);
		}
		public void AddOrUpdate<T>(string key, T cacheObject, TimeSpan span)
		{
			_caches[key] = new CacheObject() { Obj = cacheObject, Expire = DateTime.Now.Add(span) };
		}
	}
}
