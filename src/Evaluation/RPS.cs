using System.Collections.Generic;
using System.Linq;
using FootballPredictions.Mappings;
using NHibernate;
using NHibernate.Linq;

namespace FootballPredictions.Evaluation
{
    /// <summary>
    /// Ranked probability score of each prediction of one simulation, in match order, against the
    /// match's result, and their mean.
    /// </summary>
    public class RPS
    {
        /* Collections */
        public List<double> RPSs = new List<double>();

        /* Variables */
        public double AvgRps;

        /// <summary>
        /// Scores every prediction of the simulation.
        /// </summary>
        /// <param name="simulationId">The simulation whose predictions are scored.</param>
        public RPS(int simulationId)
        {
            using (ISession session = NHibernateConfig.OpenSession())
            {
                var predictions = session.Query<Prediction>()
                    .Where(p => p.Simulation.SimulationId == simulationId)
                    .OrderBy(p => p.Match.DateAndTime).ThenBy(p => p.Match.MatchId)
                    .Fetch(p => p.Match).ToList();
                foreach (Prediction prediction in predictions)
                {
                    RPSs.Add(Score(prediction, prediction.Match.Result));
                }
            }
            AvgRps = RPSs.Count > 0 ? RPSs.Average() : 0.0;
        }

        /// <summary>
        /// RPS = 1/2 * sum over k = 1..2 of (sum over j &lt;= k of (p_j - e_j))^2, with outcomes in
        /// the order home, draw, away.
        /// </summary>
        private static double Score(Prediction prediction, char result)
        {
            double[] probabilities = { prediction.HomeProbability, prediction.DrawProbability, prediction.AwayProbability };
            double[] outcome = { result == 'H' ? 1 : 0, result == 'D' ? 1 : 0, result == 'A' ? 1 : 0 };
            double cumulative = 0;
            double sum = 0;
            for (int k = 0; k < 2; k++)
            {
                cumulative += probabilities[k] - outcome[k];
                sum += cumulative * cumulative;
            }
            return sum / 2;
        }
    }
}
