/*
 * Records the Entity Framework Core model that migrations were last generated from. Tooling
 * compares the current DbContext model against it to work out the next migration. It declares five
 * entities, each with its columns, primary key and table name.
 */
using KgAndPoint.Repository;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace KgAndPoint.Migrations
{
    [DbContext(typeof(KgAndPointDBContext))]
    class KgAndPointDBContextModelSnapshot : ModelSnapshot
    {
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // Model-wide settings: integer keys default to SQL Server identity columns, and
            // identifiers are limited to 128 characters.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.4-servicing-10062")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            modelBuilder.Entity("KgAndPoint.Models.AdminInfo", b =>
                {
                    // The AdminInfo key is the lowercase property "id", an identity column filled
                    // by the database on insert.
                    b.Property<int>("id")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("Email");

                    b.Property<string>("IsDelete");

                    b.Property<string>("PhoneNo");

                    b.Property<string>("StartDate");

                    b.HasKey("id");

                    b.ToTable("AdminInfos");
                });

            modelBuilder.Entity("KgAndPoint.Models.AdminLogin", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("Password");

                    b.Property<string>("UserName");

                    b.HasKey("Id");

                    b.ToTable("AdminLogins");
                });

            modelBuilder.Entity("KgAndPoint.Models.PointDetailHistory", b =>
                {
                    // A string key marked ValueGeneratedOnAdd; for a string, EF Core generates the
                    // value on the client when none is set.
                    b.Property<string>("FbId")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Date");

                    b.Property<string>("Description");

                    // Point and TotalPoint are integer columns in this model.
                    b.Property<int>("Point");

                    b.Property<int>("TotalPoint");

                    b.HasKey("FbId");

                    b.ToTable("PointDetailHistories");
                });

            modelBuilder.Entity("KgAndPoint.Models.TotalPoint", b =>
                {
                    // TotalPoints is keyed by the string FbId, with one integer balance column.
                    b.Property<string>("FbId")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("TotalPoints");

                    b.HasKey("FbId");

                    b.ToTable("TotalPoints");
                });

            modelBuilder.Entity("KgAndPoint.Models.UserInfo", b =>
                {
                    // UserInfo is keyed by FbId, and its phone column is named PhoneNo in this
                    // model.
                    b.Property<string>("FbId")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Email");

                    b.Property<string>("PhoneNo");

                    b.Property<string>("ProfileName");

                    b.Property<string>("TokenNo");

                    b.HasKey("FbId");

                    b.ToTable("UserInfoes");
                });
#pragma warning restore 612, 618
        }
    }
}
