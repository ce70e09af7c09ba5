/*
 * For one prediction, backs every outcome whose predicted probability beats the bookmaker's
 * implied probability (one over the odds) by more than SafetyMargin, then adds CalculateReturn's
 * result to Incomes.
 */
using System.Linq;
using System.Web;
using FootballPredictions.Mappings;
using NHibernate.Linq;

namespace FootballPredictions.Evaluation.Betting
{
    public class FixedReturn: Betting
    {
        public FixedReturn(int simulationNo, string bookmakerId, double safetyMargin = 0)
        {
            Init(simulationNo, bookmakerId, safetyMargin);
        }

        public override void BetOnIndex(int i)
        {
            using (var session = NHibernateConfig.OpenSession())
            {
                var p = Predictions[i];
                var match = session.Get<Match>(p.Match.MatchId);
                // All Odds rows are loaded and filtered in memory, and First throws if this match
                // has no odds from the bookmaker.
                var oddsHistory = session.Query<Odds>().ToList().Where(o => o.Match.MatchId == match.MatchId && o.Bookmaker.BookmakerId == Bookmaker.BookmakerId);               
                var odds = oddsHistory.First();
                
                double[] placedBets = new double[3];
                double[] marketProbabilities = new double []{ 1 / odds.HomeOdds, 1 / odds.DrawOdds, 1 / odds.AwayOdds};

                if (p.HomeProbability > marketProbabilities[0] + SafetyMargin)
                    placedBets[0] = Constants.UNIT / odds.HomeOdds;
                if (p.DrawProbability > marketProbabilities[1] + SafetyMargin)
                    placedBets[1] = Constants.UNIT / odds.DrawOdds;
                if (p.AwayProbability > marketProbabilities[2] + SafetyMargin)
                    placedBets[2] = Constants.UNIT / odds.AwayOdds;

                Incomes.Add(CalculateReturn(match.Result, odds, placedBets));
            }
        }
    }
}
