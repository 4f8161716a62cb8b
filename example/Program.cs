// A short host: joins the plug-in to the services the host hands it, then answers commands typed one a line.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using NormeLor.Frame.Core.Common.Helper;
using NormeLor.Service.Plugin.Caches;
using NormeLor.Service.Plugin.Logs;
using NormeLor.Service.Plugin.Sms.DTO;

namespace NormeLor.Service.Plugin.Sms.Example
{
	public static class Program
	{
		/// <summary>
		/// One MemoryCachesService instance is registered under both cache interfaces, so the
		/// Redis-style and general caches share one store, and each call builds a new provider with
		/// empty caches.
		/// </summary>
		public static ServiceProvider CreateProvider()
		{
			var services = new ServiceCollection();
			services.AddLogging(logging => logging.AddConsole());
			var caches = new MemoryCachesService();
			services.AddSingleton<IRedisCachesService>(caches);
			services.AddSingleton<IGeneralCacheServer>(caches);
			services.AddSingleton<ILogsService, LogsService>();
			// Lower priority keys run first; where two actions register the same service,
			// GetRequiredService returns the one registered last.
			foreach (var action in new ModuleInitializer().ConfigureServicesActionsByPriorities.OrderBy(a => a.Key))
			{
				action.Value(services);
			}
			return services.BuildServiceProvider();
		}

		public static async Task Main()
		{
			using var provider = CreateProvider();
			string line;
			// ReadLine gives null at the end of input, which ends the loop.
			while ((line = Console.ReadLine()) != null)
			{
				var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				var sms = provider.GetRequiredService<ISmsService>();
				var sent = new SmsSent { Mobile = words.ElementAtOrDefault(1) ?? "", TemplateId = words.ElementAtOrDefault(2) ?? "", Code = words.ElementAtOrDefault(3) ?? "", IpCode = words.ElementAtOrDefault(4) ?? "" };
				// An unknown command or too few words gives null, which prints the usage line;
				// list ignores any extra words.
				object result = words.FirstOrDefault() switch
				{
					"check" when words.Length > 1 => await sms.CheckMobileAsync(sent.Mobile, words.ElementAtOrDefault(2) ?? ""),
					"send" when words.Length > 3 => await sms.SentSmsAsync(sent),
					"verify" when words.Length > 3 => await sms.CheckSmsCodeAsync(sent),
					"list" => await sms.RedisListAsync(),
					_ => null
				};
				Console.WriteLine(result == null ? "usage: check MOBILE [IP] | send MOBILE TEMPLATE CODE [IP] | verify MOBILE TEMPLATE CODE [IP] | list" : StringHelper.Serialize(result));
			}
		}
	}
}
