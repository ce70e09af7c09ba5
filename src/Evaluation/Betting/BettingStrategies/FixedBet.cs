/*
 * Fixed-stake strategy. For one prediction it loads the match and the chosen bookmaker's odds and
 * turns each odds into an implied probability of 1/odds. It stakes one UNIT on at most one
 * outcome, the one whose predicted probability beats its implied probability by the widest gap,
 * then passes the stakes to CalculateReturn. The safety margin is only passed to Init here.
 */
using FootballPredictions.Mappings;
using NHibernate.Linq;
using System.Linq;

namespace FootballPredictions.Evaluation.Betting.BettingStrategies
{
    public class FixedBet : Betting
    {
        public FixedBet(int simulationNo, string bookmakerId, double safetyMargin = 0.0)
        {
            BettingStrategy = "FixedBet";
            Init(simulationNo, bookmakerId, safetyMargin);
        }

        public override void BetOnIndex(int i)
        {
            using (NHibernate.ISession session = NHibernateConfig.OpenSession())
            {
                var prediction = Predictions[i];
                var match = session.Get<Match>(prediction.Match.MatchId);
                // All Odds rows are loaded and filtered in memory; First throws
                // InvalidOperationException if this bookmaker has no odds for the match.
                var oddsEnum = from o in session.Query<Odds>().
                                ToList<Odds>() where o.Match.MatchId == match.MatchId &&
                                o.Bookmaker.BookmakerId == Bookmaker.BookmakerId select o;
                var currentOdds = oddsEnum.First<Odds>();

                double[] betsPlaced = new double[3];
                //Odds
                double[] probabilityFromOdds = new double[]
                {
                    1/currentOdds.HomeOdds,
                    1/currentOdds.DrawOdds,
                    1/currentOdds.AwayOdds
                };

                //Efficiency of predictions
                double lowestDifference = 0.0;

                if (prediction.HomeProbability > probabilityFromOdds[0])
                {
                    lowestDifference = prediction.HomeProbability - probabilityFromOdds[0];
                    betsPlaced[0] = Constants.UNIT;
                }
                // A later outcome replaces the current pick only with a strictly larger gap, so
                // ties keep the earlier one. For example, home odds 2.0 give 0.5 against a
                // predicted 0.55, a gap of 0.05; draw odds 4.0 give 0.25 against a predicted 0.33,
                // a gap of 0.08, so the home stake is cleared and the draw gets UNIT.
                if (prediction.DrawProbability > probabilityFromOdds[1] && 
                    prediction.DrawProbability - probabilityFromOdds[1] > lowestDifference)
                {
                    lowestDifference = prediction.DrawProbability - probabilityFromOdds[1];
                    betsPlaced[1] = Constants.UNIT;
                    betsPlaced[0] = 0;
                }
                if (prediction.AwayProbability > probabilityFromOdds[2] && 
                    prediction.AwayProbability - probabilityFromOdds[2] > lowestDifference)
                {
                    lowestDifference = prediction.AwayProbability - probabilityFromOdds[2];
                    betsPlaced[2] = Constants.UNIT;
                    betsPlaced[1] = 0;
                    betsPlaced[0] = 0;
                }

                CalculateReturn(match.Result, currentOdds, prediction, betsPlaced);
            }
        }
    }
}
