/*
 * Registers the SMS services at priority 20500: SmsService as transient ISmsService, and
 * SentAliYunService as transient ISentService under the key "AliYun", which matches the default
 * SendName that SmsService uses to resolve its sender.
 */
using Microsoft.Extensions.DependencyInjection;
using NormeLor.Frame.Core.Modules;
using NormeLor.Service.Plugin.Sms;
using NormeLor.Service.Plugin.Sms.Implementation;

namespace NormeLor.Service.Plugin.Sms
{
	public class ModuleInitializer : ModuleInitializerBase
	{
		public override IEnumerable<KeyValuePair<int, Action<IServiceCollection>>> ConfigureServicesActionsByPriorities
		{
			get
			{
				return new Dictionary<int, Action<IServiceCollection>> { [20500] = AddCoreServices };
			}
		}

		private void AddCoreServices(IServiceCollection services)
		{
			services.AddTransient<ISmsService, SmsService>();
			services.AddKeyedTransient<ISentService, SentAliYunService>("AliYun");
		}
	}
}
