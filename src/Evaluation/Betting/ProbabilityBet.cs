/*
 * Backtests a fixed rule that stakes exactly one UNIT on a single outcome per match, chosen from
 * the predicted probabilities alone; the odds are fetched only so that CalculateReturn can price
 * the return added to Incomes.
 */
using System.Linq;
using System.Web;
using FootballPredictions.Mappings;
using NHibernate.Linq;

namespace FootballPredictions.Evaluation.Betting
{
    public class ProbabilityBet: Betting
    {
        public ProbabilityBet(int simulationNo, string bookmakerid, double safetyMargin = 0)
        {
            Init(simulationNo, bookmakerid, safetyMargin);
        }

        public override void BetOnIndex(int i)
        {
            using (var session = NHibernateConfig.OpenSession())
            {
                var p = Predictions[i];
                var match = session.Get<Match>(p.Match.MatchId);
                var oddsHistory = session.Query<Odds>().ToList().Where(o => o.Match.MatchId == match.MatchId && o.Bookmaker.BookmakerId == Bookmaker.BookmakerId);
                var odds = oddsHistory.First();
                
                double[] placedBets = new double[3];

                // Draw is checked first, then away, with home as the fallback: draw 0.25 with away
                // 0.30 backs the away side, while draw 0.28 backs the draw whatever the away
                // value.
                if (p.DrawProbability > 0.267)
                    placedBets[1] = Constants.UNIT;
                else if (p.AwayProbability > 0.246)
                    placedBets[2] = Constants.UNIT;
                else
                    placedBets[0] = Constants.UNIT;

                Incomes.Add(CalculateReturn(match.Result, odds, placedBets));
            }
        }
        
    }
}
