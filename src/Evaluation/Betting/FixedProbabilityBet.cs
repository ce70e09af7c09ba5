using FootballPredictions.Mappings;
using NHibernate;
using NHibernate.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace FootballPredictions.Evaluation.Betting
{
    /// <summary>
    /// This is an attempt to increase the returns by making a fixed bet, 
    /// but only on those matches we have a higher probability for a given outcome.
    /// </summary>
    public class FixedProbabilityBet : Betting
    {
        #region Constructor
        /// <summary>
        /// Constructor for a Fixed bet
        /// </summary>
        /// <param name="simulationNo">the id of the prediction to be used</param>
        /// <param name="bookmakerId">the id of the bookmaker to be used</param>
        public FixedProbabilityBet(int simulationNo, string bookmakerId, double safetyMargin) : base()
        {
            Init(simulationNo, bookmakerId, safetyMargin);
        }
        #endregion

        /// <summary>
        /// Bets on a given match.
        /// </summary>
        /// <param name="i">the index of the match to bet on</param>
        public override void BetOnIndex(int i)
        {
            using (ISession session = NHibernateConfig.OpenSession())
            {
                Prediction p = Predictions[i];
                Match match = session.Get<Match>(p.Match.MatchId);
                IEnumerable<Odds> odds = from o in session.Query<Odds>().ToList()
                                         where o.Match.MatchId == match.MatchId &&
                                         o.Bookmaker.BookmakerId == Bookmaker.BookmakerId
                                         select o;
                Odds odd = odds.First();
                double[] units = new double[] { 0, 0, 0 };
                double[] bookmakerProbabilities = new double[] {
                    (1 / ((double)odd.HomeOdds * ((1 / (double)odd.HomeOdds) + (1 / (double)odd.DrawOdds) + (1 / (double)odd.AwayOdds)))),
                    (1 / ((double)odd.DrawOdds * ((1 / (double)odd.HomeOdds) + (1 / (double)odd.DrawOdds) + (1 / (double)odd.AwayOdds)))),
                    (1 / ((double)odd.AwayOdds * ((1 / (double)odd.HomeOdds) + (1 / (double)odd.DrawOdds) + (1 / (double)odd.AwayOdds))))
                };
                // The else-if chain places at most one bet per match, and home is checked first,
                // so it wins when several outcomes qualify.
                if (bookmakerProbabilities[0] < p.HomeProbability - SafetyMargin && p.HomeProbability > 0.487)
                {
                    units[0] = Constants.UNIT;
                }
                else if (bookmakerProbabilities[1] < p.DrawProbability - SafetyMargin*1.25 && p.DrawProbability > 0.267)
                {
                    units[1] = Constants.UNIT;
                }
                else if (bookmakerProbabilities[2] < p.AwayProbability - SafetyMargin*1.5 && p.AwayProbability > 0.246)
                {
                    units[2] = Constants.UNIT;
                }
                // A match with no qualifying outcome still adds an income entry with all stakes
                // zero.
                Incomes.Add(CalculateReturn(match.Result, odd, units));
            }
        }
    }
}
