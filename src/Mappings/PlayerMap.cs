/*
 * Maps Player's id and name by mapping-by-code; unlike OddsMap, it names no generator for the id.
 */
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;

namespace FootballPredictions.Mappings
{
    public class PlayerMap : ClassMapping<Player>
    {
        #region Constructor
        public PlayerMap()
        {
            Id(x => x.PlayerId);
            Property(x => x.Name);
        }
        #endregion
    }
}
