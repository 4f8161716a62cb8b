using Microsoft.Extensions.Logging;
using NormeLor.Frame.Core.Common.Model;
using NormeLor.Service.Plugin.Sms.DTO;
using System.Threading.Tasks;

namespace NormeLor.Service.Plugin.Sms
{
	/// <summary>
	/// One SMS gateway, resolved by a key that must equal SmsConfig.SendName.
	/// </summary>
	interface ISentService
	{
		/// <summary>
		/// 发送短信
		/// </summary>
		/// <param name="sent"></param>
		/// <param name="Config"></param>
		/// <param name="_logger"></param>
		Task<ResultBaseModel> SentSmsAsync(SmsSent sent, SmsConfig Config, ILogger _logger);
	}
}
