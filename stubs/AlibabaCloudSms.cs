// Stand-in for the AlibabaCloud SMS SDK, which NuGet does not serve here. It sends nothing over the network:
// it refuses a call the gateway would refuse (a TemplateParam that is not JSON with a business error code in the body), else delivers the message as one line on standard output.
using AlibabaCloud.OpenApiClient.Models;
using AlibabaCloud.SDK.Dysmsapi20170525.Models;
using AlibabaCloud.TeaUtil.Models;
using System.Text.Json;

namespace AlibabaCloud.OpenApiClient.Models
{
	public class Config
	{
		public string AccessKeyId { get; set; }

		public string AccessKeySecret { get; set; }

		public string Endpoint { get; set; }
	}
}

namespace AlibabaCloud.TeaUtil.Models
{
	public class RuntimeOptions
	{
	}
}

namespace AlibabaCloud.SDK.Dysmsapi20170525.Models
{
	public class SendSmsRequest
	{
		public string SignName { get; set; }

		public string PhoneNumbers { get; set; }

		public string TemplateCode { get; set; }

		public string TemplateParam { get; set; }
	}

	public class SendSmsResponse
	{
		public int? StatusCode { get; set; }

		public SendSmsResponseBody Body { get; set; }
	}

	public class SendSmsResponseBody
	{
		public string Code { get; set; }

		public string Message { get; set; }
	}
}

namespace AlibabaCloud.SDK.Dysmsapi20170525
{
	public class Client
	{
		private readonly Config config;

		public Client(Config config)
		{
			this.config = config;
		}

		public Task<SendSmsResponse> SendSmsWithOptionsAsync(SendSmsRequest request, RuntimeOptions runtime)
		{
			if (string.IsNullOrEmpty(config.AccessKeyId) || string.IsNullOrEmpty(config.AccessKeySecret))
			{
				throw new InvalidOperationException("AccessKeyId and AccessKeySecret are required");
			}
			if (string.IsNullOrEmpty(request.PhoneNumbers) || string.IsNullOrEmpty(request.SignName) || string.IsNullOrEmpty(request.TemplateCode))
			{
				throw new ArgumentException("PhoneNumbers, SignName and TemplateCode are required");
			}
			try
			{
				JsonDocument.Parse(string.IsNullOrEmpty(request.TemplateParam) ? "{}" : request.TemplateParam).Dispose();
			}
			catch (JsonException)
			{
				return Task.FromResult(new SendSmsResponse { StatusCode = 200, Body = new SendSmsResponseBody { Code = "isv.INVALID_JSON_PARAM", Message = "JSON参数不合法" } });
			}
			Console.WriteLine($"SMS to {request.PhoneNumbers} [{request.SignName}] {request.TemplateCode} {request.TemplateParam}");
			return Task.FromResult(new SendSmsResponse { StatusCode = 200, Body = new SendSmsResponseBody { Code = "OK", Message = "OK" } });
		}
	}
}
