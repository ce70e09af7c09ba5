using System.Collections.Generic;
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;

namespace FootballPredictions.Mappings
{
    /// <summary>
    /// Which bets a stats row summarises.
    /// </summary>
    public enum BetSampleType
    {
        ALL
    }

    /// <summary>
    /// Running bankroll, amount invested and return of one betting strategy on one simulation, one
    /// entry per bet.
    /// </summary>
    public class BettingStats
    {
        public virtual int BettingStatsId { get; set; }
        public virtual BetSampleType BetSampleType { get; set; }
        public virtual string BettingStrategy { get; set; }
        public virtual bool KellyCriterion { get; set; }
        public virtual Simulation Simulation { get; set; }
        public virtual double SafetyMargin { get; set; }
        public virtual IList<double?> BankrollFactorList { get; set; }
        public virtual IList<double?> AmountInvestedList { get; set; }
        public virtual IList<double?> ReturnList { get; set; }
    }

    public class BettingStatsMap : ClassMapping<BettingStats>
    {
        public BettingStatsMap()
        {
            Id(x => x.BettingStatsId, m => m.Generator(Generators.Identity));
            Property(x => x.BetSampleType);
            Property(x => x.BettingStrategy);
            Property(x => x.KellyCriterion);
            Property(x => x.SafetyMargin);
            ManyToOne(x => x.Simulation, m => { m.Cascade(Cascade.None); m.NotNullable(true); });
            // Each series is its own table, one row per bet in order.
            List(x => x.BankrollFactorList, m => m.Cascade(Cascade.All), r => r.Element());
            List(x => x.AmountInvestedList, m => m.Cascade(Cascade.All), r => r.Element());
            List(x => x.ReturnList, m => m.Cascade(Cascade.All), r => r.Element());
        }
    }
}
