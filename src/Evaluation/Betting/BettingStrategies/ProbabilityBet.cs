/*
 * Stakes exactly one unit on one outcome per match, chosen from the predicted probabilities alone:
 * BetOnIndex loads the match and this bookmaker's first odds row, and the odds are not used in the
 * choice, only passed on to CalculateReturn.
 */
using FootballPredictions.Mappings;
using NHibernate.Linq;
using System;
using System.Linq;
using System.Web;

namespace FootballPredictions.Evaluation.Betting.BettingStrategies
{
    public class ProbabilityBet : Betting
    {
        public ProbabilityBet(int simulationNo, String bookmakerid, double safetyMargin = 0.0)
        {
            BettingStrategy = "ProbabilityBet";
            Init(simulationNo, bookmakerid, safetyMargin);
        }
        public override void BetOnIndex(int i)
        {
            using (var session = NHibernateConfig.OpenSession())
            {
                var prediction = Predictions[i];
                var match = session.Get<Match>(prediction.Match.MatchId);
                // Every Odds row is loaded before filtering; First throws if this bookmaker has
                // none for the match.
                var oddsForMatch = session.Query<Odds>().ToList()
                    .Where(
                        o => o.Match.MatchId == match.MatchId && o.Bookmaker.BookmakerId == Bookmaker.BookmakerId);
                var odds = oddsForMatch.First();
                var betsPlaced = new double[3];

                // Draw is tested first, so a draw above its threshold wins even when the away
                // probability also passes; home is the fallback, so some outcome is always backed.
                if (prediction.DrawProbability > 0.267)
                    betsPlaced[1] = Constants.UNIT;
                else if (prediction.AwayProbability > 0.246)
                    betsPlaced[2] = Constants.UNIT;
                else
                    betsPlaced[0] = Constants.UNIT;

                CalculateReturn(match.Result, odds, prediction, betsPlaced);
            }
        }
    }
}
