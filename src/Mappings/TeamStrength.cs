/*
 * Stores an attack value and a defence value under an identity key and maps them to a table. The
 * class holds no reference to a team or a match.
 */
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;

namespace FootballPredictions.Mappings
{
    public class TeamStrength
    {
        /// <summary>
        /// The identity column assigns this key when the row is inserted.
        /// </summary>
        public virtual int TeamStrengthId { get; set; }
        public virtual double Attack { get; set; }
        public virtual double Defence { get; set; }
    }

    public class TeamStrengthMap : ClassMapping<TeamStrength>
    {
        public TeamStrengthMap()
        {
            Id(x => x.TeamStrengthId, m => m.Generator(Generators.Identity));
            Property(x => x.Attack);
            Property(x => x.Defence);
        }
    }
}
