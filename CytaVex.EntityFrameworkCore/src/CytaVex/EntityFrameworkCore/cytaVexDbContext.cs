/*
 * Defines the EF Core model for the application on top of ABP Zero's tenant, role and user tables:
 * each DbSet exposes an entity set, and OnModelCreating adds the relationships and delete rules.
 * The project hierarchy cascades downward, link entities disappear with either side, and optional
 * client lookups are cleared instead of deleted.
 */
using Microsoft.EntityFrameworkCore;
using Abp.Zero.EntityFrameworkCore;
using cytaVex.Authorization.Roles;
using cytaVex.Authorization.Users;
using cytaVex.MultiTenancy;
using cytaVex.Files;
using cytaVex.Projects;
using cytaVex.Clients;
using Abp.Application.Features;
using cytaVex.Editions;
using cytaVex.Features;
using cytaVex.Suppliers;
using cytaVex.Cashiers;

namespace cytaVex.EntityFrameworkCore
{
    /// <summary>
    /// The generic arguments tie ABP Zero's identity and multi-tenancy tables to this application's
    /// Tenant, Role and User types.
    /// </summary>
    public class cytaVexDbContext : AbpZeroDbContext<Tenant, Role, User, cytaVexDbContext>
    {
        /* Define a DbSet for each entity of the application */
        public cytaVexDbContext(DbContextOptions<cytaVexDbContext> options)
            : base(options)
        {
        }

        public DbSet<Files.File> MainFiles { get; set; }

        public DbSet<ApartmentType> AppartmentTypes { get; set; }
        public DbSet<ApartmentFacade>AppartmentFacades { get; set; }

        public DbSet<Mode> Modes { get; set; }
        public DbSet<ApartmentMode>ApartmentModes { get; set; }


        public DbSet<Apartment> Apartments { get; set; }

        public DbSet<Floor> Floors { get; set; }
        public DbSet<Bloc> Blocs { get; set; }
        public DbSet<Premise> Premise { get; set; }
        public DbSet<Parking> Parkings { get; set; }

        public DbSet<Project> Projects { get; set; }

        public DbSet<Client> Clients { get; set; }
        public DbSet<Supplier> Suppliers { get; set; }
        public DbSet<Files.File> Files { get; set; }
        public DbSet<SupplierProject> SupplierProjects { get; set; }
        public DbSet<Cashier> Cashiers { get; set; } 
        public DbSet<ClientStats> ClientStats { get; set; }   
        public DbSet<ScheduleApartment>ScheduleApartments { get; set; }



        public DbSet<Group> Groups { get; set; }
        public DbSet<Clients.Tag> Tags { get; set; }
        public DbSet<Country> Countries { get; set; }
        public DbSet<Profession> Professions { get; set; }
        public DbSet<ProjectStats> ProjectStats { get; set; }

        public DbSet<CashierName> CashierNames { get; set; }

        public DbSet<Category> Categories { get; set; }
        public DbSet<Suppliers.Tag> SupplierTags { get; set; }

        public DbSet<SchedulePremise> SchedulePremises { get; set; }

        public DbSet<ScheduleParking> ScheduleParkings { get; set; }




        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // The base call must run first so ABP Zero's own entities, keys and query filters are
            // configured before the rules below are added.
            base.OnModelCreating(modelBuilder);



            // Cascades chain through projects, blocs and floors: deleting a project with 2 blocs
            // of 3 floors each removes 2 blocs, 6 floors and every apartment on them, plus the
            // project's premises and parkings.
            modelBuilder.Entity<Project>().HasMany(proj=>proj.Premises).WithOne(prem=>prem.Project).OnDelete(DeleteBehavior.Cascade);
            modelBuilder.Entity<Project>().HasMany(proj=>proj.Parkings).WithOne(park=>park.Project).OnDelete(DeleteBehavior.Cascade);
            modelBuilder.Entity<Project>().HasMany(proj=>proj.Blocs).WithOne(blc=>blc.Project).OnDelete(DeleteBehavior.Cascade);


            modelBuilder.Entity<Bloc>().HasMany(blc=>blc.Floors).WithOne(flr=>flr.Bloc).OnDelete(DeleteBehavior.Cascade);

            modelBuilder.Entity<Floor>().HasMany(flr=>flr.Apartments).WithOne(aprt=>aprt.Floor).OnDelete(DeleteBehavior.Cascade);

            // Deleting a client only clears the link to its apartments; the apartments stay on
            // their floors.
            modelBuilder.Entity<Client>().HasMany(clt=>clt.Apartments).WithOne(aprt=>aprt.Client).OnDelete(DeleteBehavior.SetNull);




            // A composite key gives one ApartmentMode row per apartment and mode pair, so adding
            // the same pair twice fails on save.
            modelBuilder.Entity<ApartmentMode>().HasKey(aprtMod=> new { AppartmentId= aprtMod.ApartmentId ,  ModeId = aprtMod.ModeId});

            // Deleting either the apartment or the mode removes its link rows, leaving the other
            // side intact.
            modelBuilder.Entity<ApartmentMode>().HasOne(aprtMod=>aprtMod.Apartment).WithMany(aprt=>aprt.ApartmentModes).OnDelete(DeleteBehavior.Cascade);
            
            modelBuilder.Entity<ApartmentMode>().HasOne(aprtMod=>aprtMod.Mode).WithMany(mod=>mod.AppartmentModes).OnDelete(DeleteBehavior.Cascade);


            // SupplierProject joins suppliers to projects; as with apartment modes, removing
            // either end deletes the join rows.
            modelBuilder.Entity<SupplierProject>().HasOne(supProj=>supProj.Supplier).WithMany(sup=>sup.Projects).OnDelete(DeleteBehavior.Cascade);
            modelBuilder.Entity<SupplierProject>().HasOne(supProj=>supProj.Project).WithMany(proj=>proj.Suppliers).OnDelete(DeleteBehavior.Cascade);


            // One-to-one with the foreign key on ClientStats.ClientId, so each stats row belongs
            // to a single client and is deleted with it.
            modelBuilder.Entity<Client>().HasOne(cl => cl.ClientStats).WithOne(cs => cs.Client).HasForeignKey<ClientStats>(cs => cs.ClientId).OnDelete(DeleteBehavior.Cascade);



            // Client-Group (optional, can be null)
            modelBuilder.Entity<Client>()
                .HasOne(c => c.Group)
                .WithMany(g => g.Clients)
                .HasForeignKey(c => c.GroupId)
                .OnDelete(DeleteBehavior.SetNull);

            // Client-Profession (optional, can be null)
            modelBuilder.Entity<Client>()
                .HasOne(c => c.Profession)
                .WithMany(g => g.Clients)
                .HasForeignKey(c => c.ProfessionId)
                .OnDelete(DeleteBehavior.SetNull);






        }
    }
}
