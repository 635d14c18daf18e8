/*
 * Hosts the program in memory for tests, with each instance on its own temporary SQLite file. The
 * constructor's first Seed builds the host, whose startup creates the schema, and then stores the
 * base user and rate row. Seed and Read each open a new service scope, so writes and reads go
 * through separate contexts and see stored data. Client, PostForm and LoggedInClient give tests
 * HTTP access, and Dispose removes the file once the host is gone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using KgAndPoint.Models;
using KgAndPoint.Repository;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace KgAndPoint.Tests
{
    // The program on a temporary SQLite file, with one user ("09111111111", token "token-1")
    // and one rate row: 1 kg gives 10 points, and 10 points are worth 20 Kyats.
    public class TestApp : WebApplicationFactory<Startup>
    {
        public const string Phone = "09111111111";
        public const string Token = "token-1";
        /// <summary>
        /// A new file name per instance keeps tests from sharing rows.
        /// </summary>
        private readonly string _dbFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");

        public TestApp()
        {
            // Touching Services starts the host, and Startup.Configure calls EnsureCreated, so the
            // tables exist before these rows are added.
            Seed(db =>
            {
                db.UserInfoes.Add(new UserInfo { PhoneNumber = Phone, ProfileName = "Aye", Email = "a@example.com", StartDate = DateTime.Today, TokenNo = Token });
                db.KilogramAndPoints.Add(new KilogramAndPoint { Kilogram = 1, Points = 10, Kyats = 20 });
            });
        }

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            // Replaces the connection string that Startup reads by name, which sends the program
            // to this instance's file.
            builder.ConfigureAppConfiguration(config => config.AddInMemoryCollection(new Dictionary<string, string>
            {
                ["ConnectionStrings:KgAndPointDBContext"] = "Data Source=" + _dbFile
            }));
        }

        public void Seed(Action<KgAndPointDBContext> seed)
        {
            using (var scope = Services.CreateScope())
            {
                var db = scope.ServiceProvider.GetRequiredService<KgAndPointDBContext>();
                seed(db);
                // Saving happens here so seed delegates only need to add or change entities.
                db.SaveChanges();
            }
        }

        public T Read<T>(Func<KgAndPointDBContext, T> read)
        {
            using (var scope = Services.CreateScope())
            {
                // A fresh context for each read returns what is stored, not entities tracked by an
                // earlier context.
                return read(scope.ServiceProvider.GetRequiredService<KgAndPointDBContext>());
            }
        }

        public HttpClient Client(string header = null, string token = Token)
        {
            // Redirects are not followed so tests can assert Location headers.
            var client = CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
            if (header != null)
            {
                // When header is set, every request sends it with the token, which defaults to the
                // seeded user's.
                client.DefaultRequestHeaders.Add(header, token);
            }
            return client;
        }

        // Opens the page, then posts its form with the page's antiforgery token added.
        public static async Task<HttpResponseMessage> PostForm(HttpClient client, string pageUrl, string postUrl, Dictionary<string, string> fields)
        {
            string html = await client.GetStringAsync(pageUrl);
            // Pulls the value of the hidden antiforgery input out of the page markup.
            fields["__RequestVerificationToken"] = Regex.Match(html, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
            return await client.PostAsync(postUrl, new FormUrlEncodedContent(fields));
        }

        public async Task<HttpClient> LoggedInClient()
        {
            Seed(db =>
            {
                // Adds an admin and its login row with id 1, matching the id posted below.
                db.AdminInfos.Add(new AdminInfo { Id = 1, PhoneNo = "09000000000", Username = "admin", IsDelete = "No" });
                db.AdminLogins.Add(new AdminLogin { Id = 1, Password = "2BB55716C50F5EA36B72593E691495A358154FF7F9628F40D2967FAF59F99F55" });
            });
            var client = Client();
            var response = await PostForm(client, "/", "/?handler=LogIn", new Dictionary<string, string>
            {
                ["adminLogin.Id"] = "1",
                ["adminLogin.Password"] = "secret"
            });
            // A successful login redirects to the user list; anything else stops the test here.
            if (response.Headers.Location?.OriginalString != "/UserInfo")
            {
                throw new InvalidOperationException("log in failed");
            }
            return client;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Pooled SQLite connections can keep the file open, so they are cleared before the
            // delete.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            File.Delete(_dbFile);
        }
    }
}
