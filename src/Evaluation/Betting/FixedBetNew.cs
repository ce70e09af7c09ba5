using NHibernate;
using NHibernate.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using FootballPredictions.Mappings;

namespace FootballPredictions.Evaluation.Betting
{
    /// <summary>
    /// This is an attempt to debias the observations by
    /// clearing away the vig that is always in the odds by the
    /// bookmakers.
    /// </summary>
    public class FixedBetNew : Betting
    {
        #region Constructor
        /// <summary>
        /// Constructor for a Fixed bet
        /// </summary>
        /// <param name="simulationNo">the id of the prediction to be used</param>
        /// <param name="bookmakerId">the id of the bookmaker to be used</param>
        public FixedBetNew(int simulationNo, string bookmakerId, double safetyMargin) : base()
        {
            Init(simulationNo, bookmakerId, safetyMargin);
        }
        #endregion

        /// <summary>
        /// Bets one unit on a given match, but with debiased odds.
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
                // Each inverse odd is divided by the sum of all three so the probabilities add to
                // 1; e.g. odds 2.0, 3.5, 4.0 give home 1/(2.0 × 1.036) ≈ 0.483.
                double[] bookmakerProbabilities = new double[] {
                    (1 / ((double)odd.HomeOdds * ((1 / (double)odd.HomeOdds) + (1 / (double)odd.DrawOdds) + (1 / (double)odd.AwayOdds)))),
                    (1 / ((double)odd.DrawOdds * ((1 / (double)odd.HomeOdds) + (1 / (double)odd.DrawOdds) + (1 / (double)odd.AwayOdds)))),
                    (1 / ((double)odd.AwayOdds * ((1 / (double)odd.HomeOdds) + (1 / (double)odd.DrawOdds) + (1 / (double)odd.AwayOdds))))

                };
                if (bookmakerProbabilities[0] < p.HomeProbability - SafetyMargin)
                {
                    units[0] = Constants.UNIT;
                }
                // Draws need 1.25 times the margin and aways 1.5 times, so those outcomes need a
                // larger edge before a bet is placed.
                if (bookmakerProbabilities[1] < p.DrawProbability - SafetyMargin*1.25)
                {
                    units[1] = Constants.UNIT;
                }
                if (bookmakerProbabilities[2] < p.AwayProbability - SafetyMargin*1.5)
                {
                    units[2] = Constants.UNIT;
                }
                // Several outcomes of one match can be backed at once, since each check is
                // independent.
                Incomes.Add(CalculateReturn(match.Result, odd, units));

            }
        }
    }
}
