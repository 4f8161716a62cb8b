using NormeLor.Frame.Core.Common.Model;
using NormeLor.Frame.Core.Services;
using NormeLor.Service.Plugin.Sms.DTO;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NormeLor.Service.Plugin.Sms
{
	/// <summary>
	/// Sending and verifying of SMS codes. Callers branch on Success; rate-limit failures carry
	/// Code "1000", or "10001" when resending too soon.
	/// </summary>
	public interface ISmsService 
    {
        /// <summary>
        /// 检查是否可以发送短信
        /// </summary>
        /// <returns></returns>
        Task<ResultBaseModel> CheckMobileAsync(string mobile, string ip);

        /// <summary>
        /// 短信发送
        /// </summary>
        /// <param name="sent">发送内容</param>
        /// <param name="IsCheck">是否检查手机号码</param>
        /// <param name="Minutes">再次发送的间隔分钟</param>
        /// <param name="EffectiveTime">验证码有效分钟</param>
        /// <returns></returns>
        Task<ResultBaseModel> SentSmsAsync(SmsSent sent, bool IsCheck = true, int Minutes = 2, int EffectiveTime = 30);

        /// <summary>
        /// 验证短信验证码
        /// </summary>
        /// <param name="sent"></param>
        /// <returns></returns>
        Task<ResultBaseModel> CheckSmsCodeAsync(SmsSent sent);



        /// <summary>
        /// redis 短信日志
        /// </summary>
        /// <returns></returns>
        Task<IList<SmsSent>> RedisListAsync();
    }
}
