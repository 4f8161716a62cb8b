// Stand-in for the host framework (NormeLor.Frame.Core), which is not published: only the members the plug-in uses.
using Microsoft.Extensions.DependencyInjection;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace NormeLor.Frame.Core.Common.Model
{
	public class ResultBaseModel
	{
		public bool Success { get; set; }

		public string Code { get; set; } = string.Empty;

		public string Msg { get; set; } = string.Empty;
	}
}

namespace NormeLor.Frame.Core.Common.Helper
{
	public static class StringHelper
	{
		private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		public static string Serialize(object value)
		{
			return JsonSerializer.Serialize(value, Options);
		}
	}

	public class ConfigHelper
	{
		/// <summary>
		/// 读取程序目录下的 JSON 配置文件，文件不存在时抛出异常
		/// </summary>
		public T Reader<T>(string path)
		{
			return JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, path)));
		}
	}
}

namespace NormeLor.Frame.Core.Services
{
	public abstract class ServiceBase
	{
	}
}

namespace NormeLor.Frame.Core.Modules
{
	public abstract class ModuleInitializerBase
	{
		public abstract IEnumerable<KeyValuePair<int, Action<IServiceCollection>>> ConfigureServicesActionsByPriorities { get; }
	}
}
