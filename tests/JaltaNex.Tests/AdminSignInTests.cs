/*
 * Signs in to the admin site with codes and checks which menus and pages each account gets. It
 * also checks that bad codes and signed-out requests lead to the sign-in link, and that signing
 * out is logged.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace JaltaNex.Tests
{
    [Collection("site")]
    public class AdminSignInTests
    {
        [Fact]
        public void SignedInAdminSeesTheirMenusAndPages()
        {
            var admin = Helpers.Admin();
            Assert.Contains("GetNavigation", Helpers.Get(admin, "/Home/Index"));
            Assert.Contains("系统管理员", Helpers.Get(admin, "/Home/Center"));
            var top = JArray.Parse(Helpers.Get(admin, "/Home/GetNavigation"));
            // The system administrator sees exactly these two top menus, in this order, and every
            // link under menu 102 must render.
            Assert.Equal(new[] { "内容管理", "大赛管理" }, top.Select(m => (string)m["title"]));
            var lower = JArray.Parse(Helpers.Get(admin, "/Home/GetLowerLevel?navId=102"));
            Assert.Contains(lower, m => (string)m["link_url"] == "/WisdomCompet/Add/0");
            Helpers.PagesRender(admin, lower.Select(m => (string)m["link_url"]).ToArray());
        }

        [Fact]
        public void OrganisationAdminLacksTheAddMenuAndIsRefusedByAuthCheck()
        {
            // An admin signed in with orgadmin-code gets no add link under menu 102 and is refused
            // on both GET and POST. The system admin still gets the form.
            var orgAdmin = Helpers.Admin("orgadmin-code");
            var lower = JArray.Parse(Helpers.Get(orgAdmin, "/Home/GetLowerLevel?navId=102"));
            Assert.DoesNotContain(lower, m => (string)m["link_url"] == "/WisdomCompet/Add/0");
            Assert.Contains("权限", Helpers.Get(orgAdmin, "/WisdomCompet/Add/0"));
            Assert.Contains("权限", Helpers.Post(orgAdmin, "/WisdomCompet/Add/0", "title", "无权添加"));
            Assert.Contains("select_stage", Helpers.Get(Helpers.Admin(), "/WisdomCompet/Add/0"));
        }

        [Fact]
        public void WrongCodeAndSignedOutRequestsGoToSignIn()
        {
            var client = SiteFixture.Client();
            Assert.Contains("code无效", Helpers.Get(client, "/Home/CheckLogin?ACode=nosuchcode"));
            Assert.Contains("CheckLogin?ACode=sysadmin-code", Helpers.Get(client, "/Home/Center"));
        }

        [Fact]
        public void CancellationLogsAndSignsOut()
        {
            var admin = Helpers.Admin();
            // Counting the sign-out entries before and after means one Cancellation must add
            // exactly one entry and leave the client signed out.
            int before = SiteFixture.Rows("select id from sys_log where action_type='退出系统'").Count;
            Helpers.Get(admin, "/Home/Cancellation");
            Assert.Equal(before + 1, SiteFixture.Rows("select id from sys_log where action_type='退出系统'").Count);
            Assert.Contains("CheckLogin?ACode=", Helpers.Get(admin, "/Home/Center"));
        }

        [Fact]
        public void NavigationApiAnswersTheMenusUnderAParent()
        {
            // Parsing through JToken first and taking its text accepts a JSON array or a string
            // holding one. A signed-out client gets an empty list.
            var menus = JArray.Parse(JToken.Parse(Helpers.Get(Helpers.Admin(), "/api/Navigation/GetListOfNavByParentId?parentId=101")).ToString());
            Assert.Contains(menus, m => (string)m["link_url"] == "/Category/List");
            Assert.Equal("[]", JToken.Parse(Helpers.Get(SiteFixture.Client(), "/api/Navigation/GetListOfNavByParentId?parentId=101")).ToString());
        }
    }
}
