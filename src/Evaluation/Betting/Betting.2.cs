using FootballPredictions.Mappings;
using NHibernate.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FootballPredictions.Evaluation.Betting
{
    /// <summary>
    /// Base class for the strategies: each subclass chooses stakes per prediction in BetOnIndex,
    /// and Bet() runs them all and then stores the totals.
    /// </summary>
    public abstract class Betting
    {
        protected List<Prediction> Predictions { get; set; }

        protected List<Bet> Bets { get; set; }

        protected Bookmaker Bookmaker { get; set; }

        protected int SimulationNo { get; set; }

        protected string BettingStrategy { get; set; }

        protected int NumberOfBets { get; set; }

        protected double SafetyMargin { get; set; }

        public Betting() {}

        public void Init(int simulationNo, string bookmakerId, double safetyMargin)
        {
            SimulationNo = simulationNo;
            SafetyMargin = safetyMargin;

            using (NHibernate.ISession session = NHibernateConfig.OpenSession())
            {
                // First() throws when no bookmaker has this id.
                Bookmaker = (from b in session.Query<Bookmaker>() where b.BookmakerId == bookmakerId select b).ToList().First();
                // The predictions are narrowed by both simulation and margin, so every margin
                // tried forms its own run.
                Predictions = (from p in session.Query<Prediction>() where p.Simulation.SimulationNo == simulationNo && p.SafetyMargin == safetyMargin select p).ToList();
            }
        }

        public void ClearBets()
        {
            using (var session = NHibernateConfig.OpenSession())
            {
                // Only stats rows from the same strategy, simulation and margin are picked; the
                // deletes happen with no transaction and no Flush.
                var batch = (from b in session.Query<BettingStats>() where b.BettingStrategy == BettingStrategy && b.Simulation.SimulationNo == SimulationNo && b.SafetyMargin == SafetyMargin select b).ToList();
                foreach (var item in batch)
                    session.Delete(item);
            }
        }

        public void Bet()
        {
            NumberOfBets = Predictions.Count();
            Bets = new List<Bet>();

            for (int i = 0; i < NumberOfBets; i++)
            {
                BetOnIndex(i);
            }

            TestStrategy();
        }

        /// <summary>
        /// Implementations must call CalculateReturn exactly once per index, so that Bets stays
        /// aligned with Predictions.
        /// </summary>
        public abstract void BetOnIndex(int i);

        protected void CalculateReturn(char matchResult, Odds currentOdds, Prediction prediction, double[] betsPlaced)
        {
            double profit = 0;

            if (matchResult == 'H')
            {
                // Only the stake on the actual result pays out. For example, a unit stake at odds
                // 2.5 gives 2.5 - 1 = 1.5. A result other than H, D or A leaves profit at 0.
                profit = betsPlaced[0] * currentOdds.HomeOdds - 1;
            }
            else if (matchResult == 'D')
            {
                profit = betsPlaced[1] * currentOdds.DrawOdds - 1;
            }
            else if (matchResult == 'A')
            {
                profit = betsPlaced[2] * currentOdds.AwayOdds - 1;
            }

            Bets.Add(new Bet { BetsPlaced = betsPlaced, Return = profit, Match = prediction.Match, Odds = currentOdds, Prediction = prediction });
        }

        private void TestStrategy()
        {
            double bankroll = 0;
            double amountInvested = 0;
            double return_ = 0;
            List<double?> bankrollList = new List<double?>();
            List<double?> investedList = new List<double?>();
            List<double?> returnList = new List<double?>();

            foreach (var element in Bets)
            {
                double[] bets = element.BetsPlaced;
                // Return is multiplied by the summed stake. With stakes {1,0,0}, odds 2.5 and a
                // home win, this adds 1.5.
                bankroll += bets.Sum() * element.Return;
                amountInvested += bets.Sum();
                // Operator precedence makes this bankroll/amountInvested minus 100; amountInvested
                // is 0 until the first stake is placed, so the ratio can be NaN or infinite.
                return_ = (bankroll / amountInvested) - 1 * 100;
                bankrollList.Add(bankroll);
                investedList.Add(amountInvested);
                returnList.Add(return_);
            }

            List<Bet> batch = new List<Bet>();
            foreach (var element in Bets)
            {
                if(element.BetsPlaced.Sum() > 0) {
                    // Only predictions that got a stake have bet fields written; the others are
                    // still saved with the values they already had.
                    element.Prediction.AmountBetted = element.BetsPlaced.Sum();
                    element.Prediction.OddsUsed = element.Odds;
                    element.Prediction.ProfitWithOdds = element.Return;
                }
                batch.Add(element);
            }

            using (NHibernate.ISession session = NHibernateConfig.OpenSession())
            {
                foreach (var element in batch)
                {
                    session.SaveOrUpdate(element.Prediction);
                }
            }


            BettingStats stats = new BettingStats
            {
                BetSampleType = BetSampleType.ALL,
                BettingStrategy = BettingStrategy,
                KellyCriterion = true,
                Simulation = Predictions.First().Simulation,
                BankrollFactorList = bankrollList,
                AmountInvestedList = investedList,
                ReturnList = returnList,
                SafetyMargin = SafetyMargin          
            };
            using (NHibernate.ISession session = NHibernateConfig.OpenSession())
            {
                using (NHibernate.ITransaction tx = session.BeginTransaction())
                {
                    session.Save(stats);
                    tx.Commit();
                }
            }
        }
    }
}
