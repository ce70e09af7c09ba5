using NHibernate;
using NHibernate.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using FootballPredictions.Mappings;

namespace FootballPredictions.Evaluation.Betting
{
    /// <summary>
    /// This class simulates a certain amount of games
    /// betting one unit per match.
    /// </summary>
    public class FixedBet : Betting
    {
        #region Constructor
        /// <summary>
        /// Constructor for a Fixed bet
        /// </summary>
        /// <param name="simulationNo">the id of the prediction to be used</param>
        /// <param name="bookmakerId">the id of the bookmaker to be used</param>
        public FixedBet(int simulationNo, string bookmakerId, double safetyMargin = 0.0) : base()
        {
            Init(simulationNo, bookmakerId, safetyMargin);
        }
        #endregion

        /// <summary>
        /// Override that bets one unit on a given match.
        /// </summary>
        /// <param name="i">the index of the match to be bet on</param>
        public override void BetOnIndex(int i)
        {
            // Places one bet on each outcome whose predicted probability beats the raw bookmaker
            // probability plus the margin; zero, one, two or three outcomes may be backed.
            using (ISession session = NHibernateConfig.OpenSession())
            {
                //Makes probabilities for that match by that bookmaker
                Prediction p = Predictions[i];
                Match match = session.Get<Match>(p.Match.MatchId);
                // All odds are loaded and filtered in memory; First throws if this bookmaker has
                // no odds for the match.
                IEnumerable<Odds> odds = from o in session.Query<Odds>().ToList()
                                         where o.Match.MatchId == match.MatchId &&
                                         o.Bookmaker.BookmakerId == Bookmaker.BookmakerId
                                         select o;
                Odds odd = odds.First();
                double[] units = new double[] { 0, 0, 0 };
                // Raw inverse odds still include the bookmaker margin, so they sum above 1 and the
                // bar is higher than fair probabilities would set; e.g. odds 2.0 give 0.5.
                double[] bookmakerProbabilities = new double[] { 1 / (double)odd.HomeOdds,
                    1 / (double)odd.DrawOdds,
                    1 / (double)odd.AwayOdds };

                // Strict comparison: a prediction equal to the threshold places no bet.
                if (p.HomeProbability > bookmakerProbabilities[0] + (double)SafetyMargin)
                {
                    units[0] = Constants.UNIT;
                }
                if (p.DrawProbability > bookmakerProbabilities[1] + (double)SafetyMargin)
                {
                    units[1] = Constants.UNIT;
                }
                if (p.AwayProbability > bookmakerProbabilities[2] + (double)SafetyMargin)
                {
                    units[2] = Constants.UNIT;
                }
                // One income entry per call, including matches with no bets placed.
                Incomes.Add(CalculateReturn(match.Result, odd, units));
            }
        }
    }
}
