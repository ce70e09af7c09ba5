/*
 * Runs a betting strategy over all predictions and stores the outcome. Bet empties Bets and calls
 * BetOnIndex once per prediction index, in order. TestStrategy then walks Bets to build running
 * profit, stake and return-percentage lists, writes stake, odds and profit back onto each staked
 * prediction, and saves one BettingStats row. ClearBets removes earlier rows for the same
 * strategy, simulation and safety margin, so running it first keeps one row per run.
 */
using FootballPredictions.Mappings;
using NHibernate.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FootballPredictions.Evaluation.Betting
{
    public abstract partial class Betting
    {
        protected int SimulationNo { get; set; }

        protected int NumberOfBets { get; set; }

        public Betting() {}

        /// <summary>
        /// Deletions are sent when the session is flushed; no transaction is opened here.
        /// </summary>
        public void ClearBets()
        {
            using (var session = NHibernateConfig.OpenSession())
            {
                // Only stats rows from the same strategy, simulation and margin are picked.
                var batch = (from b in session.Query<BettingStats>() where b.BettingStrategy == BettingStrategy && b.Simulation.SimulationId == SimulationNo && b.SafetyMargin == SafetyMargin select b).ToList();
                foreach (var item in batch)
                    session.Delete(item);
                session.Flush();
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

        private void TestStrategy()
        {
            // Running totals: for stakes {0, 1, 0} and a Return of 1.5, the bankroll grows by 1 ×
            // 1.5 = 1.5 and the invested total grows by 1.
            double bankroll = 0;
            double amountInvested = 0;
            List<double?> bankrollList = new List<double?>();
            List<double?> investedList = new List<double?>();
            List<double?> returnList = new List<double?>();

            foreach (var element in Bets)
            {
                double[] bets = element.BetsPlaced;
                bankroll += bets.Sum() * element.Return;
                amountInvested += bets.Sum();
                bankrollList.Add(bankroll);
                investedList.Add(amountInvested);
                // The bankroll is the profit so far, so this is the return in percent of the amount
                // invested; amountInvested is 0 until the first stake is placed, and the ratio is
                // NaN until then.
                returnList.Add((bankroll / amountInvested) * 100);
            }

            List<Bet> batch = new List<Bet>();
            foreach (var element in Bets)
            {
                // Predictions with no stake keep their existing amount, odds and profit fields,
                // but they are still saved below.
                if(element.BetsPlaced.Sum() > 0) {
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
                session.Flush();
            }


            // Simulation is taken from the first prediction, so an empty Predictions list makes
            // First throw InvalidOperationException.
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
