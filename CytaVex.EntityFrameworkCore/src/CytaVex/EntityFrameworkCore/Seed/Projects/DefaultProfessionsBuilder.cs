/*
 * Fills the Profession table with a fixed list of French job titles, covering management,
 * property, building trades, sales, law, finance, health, teaching, transport, IT, media, tourism,
 * and student or retired status. Create walks the list in order and, for each title, queries the
 * shared context for a profession of that name. A new one is inserted and saved only when none is
 * found. Repeated runs therefore add only titles missing from the database, and never alter or
 * remove existing rows.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using CytaVex.Clients;

namespace CytaVex.EntityFrameworkCore.Seed.Projects;

/// <summary>
/// Holds no state besides the context, which the caller passes in; the builder neither creates nor
/// disposes it.
/// </summary>
public class DefaultProfessionsBuilder
{
    private readonly PlatformDbContext _context;

    public DefaultProfessionsBuilder(PlatformDbContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Each call costs one query, plus an insert and a save when the title is new. On an empty
    /// table this list of 70 titles makes 70 lookups, 70 inserts and 70 saves.
    /// </summary>
    public void Create()
    {
        CreateDefaultProfessions("Directeur général");
        CreateDefaultProfessions("Manager");
        CreateDefaultProfessions("Assistant administratif");
        CreateDefaultProfessions("Secrétaire");
        CreateDefaultProfessions("Responsable RH");
        CreateDefaultProfessions("Comptable");
        CreateDefaultProfessions("Auditeur financier");
        CreateDefaultProfessions("Agent immobilier");
        CreateDefaultProfessions("Courtier immobilier");
        CreateDefaultProfessions("Promoteur immobilier");
        CreateDefaultProfessions("Architecte");
        CreateDefaultProfessions("Géomètre");
        CreateDefaultProfessions("Gestionnaire de biens");
        CreateDefaultProfessions("Syndic de copropriété");
        CreateDefaultProfessions("Ingénieur civil");
        CreateDefaultProfessions("Entrepreneur en construction");
        CreateDefaultProfessions("Conducteur de travaux");
        CreateDefaultProfessions("Maçon");
        CreateDefaultProfessions("Électricien");
        CreateDefaultProfessions("Plombier");
        CreateDefaultProfessions("Charpentier");
        CreateDefaultProfessions("Peintre");
        CreateDefaultProfessions("Commercial");
        CreateDefaultProfessions("Responsable des ventes");
        CreateDefaultProfessions("Chargé de clientèle");
        CreateDefaultProfessions("Représentant");
        CreateDefaultProfessions("Négociateur");
        CreateDefaultProfessions("Avocat");
        CreateDefaultProfessions("Notaire");
        CreateDefaultProfessions("Juriste");
        CreateDefaultProfessions("Conseiller fiscal");
        CreateDefaultProfessions("Banquier");
        CreateDefaultProfessions("Analyste financier");
        CreateDefaultProfessions("Gestionnaire de patrimoine");
        CreateDefaultProfessions("Conseiller en investissements");
        CreateDefaultProfessions("Courtier en assurances");
        CreateDefaultProfessions("Médecin");
        CreateDefaultProfessions("Pharmacien");
        CreateDefaultProfessions("Infirmier");
        CreateDefaultProfessions("Kinésithérapeute");
        CreateDefaultProfessions("Dentiste");
        CreateDefaultProfessions("Vétérinaire");
        CreateDefaultProfessions("Enseignant");
        CreateDefaultProfessions("Professeur");
        CreateDefaultProfessions("Formateur");
        CreateDefaultProfessions("Directeur d'établissement");
        CreateDefaultProfessions("Chauffeur");
        CreateDefaultProfessions("Transporteur");
        CreateDefaultProfessions("Logisticien");
        CreateDefaultProfessions("Responsable de flotte");
        CreateDefaultProfessions("Développeur");
        CreateDefaultProfessions("Ingénieur en informatique");
        CreateDefaultProfessions("Consultant IT");
        CreateDefaultProfessions("Web designer");
        CreateDefaultProfessions("Community manager");
        CreateDefaultProfessions("Designer");
        CreateDefaultProfessions("Photographe");
        CreateDefaultProfessions("Journaliste");
        CreateDefaultProfessions("Réalisateur");
        CreateDefaultProfessions("Graphiste");
        CreateDefaultProfessions("Gérant d'hôtel");
        CreateDefaultProfessions("Guide touristique");
        CreateDefaultProfessions("Agent de voyage");
        CreateDefaultProfessions("Restaurateur");
        CreateDefaultProfessions("Chef cuisinier");
        CreateDefaultProfessions("Entrepreneur");
        CreateDefaultProfessions("Freelance");
        CreateDefaultProfessions("Consultant");
        CreateDefaultProfessions("Retraité");
        CreateDefaultProfessions("Étudiant");
    }

    private void CreateDefaultProfessions(string name)
    {
        // Rows hidden by global query filters are included, so a title present only in such a row
        // is not inserted again.
        var _name = _context.Set<Profession>().IgnoreQueryFilters().FirstOrDefault(t => t.Name == name);

        if (_name == null)
        {
            // Only Name is set; every other Profession property keeps whatever default the entity
            // defines.
            _name = new Profession()
            {
                Name = name,
            };
            _context.Set<Profession>().Add(_name);
            // Saving here, rather than once after the whole list, commits each title before the
            // next lookup. A title repeated in Create would then be found and skipped.
            _context.SaveChanges();
        }
    }
}
