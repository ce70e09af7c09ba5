/*
 * Stakes one unit on a single outcome per match, or nothing: a draw probability above 0.27 takes
 * priority, otherwise the outcome whose predicted probability is strictly the highest is chosen,
 * and the stakes go to CalculateReturn with this bookmaker's odds.
 */
using FootballPredictions.Evaluation.Betting;
using FootballPredictions.Mappings;
using NHibernate.Linq;
using System.Linq;

namespace FootballPredictions.Evaluation.Betting.BettingStrategies
{
    public class Wallpapering : Betting
    {
        public Wallpapering(int simulationNo, string bookmakerId, double safetyMargin)
        {
            BettingStrategy = "Wallpapering";
            Init(simulationNo, bookmakerId, safetyMargin);
        }

        public override void BetOnIndex(int i)
        {
            using (var session = NHibernateConfig.OpenSession())
            {
                var prediction = Predictions[i];
                var match = session.Get<Match>(prediction.Match.MatchId);
                var oddsForMatch = session.Query<Odds>().ToList()
                    .Where(
                        o => o.Match.MatchId == match.MatchId && o.Bookmaker.BookmakerId == Bookmaker.BookmakerId);
                var odds = oddsForMatch.First();
                var betsPlaced = new double[3];

                // The draw check comes before the others, so a draw at 0.28 is backed even when
                // home is 0.5.
                if (prediction.DrawProbability > 0.27)
                    betsPlaced[1] = Constants.UNIT;

                else if (prediction.HomeProbability > System.Math.Max(prediction.DrawProbability, prediction.AwayProbability))
                    betsPlaced[0] = Constants.UNIT;

                else if (prediction.AwayProbability > System.Math.Max(prediction.HomeProbability, prediction.DrawProbability))
                    betsPlaced[2] = Constants.UNIT;

                CalculateReturn(match.Result, odds, prediction, betsPlaced);
            }
        }
    }
}
