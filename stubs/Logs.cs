// Stand-in for the host's logs plug-in (NormeLor.Service.Plugin.Logs): it writes the error through ILogger instead of storing it.
using Microsoft.Extensions.Logging;
using NormeLor.Frame.Core.Common.Model;
using NormeLor.Service.Plugin.Logs.DTO;

namespace NormeLor.Service.Plugin.Logs
{
	public enum ServiceLogsSave
	{
		Redis
	}

	public interface ILogsService
	{
		Task<ResultBaseModel> SaveLogErrorAsync(LogErrorObjectModel log, ServiceLogsSave save);
	}

	public class LogsService : ILogsService
	{
		private readonly ILogger _logger;

		public LogsService(ILoggerFactory loggerFactory)
		{
			_logger = loggerFactory.CreateLogger<LogsService>();
		}

		public Task<ResultBaseModel> SaveLogErrorAsync(LogErrorObjectModel log, ServiceLogsSave save)
		{
			_logger.LogError(log.ExceptionResults, "{Name}.{Method} {Location} {Operator} {EnterParameters} {MessageResults}",
				log.Name, log.Method, log.Location, log.Operator, log.EnterParameters, log.MessageResults);
			return Task.FromResult(new ResultBaseModel { Msg = log.ExceptionResults?.Message ?? log.MessageResults });
		}
	}
}

namespace NormeLor.Service.Plugin.Logs.DTO
{
	public enum CertificationsLocation
	{
		Service
	}

	public class LogErrorObjectModel
	{
		public string EnterParameters { get; set; } = string.Empty;

		public string MessageResults { get; set; } = string.Empty;

		public Exception ExceptionResults { get; set; }

		public string Name { get; set; } = string.Empty;

		public string Method { get; set; } = string.Empty;

		public string Operator { get; set; } = string.Empty;

		public CertificationsLocation Location { get; set; }
	}
}
