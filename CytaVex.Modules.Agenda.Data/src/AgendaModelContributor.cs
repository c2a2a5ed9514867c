/*
 * Maps agenda entries into the Entity Framework Core model, defining their links to project,
 * client and company, what happens to an entry when each of those is deleted, and two composite
 * indexes led by CompanyId.
 */
using CytaVex.Clients;
using CytaVex.Infrastructure;
using CytaVex.Projects;
using Microsoft.EntityFrameworkCore;
using AgendaEntry = CytaVex.Agenda.Agenda;
using CompanyEntity = CytaVex.Company.Company;

namespace CytaVex.Modules.Agenda.Data;

public sealed class AgendaModelContributor : IDbModelContributor
{
    public void ConfigureModel(ModelBuilder modelBuilder)
    {
        // Deleting a project sets ProjectId to null on its agenda entries instead of removing
        // them.
        modelBuilder.Entity<AgendaEntry>()
            .HasOne<Project>(sa => sa.Project)
            .WithMany(p => p.Agendas)
            .HasForeignKey(sa => sa.ProjectId)
            .OnDelete(DeleteBehavior.SetNull);

        // With NoAction, the database rejects deleting a client that still has agenda entries.
        modelBuilder.Entity<AgendaEntry>()
            .HasOne<Client>(sa => sa.Client)
            .WithMany(p => p.Agendas)
            .HasForeignKey(sa => sa.ClientId)
            .OnDelete(DeleteBehavior.NoAction);

        // WithMany() has no argument, so Company gets no collection of its agenda entries.
        modelBuilder.Entity<AgendaEntry>()
            .HasOne<CompanyEntity>(c => c.Company)
            .WithMany()
            .HasForeignKey(c => c.CompanyId)
            .OnDelete(DeleteBehavior.NoAction);

        modelBuilder.Entity<AgendaEntry>(b =>
        {
            // Carrier is not a column.
            b.Ignore(a => a.Carrier);

            // CompanyId leads both indexes, so they serve queries that filter on it first.
            b.HasIndex(a => new { a.CompanyId, a.CarrierType, a.CarrierId });
            b.HasIndex(a => new { a.CompanyId, a.ReminderSentAt, a.BeginTime });
        });
    }
}
