/*
 * Backtests an edge-based strategy and runs the whole simulation from its constructor. For each
 * prediction it measures how far each predicted probability exceeds the raw inverse of the
 * bookmaker's odds. It keeps the outcomes whose gap passes SafetyMargin and stakes 1 on the
 * largest gap, then hands the stakes to CalculateReturn and adds the result to Incomes.
 */
using FootballPredictions.Mappings;
using NHibernate.Linq;
using System.Linq;

namespace FootballPredictions.Evaluation.Betting
{
    public class TestStrategy : Betting
    {
        public TestStrategy(Simulation simulation, Bookmaker bookmaker, double safetyMargin = 0)
        {
            Simulation = simulation;
            Bookmaker = bookmaker;
            SafetyMargin = safetyMargin;

            AssignVariables();
            PlaceBets();
            PlotIncome();
        }

        /// <summary>
        /// Loads the simulation and bookmaker by key in a short session that closes before betting
        /// starts, then follows the same AssignVariables, PlaceBets, PlotIncome order as the other
        /// constructor.
        /// </summary>
        public TestStrategy(int simulationNo, string bookmakerId, double safetyMargin = 0)
        {
            using (var session = NHibernateConfig.OpenSession())
            {
                Simulation = session.Get<Simulation>(simulationNo);
                Bookmaker = session.Get<Bookmaker>(bookmakerId);
            }
            SafetyMargin = safetyMargin;
            AssignVariables();
            PlaceBets();
            PlotIncome();
        }

        public override void BetOnIndex(int i)
        {
            using (var session = NHibernateConfig.OpenSession())
            {
                var p = Predictions[i];
                var match = session.Get<Match>(p.Match.MatchId);
                var oddsHistory = session.Query<Odds>().ToList().Where(o => o.Match.MatchId == match.MatchId && o.Bookmaker.BookmakerId == Bookmaker.BookmakerId);
                var odds = oddsHistory.First();

                double[] placedBets = new double[3];

                double[] marketProbabilities = new double[] { 1 / odds.HomeOdds, 1 / odds.DrawOdds, 1 / odds.AwayOdds };

                if (p.HomeProbability > (marketProbabilities[0] + SafetyMargin))
                {
                    placedBets[0] = p.HomeProbability - marketProbabilities[0];
                }
                if (p.DrawProbability > (marketProbabilities[1] + SafetyMargin))
                {
                    placedBets[1] = p.DrawProbability - marketProbabilities[1];
                }
                if (p.AwayProbability > (marketProbabilities[2] + SafetyMargin))
                {
                    placedBets[2] = p.AwayProbability - marketProbabilities[2];
                }

                // Outcomes sharing the largest gap each get a stake of 1 and the rest get 0; if no
                // gap passed the margin, max is 0 and nothing is bet. Gaps of 0.04, 0 and 0.07
                // leave a single bet of 1 on away.
                var max = placedBets.Max();
                for (int j = 0; j < placedBets.Length; j++)
                {
                    if (placedBets[j] == max && placedBets[j] != 0)
                        placedBets[j] = 1;
                    else
                        placedBets[j] = 0;
                }

                Incomes.Add(CalculateReturn(match.Result, odds, placedBets));
            }
        }
    }
}
