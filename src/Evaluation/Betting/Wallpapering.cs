/*
 * Backtests a rule that backs at most one outcome per match with one UNIT, chosen from the
 * predicted probabilities, and adds the return computed from the bookmaker's first matching odds
 * row to Incomes.
 */
using System;
using System.Linq;
using FootballPredictions.Mappings;
using NHibernate.Linq;

namespace FootballPredictions.Evaluation.Betting
{
    public class Wallpapering : Betting
    {
        public Wallpapering(int simulationNo, string bookmakerId, double safetyMargin)
        {
            Init(simulationNo, bookmakerId, safetyMargin);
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
                double[] marketProbabilities = new[]
                    {
                        (1/odds.HomeOdds)/(1/odds.HomeOdds + 1/odds.DrawOdds + 1/odds.AwayOdds),
                        (1/odds.DrawOdds)/(1/odds.HomeOdds + 1/odds.DrawOdds + 1/odds.AwayOdds),
                        (1/odds.AwayOdds)/(1/odds.HomeOdds + 1/odds.DrawOdds + 1/odds.AwayOdds)
                    };

                // A draw probability above 0.27 takes the bet regardless of the others; otherwise
                // the strictly most likely of home and away is backed. With home and away tied at
                // 0.4 and draw at 0.2, neither strict comparison holds and placedBets stays all
                // zero.
                if (p.DrawProbability > 0.27)
                {
                    placedBets[1] = Constants.UNIT;
                }
                else if (p.HomeProbability > Math.Max(p.DrawProbability, p.AwayProbability))
                {
                    placedBets[0] = Constants.UNIT;
                }
                else if (p.AwayProbability > Math.Max(p.HomeProbability, p.DrawProbability))
                {
                    placedBets[2] = Constants.UNIT;
                }

                // A return is added even when no stake was placed, so each call adds one entry to
                // Incomes.
                Incomes.Add(CalculateReturn(match.Result, odds, placedBets));
            }
        }
    }
}
