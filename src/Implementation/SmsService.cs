/*
 * Issues and verifies SMS verification codes, with a per-mobile resend interval and daily limits
 * per mobile and per IP. Settings are read from config/Sms.json when the service is built, and
 * IsRedis chooses between Redis hashes and the general cache for all state. CheckMobileAsync and
 * CheckSmsCodeAsync read the state that SentSmsAsync writes through SaveSmsAsync and
 * CreatCacheAsync. SentSmsAsync checks first, then sends through the keyed ISentService named by
 * SendName or fakes the send with DefaultCode, and only then stores the code and the interval.
 * CheckSmsCodeAsync consumes a stored code when it matches.
 */
using AlibabaCloud.OpenApiClient.Models;
using AlibabaCloud.SDK.Dysmsapi20170525.Models;
using AlibabaCloud.TeaUtil.Models;
using Microsoft.Extensions.Logging;
using NormeLor.Frame.Core.Common.Helper;
using NormeLor.Frame.Core.Common.Model;
using NormeLor.Frame.Core.Services;
using NormeLor.Service.Plugin.Caches;
using NormeLor.Service.Plugin.Logs;
using NormeLor.Service.Plugin.Logs.DTO;
using NormeLor.Service.Plugin.Sms.DTO;
using System.Net.Mime;
using System.Text.RegularExpressions;

namespace NormeLor.Service.Plugin.Sms.Implementation
{
    public class SmsService: ServiceBase,  ISmsService
    {
        private readonly SmsConfig Config;
        private readonly IGeneralCacheServer generalCacheServer;
        private readonly IRedisCachesService redisCachesService;
        private readonly IServiceProvider serviceProvider;
        private readonly ILogger _logger;

        private readonly string RedisKey = "PluginSms";
        private readonly string RedisIpKey = "PluginSms-Ip";
		private readonly string RedisMobileKey = "PluginSms-Mobile";
        private readonly string RedisBeginKey = "PluginSms-Repeat";

		private readonly string RedisLogKey = "PluginSmsLog";

		public SmsService(ILoggerFactory loggerFactory,IRedisCachesService _redisCachesService, IServiceProvider _serviceProvider, IGeneralCacheServer _generalCacheServer)
        {
            Config = ReadConfig();
            generalCacheServer = _generalCacheServer;
            redisCachesService = _redisCachesService;
            serviceProvider = _serviceProvider;
            _logger = loggerFactory.CreateLogger<SmsService>();

        }

        public async Task<ResultBaseModel> CheckMobileAsync(string mobile, string ip)
        {
            // Rejections return Code "1000" except the interval cases, which switch to "10001";
            // only a full pass sets Success.
            ResultBaseModel result = new ResultBaseModel() { Code = "1000"};
            if (string.IsNullOrEmpty(mobile) || mobile.Length != 11)
            {
                result.Msg = "手机号码错误";
                return result;
            }

            if (!IsMobilePhone(mobile))
            {
                result.Msg = "手机号码错误";
                return result;
            }

           

			if (Config.IsRedis)
            {
                // The IP limit applies only when DayIp is positive and an IP is given, so an empty
                // IP skips it.
                if (Config.DayIp > 0 && !string.IsNullOrEmpty(ip))
                {
                    if(await redisCachesService.HashAtomDayCheckAsync(RedisIpKey, ip, Config.DayIp))
                    {
                        result.Msg = "此地址发送短信过多,请稍后再试!";
                        return result;
                    }
                }

                // The stored value is the time when resending becomes allowed; a missing entry
                // yields a time one minute ago, which passes. Example: a send at 10:00 with
                // Minutes 2 stores 10:02, so a check at 10:01 is refused.
                if (await redisCachesService.HashMinutehGetAsync<DateTime>(RedisBeginKey, mobile, DateTime.Now.AddMinutes(-1)) > DateTime.Now)
                {
                    result.Msg = "短信发送过快,请稍后再试!";
                    result.Code = "10001";
                    return result;
                }


                if (Config.DayMobile > 0)
                {
    				// This counter is also raised by failed code checks in CheckSmsCodeAsync, so
    				// wrong guesses count against this limit as well.
    				if (await redisCachesService.HashAtomDayCheckAsync(RedisMobileKey, mobile, Config.DayMobile))
    				{
    					result.Msg = "此手机发送短信过多,请稍后再试!";
    					return result;
    				}
    			}
            }
            else
            {
                string key = "Sms_" + mobile + "time";
                // Same interval rule as Redis mode, under the key "Sms_{mobile}time" written by
                // CreatCacheAsync.
                DateTime time = await generalCacheServer.GetAsync<DateTime>(key, DateTime.Now.AddMinutes(-1));
                if (time > DateTime.Now)
                {
                    result.Msg = "短信发送频繁,请稍后再试!";
                    result.Code = "10001";
                    return result;
                }

                key = "Sms_" + mobile + "sum";
                int SentSum = await generalCacheServer.GetAsync<int>(key, 0);
                if (Config.DayMobile > 0 && SentSum >= Config.DayMobile)
                {
                    result.Msg = "此手机发送短信过多,请稍后再试!";
                    return result;
                }
            }


            result.Success = true;
            return result;
        }

