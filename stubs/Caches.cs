// Stand-in for the host's caches plug-in (NormeLor.Service.Plugin.Caches): one in-memory class serves both the
// Redis-style and the general cache. A hash expires as a whole, as a Redis hash does, not field by field.
using Microsoft.Extensions.Caching.Memory;

namespace NormeLor.Service.Plugin.Caches
{
	public interface IGeneralCacheServer
	{
		Task<T> GetAsync<T>(string key, T defaultValue);

		Task SetAsync<T>(string key, T value, int seconds);

		Task RemoveAsync(string key);
	}

	/// <summary>
	/// fireAndForget: 不等待服务器应答；内存中的操作总是立即完成
	/// </summary>
	public interface IRedisCachesService
	{
		Task<bool> HashAtomDayCheckAsync(string key, string field, long max);

		Task HashAtomDayIncrementAddAsync(string key, string field, long value, bool fireAndForget);

		Task<T> HashMinutehGetAsync<T>(string key, string field, T defaultValue = default);

		Task HashMinutehAddAsync<T>(string key, string field, T value, int minutes, bool fireAndForget);

		Task HashMinutehRemoveAsync(string key, string field);

		Task HashDayAddAsync<T>(string key, string field, T value, bool fireAndForget);

		Task ListAddAsync<T>(string key, T value, bool fireAndForget);

		Task<List<T>> ListGetAsync<T>(string key);
	}

	public class MemoryCachesService : IRedisCachesService, IGeneralCacheServer
	{
		private readonly MemoryCache cache = new MemoryCache(new MemoryCacheOptions());

		private static DateTimeOffset EndOfToday => DateTime.Today.AddDays(1);

		public Task<T> GetAsync<T>(string key, T defaultValue)
		{
			return Task.FromResult(cache.TryGetValue(key, out T value) ? value : defaultValue);
		}

		public Task SetAsync<T>(string key, T value, int seconds)
		{
			cache.Set(key, value, TimeSpan.FromSeconds(seconds));
			return Task.CompletedTask;
		}

		public Task RemoveAsync(string key)
		{
			cache.Remove(key);
			return Task.CompletedTask;
		}

		public Task<bool> HashAtomDayCheckAsync(string key, string field, long max)
		{
			return Task.FromResult(GetField(key, field, 0L) >= max);
		}

		public Task HashAtomDayIncrementAddAsync(string key, string field, long value, bool fireAndForget)
		{
			return SetField(key, field, old => (old is long count ? count : 0L) + value, EndOfToday);
		}

		public Task<T> HashMinutehGetAsync<T>(string key, string field, T defaultValue = default)
		{
			return Task.FromResult(GetField(key, field, defaultValue));
		}

		public Task HashMinutehAddAsync<T>(string key, string field, T value, int minutes, bool fireAndForget)
		{
			return SetField(key, field, _ => value, DateTimeOffset.Now.AddMinutes(minutes));
		}

		public Task HashDayAddAsync<T>(string key, string field, T value, bool fireAndForget)
		{
			return SetField(key, field, _ => value, EndOfToday);
		}

		public Task HashMinutehRemoveAsync(string key, string field)
		{
			lock (cache)
			{
				cache.Get<Dictionary<string, object>>(key)?.Remove(field);
			}
			return Task.CompletedTask;
		}

		public Task ListAddAsync<T>(string key, T value, bool fireAndForget)
		{
			lock (cache)
			{
				cache.GetOrCreate(key, _ => new List<object>()).Add(value);
			}
			return Task.CompletedTask;
		}

		public Task<List<T>> ListGetAsync<T>(string key)
		{
			lock (cache)
			{
				return Task.FromResult((cache.Get<List<object>>(key) ?? new List<object>()).OfType<T>().ToList());
			}
		}

		private T GetField<T>(string key, string field, T defaultValue)
		{
			lock (cache)
			{
				return cache.Get<Dictionary<string, object>>(key)?.GetValueOrDefault(field) is T value ? value : defaultValue;
			}
		}

		private Task SetField(string key, string field, Func<object, object> update, DateTimeOffset expires)
		{
			lock (cache)
			{
				var hash = cache.Get<Dictionary<string, object>>(key) ?? new Dictionary<string, object>();
				hash[field] = update(hash.GetValueOrDefault(field));
				cache.Set(key, hash, expires);
			}
			return Task.CompletedTask;
		}
	}
}
