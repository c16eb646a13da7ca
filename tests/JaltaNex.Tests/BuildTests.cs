/*
 * Posts an API request whose head lacks a method and checks the error code and message in the
 * answer.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace JaltaNex.Tests
{
    [Collection("site")]
    public class BuildTests
    {
        [Fact]
        public void HeadWithoutMethodIsRefused()
        {
            var head = new JObject { { "app_id", "web" }, { "timestamp", "2026-01-01 00:00:00" }, { "format", "json" }, { "version", "1.0" }, { "terminal_type", "pc" } };
            string text = SiteFixture.PostJson(SiteFixture.Client(), "/api/Account/Express", new JObject { { "head", head }, { "param", new JObject() } });
            // Parsing twice accepts a body that is either a JSON object or a string holding one.
            var answer = JObject.Parse(JToken.Parse(text).ToString());
            Assert.Equal("201", (string)answer["head"]["code"]);
            Assert.Equal("缺少参数-{method}", (string)answer["head"]["msg"]);
        }
    }
}
