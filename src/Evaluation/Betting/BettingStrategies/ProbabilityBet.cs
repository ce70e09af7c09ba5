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
                var oddsForMatch = session.Query<Odds>().ToList()
                    .Where(
                        o => o.Match.MatchId == match.MatchId && o.Bookmaker.BookmakerId == Bookmaker.BookmakerId);
                var odds = oddsForMatch.First();
                var tmp = new double[3];

                if (prediction.DrawProbability > 0.267)
                    tmp[1] = Constants.UNIT;
                else if (prediction.AwayProbability > 0.246)
                    tmp[2] = Constants.UNIT;
                else
                    tmp[0] = Constants.UNIT;

                CalculateReturn(match.Result, odds, prediction, tmp);
            }
        }
    }
}
