/*
 * Registers a SQLite-backed database context, cookie authentication, API controllers and Razor
 * Pages. At startup it creates the database schema if it is absent, then routes requests through
 * authentication and authorization to both kinds of endpoint.
 */
using KgAndPoint.Repository;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace KgAndPoint
{
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        public void ConfigureServices(IServiceCollection services)
        {
            // The connection string is read by name from configuration, and the test host
            // overrides it with a temporary file.
            services.AddDbContext<KgAndPointDBContext>(options =>
                options.UseSqlite(Configuration.GetConnectionString("KgAndPointDBContext")));

            services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme)
                .AddCookie();

            services.AddControllers();
            services.AddRazorPages();
        }

        public void Configure(IApplicationBuilder app, KgAndPointDBContext context)
        {
            // Runs before any request is served; EnsureCreated builds tables from the model only
            // for a database that has none, and it does not apply migrations.
            context.Database.EnsureCreated();

            app.UseRouting();
            // Authentication sits between routing and authorization so the cookie's user is known
            // when endpoint rules are checked.
            app.UseAuthentication();
            app.UseAuthorization();
            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
                endpoints.MapRazorPages();
            });
        }
    }
}
