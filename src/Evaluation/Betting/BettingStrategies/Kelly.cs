/*
 * Sizes one stake per match with a Kelly-style fraction: BetOnIndex reads the prediction at index
 * i, loads its match and the odds of the bookmaker set by Init, computes a stake for home, draw
 * and away, keeps only the largest positive one and passes all three stakes to CalculateReturn.
 */
using FootballPredictions.Mappings;
using NHibernate.Linq;
using System;
using System.Linq;
using System.Web;

namespace FootballPredictions.Evaluation.Betting.BettingStrategies
{
    public class Kelly : Betting
    {
        public Kelly(int simulationNo,  String bookmakerId, double safetyMargin)
        {
            BettingStrategy = "Kelly";
            Init(simulationNo, bookmakerId, safetyMargin);
        }
        public override void BetOnIndex(int i)
        {
            using (var session = NHibernateConfig.OpenSession())
            {
                var prediction = Predictions[i];
                var match = session.Get<Match>(prediction.Match.MatchId);
                // Every Odds row is loaded before filtering in memory; First then throws if this
                // bookmaker has no odds for the match.
                var oddsForMatch = session.Query<Odds>().ToList()
                    .Where(
                        o => o.Match.MatchId == match.MatchId && o.Bookmaker.BookmakerId == Bookmaker.BookmakerId);
                var odds = oddsForMatch.First();
                var betsPlaced = new double[3];
                // With UNIT equal to 1 this is (p·o − 1)/(o − 1); for p = 0.5 and odds 2.5 that
                // gives 0.25/1.5 ≈ 0.167, and the value is negative whenever p·o < 1.
                betsPlaced[0] = Constants.UNIT*(prediction.HomeProbability*(odds.HomeOdds*Constants.UNIT - Constants.UNIT + 1) - 1)/(odds.HomeOdds*Constants.UNIT - Constants.UNIT);
                betsPlaced[1] = Constants.UNIT*(prediction.DrawProbability*(odds.DrawOdds*Constants.UNIT - Constants.UNIT + 1) - 1)/(odds.DrawOdds*Constants.UNIT - Constants.UNIT);
                betsPlaced[2] = Constants.UNIT*(prediction.AwayProbability*(odds.AwayOdds*Constants.UNIT - Constants.UNIT + 1) - 1)/(odds.AwayOdds*Constants.UNIT - Constants.UNIT);
                // These three steps leave at most one non-zero stake, the largest positive one; if
                // all three are negative every stake becomes 0, and on a tie the later outcome
                // keeps its stake.
                betsPlaced[0] = betsPlaced[0] > Math.Max(Math.Max(betsPlaced[1], betsPlaced[2]), 0) ? betsPlaced[0] : 0;
                betsPlaced[1] = betsPlaced[1] > Math.Max(betsPlaced[0], betsPlaced[2]) ? betsPlaced[1] : 0;
                betsPlaced[2] = betsPlaced[2] > Math.Max(betsPlaced[0], betsPlaced[1]) ? betsPlaced[2] : 0;
                CalculateReturn(match.Result, odds, prediction, betsPlaced);
            }
        }
    }
}
