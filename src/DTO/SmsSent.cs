using System;

namespace NormeLor.Service.Plugin.Sms.DTO
{
    /// <summary>
    /// One send request. When IsLogs is on, the same object is appended to the Redis log list, with
    /// CreateTime stamped at save time.
    /// </summary>
    public class SmsSent
    {
        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime? CreateTime { get; set; } = null;

		/// <summary>
		/// 手机号码
		/// </summary>
		public string Mobile { get; set; } = string.Empty;

        /// <summary>
        /// 验证码
        /// </summary>
        public string Code { get; set; } = string.Empty;

        /// <summary>
        /// IP
        /// </summary>
        public string IpCode { get; set; } = string.Empty;

		/// <summary>
		/// 模板参数
		/// </summary>
		public string TemplateParam { get; set; } = string.Empty;

		/// <summary>
		/// 模板编号
		/// </summary>
		public string TemplateId { get; set; } = string.Empty;
	}

    /// <summary>
    /// Read from config/Sms.json when SmsService is constructed. SendName must equal a keyed
    /// ISentService registration; only "AliYun" is registered.
    /// </summary>
    public class SmsConfig
    {
		/// <summary>
		/// 开启的插件名称
		/// </summary>
		public string SendName { get; set; } = "AliYun";

        /// <summary>
        /// 是否使用redis
        /// </summary>
        public bool IsRedis { get; set; } = true;


        /// <summary>
        /// 是否启用消息发送
        /// </summary>
        public bool IsSent { get; set; }

        /// <summary>
        /// 是否启用日志
        /// </summary>
        public bool IsLogs { get; set; } = true;

        /// <summary>
        /// 发送短信，签名，一个账户一个签名
        /// </summary>
        public string SignName { get; set; } = string.Empty;

		/// <summary>
		/// RAM账号对应的AccessKey。
		/// </summary>
		public string AccessKeyId { get; set; } = string.Empty;

        public string AccessKeySecret { get; set; } = string.Empty;

        /// <summary>
        /// 接口地址。
        /// </summary>
        public string Endpoint { get; set; } = string.Empty;

		/// <summary>
		/// 每日的手机禁止次数，小于等于0时不禁止
		/// </summary>
		public int DayMobile { get; set; } = 0;

        /// <summary>
        /// 每日的ip禁止次数，小于等于0时不禁止
        /// </summary>
        public int DayIp { get; set; } = 0;

        /// <summary>
        /// 默认的发送的编号，用于不真实发送消息时
        /// </summary>
        public string DefaultCode { get; set; } = "999999";
	}

    /// <summary>
    /// Redis-mode pending code. EndTIme is compared on verify, separately from the hash entry's own
    /// lifetime.
    /// </summary>
    public class SmsCache
    {
        /// <summary>
        /// Compared to the submitted code by exact string equality.
        /// </summary>
        public string Code { get; set; } = string.Empty;

        /// <summary>
        /// 失效时间
        /// </summary>
        public DateTime EndTIme { get; set; }
    }
}
