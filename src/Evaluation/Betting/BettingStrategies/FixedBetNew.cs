/*
 * Unit-stake strategy that compares predictions with bookmaker probabilities normalised to sum to
 * 1, and may back several outcomes of one match. Each outcome is tested on its own and needs a
 * predicted probability above the implied one by SafetyMargin for home, 1.25 × SafetyMargin for
 * draw and 1.5 × SafetyMargin for away.
 */
using FootballPredictions.DataHandling.PopulateDatabase;
using FootballPredictions.Mappings;
using NHibernate.Linq;
using System.Linq;

namespace FootballPredictions.Evaluation.Betting.BettingStrategies
{
    public class FixedBetNew : Betting
    {
        public FixedBetNew(int simulationNo, string bookmakerId, double safetyMargin)
        {
            BettingStrategy = "FixedBetNew";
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

                // Each 1/odds is divided by the sum of all three, which removes the bookmaker's
                // margin. Odds of 2.0, 3.5 and 4.0 give 0.5, 0.2857 and 0.25, summing to 1.0357,
                // so they become 0.4828, 0.2759 and 0.2414; with SafetyMargin 0.02, home is backed
                // only if its predicted probability exceeds 0.5028.
                if (probabilityFromOdds[0] < prediction.HomeProbability - SafetyMargin)
                {
                    betsPlaced[0] = Constants.UNIT;
                }
                if (probabilityFromOdds[1] < prediction.DrawProbability - SafetyMargin * 1.25)
                {
                    betsPlaced[1] = Constants.UNIT;
                }
                if (probabilityFromOdds[2] < prediction.AwayProbability - SafetyMargin * 1.5)
                {
                    betsPlaced[2] = Constants.UNIT;
                }

                CalculateReturn(match.Result, currentOdds, prediction, betsPlaced);
            }
        }
    }
}
