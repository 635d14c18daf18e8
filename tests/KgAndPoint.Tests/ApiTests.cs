/*
 * Drives the JSON API end to end through TestApp's in-process server: point top-ups from weighed
 * QR codes, bill exchanges for PINs, notification paging and deletion, profile edits, phone number
 * changes and header checks. Each test builds its own TestApp, seeds rows through Seed, and calls
 * the API with a client that carries a named header and the user's token. It then reads the stored
 * rows back with Read. History, top-up and notification routes are called with Kg, and profile and
 * exchange routes with Wmm; the last test shows that a wrong header is refused.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using KgAndPoint.Models;
using Xunit;

namespace KgAndPoint.Tests
{
    public class ApiTests
    {
        /// <summary>
        /// Header names that the client sends with the user's token;
        /// AnswersBadRequestWithoutTheRightToken checks which name a route accepts.
        /// </summary>
        private const string Kg = "ZALRELIN_KG";
        private const string Wmm = "WMM_KG";

        /// <summary>
        /// Builds an unsaved PIN that expires daysLeft days from today, so tests can order PINs by
        /// expiry.
        /// </summary>
        private static PhoneBill Pin(string simtype, int amount, string pinCode, int daysLeft) =>
            new PhoneBill { Simtype = simtype, Amount = amount, PinCode = pinCode, ExpirationDate = DateTime.Today.AddDays(daysLeft) };

        /// <summary>
        /// Posts a weight code for the seeded user and reads the PointExchange body; ContinueWith
        /// plus Unwrap chains the body read onto the post inside an expression-bodied member.
        /// </summary>
        private static Task<PointExchange> TopUp(TestApp app, string weightCode) =>
            app.Client(Kg).PostAsJsonAsync("api/PointDetailHistory", new { phoneNumber = TestApp.Phone, weightCode, description = "Plastic" })
                .ContinueWith(t => t.Result.Content.ReadFromJsonAsync<PointExchange>()).Unwrap();

        [Fact]
        public async Task ListsEveryPointHistoryRow()
        {
            using var app = new TestApp();
            app.Seed(db => db.PointDetailHistories.AddRange(
                new PointDetailHistory { PhoneNumber = TestApp.Phone, Point = 5 },
                new PointDetailHistory { PhoneNumber = "09999999999", Point = 7 }));

            // The parameterless route returns rows for every phone number, not only for the seeded
            // user.
            var rows = await app.Client(Kg).GetFromJsonAsync<PointDetailHistory[]>("api/PointDetailHistory");

            Assert.Equal(new[] { 5.0, 7.0 }, rows.Select(r => r.Point));
        }

        [Fact]
        public async Task ReadsTheUsersLastTenHistoryRows()
        {
            using var app = new TestApp();
            app.Seed(db =>
            {
                // Adds twelve rows with points 1 to 12, plus one row for another number that must
                // not appear.
                for (int i = 1; i <= 12; i++)
                    db.PointDetailHistories.Add(new PointDetailHistory { PhoneNumber = TestApp.Phone, Point = i });
                db.PointDetailHistories.Add(new PointDetailHistory { PhoneNumber = "09999999999", Point = 99 });
            });

            var rows = await app.Client(Kg).GetFromJsonAsync<PointDetailHistory[]>("api/PointDetailHistory/" + TestApp.Phone);

            // Range(3, 10) is 3..12, reversed to 12..3: the user's ten last-inserted rows in
            // reverse order, so the rows with points 1 and 2 are left out.
            Assert.Equal(Enumerable.Range(3, 10).Reverse().Select(i => (double)i), rows.Select(r => r.Point));
        }

        [Fact]
        public async Task TopsUpPointsFromAWeighedQrCode()
        {
            using var app = new TestApp();
            // Starts the user at 100 points so the test can see the reward added to an existing
            // total.
            app.Seed(db => db.TotalPoints.Add(new TotalPoint { PhoneNumber = TestApp.Phone, TotalPoints = 100 }));

            // The code's parts, separated by the word comma, are location, token, a number and
            // weight; 2.5 kg at the seeded 10 points per kg gives 25 points.
            var result = await TopUp(app, "YGNcommaT0001comma1700000000comma2.5kg");

            Assert.Equal(1, result.StatusMsgObj.StatusCode);
            // 100 + 25 = 125 points, and at 10 points worth 20 Kyats that total is worth 250.
            Assert.Equal(125, result.UserInfo.TotalPoints);
            Assert.Equal(250, result.UserInfo.kyats);
            var history = app.Read(db => db.PointDetailHistories.Single());
            // The history row keeps the reward, the new total, the weight, and the code's location
            // and token.
            Assert.Equal((25.0, 125.0, 2.5, "YGN", "T0001"), (history.Point, history.TotalPoint, history.Kilogram, history.Location, history.Tokens));
            Assert.Equal(125, app.Read(db => db.TotalPoints.Single().TotalPoints));
            var noti = app.Read(db => db.NotiTables.Single());
            // The code's third part becomes the notification's TimeStp.
            Assert.Equal(("You've got 25 points as reward.", "1700000000"), (noti.NotiMsg, noti.TimeStp));
        }

        [Fact]
        public async Task FirstTopUpStartsTheUsersTotal()
        {
            using var app = new TestApp();

            // No TotalPoint row is seeded, so 3 kg must create one holding 3 × 10 = 30 points.
            var result = await TopUp(app, "YGNcommaT0001comma1700000000comma3kg");

            Assert.Equal(30, result.UserInfo.TotalPoints);
            Assert.Equal(30, app.Read(db => db.TotalPoints.Single(t => t.PhoneNumber == TestApp.Phone).TotalPoints));
        }

        [Fact]
        public async Task RefusesAnInvalidOrReusedQrCode()
        {
            using var app = new TestApp();
            // The first use of token T0001 gives 2 × 10 = 20 points.
            await TopUp(app, "YGNcommaT0001comma1700000000comma2kg");

            // This code has only three parts and no weight, so it is invalid.
            var invalid = await TopUp(app, "YGNcommaT0002comma1700000000");
            // Same token T0001 with a different location and number, so it counts as reused even
            // though the full code differs.
            var reused = await TopUp(app, "MDYcommaT0001comma1700000001comma4kg");

            Assert.Equal((0, "Your QR Code is invalid."), (invalid.StatusMsgObj.StatusCode, invalid.StatusMsgObj.StatusMsg));
            Assert.Equal((0, "Your QR Code is already Used."), (reused.StatusMsgObj.StatusCode, reused.StatusMsgObj.StatusMsg));
            // Neither refused code changed the 20 points from the first top-up.
            Assert.Equal(20, app.Read(db => db.TotalPoints.Single().TotalPoints));
        }

        [Fact]
        public async Task ExchangesPointsForThePinThatExpiresFirst()
        {
            using var app = new TestApp();
            app.Seed(db =>
            {
                db.TotalPoints.Add(new TotalPoint { PhoneNumber = TestApp.Phone, TotalPoints = 600 });
                // Adds two MPT PINs of 1000 that expire in 60 and 30 days, plus a Telenor PIN that
                // expires sooner but has the wrong type.
                db.PhoneBills.AddRange(Pin("MPT", 1000, "LATE", 60), Pin("MPT", 1000, "SOON", 30), Pin("Telenor", 1000, "OTHER", 1));
            });

            var response = await app.Client(Wmm).PostAsJsonAsync("api/BillExchange", new { phoneNumber = TestApp.Phone, simCardType = "MPT", amount = 1000 });

            var status = await response.Content.ReadFromJsonAsync<ExStatusMsg>();
            Assert.Equal((1, "Success"), (status.StatusCode, status.StatusMsg));
            // Only SOON is removed, because among PINs of the matching type and amount it expires
            // first; OTHER's earlier date does not count because its type differs.
            Assert.Equal(new[] { "LATE", "OTHER" }, app.Read(db => db.PhoneBills.Select(p => p.PinCode).OrderBy(p => p).ToArray()));
            // 600 − 500 = 100, so a 1000 bill costs 500 points, which matches 10 points being
            // worth 20 Kyats.
            Assert.Equal(100, app.Read(db => db.TotalPoints.Single().TotalPoints));
            var history = app.Read(db => db.PointDetailHistories.Single());
            Assert.Equal((500.0, 100.0, "Exchange bill."), (history.Point, history.TotalPoint, history.Description));
            var noti = app.Read(db => db.NotiTables.Single());
            // The PIN handed out is recorded in the notification and quoted in its message.
            Assert.Equal("SOON", noti.PinNumber);
            Assert.Contains("[SOON]", noti.NotiMsg);
        }

        [Fact]
        public async Task ExchangeAnswersNotEnoughPointsAndNoPrize()
        {
            using var app = new TestApp();
            app.Seed(db =>
            {
                db.TotalPoints.Add(new TotalPoint { PhoneNumber = TestApp.Phone, TotalPoints = 600 });
                db.PhoneBills.AddRange(Pin("MPT", 3000, "BIG", 30), Pin("MPT", 1000, "SMALL", 30));
            });
            var client = app.Client(Wmm);

            // 3000 at 2 Kyats per point needs 1500 points, more than the 600 the user holds.
            var tooMuch = await (await client.PostAsJsonAsync("api/BillExchange", new { phoneNumber = TestApp.Phone, simCardType = "MPT", amount = 3000 }))
                .Content.ReadFromJsonAsync<ExStatusMsg>();
            // No Mytel PIN is seeded, so there is no prize to give.
            var noPrize = await (await client.PostAsJsonAsync("api/BillExchange", new { phoneNumber = TestApp.Phone, simCardType = "Mytel", amount = 1000 }))
                .Content.ReadFromJsonAsync<ExStatusMsg>();

            Assert.Equal((0, "You don't have enough point to get this prize."), (tooMuch.StatusCode, tooMuch.StatusMsg));
            Assert.Equal(0, noPrize.StatusCode);
            Assert.StartsWith("There is no your selected prize", noPrize.StatusMsg);
            // Failed exchanges keep both PINs and all 600 points.
            Assert.Equal(2, app.Read(db => db.PhoneBills.Count()));
            Assert.Equal(600, app.Read(db => db.TotalPoints.Single().TotalPoints));
        }

        [Fact]
        public async Task PagesNotificationsAndMarksThemRead()
        {
            using var app = new TestApp();
            app.Seed(db =>
            {
                // Adds twelve unread notes, m1..m12; m12 is marked deleted, which leaves 11.
                for (int i = 1; i <= 12; i++)
                    db.NotiTables.Add(new NotiTable { PhoneNumber = TestApp.Phone, NotiMsg = "m" + i, IsRead = "No", IsDelete = i == 12 ? "Yes" : "No" });
            });

            var page = await (await app.Client(Kg).PostAsJsonAsync("api/NotiTable", new { phoneNumber = TestApp.Phone, currentPage = 2 }))
                .Content.ReadFromJsonAsync<NotiReturn>();

            // 11 notes at ten a page give two pages.
            Assert.Equal((11, 2), (page.TotalRecords, page.TotalPageCount));
            // Page 2 holds only m1, so pages run back from the last-inserted note and m11..m2 fill
            // page 1.
            Assert.Equal("m1", page.NotiMsgObj.Single().NotiMsg);
            // Only id 1, the note on the returned page, is marked read; notes on the page that was
            // not requested stay unread.
            Assert.Equal(new[] { 1 }, app.Read(db => db.NotiTables.Where(n => n.IsRead == "Yes").Select(n => n.Id).ToArray()));
        }

        [Fact]
        public async Task DeletesANotification()
        {
            using var app = new TestApp();
            app.Seed(db => db.NotiTables.Add(new NotiTable { PhoneNumber = TestApp.Phone, NotiMsg = "m", IsDelete = "No" }));

            // Id 1 is the single note seeded into a new database.
            var status = await (await app.Client(Kg).DeleteAsync("api/NotiTable/1")).Content.ReadFromJsonAsync<NotiDeleteStatus>();

            Assert.Equal((1, "Successfully Deleted."), (status.StatusCode, status.StatusMsg));
            // Deletion only flags the row; it stays in the table with IsDelete set.
            Assert.Equal("Yes", app.Read(db => db.NotiTables.Single().IsDelete));
        }

        [Fact]
        public async Task ReadsTheProfile()
        {
            using var app = new TestApp();

            // Profile reads use the Wmm header and return the user seeded by TestApp.
            var profile = await app.Client(Wmm).GetFromJsonAsync<UserInformation>("api/EditUserInfo/" + TestApp.Phone);

            Assert.Equal((TestApp.Phone, "Aye", "a@example.com"), (profile.PhoneNumber, profile.ProfileName, profile.Email));
        }

        [Fact]
        public async Task UpdatesTheProfile()
        {
            using var app = new TestApp();

            var status = await (await app.Client(Wmm).PostAsJsonAsync("api/EditUserInfo",
                new { phoneNumber = TestApp.Phone, email = "b@example.com", address = "Mandalay", profileName = "Bo" }))
                .Content.ReadFromJsonAsync<ExStatusMsg>();

            Assert.Equal(1, status.StatusCode);
            var user = app.Read(db => db.UserInfoes.Single());
            // All three edited fields are stored on the single user row.
            Assert.Equal(("b@example.com", "Mandalay", "Bo"), (user.Email, user.Address, user.ProfileName));
        }

        [Fact]
        public async Task ChangesThePhoneNumberEverywhere()
        {
            using var app = new TestApp();
            app.Seed(db =>
            {
                db.TotalPoints.Add(new TotalPoint { PhoneNumber = TestApp.Phone, TotalPoints = 50 });
                // The number appears in every table that stores it, including two history rows.
                db.PointDetailHistories.AddRange(new PointDetailHistory { PhoneNumber = TestApp.Phone }, new PointDetailHistory { PhoneNumber = TestApp.Phone });
                db.NotiTables.Add(new NotiTable { PhoneNumber = TestApp.Phone, IsRead = "Yes" });
            });

            var status = await (await app.Client(Wmm).PostAsJsonAsync("api/EditUserInfo/ChangePhoneNumber",
                new { oldPhoneNo = TestApp.Phone, newPhoneNo = "09222222222" })).Content.ReadFromJsonAsync<ExStatusMsg>();

            Assert.Equal(1, status.StatusCode);
            // Concat gathers phone numbers from all four tables, and ToList runs the query so
            // Distinct works in memory; a single value proves no row kept the old number.
            Assert.Equal(new[] { "09222222222" }, app.Read(db =>
                db.UserInfoes.Select(u => u.PhoneNumber).Concat(db.TotalPoints.Select(t => t.PhoneNumber))
                  .Concat(db.PointDetailHistories.Select(p => p.PhoneNumber)).Concat(db.NotiTables.Select(n => n.PhoneNumber))
                  .ToList().Distinct().ToArray()));
        }

        [Fact]
        public async Task RefusesANewPhoneNumberThatIsTaken()
        {
            using var app = new TestApp();
            // Another user already holds the target number.
            app.Seed(db => db.UserInfoes.Add(new UserInfo { PhoneNumber = "09222222222", TokenNo = "token-2" }));

            var status = await (await app.Client(Wmm).PostAsJsonAsync("api/EditUserInfo/ChangePhoneNumber",
                new { oldPhoneNo = TestApp.Phone, newPhoneNo = "09222222222" })).Content.ReadFromJsonAsync<ExStatusMsg>();

            Assert.Equal((0, "Your new Phone No : 09222222222 is already exist."), (status.StatusCode, status.StatusMsg));
            // The refused change leaves the original user's number in place.
            Assert.Equal(1, app.Read(db => db.UserInfoes.Count(u => u.PhoneNumber == TestApp.Phone)));
        }

        [Fact]
        public async Task AnswersBadRequestWithoutTheRightToken()
        {
            using var app = new TestApp();

            // This request sends no header at all.
            var missing = await app.Client().GetAsync("api/EditUserInfo/" + TestApp.Phone);
            // The route that lists every row still needs a header.
            var missingOnAll = await app.Client().GetAsync("api/PointDetailHistory");
            // Right header name, but a token that is not the user's.
            var wrong = await app.Client(Kg, "token-x").GetAsync("api/PointDetailHistory/" + TestApp.Phone);
            // Kg header on the exchange route, which the other tests call with Wmm.
            var otherHeader = await app.Client(Kg).PostAsJsonAsync("api/BillExchange", new { phoneNumber = TestApp.Phone, simCardType = "MPT", amount = 1000 });

            Assert.Equal(HttpStatusCode.BadRequest, missing.StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, missingOnAll.StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, wrong.StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, otherHeader.StatusCode);
        }
    }
}
