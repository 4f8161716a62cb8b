/*
 * Exercises the SMS service end to end through the example host's CreateProvider. Start serializes
 * a SmsConfig to config/Sms.json under the base directory, then resolves ISmsService from a new
 * provider, so each Start also begins with empty caches. Sent builds a request with a fixed
 * template and IP, varying only the code and the mobile. The tests cover number checks, the
 * default code, the gateway path, the send log, resend refusal, the day limits and the general
 * cache mode.
 */
using Microsoft.Extensions.DependencyInjection;
using NormeLor.Frame.Core.Common.Helper;
using NormeLor.Service.Plugin.Sms;
using NormeLor.Service.Plugin.Sms.DTO;
using NormeLor.Service.Plugin.Sms.Example;
using Xunit;

// Every test writes the config/Sms.json that SmsService reads, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NormeLor.Service.Plugin.Sms.Tests
{
	public class SmsServiceTests
	{
		private static ISmsService Start(SmsConfig config)
		{
			// File.WriteAllText does not create directories, so the config folder must already
			// exist under the base directory.
			File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "config/Sms.json"), StringHelper.Serialize(config));
			return Program.CreateProvider().GetRequiredService<ISmsService>();
		}

		private static SmsSent Sent(string code, string mobile = "13800138000")
		{
			return new SmsSent { Mobile = mobile, TemplateId = "SMS_1", Code = code, IpCode = "127.0.0.1" };
		}

		[Fact]
		public async Task CheckMobileRefusesAWrongNumber()
		{
			var sms = Start(new SmsConfig());
			// The refused number differs from the accepted one only in its second digit; an empty
			// IP does not stop the check.
			Assert.Equal("手机号码错误", (await sms.CheckMobileAsync("12800138000", "")).Msg);
			Assert.True((await sms.CheckMobileAsync("13800138000", "")).Success);
		}

		[Fact]
		public async Task DefaultCodeVerifiesOnce()
		{
			var sms = Start(new SmsConfig());
			// With a default SmsConfig, 123456 is sent but only 999999 verifies, and verifying it
			// a second time fails.
			Assert.True((await sms.SentSmsAsync(Sent("123456"))).Success);
			Assert.False((await sms.CheckSmsCodeAsync(Sent("123456"))).Success);
			Assert.Equal("验证成功", (await sms.CheckSmsCodeAsync(Sent("999999"))).Msg);
			Assert.False((await sms.CheckSmsCodeAsync(Sent("999999"))).Success);

			// without its settings the service does not start, rather than hand out the default code
			File.Delete(Path.Combine(AppContext.BaseDirectory, "config/Sms.json"));
			// ThrowsAny leaves the exception type open; later tests still get their settings
			// because each Start writes the file again.
			Assert.ThrowsAny<Exception>(() => Program.CreateProvider().GetRequiredService<ISmsService>());
		}

		[Fact]
		public async Task AliYunSenderNeedsItsKeys()
		{
			// With IsSent and both keys set, the send goes through the AlibabaCloud Client, which
			// prints the message and answers body code OK.
			var sms = Start(new SmsConfig { IsSent = true, SignName = "签名", AccessKeyId = "id", AccessKeySecret = "secret" });
			Assert.True((await sms.SentSmsAsync(Sent("123456"))).Success);
			Assert.True((await sms.CheckSmsCodeAsync(Sent("123456"))).Success);
			// the gateway answers a business error in the body: nothing was sent
			var refused = Sent("123456", "13900139000");
			// This TemplateParam is not JSON, so the Client answers StatusCode 200 with a business
			// error code in the body; the send fails and leaves no code to verify.
			refused.TemplateParam = "code=123456";
			Assert.False((await sms.SentSmsAsync(refused)).Success);
			Assert.False((await sms.CheckSmsCodeAsync(refused)).Success);

			// Without keys the Client throws InvalidOperationException, yet SentSmsAsync reports a
			// failed result instead of throwing.
			sms = Start(new SmsConfig { IsSent = true, SignName = "签名" });
			Assert.False((await sms.SentSmsAsync(Sent("123456"))).Success);
			Assert.False((await sms.CheckSmsCodeAsync(Sent("123456"))).Success);
		}

		[Fact]
		public async Task LogListsTheSends()
		{
			var sms = Start(new SmsConfig());
			await sms.SentSmsAsync(Sent("1"));
			await sms.SentSmsAsync(Sent("1", "13900139000"));
			var list = await sms.RedisListAsync();
			// Entries come back in send order.
			Assert.Equal(new[] { "13800138000", "13900139000" }, list.Select(s => s.Mobile));
			Assert.All(list, s => Assert.NotNull(s.CreateTime));

			// A new provider starts with an empty list, so the emptiness shows that with IsLogs
			// false nothing was recorded.
			sms = Start(new SmsConfig { IsLogs = false });
			await sms.SentSmsAsync(Sent("1"));
			Assert.Empty(await sms.RedisListAsync());
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public async Task SendingAgainTooSoonIsRefused(bool isRedis)
		{
			var sms = Start(new SmsConfig { IsRedis = isRedis });
			await sms.SentSmsAsync(Sent("1"));
			// A second send right after the first is refused with code 10001 in both cache modes.
			Assert.Equal("10001", (await sms.SentSmsAsync(Sent("1"))).Code);
		}

		[Fact]
		public async Task FailedVerificationsCountTowardsTheDayLimits()
		{
			// Each wrong code counts against both the IP and the mobile. After one failure the
			// check passes (1 < 2). After the second, a new number on the same IP hits the IP
			// limit, and the same number with an empty IP hits the mobile limit.
			var sms = Start(new SmsConfig { DayIp = 2, DayMobile = 2 });
			var wrong = Sent("000000");
			await sms.SentSmsAsync(Sent("1"), Minutes: 0);
			await sms.CheckSmsCodeAsync(wrong);
			Assert.True((await sms.CheckMobileAsync(wrong.Mobile, wrong.IpCode)).Success);
			await sms.CheckSmsCodeAsync(wrong);
			Assert.Equal("此地址发送短信过多,请稍后再试!", (await sms.CheckMobileAsync("13900139000", wrong.IpCode)).Msg);
			Assert.Equal("此手机发送短信过多,请稍后再试!", (await sms.CheckMobileAsync(wrong.Mobile, "")).Msg);
			// the code sent before can no longer be guessed
			Assert.False((await sms.CheckSmsCodeAsync(Sent("999999"))).Success);
		}

		[Fact]
		public async Task GeneralCacheModeSendsAndVerifies()
		{
			var sms = Start(new SmsConfig { IsRedis = false });
			// an empty code would match the empty default of a code never sent
			Assert.False((await sms.CheckSmsCodeAsync(Sent(""))).Success);
			Assert.True((await sms.SentSmsAsync(Sent("1"))).Success);
			// The default code also holds in general cache mode: 123456 fails where 999999
			// verifies.
			Assert.False((await sms.CheckSmsCodeAsync(Sent("123456"))).Success);
			Assert.Equal("验证成功", (await sms.CheckSmsCodeAsync(Sent("999999"))).Msg);
			// a verified code lets the next one be sent at once
			Assert.True((await sms.SentSmsAsync(Sent("1"))).Success);
		}
	}
}
