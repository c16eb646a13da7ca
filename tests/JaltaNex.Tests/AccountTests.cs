/*
 * Drives the site's Account API through SiteFixture.Api and checks each answer's head code and the
 * rows it leaves in the database. Every test that needs a user registers a fresh one through
 * NewUser, which signs up against a single competition that Contest builds lazily on first use and
 * that all tests of the class share. The tests then call one account method and read tables such
 * as users, user_form_value and compet_details_users back with SiteFixture.Rows to see what the
 * server stored.
 */
using System;
using System.Drawing;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace JaltaNex.Tests
{
    /// <summary>
    /// xUnit runs tests that share the "site" collection one after another, not in parallel.
    /// </summary>
    [Collection("site")]
    public class AccountTests
    {
        /// <summary>
        /// Built once, on the first access from any test of the class: a competition with a unique
        /// title made by the admin client, paired with the id that registration takes (Item2),
        /// which Helpers.DesId gives for the numeric id (Item1).
        /// </summary>
        private static readonly Lazy<Tuple<long, string>> Contest = new Lazy<Tuple<long, string>>(() =>
        {
            var admin = Helpers.Admin();
            long id = Helpers.Competition(admin, Helpers.Unique("注册赛"), new[] { 1, 2, 4 });
            return Tuple.Create(id, Helpers.DesId(admin, id));
        });

        /// <summary>
        /// Registers a user with a unique name and a new phone number for the shared competition
        /// and stops the calling test at once unless the answer is 200; the phone comes back
        /// through out so later calls can send it.
        /// </summary>
        private static string NewUser(out string phone)
        {
            string user = Helpers.Unique("9");
            phone = Helpers.Phone();
            var answer = Helpers.Register(user, phone, Contest.Value.Item2);
            Assert.Equal("200", (string)answer["head"]["code"]);
            // The JObject indexer gives null only for a missing key, so this passes only when
            // param has no password key at all; a key holding JSON null would be a JValue and
            // fail.
            Assert.Null(answer["param"]["password"]);
            return user;
        }

        /// <summary>
        /// Every call goes through the same API wrapper under the Account controller; the method
        /// name, such as co.users.userinfo, picks the operation.
        /// </summary>
        private static JObject Call(string method, JObject param)
        {
            return SiteFixture.Api("Account", method, param);
        }

        [Fact]
        public void RegistrationStoresTheUserAndJoinsTheFirstStage()
        {
            string phone;
            string user = NewUser(out phone);
            var info = Call("co.users.userinfo", new JObject { { "user_id", user } });
            Assert.Equal("200", (string)info["head"]["code"]);
            Assert.Equal(phone, (string)info["param"]["mobile_phone"]);
            // Name, school and city are set by nothing in this test, so they are the values the
            // registration in NewUser stores.
            Assert.Equal("张三", (string)info["param"]["real_name"]);
            Assert.Equal("一中", (string)info["param"]["school"]);
            Assert.Equal(73, (int)info["param"]["city_id"]);
            // Form answers are kept one row per item in user_form_value; item 1 must hold the
            // value sent at registration.
            Assert.Equal("blue", SiteFixture.Rows("select item_value from user_form_value where user_id=@p0 and item_id=1", user)[0]["item_value"]);
            var joined = SiteFixture.Rows("select cd_id, score from compet_details_users where user_id=@p0", user);
            Assert.Single(joined);
            // Registration must join exactly one stage, the one Helpers.Stage gives for stage 1 of
            // the shared contest, with score -1 rather than 0.
            Assert.Equal(Helpers.Stage(Contest.Value.Item1, 1), Convert.ToInt64(joined[0]["cd_id"]));
            Assert.Equal(-1m, Convert.ToDecimal(joined[0]["score"]));
            // An unknown user id answers 202, not 200.
            Assert.Equal("202", (string)Call("co.users.userinfo", new JObject { { "user_id", "nobody-" + user } })["head"]["code"]);
        }

        [Fact]
        public void CheckExamTypeAnswersTheFinalStage()
        {
            // Posted with no body and the contest id in the query; parsing the raw answer as a
            // JToken makes both 4 and "4" give the text 4, the last stage in the array Contest was
            // built with.
            string text = SiteFixture.Client().PostAsync("/api/Account/checkExamType?competId=" + Contest.Value.Item2, null).Result.Content.ReadAsStringAsync().Result;
            Assert.Equal("4", JToken.Parse(text).ToString());
        }

        [Fact]
        public void UpdateChangesOnlyTheGivenFields()
        {
            string phone;
            string user = NewUser(out phone);
            // Fields sent as empty strings must leave the stored value alone and non-empty ones
            // must overwrite it: city_id stays 73 and address stays as registered, while
            // province_id becomes 10 and school becomes 二中.
            var answer = Call("co.users.update", new JObject { { "user_id", user }, { "province_id", "10" }, { "city_id", "" }, { "units", "新单位" }, { "classes", "" }, { "grade", "初二" }, { "address", "" }, { "school", "二中" } });
            Assert.Equal("200", (string)answer["head"]["code"]);
            var row = SiteFixture.Rows("select province_id, city_id, units, grade, school, address from users where user_id=@p0", user)[0];
            Assert.Equal(10L, Convert.ToInt64(row["province_id"]));
            Assert.Equal(73L, Convert.ToInt64(row["city_id"]));
            Assert.Equal("新单位", row["units"]);
            Assert.Equal("二中", row["school"]);
            Assert.Equal("中山路1号", row["address"]);
        }

        [Fact]
        public void UpdateUserFormValueChangesNameAndFormValues()
        {
            string phone;
            string user = NewUser(out phone);
            // Most fields go as empty strings; the assertions below check only that realName and
            // the form value reach the tables.
            var answer = Call("co.users.updateuserformvalue", new JObject { { "user_id", user }, { "password", "" }, { "group_id", "" }, { "mobile_phone", "" }, { "realName", "李四" },
                { "gender", "" }, { "avatar", "" }, { "province_id", 1 }, { "city_id", 1 }, { "school", "" }, { "grade", "" }, { "classes", "" }, { "address", "" }, { "units", "" }, { "form", "1#red#1" } });
            Assert.Equal("200", (string)answer["head"]["code"]);
            // The answer carries form back as an empty string, not the value sent.
            Assert.Equal("", (string)answer["param"]["form"]);
            Assert.Equal("李四", SiteFixture.Rows("select real_name from users where user_id=@p0", user)[0]["real_name"]);
            // With no item_id filter this reads the user's first form row, which held blue after
            // registration and must now read red.
            Assert.Equal("red", SiteFixture.Rows("select item_value from user_form_value where user_id=@p0", user)[0]["item_value"]);
        }

        [Fact]
        public void PasswordChangesChainAndAWrongOldPasswordIsRefused()
        {
            string phone;
            string user = NewUser(out phone);
            // change returns only the head code of one change from old to now, always sending the
            // phone kept from registration; the first call relies on the registration password
            // being secret1.
            Func<string, string, string> change = (old, now) => (string)Call("co.users.password", new JObject { { "user_id", user }, { "password", old }, { "mobile_phone", phone }, { "new_password", now } })["head"]["code"];
            Assert.Equal("200", change("secret1", "secret2"));
            Assert.Equal("200", change("secret2", "secret3"));
            // secret2 stopped being current after the second change, so using it again as the old
            // password must be refused with 203.
            Assert.Equal("203", change("secret2", "secret4"));
        }

        [Fact]
        public void ForgotPasswordSetsAPasswordThatSignsIn()
        {
            string phone;
            string user = NewUser(out phone);
            Assert.Equal("200", (string)Call("co.users.forgotpassword", new JObject { { "mobile_phone", phone }, { "new_password", "again1" } })["head"]["code"]);
            // Using the reset password as the old one in a normal change shows that the reset took
            // effect.
            Assert.Equal("200", (string)Call("co.users.password", new JObject { { "user_id", user }, { "password", "again1" }, { "mobile_phone", phone }, { "new_password", "again2" } })["head"]["code"]);
            // A phone number that belongs to none of the registered users gives 203.
            Assert.Equal("203", (string)Call("co.users.forgotpassword", new JObject { { "mobile_phone", "10000000000" }, { "new_password", "x" } })["head"]["code"]);
        }

        [Fact]
        public void AvatarIsStoredAsJpeg()
        {
            string phone;
            string user = NewUser(out phone);
            string base64;
            // A 4x4 PNG with one red pixel is sent as base64; since a PNG goes in, the JPEG check
            // at the end shows the server re-encodes the image rather than saving the bytes as
            // sent.
            using (var bitmap = new Bitmap(4, 4))
            using (var ms = new MemoryStream())
            {
                bitmap.SetPixel(1, 1, Color.Red);
                bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                base64 = Convert.ToBase64String(ms.ToArray());
            }
            var answer = Call("co.users.avatar", new JObject { { "user_id", user }, { "avatar", base64 } });
            Assert.Equal("200", (string)answer["head"]["code"]);
            string path = (string)answer["param"]["avatar"];
            Assert.StartsWith("/upload/avatar/", path);
            Assert.Equal(path, SiteFixture.Rows("select avatar from users where user_id=@p0", user)[0]["avatar"]);
            // The stored path is fetched over HTTP, so it must be a URL the site serves, not only
            // a file on disk.
            using (var image = Image.FromStream(new MemoryStream(SiteFixture.Client().GetByteArrayAsync(path).Result)))
                Assert.Equal(System.Drawing.Imaging.ImageFormat.Jpeg, image.RawFormat);
        }

        [Fact]
        public void LogoutAnswersSuccess()
        {
            // Logout is checked only for its code, with an arbitrary user id.
            Assert.Equal("200", (string)Call("co.users.logout", new JObject { { "user_id", "someone" } })["head"]["code"]);
        }

        [Fact]
        public void ExistsPassesOnTheIdsAnswer()
        {
            // The result is JSON text nested inside the answer, so the test looks only for a
            // quoted y or n in it: 10001 must be reported as existing and 99999 as not.
            Assert.Contains("\"y\"", (string)Call("co.users.exists", new JObject { { "value", "10001" } })["param"]["result"]);
            Assert.Contains("\"n\"", (string)Call("co.users.exists", new JObject { { "value", "99999" } })["param"]["result"]);
        }

        [Fact]
        public void PhoneCodeIsSentThroughTheIds()
        {
            Assert.Equal("200", (string)Call("co.phone.forgetcode", new JObject { { "phone", "13812345678" }, { "action", "找回密码" } })["head"]["code"]);
            // A three-digit phone number is turned away with 404, while an eleven-digit one gets
            // 200.
            Assert.Equal("404", (string)Call("co.phone.forgetcode", new JObject { { "phone", "123" }, { "action", "找回密码" } })["head"]["code"]);
        }
    }
}
