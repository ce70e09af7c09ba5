/*
 * Maps Prediction with a database-generated identity key, its numbers as plain columns, and
 * many-to-one links that never cascade, so linked entities have to be saved on their own.
 */
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;

namespace FootballPredictions.Mappings
{
    public class PredictionMap : ClassMapping<Prediction>
    {
        #region Constructor
        public PredictionMap()
        {
            Id(x => x.PredictionId, m => m.Generator(Generators.Identity));
            Property(x => x.HomeProbability);
            Property(x => x.DrawProbability);
            Property(x => x.AwayProbability);
            Property(x => x.AmountBetted);
            Property(x => x.ProfitWithOdds);

            // These five links are not nullable, so a Prediction can be stored only once its
            // simulation, match, both strengths and result are set.
            ManyToOne(x => x.Simulation, m => { m.Cascade(Cascade.None); m.NotNullable(true); });
            ManyToOne(x => x.Match, m => { m.Cascade(Cascade.None); m.NotNullable(true); });
            ManyToOne(x => x.HomeStrength, m => { m.Cascade(Cascade.None); m.NotNullable(true); });
            ManyToOne(x => x.AwayStrength, m => { m.Cascade(Cascade.None); m.NotNullable(true); });
            ManyToOne(x => x.Result, m => { m.Cascade(Cascade.None); m.NotNullable(true); });
            // Set only for predictions that got a stake.
            ManyToOne(x => x.OddsUsed, m => m.Cascade(Cascade.None));
        }
        #endregion
    }
}
