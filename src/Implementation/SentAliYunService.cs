/*
 * Sends one SMS through the Alibaba Cloud Dysmsapi client and turns the outcome into a
 * ResultBaseModel. SmsService resolves it by the key "AliYun" and passes its SmsConfig in on each
 * call, and a client is built from that config for every send. Rejected sends and thrown
 * exceptions are written to the error log in Redis, and the log call's result becomes the returned
 * result.
 */
using AlibabaCloud.OpenApiClient.Models;
using AlibabaCloud.SDK.Dysmsapi20170525.Models;
using AlibabaCloud.TeaUtil.Models;
using Microsoft.Extensions.Logging;
using NormeLor.Frame.Core.Common.Helper;
using NormeLor.Frame.Core.Common.Model;
using NormeLor.Service.Plugin.Logs;
using NormeLor.Service.Plugin.Logs.DTO;
using NormeLor.Service.Plugin.Sms.DTO;
using System;

namespace NormeLor.Service.Plugin.Sms.Implementation
{
	public class SentAliYunService: ISentService
	{
		private readonly ILogger _logger;
		private readonly ILogsService logsService;
		public SentAliYunService(ILoggerFactory loggerFactory, ILogsService _logsService)
		{
			logsService = _logsService;
			_logger = loggerFactory.CreateLogger<SentAliYunService>();
		}

		public async Task<ResultBaseModel> SentSmsAsync(SmsSent sent, SmsConfig Config, ILogger _logger)
		{
			ResultBaseModel result = new ResultBaseModel();
			try
			{
				// A new client is made per call from the passed Config, so the credentials and
				// endpoint used are always those of the current call.
				AlibabaCloud.SDK.Dysmsapi20170525.Client _client = this.CreateClient(Config);

				SendSmsRequest sendSmsRequest = new SendSmsRequest
				{
					SignName = Config.SignName,
					PhoneNumbers = sent.Mobile,
					TemplateCode = sent.TemplateId,
					TemplateParam = sent.TemplateParam
				};
				RuntimeOptions runtime = new RuntimeOptions();
				SendSmsResponse sentResult = await _client.SendSmsWithOptionsAsync(sendSmsRequest, runtime);
				// Success needs both a positive status code and the body code "OK"; a null body
				// counts as a failure.
				if (sentResult.StatusCode > 0 && sentResult.Body?.Code == "OK")
				{
					result.Success = true;
				}
				else
				{

					var log = new LogErrorObjectModel()
					{
						EnterParameters = "Sent:" + StringHelper.Serialize(sent),
						MessageResults = "Res:" + StringHelper.Serialize(sentResult),
						Name = "SentAliYunService",
						Method = "SentSms",
						Operator = "",
					};
					// The request and the full response are serialized into the log, and the
					// result returned by SaveLogErrorAsync replaces the local one.
					result = await logsService.SaveLogErrorAsync(log, ServiceLogsSave.Redis);
				}
            }
			catch (Exception ex)
			{
				var log = new LogErrorObjectModel()
				{
					EnterParameters = "Sent:" + StringHelper.Serialize(sent),
					ExceptionResults = ex,
					Name = "SentAliYunService",
					Method = "SentSms",
					Operator = "",
					Location= CertificationsLocation.Service
				};
				result = await logsService.SaveLogErrorAsync(log, ServiceLogsSave.Redis);
			}

			// The code is blanked on every path, including both logged failure paths.
			result.Code = "";
			return result;
		}

		private AlibabaCloud.SDK.Dysmsapi20170525.Client CreateClient(SmsConfig Config)
		{
			AlibabaCloud.OpenApiClient.Models.Config config = new AlibabaCloud.OpenApiClient.Models.Config
			{
				AccessKeyId = Config.AccessKeyId,
                AccessKeySecret = Config.AccessKeySecret,		
				Endpoint = Config.Endpoint
			};
			return new AlibabaCloud.SDK.Dysmsapi20170525.Client(config);
		}
	}

}