        private bool IsMobilePhone(string input)
        {
            // Accepts exactly 11 digits starting with 1 and a second digit from 3 to 9.
            Regex regex = new Regex("^1[3456789]\\d{9}$");
            return regex.IsMatch(input);
        }


        public async Task<ResultBaseModel> SentSmsAsync(SmsSent sent, bool IsCheck = true, int Minutes = 2, int EffectiveTime = 30)
        {
            ResultBaseModel result = new ResultBaseModel();

            // With IsCheck false the format, interval and daily checks are all skipped.
            if (IsCheck)
            {
                result = await this.CheckMobileAsync(sent.Mobile, sent.IpCode);
                if (!result.Success) return result;
            }


            if (Config.IsSent)
            {
                // Without a TemplateParam only the code is sent, as JSON with the single field
                // "code".
                if (string.IsNullOrEmpty(sent.TemplateParam))
                {
                    var data = new { code = sent.Code };
                    sent.TemplateParam = StringHelper.Serialize(data);
                }

                // GetRequiredKeyedService throws if nothing is registered under SendName;
                // ModuleInitializer registers "AliYun".
                result =await serviceProvider.GetRequiredKeyedService<ISentService>(Config.SendName).SentSmsAsync(sent, Config, _logger);
            }
            else
            {
                result.Success = true;
                // Without real sending the caller's code is replaced by DefaultCode, which is then
                // stored, so verification must use that value.
                sent.Code = Config.DefaultCode;
            }

            if (result.Success)
            {
                // Nothing is stored on failure, so a failed send neither leaves a code to verify
                // nor starts the resend interval.
                await SaveSmsAsync(sent,EffectiveTime);
                await CreatCacheAsync(sent, Minutes);
            }
            return result;
        }

        public async Task<ResultBaseModel> CheckSmsCodeAsync(SmsSent sent)
        {
            var result = new ResultBaseModel { Msg = "验证码错误" };
            // An empty code fails at once without raising any counter.
            if (string.IsNullOrEmpty(sent.Code)) return result;
			string key;
			if (Config.IsRedis)
            {
                // Codes are keyed per mobile and template, so codes for different templates on one
                // mobile are kept apart.
                key = sent.Mobile + "-" + sent.TemplateId;

                var smscache = await redisCachesService.HashMinutehGetAsync<SmsCache>(RedisKey, key);
                if (!string.IsNullOrEmpty(smscache?.Code))
                {
                    // Expired, over-limit and matched codes are removed; a wrong code leaves the
                    // entry for another try.
                    if (smscache.EndTIme < DateTime.Now)
                    {
                        result.Msg = "验证码已超时,请重新获取!";
                        await redisCachesService.HashMinutehRemoveAsync(RedisKey, key);
                    }
                    else if (Config.DayMobile > 0 && await redisCachesService.HashAtomDayCheckAsync(RedisMobileKey, sent.Mobile, Config.DayMobile))
                    {
                        result.Msg = "验证码错误次数过多,请稍后再试!";
                        await redisCachesService.HashMinutehRemoveAsync(RedisKey, key);
                    }
                    else if (sent.Code == smscache.Code)
                    {
                        result.Success = true;
                        result.Msg = "验证成功";
                        await redisCachesService.HashMinutehRemoveAsync(RedisKey, key);
                    }
                }

                // Any failure, including a missing or expired code, adds one to the IP and mobile
                // daily counters when their limits are enabled.
                if (!result.Success)
                {
                    if (Config.DayIp > 0 && !string.IsNullOrEmpty(sent.IpCode))
                    {
                        await redisCachesService.HashAtomDayIncrementAddAsync(RedisIpKey, sent.IpCode, 1, true);
                    }

                    if (Config.DayMobile > 0)
                    {
                        await redisCachesService.HashAtomDayIncrementAddAsync(RedisMobileKey, sent.Mobile, 1, true);
                    }
                }
            }
            else
            {
                key = "Sms_" + sent.Mobile + "_" + sent.TemplateId + "_Code";
                string UserCode = await generalCacheServer.GetAsync<string>(key, "");

                // A missing code reads as an empty string, which cannot match because an empty
                // input already returned above.
                if (UserCode == sent.Code)
                {
                    await generalCacheServer.RemoveAsync(key);
                    result.Success = true;
                    result.Msg = "验证成功";
                    key = "Sms_" + sent.Mobile + "time";
                    // Moving the resend time ten minutes back clears the interval, so a new code
                    // can be requested right after a successful check.
                    await generalCacheServer.SetAsync(key, DateTime.Now.AddMinutes(-10), 3600);
                }
            }
            return result;
        }

