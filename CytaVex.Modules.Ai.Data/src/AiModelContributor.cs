/*
 * Configures the Entity Framework Core model for the AI entities: it keeps a token total out of
 * the mapped columns and adds composite indexes, most of which lead with the company id.
 */
using CytaVex.Ai;
using CytaVex.Infrastructure;
using Microsoft.EntityFrameworkCore;


namespace CytaVex.Modules.Ai.Data
{
    public sealed class AiModelContributor : IDbModelContributor
    {
        public void ConfigureModel(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<AiUsageLog>(b =>
            {
                // Ignored, so TotalTokens gets no database column.
                b.Ignore(entry => entry.TotalTokens);

                b.HasIndex(entry => new { entry.CompanyId, entry.Moment });
                b.HasIndex(entry => new { entry.CompanyId, entry.Purpose, entry.Decision });
                b.HasIndex(entry => new { entry.CompanyId, entry.UserId, entry.Moment });
            });

            modelBuilder.Entity<AiEmbedding>(b =>
            {
                b.HasIndex(entry => new { entry.CompanyId, entry.EntityKind, entry.EntityId });
                // The filter limits uniqueness to rows with IsDeleted = 0, so soft-deleted rows
                // may repeat a live row's chunk key.
                b.HasIndex(entry => new { entry.CompanyId, entry.EntityKind, entry.EntityId, entry.Chunk })
                    .IsUnique()
                    .HasFilter("[IsDeleted] = 0");
            });

            modelBuilder.Entity<AiChatSession>(b =>
            {
                b.HasIndex(session => new { session.CompanyId, session.UserId });
            });

            modelBuilder.Entity<AiChatEntry>(b =>
            {
                // This index leads with SessionId, then Rank.
                b.HasIndex(entry => new { entry.SessionId, entry.Rank });
            });
        }
    }
}
