/*
 * Maps Odds by mapping-by-code, with a database-generated identity key, the three prices as
 * columns, and many-to-one links to Match and Bookmaker.
 */
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;

namespace FootballPredictions.Mappings
{
    public class OddsMap : ClassMapping<Odds>
    {
        #region Constructor
        public OddsMap()
        {
            Id(x => x.OddsId, m => m.Generator(Generators.Identity));
            Property(x => x.HomeOdds);
            Property(x => x.DrawOdds);
            Property(x => x.AwayOdds);
            // With Cascade.None, saving or deleting Odds leaves the linked Match and Bookmaker
            // untouched.
            ManyToOne(x => x.Match, m => m.Cascade(Cascade.None));
            ManyToOne(x => x.Bookmaker, m => m.Cascade(Cascade.None));
        }
        #endregion
    }
}
