/*
 * Wallpapering2 places at most one bet per prediction, using this bookmaker's odds for the match,
 * and records it through CalculateReturn.
 */
namespace FootballPredictions.Evaluation.Betting.BettingStrategies
{
    using System;
    using System.Linq;
    using FootballPredictions.Mappings;
    using NHibernate;
    using NHibernate.Linq;

    public class Wallpapering2 : Betting
    {
        public Wallpapering2(int simulationNo, string bookmakerId, double safetyMargin)
        {
            BettingStrategy = "Wallpapering2";
            Init(simulationNo, bookmakerId, safetyMargin);
        }

   

        public override void BetOnIndex(int i)
        {
            Prediction prediction;

            System.Collections.Generic.IEnumerable<Odds> oddsIEnumerable;
            Odds odds;
            using (ISession session = NHibernateConfig.OpenSession())
            {
                prediction = Predictions[i];
                var match = session.Get<Match>(prediction.Match.MatchId);
                oddsIEnumerable =
                    session.Query<Odds>().ToList().Where(o => o.Match.MatchId == match.MatchId && o.Bookmaker.BookmakerId == Bookmaker.BookmakerId);

                // First throws if the bookmaker has no odds for this match.
                odds = oddsIEnumerable.First();
                double[] betsPlaced = new double[3];
                // A draw probability above 0.27 comes first. Otherwise home or away is backed only
                // if its probability is strictly the largest, so a tie leaves every stake at zero.
                // Probability divided by 1/odds equals probability times odds, so the stake is
                // UNIT plus the log of that product. For example, 0.3 at odds 4 gives UNIT + ln
                // 1.2, about UNIT + 0.18.
                if (prediction.DrawProbability > 0.27)
                {
                    betsPlaced[1] = Constants.UNIT + Math.Log(prediction.DrawProbability/(1/odds.DrawOdds));
                }
                else if (prediction.HomeProbability > Math.Max(prediction.DrawProbability, prediction.AwayProbability))
                {
                    betsPlaced[0] = Constants.UNIT + Math.Log(prediction.HomeProbability/(1/odds.HomeOdds));
                }
                else if (prediction.AwayProbability > Math.Max(prediction.HomeProbability, prediction.DrawProbability))
                {
                    betsPlaced[2] = Constants.UNIT + Math.Log(prediction.AwayProbability/(1/odds.AwayOdds));
                }

                CalculateReturn(match.Result, odds, prediction, betsPlaced);
            }
        }
    }
}
