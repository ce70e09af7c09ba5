/*
 * Links one player to one match, recording the shirt number and slot for that appearance, and maps
 * the link to a table with NHibernate's mapping-by-code. Both references are required, and saving
 * a link never cascades a save to the player or the match.
 */
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;

namespace FootballPredictions.Mappings
{
    public class PlayerMatch
    {
        /// <summary>
        /// Members are virtual so NHibernate can build lazy-loading proxies for this class.
        /// </summary>
        public virtual int PlayerMatchId { get; set; }
        public virtual string ShirtNumber { get; set; }
        public virtual Player Player { get; set; }
        public virtual Match Match { get; set; }
        public virtual string Slot { get; set; }
    }

    public class PlayerMatchMap : ClassMapping<PlayerMatch>
    {
        public PlayerMatchMap()
        {
            // The key comes from a database identity column, so a new link has no real id until it
            // is inserted.
            Id(x => x.PlayerMatchId, m => m.Generator(Generators.Identity));
            Property(x => x.ShirtNumber);
            Property(x => x.Slot);
            // With no cascade, the player and match must already be persistent when this link is
            // flushed, or NHibernate rejects the transient reference.
            ManyToOne(
                x => x.Player, m =>
                               {
                                   m.Cascade(Cascade.None);
                                   m.NotNullable(true);
                               });
            ManyToOne(
                x => x.Match, m =>
                              {
                                  m.Cascade(Cascade.None);
                                  m.NotNullable(true);
                              });
        }
    }
}
