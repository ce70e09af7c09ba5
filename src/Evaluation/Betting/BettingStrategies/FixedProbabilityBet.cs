/*
 * Unit-stake strategy that backs at most one outcome per match, using bookmaker probabilities
 * normalised to sum to 1. Outcomes are checked in the order home, draw, away, and the first that
 * passes wins. Each must beat its implied probability by a scaled SafetyMargin and also have a
 * predicted probability above a fixed floor.
 */
using FootballPredictions.Mappings;
using NHibernate.Linq;
using System.Linq;

namespace FootballPredictions.Evaluation.Betting.BettingStrategies
{
    public class FixedProbabilityBet : Betting
    {
        public FixedProbabilityBet(int simulationNo, string bookmakerId, double safetyMargin)
        {
            BettingStrategy = "FixedProbabilityBet";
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
                    (1/currentOdds.HomeOdds)/(1/currentOdds.HomeOdds + 1/currentOdds.DrawOdds + 1/currentOdds.AwayOdds),
                    (1/currentOdds.DrawOdds)/(1/currentOdds.HomeOdds + 1/currentOdds.DrawOdds + 1/currentOdds.AwayOdds),
                    (1/currentOdds.AwayOdds)/(1/currentOdds.HomeOdds + 1/currentOdds.DrawOdds + 1/currentOdds.AwayOdds)
                };

                // Both tests must hold. With a normalised home probability of 0.4 and a margin of
                // 0.02, a predicted 0.45 clears the margin (0.4 < 0.43) but not the 0.4870 floor,
                // so the draw is checked next.
                if (probabilityFromOdds[0] < prediction.HomeProbability - SafetyMargin &&
                    prediction.HomeProbability > 0.4870)
                {
                    betsPlaced[0] = Constants.UNIT;
                }
                else if (probabilityFromOdds[1] < prediction.DrawProbability - SafetyMargin * 1.25 &&
                    prediction.DrawProbability > 0.2670)
                {
                    betsPlaced[1] = Constants.UNIT;
                }
                else if (probabilityFromOdds[2] < prediction.AwayProbability - SafetyMargin * 1.50 &&
                    prediction.AwayProbability > 0.2460)
                {
                    betsPlaced[2] = Constants.UNIT;
                }

                // If no outcome passes, all stakes stay 0 and CalculateReturn still receives the
                // match.
                CalculateReturn(match.Result, currentOdds, prediction, betsPlaced);
            }
        }
    }
}
