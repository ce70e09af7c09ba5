/*
 * Strategy that stakes so that each winning bet pays back the same gross amount. Implied
 * probabilities are raw 1/odds, not normalised. Every outcome whose predicted probability exceeds
 * its implied one plus SafetyMargin is backed, so one match can carry up to three stakes.
 */
using FootballPredictions.Mappings;
using NHibernate.Linq;
using System.Linq;

namespace FootballPredictions.Evaluation.Betting.BettingStrategies
{
    public class FixedReturn : Betting
    {
        public FixedReturn(int simulationNo, string bookmakerId, double safetyMargin = 0.0)
        {
            BettingStrategy = "FixedReturn";
            Init(simulationNo, bookmakerId, safetyMargin);
        }

        public override void BetOnIndex(int i)
        {
            using (NHibernate.ISession session = NHibernateConfig.OpenSession())
            {
                var prediction = Predictions[i];
                var match = session.Get<Match>(prediction.Match.MatchId);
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

                if (prediction.HomeProbability > probabilityFromOdds[0] + SafetyMargin)
                {
                    // Stake times odds equals UNIT: odds of 4.0 and a UNIT of 1 give a stake of
                    // 0.25, which pays 1 if it wins.
                    betsPlaced[0] = Constants.UNIT / currentOdds.HomeOdds;
                }
                if (prediction.DrawProbability > probabilityFromOdds[1] + SafetyMargin)
                {
                    betsPlaced[1] = Constants.UNIT / currentOdds.DrawOdds;
                }
                if (prediction.AwayProbability > probabilityFromOdds[2] + SafetyMargin)
                {
                    betsPlaced[2] = Constants.UNIT / currentOdds.AwayOdds;
                }

                CalculateReturn(match.Result, currentOdds, prediction, betsPlaced);
            }
        }
    }
}
