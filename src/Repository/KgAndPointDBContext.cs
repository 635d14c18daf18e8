/*
 * Exposes the app's eight tables as Entity Framework Core sets. The options constructor lets
 * Startup's registration choose SQLite and the connection string, and lets tests point the context
 * at another file.
 */
using KgAndPoint.Models;
using Microsoft.EntityFrameworkCore;

namespace KgAndPoint.Repository
{
    public class KgAndPointDBContext : DbContext
    {
        public KgAndPointDBContext(DbContextOptions<KgAndPointDBContext> options)
            : base(options)
        {
        }

        public DbSet<UserInfo> UserInfoes { get; set; }
        public DbSet<TotalPoint> TotalPoints { get; set; }
        public DbSet<KilogramAndPoint> KilogramAndPoints { get; set; }
        public DbSet<PhoneBill> PhoneBills { get; set; }
        public DbSet<PointDetailHistory> PointDetailHistories { get; set; }
        public DbSet<NotiTable> NotiTables { get; set; }
        public DbSet<AdminInfo> AdminInfos { get; set; }
        public DbSet<AdminLogin> AdminLogins { get; set; }
    }
}
