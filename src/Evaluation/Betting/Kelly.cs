using System;
using System.Linq;
using FootballPredictions.Mappings;
using NHibernate.Linq;

namespace FootballPredictions.Evaluation.Betting
{
    /// <summary>
    /// Sizes the stake on each outcome by the Kelly criterion and then keeps only one outcome.
    /// </summary>
    public class Kelly: Betting
    {
        public Kelly(int simulationNo, string bookmakerId, double safetyMargin)
        {
            // safetyMargin is passed on to Init but not used by the stake formulas below.
            Init(simulationNo, bookmakerId, safetyMargin);
        }

        public override void BetOnIndex(int i)
        {
            using (var session = NHibernateConfig.OpenSession())
            {
                var p = Predictions[i];
                var match = session.Get<Match>(p.Match.MatchId);
                var oddsHistory =
                    session.Query<Odds>()
                        .ToList()
                        .Where(o => o.Match.MatchId == match.MatchId && o.Bookmaker.BookmakerId == Bookmaker.BookmakerId);

                var odds = oddsHistory.First();

                double[] placedBets = new double[3];
                // Normalised market probabilities: each inverse odd is divided by their sum, which
                // removes the overround. No stake below uses them.
                double[] marketProbabilities = new[]
                    {
                        (1/odds.HomeOdds)/(1/odds.HomeOdds + 1/odds.DrawOdds + 1/odds.AwayOdds),
                        (1/odds.DrawOdds)/(1/odds.HomeOdds + 1/odds.DrawOdds + 1/odds.AwayOdds),
                        (1/odds.AwayOdds)/(1/odds.HomeOdds + 1/odds.DrawOdds + 1/odds.AwayOdds)
                    };

                // Kelly fraction scaled by UNIT: with UNIT 1, p 0.5 and odds 3, (0.5*3-1)/2 =
                // 0.25. A negative result means no edge, and the step below zeroes it.
                placedBets[0] = Constants.UNIT*
                                            (p.HomeProbability*(odds.HomeOdds*Constants.UNIT - Constants.UNIT + 1) - 1)/
                                            (odds.HomeOdds*Constants.UNIT - Constants.UNIT);
                placedBets[1] = Constants.UNIT*
                                            (p.DrawProbability*(odds.DrawOdds*Constants.UNIT - Constants.UNIT + 1) - 1)/
                                            (odds.DrawOdds*Constants.UNIT - Constants.UNIT);
                placedBets[2] = Constants.UNIT*
                                            (p.AwayProbability*(odds.AwayOdds*Constants.UNIT - Constants.UNIT + 1) - 1)/
                                            (odds.AwayOdds*Constants.UNIT - Constants.UNIT);

                // Only the largest stake is kept, and only if it is positive; the lines run in
                // order, so later ones compare against already zeroed values, and on a tie the
                // later outcome keeps its stake.
                placedBets[0] = placedBets[0] > Math.Max(Math.Max(placedBets[1], placedBets[2]), 0) ? placedBets[0] : 0;
                placedBets[1] = placedBets[1] > Math.Max(placedBets[0], placedBets[2]) ? placedBets[1] : 0;
                placedBets[2] = placedBets[2] > Math.Max(placedBets[0], placedBets[1]) ? placedBets[2] : 0;

                Incomes.Add(CalculateReturn(match.Result, odds, placedBets));
            }
        }
    }
}
