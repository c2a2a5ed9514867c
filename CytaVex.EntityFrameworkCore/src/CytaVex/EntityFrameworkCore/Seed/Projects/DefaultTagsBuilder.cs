/*
 * Seeds the Tag table with a fixed set of French labels for classifying contacts: relationship
 * status, lead source, engagement, contact preference, region, age group, sector, purchase
 * behaviour, property interest, priority, and follow-up or payment state. For each label, Create
 * queries the shared context for a tag of that exact name, and inserts and saves one only when
 * none exists. Repeated runs add only missing labels and leave existing tags untouched.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using CytaVex.Clients;

namespace CytaVex.EntityFrameworkCore.Seed.Projects
{
    public class DefaultTagsBuilder
    {
        private readonly PlatformDbContext _context;

        public DefaultTagsBuilder(PlatformDbContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Labels are handled in the order listed. On an empty table this performs 65 lookups, 65
        /// inserts and 65 saves; on a fully seeded one, only the 65 lookups run.
        /// </summary>
        public void Create()
        {
            CreateDefaultTags("Client Actif");
            CreateDefaultTags("Ancien Client");
            CreateDefaultTags("Prospect");
            CreateDefaultTags("Prestataire");
            CreateDefaultTags("Partenaire");
            CreateDefaultTags("Employé");
            // This label also appears in the profession list, but tags and professions live in
            // separate sets, so each gets its own row.
            CreateDefaultTags("Freelance");
            CreateDefaultTags("Recommandation");
            CreateDefaultTags("Appel à froid");
            CreateDefaultTags("Demande via site web");
            CreateDefaultTags("Nouveau Prospect");
            CreateDefaultTags("Prospect Qualifié");
            CreateDefaultTags("Prospect Chaud");
            CreateDefaultTags("Prospect Perdu");
            CreateDefaultTags("Client Inactif");
            CreateDefaultTags("Client Dormant");
            CreateDefaultTags("Client VIP");
            CreateDefaultTags("Fort Engagement");
            CreateDefaultTags("Faible Engagement");
            CreateDefaultTags("Aucune Réponse");
            CreateDefaultTags("Préfère Email");
            CreateDefaultTags("Préfère Téléphone");
            CreateDefaultTags("Préfère Rencontre en Personne");
            CreateDefaultTags("Contacté le Mois Dernier");
            CreateDefaultTags("Pas Contacté depuis 6 Mois");
            CreateDefaultTags("A Assisté à un Webinaire");
            CreateDefaultTags("A Visité un Stand");
            CreateDefaultTags("A Confirmé sa Présence");
            CreateDefaultTags("Région Nord");
            CreateDefaultTags("Région Sud");
            CreateDefaultTags("Urbain");
            CreateDefaultTags("Rural");
            CreateDefaultTags("Millennials");
            CreateDefaultTags("Génération Z");
            CreateDefaultTags("Senior");
            CreateDefaultTags("Immobilier");
            CreateDefaultTags("Informatique");
            CreateDefaultTags("Santé");
            CreateDefaultTags("Intéressé par Produit A");
            CreateDefaultTags("Demande de Démo");
            CreateDefaultTags("Essai Gratuit");
            CreateDefaultTags("Consulting");
            CreateDefaultTags("Abonnement");
            CreateDefaultTags("Achat Unique");
            CreateDefaultTags("Acheté Produit X");
            CreateDefaultTags("Gros Acheteur");
            CreateDefaultTags("Client Fidèle");
            CreateDefaultTags("Acheteur Immobilier");
            CreateDefaultTags("Vendeur Immobilier");
            CreateDefaultTags("Immobilier Résidentiel");
            CreateDefaultTags("Immobilier Commercial");
            CreateDefaultTags("Demande de Visite Virtuelle");
            CreateDefaultTags("Investisseur");
            CreateDefaultTags("Acheteur de Luxe");
            CreateDefaultTags("Priorité Élevée");
            CreateDefaultTags("Priorité Moyenne");
            CreateDefaultTags("Priorité Faible");
            CreateDefaultTags("Urgent");
            CreateDefaultTags("Suivi dans 1 Semaine");
            CreateDefaultTags("En Attente de Signature");
            CreateDefaultTags("En Cours de Révision");
            CreateDefaultTags("Clôturé");
            CreateDefaultTags("Payé");
            CreateDefaultTags("En Attente");
            CreateDefaultTags("Retard de Paiement");
        }
        
        private void CreateDefaultTags(string name)
        {
            // Global query filters are ignored, so a tag hidden by them still blocks a duplicate
            // insert.
            var _name = _context.Set<Tag>().IgnoreQueryFilters().FirstOrDefault(t => t.Name == name);

            if (_name == null)
            {
                // Only Name is set; other Tag properties keep the entity's defaults.
                _name = new Tag()
                {
                    Name = name,
                };
                _context.Set<Tag>().Add(_name);
                // Each new tag is saved immediately, so it is visible to the lookup for the next
                // label.
                _context.SaveChanges();
            }
        }
    }
}
