/*
 * Defines a persisted record of a country, a league and a year as text, and maps its key and those
 * three fields to columns for NHibernate.
 */
using System;
using NHibernate.Mapping.ByCode.Conformist;

namespace FootballPredictions.Mappings
{
    public class Stage
    {
        public Stage()
        {
        }

        public virtual int StageId { get; set; }
        public virtual String Country { get; set; }
        public virtual String League { get; set; }
        public virtual String Year { get; set; }
    }

    public class StageMap : ClassMapping<Stage>
    {
        public StageMap()
        {
            // No id generator is set here, unlike the identity key in PlayerMatchMap.
            Id(x => x.StageId);
            Property(x => x.Country);
            Property(x => x.League);
            Property(x => x.Year);
        }
    }
}