        private async Task SaveSmsAsync(SmsSent sent, int EffectiveTime = 30)
        {
            if (Config.IsRedis)
            {
                string key = sent.Mobile + "-" + sent.TemplateId;

                // EndTIme is checked again on read, so expiry holds even while the hash entry is
                // still present.
                SmsCache cache = new SmsCache
                {
                    Code = sent.Code,
                    EndTIme = DateTime.Now.AddMinutes(EffectiveTime)
                };

                await redisCachesService.HashMinutehAddAsync(RedisKey, key, cache, EffectiveTime, true);
            }
            else
            {
                string key = "Sms_" + sent.Mobile + "_" + sent.TemplateId + "_Code";
                // EffectiveTime is in minutes and the cache lifetime in seconds; 30 minutes
                // becomes 1800.
                await generalCacheServer.SetAsync(key, sent.Code, EffectiveTime * 60);
            }

            if(Config.IsLogs)
            {

				sent.CreateTime = DateTime.Now;
				// The log list is written through Redis even when IsRedis is false, and CreateTime
				// is set just before the entry is appended.
				await redisCachesService.ListAddAsync(RedisLogKey, sent, false);
			}      
        }

        private async Task CreatCacheAsync(SmsSent sent, int Minutes = 2)
        {
            if (Config.IsRedis)
            {
                // A Minutes value of zero or less stores no interval in Redis mode.
                if (Minutes > 0)
                {
                    await redisCachesService.HashDayAddAsync(RedisBeginKey, sent.Mobile, DateTime.Now.AddMinutes(Minutes), true);
                }
            }
            else
            {
               
                string key = "Sms_" + sent.Mobile + "time";
                await generalCacheServer.SetAsync(key, DateTime.Now.AddMinutes(Minutes), 3600);

     
                key = "Sms_" + sent.Mobile + "sum";
                int SentSum = await generalCacheServer.GetAsync<int>(key, 0);
                SentSum++;
                // The count is read, incremented and written back with a 24-hour lifetime.
                await generalCacheServer.SetAsync(key, SentSum, 3600 * 24);
            }
        }

        public async Task<IList<SmsSent>> RedisListAsync()
        {
            var list = new List<SmsSent>();
			// With IsLogs false an empty list is returned without reading Redis.
			if (Config.IsLogs)
			{
			    list = (await redisCachesService.ListGetAsync<SmsSent>(RedisLogKey)).ToList();
			}
			return list;
		}

        private SmsConfig ReadConfig()
        {
            string path = "config/Sms.json";
            ConfigHelper config = new ConfigHelper();
            SmsConfig backinfo = new SmsConfig();
            try
            {
                // Any read error propagates and constructing SmsService fails; as a transient
                // service it reads the file on each resolution.
                backinfo = config.Reader<SmsConfig>(path);
            }
            catch
            {
                throw;
            }
            return backinfo;
        }
    }
}
