/*
 * Points the context at SQL Server, either from a connection string or by reusing an existing
 * DbConnection; both overloads configure the same options builder.
 */
using System.Data.Common;
using Microsoft.EntityFrameworkCore;

namespace cytaVex.EntityFrameworkCore
{
    public static class cytaVexDbContextConfigurer
    {
        public static void Configure(DbContextOptionsBuilder<cytaVexDbContext> builder, string connectionString)
        {
            builder.UseSqlServer(connectionString);
        }

        public static void Configure(DbContextOptionsBuilder<cytaVexDbContext> builder, DbConnection connection)
        {
            builder.UseSqlServer(connection);
        }
    }
}
