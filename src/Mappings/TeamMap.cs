/*
 * Defines a persisted team that carries a name, and maps its key and name column for NHibernate.
 */
using System;
using NHibernate.Mapping.ByCode.Conformist;

namespace FootballPredictions.Mappings
{
    public class Team
    {
        public Team()
        {
        }

        public virtual int TeamId { get; set; }
        public virtual String Name { get; set; }
    }

    public class TeamMap : ClassMapping<Team>
    {
        public TeamMap()
        {
            // No id generator is configured, unlike the identity key in PlayerMatchMap.
            Id(x => x.TeamId);
            Property(x => x.Name);
        }
    }
}
