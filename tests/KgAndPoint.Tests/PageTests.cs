/*
 * Checks the admin Razor Pages through TestApp: logging in and out, redirects to the login page
 * while signed out, paged lists of users, point history and PINs, and deleting and editing PINs.
 * Tests sign in with LoggedInClient, read HTML as text, and count or search for markup. Forms are
 * posted through PostForm so each post carries an antiforgery token. Redirect targets are read
 * from Location headers, which works because TestApp clients do not follow redirects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using KgAndPoint.Models;
using Xunit;

namespace KgAndPoint.Tests
{
    public class PageTests
    {
        /// <summary>
        /// Escaping makes the text match literally, so characters such as ? and . in URLs are not
        /// read as regex syntax.
        /// </summary>
        private static int Count(string html, string text) => Regex.Matches(html, Regex.Escape(text)).Count;

        /// <summary>
        /// Posts the edit form for id with amount 3000 and expiry 2030-05-31 fixed; pageUrl is the
        /// page the antiforgery token is taken from.
        /// </summary>
        private static Task<string> PostEdit(HttpClient client, string id, string simtype, string pinCode, string pageUrl = "/PhoneBill_Edit?id=1") =>
            TestApp.PostForm(client, pageUrl, "/PhoneBill_Edit?id=" + id, new Dictionary<string, string>
            {
                ["addPhoneBill.ID"] = id,
                ["addPhoneBill.Simtype"] = simtype,
                ["addPhoneBill.Amount"] = "3000",
                ["addPhoneBill.PinCode"] = pinCode,
                ["addPhoneBill.ExpirationDate"] = "2030-05-31"
            }).ContinueWith(t => t.Result.Content.ReadAsStringAsync()).Unwrap();

        /// <summary>
        /// Adds PIN1..PINcount of type MPT, with the first expired ones dated i days in the past
        /// and the rest i days ahead; for example, count 5 and expired 3 puts PIN1–PIN3 at −1..−3
        /// days and PIN4, PIN5 at +4 and +5.
        /// </summary>
        private static void SeedPins(TestApp app, int count, int expired) => app.Seed(db =>
        {
            for (int i = 1; i <= count; i++)
                db.PhoneBills.Add(new PhoneBill { Simtype = "MPT", Amount = 1000, PinCode = "PIN" + i, ExpirationDate = DateTime.Today.AddDays(i <= expired ? -i : i) });
        });

        [Fact]
        public async Task LogsInAndIsSentOnWhileSignedIn()
        {
            using var app = new TestApp();
            var client = await app.LoggedInClient();

            var index = await client.GetAsync("/");

            // A signed-in visit to the login page is redirected to the user list.
            Assert.Equal("/UserInfo", index.Headers.Location.OriginalString);
        }

        [Fact]
        public async Task WrongPasswordShowsError()
        {
            using var app = new TestApp();
            // Only seeds the admin; the attempts below use a fresh client without its cookie.
            await app.LoggedInClient();

            // Both a wrong and an empty password must re-render the login page with an error
            // instead of redirecting.
            foreach (var password in new[] { "wrong", "" })
            {
                var response = await TestApp.PostForm(app.Client(), "/", "/?handler=LogIn", new Dictionary<string, string>
                {
                    ["adminLogin.Id"] = "1",
                    ["adminLogin.Password"] = password
                });

                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Contains("<p>Error</p>", await response.Content.ReadAsStringAsync());
            }
        }

        [Fact]
        public async Task LogsOut()
        {
            using var app = new TestApp();
            var client = await app.LoggedInClient();

            // Logging out redirects to the login page and drops the sign-in, so the user list then
            // redirects there too.
            var logOut = await client.GetAsync("/LogOut");
            var users = await client.GetAsync("/UserInfo");

            Assert.Equal("/", logOut.Headers.Location.OriginalString);
            Assert.Equal("/", users.Headers.Location.OriginalString);
        }

        [Fact]
        public async Task PagesAreClosedWhileSignedOut()
        {
            using var app = new TestApp();
            // Seeds one expired and one current PIN, so a delete or delete-all that got through
            // would visibly change the table.
            SeedPins(app, 2, 1);
            var client = app.Client();

            foreach (var page in new[] { "/UserInfo", "/PointDetailHistory?phoneNumber=1", "/PhoneBill", "/PhoneBill_Edit?id=1" })
            {
                // Each page sends a signed-out client back to the login page.
                Assert.Equal("/", (await client.GetAsync(page)).Headers.Location.OriginalString);
            }
            foreach (var post in new[] { "/PhoneBill?id=2&handler=Delete", "/PhoneBill?handler=DeleteAll" })
            {
                // Posts are refused the same way; the token comes from the login page because the
                // other pages redirect.
                Assert.Equal("/", (await TestApp.PostForm(client, "/", post, new Dictionary<string, string>())).Headers.Location.OriginalString);
            }
            // The edit post also takes its token from the login page.
            await PostEdit(client, "2", "Mytel", "NEW-PIN", "/");
            // Both PINs survive with their codes, so none of the posts reached the data.
            Assert.Equal(new[] { "PIN1", "PIN2" }, app.Read(db => db.PhoneBills.Select(p => p.PinCode).OrderBy(p => p).ToArray()));
        }

        [Fact]
        public async Task ListsUsersWithTheirPointsFifteenAPage()
        {
            using var app = new TestApp();
            app.Seed(db =>
            {
                // Sixteen users plus TestApp's own user make seventeen.
                for (int i = 10; i < 26; i++)
                    db.UserInfoes.Add(new UserInfo { PhoneNumber = "091000000" + i, StartDate = DateTime.Today });
                db.TotalPoints.Add(new TotalPoint { PhoneNumber = TestApp.Phone, TotalPoints = 321 });
            });
            var client = await app.LoggedInClient();

            string first = await client.GetStringAsync("/UserInfo");
            string second = await client.GetStringAsync("/UserInfo?CurrentPage=2");

            // Each listed user links to their history, so counting links counts rows: 15 on page
            // one and 17 − 15 = 2 on page two.
            Assert.Equal(15, Count(first, "/PointDetailHistory?phoneNumber="));
            Assert.Equal(2, Count(second, "/PointDetailHistory?phoneNumber="));
            // Points are taken from TotalPoints for the TestApp user.
            Assert.Contains("<td>321</td>", first);
            Assert.Contains("href=\"/PointDetailHistory?phoneNumber=" + TestApp.Phone + "\"", first);
            // Page one links to page two.
            Assert.Contains("href=\"/UserInfo?CurrentPage=2\"", first);
        }

        [Fact]
        public async Task ShowsAUsersPointHistoryFifteenAPage()
        {
            using var app = new TestApp();
            app.Seed(db =>
            {
                // Adds seventeen history rows for the user and one for another number that must
                // not be counted.
                for (int i = 0; i < 17; i++)
                    db.PointDetailHistories.Add(new PointDetailHistory { PhoneNumber = TestApp.Phone, Description = "Plastic" });
                db.PointDetailHistories.Add(new PointDetailHistory { PhoneNumber = "09999999999", Description = "Plastic" });
            });
            var client = await app.LoggedInClient();

            string first = await client.GetStringAsync("/PointDetailHistory?phoneNumber=" + TestApp.Phone);
            string second = await client.GetStringAsync("/PointDetailHistory?phoneNumber=" + TestApp.Phone + "&CurrentPage=2");

            Assert.Equal(15, Count(first, "<td>Plastic</td>"));
            Assert.Equal(2, Count(second, "<td>Plastic</td>"));
            // The page link keeps the phone number, and its ampersand is HTML-encoded in the
            // markup.
            Assert.Contains("phoneNumber=" + TestApp.Phone + "&amp;CurrentPage=2", first);
        }

        [Fact]
        public async Task ListsPinsTenAPageAndDeletesOne()
        {
            using var app = new TestApp();
            // Eleven current PINs, one more than a page holds.
            SeedPins(app, 11, 0);
            var client = await app.LoggedInClient();

            string list = await client.GetStringAsync("/PhoneBill");
            var delete = await TestApp.PostForm(client, "/PhoneBill", "/PhoneBill?id=2&handler=Delete", new Dictionary<string, string>());

            // Each row has one delete link, so ten rows appear on the first page.
            Assert.Equal(10, Count(list, "handler=Delete\""));
            Assert.Contains("href=\"/PhoneBill_Edit?id=1\"", list);
            Assert.Equal("/PhoneBill", delete.Headers.Location.OriginalString);
            // Id 2 is PIN2, the second row inserted; it is gone, the other ten remain, and the
            // post redirected back to the list.
            Assert.DoesNotContain("PIN2", app.Read(db => db.PhoneBills.Select(p => p.PinCode).ToList()));
            Assert.Equal(10, app.Read(db => db.PhoneBills.Count()));
        }

        [Fact]
        public async Task DeletesEveryExpiredPin()
        {
            using var app = new TestApp();
            // PIN1–PIN3 are past expiry, while PIN4 and PIN5 are not.
            SeedPins(app, 5, 3);
            var client = await app.LoggedInClient();

            await TestApp.PostForm(client, "/PhoneBill", "/PhoneBill?handler=DeleteAll", new Dictionary<string, string>());

            Assert.Equal(new[] { "PIN4", "PIN5" }, app.Read(db => db.PhoneBills.Select(p => p.PinCode).OrderBy(p => p).ToArray()));
        }

        [Fact]
        public async Task EditsAPin()
        {
            using var app = new TestApp();
            SeedPins(app, 1, 0);
            var client = await app.LoggedInClient();

            string form = await client.GetStringAsync("/PhoneBill_Edit?id=1");
            string saved = await PostEdit(client, "1", "Mytel", "NEW-PIN");

            // The form preselects the stored type and fills in the stored code.
            Assert.Contains("<option selected=\"selected\">MPT</option>", form);
            Assert.Contains("value=\"PIN1\"", form);
            Assert.Contains("<p>Success</p>", saved);
            var pin = app.Read(db => db.PhoneBills.Single());
            // Every posted field replaced the stored one, including the amount and date that
            // PostEdit fixes.
            Assert.Equal(("Mytel", 3000, "NEW-PIN", new DateTime(2030, 5, 31)), (pin.Simtype, pin.Amount, pin.PinCode, pin.ExpirationDate));
        }

        [Fact]
        public async Task EditRefusesSelectTypeAndAMissingPin()
        {
            using var app = new TestApp();
            SeedPins(app, 1, 0);
            var client = await app.LoggedInClient();

            // Select Type is the placeholder option and is refused as a type.
            string selectType = await PostEdit(client, "1", "Select Type", "NEW-PIN");
            string noPinCode = await PostEdit(client, "1", "Mytel", "");

            Assert.Contains("<p>Please select sim card type</p>", selectType);
            Assert.Contains("<p>Error</p>", noPinCode);
            // An empty pin shows a general error plus the field message.
            Assert.Contains("Please insert Pin Number.", noPinCode);
            // Neither refused post changed the stored PIN.
            Assert.Equal("PIN1", app.Read(db => db.PhoneBills.Single().PinCode));
        }

        [Fact]
        public async Task EditOfAnUnknownPin()
        {
            using var app = new TestApp();
            SeedPins(app, 1, 0);
            var client = await app.LoggedInClient();

            // Opening an unknown id redirects to the list.
            var open = await client.GetAsync("/PhoneBill_Edit?id=99");
            // Saving an unknown id re-renders the page with a message; the token is taken from the
            // existing edit page for id 1.
            string save = await PostEdit(client, "99", "Mytel", "NEW-PIN");

            Assert.Equal("/PhoneBill", open.Headers.Location.OriginalString);
            Assert.Contains("<p>Top Up ID does not exist.</p>", save);
        }
    }
}
