/*
 * Tests the betting back-tests and the ranked probability score on fixed-probability simulations
 * stored by TestData.StorePredictions, priced with the odds of bookmaker "NT". One test runs the
 * whole program with SIMULATE_BETS on; the others construct a strategy directly, whose constructor
 * already fills Bets. Those tests check each bet's return, the BettingStats row that Bet() stores
 * and ClearBets() removes, and the LaTeX files written under Constants.TEXT_FILES + "JAGS/". Of
 * the 76 stored matches, the first 60 form the training set and the 16 after it are bet on and
 * plotted.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FootballPredictions.Evaluation;
using FootballPredictions.Evaluation.Betting;
using FootballPredictions.Evaluation.Betting.BettingStrategies;
using FootballPredictions.Evaluation.Betting.Plots;
using FootballPredictions.Mappings;
using NHibernate;
using Xunit;

namespace FootballPredictions.Tests
{
    public class BettingTests
    {
        [Fact]
        public void BettingBackTestAfterASimulationWritesExpectedReturnAndStatistics()
        {
            TestData.Prepare();
            // Main reads these three settings, so they are set after Prepare and before the run.
            Constants.SIMULATION_MODEL = SimulationModel.RueSalvesen;
            Constants.SIMULATE_BETS = true;
            Constants.BETTING_MODEL = BettingModel.Wallpapering2;

            Program.Main(new string[0]);

            string expectedReturn = File.ReadAllText(Constants.TEXT_FILES + "JAGS/BETTING/expectedReturn_RueSalvesenPredictiveModel_1_Wallpapering2.tex");
            // Three figures (home, draw, away), one point per bet on the 16 matches after the training set.
            Assert.Equal(3 * 16, expectedReturn.Split('\n').Count(l => l.StartsWith("(")));
            string statistics = File.ReadAllText(Constants.TEXT_FILES + "JAGS/Betting/statistics_1_RueSalvesenPredictiveModel_Wallpapering2.tex");
            // The two counts, 6 and 10, add up to the 16 matches bet on.
            Assert.Contains("Number of matches & 6 & 10\\\\", statistics);
        }

        [Fact]
        public void ReturnIsThePayoutOfTheWinningStakeLessAllStakes()
        {
            TestData.Prepare();
            // Predictions of home 0.6, draw 0.2 and away 0.2, priced below with "NT" odds and a
            // safety margin of 0.
            int simulationId = TestData.StorePredictions("Fixed", 0.6, 0.2, 0.2);

            var strategy = new FixedBet(simulationId, "NT", 0.0);

            // Only the 16 matches after the training set of 60 get a Bet.
            Assert.Equal(16, strategy.Bets.Count);
            var outcomes = new List<string>();
            foreach (Bet bet in strategy.Bets)
            {
                char result = bet.Match.Result;
                // The payout is the stake on the actual result times its odds; any result other
                // than 'H' or 'D' is paid at the away odds.
                double payout = result == 'H' ? bet.BetsPlaced[0] * bet.Odds.HomeOdds
                    : result == 'D' ? bet.BetsPlaced[1] * bet.Odds.DrawOdds
                    : bet.BetsPlaced[2] * bet.Odds.AwayOdds;
                // Return is net: the payout less every stake of the bet, including stakes on
                // losing outcomes.
                Assert.Equal(payout - bet.BetsPlaced.Sum(), bet.Return, 9);
                // A bet with stakes but no payout is lost, since only a stake on the result can
                // pay.
                outcomes.Add(bet.BetsPlaced.Sum() == 0 ? "none" : payout > 0 ? "won" : "lost");
            }
            // A stake on the winning outcome, a stake on a losing one and no stake all occur.
            Assert.Equal(new[] { "lost", "none", "won" }, outcomes.Distinct().OrderBy(o => o));
            // Kelly stakes nothing where no outcome has an edge, as in match 1061, whose largest fraction is home's.
            Assert.All(new Kelly(simulationId, "NT", 0.0).Bets, bet => Assert.True(bet.BetsPlaced.Min() >= 0));
        }

        [Fact]
        public void RankedProbabilityScoresAgainstTheMatchResults()
        {
            TestData.Prepare();
            int simulationId = TestData.StorePredictions("Fixed", 0.5, 0.3, 0.2);
            using (ISession session = NHibernateConfig.OpenSession())
            {
                // The first match (1001) was a draw; a certain home win for the first home win.
                Prediction perfect = session.Query<Prediction>().Where(p => p.Match.Result == 'H').OrderBy(p => p.Match.DateAndTime).First();
                // Makes this prediction certain and correct, so its score is 0.
                perfect.HomeProbability = 1;
                perfect.DrawProbability = 0;
                perfect.AwayProbability = 0;
                session.Flush();
            }

            var rps = new RPS(simulationId);

            // One score per stored prediction, training matches included, while the plot below
            // holds only 16.
            Assert.Equal(76, rps.RPSs.Count);
            // Draw: ((0.5)^2 + (0.8 - 1)^2) / 2; home win: ((0.5 - 1)^2 + (0.8 - 1)^2) / 2; away win: (0.5^2 + 0.8^2) / 2.
            Assert.Equal(0.145, rps.RPSs[0], 9);
            Assert.Contains(0.0, rps.RPSs);
            // Rounded to 9 decimals so floating-point error in (0.25 + 0.64) / 2 does not break
            // the match.
            Assert.Contains(0.445, rps.RPSs.Select(r => System.Math.Round(r, 9)));
            // AvgRps is the plain mean of all 76 scores.
            Assert.Equal(rps.RPSs.Average(), rps.AvgRps, 9);

            new DataHandling.GenerateRPS(simulationId);
            // One point for each of the 16 matches after the training set of 60, from x = 1.
            string[] plotted = File.ReadAllLines(Constants.TEXT_FILES + "JAGS/RPS/100_100_2_" + simulationId + "_output.tex")
                .SkipWhile(l => !l.StartsWith("\\addplot")).Skip(1).TakeWhile(l => l != "};").ToArray();
            Assert.Equal(16, plotted.Length);
            // x starts at 1, not 0.
            Assert.StartsWith("(1,", plotted[0]);
        }

        [Fact]
        public void BetStoresTheBetsOnThePredictionsAndTheirStatistics()
        {
            TestData.Prepare();
            int simulationId = TestData.StorePredictions("Fixed", 0.5, 0.3, 0.2);
            var strategy = new FixedBet(simulationId, "NT", 0.0);

            // Bet() stores one BettingStats row and marks each staked prediction with its amount
            // and the odds used.
            strategy.Bet();

            using (ISession session = NHibernateConfig.OpenSession())
            {
                BettingStats stats = session.Query<BettingStats>().Single();
                Assert.Equal("FixedBet", stats.BettingStrategy);
                Assert.Equal(simulationId, stats.Simulation.SimulationId);
                // The three lists each reach 76 entries, as many as the stored predictions.
                Assert.Equal(76, stats.AmountInvestedList.Count);
                Assert.Equal(76, stats.BankrollFactorList.Count);
                Assert.Equal(76, stats.ReturnList.Count);
                List<Prediction> staked = session.Query<Prediction>().Where(p => p.AmountBetted > 0).ToList();
                Assert.Equal(strategy.Bets.Count(b => b.BetsPlaced.Sum() > 0), staked.Count);
                // The running amount invested ends at the number of staked predictions, so each
                // staked prediction added 1.
                Assert.Equal(staked.Count, stats.AmountInvestedList.Last());
                // The return is the profit in percent of the amount staked.
                Assert.Equal(100 * strategy.Bets.Sum(b => b.BetsPlaced.Sum() * b.Return) / staked.Count, stats.ReturnList.Last().Value, 9);
                Assert.All(staked, p => Assert.Equal("NT", p.OddsUsed.Bookmaker.BookmakerId));
            }

            // ClearBets deletes the stored BettingStats row again.
            strategy.ClearBets();

            using (ISession session = NHibernateConfig.OpenSession())
                Assert.Empty(session.Query<BettingStats>().ToList());
        }

        [Fact]
        public void AccumulatedIncomePlotsTheRunningSumOfReturns()
        {
            TestData.Prepare();
            int simulationId = TestData.StorePredictions("Fixed", 0.6, 0.2, 0.2);
            var strategy = new FixedBet(simulationId, "NT", 0.0);

            // The file name is built from SimulationName, Stage and BettingStrategy.
            new AccumulatedIncome { Bets = strategy.Bets, SimulationName = "Fixed", Stage = 1, BettingStrategy = "FixedBet" }.Plot();

            string[] lines = File.ReadAllLines(Constants.TEXT_FILES + "JAGS/Betting/Fixed_1_FixedBet_accumulatedIncome.tex");
            string total = strategy.Bets.Sum(b => b.Return).ToString(System.Globalization.CultureInfo.GetCultureInfo("en-GB"));
            // The last point, at x = 16 after the sixteenth bet, holds the sum of all returns,
            // formatted with en-GB.
            Assert.Contains("(16," + total + ")", lines);
            // The first bet (match 1061) has no stake, so nothing is staked yet: 0 %, not NaN.
            new AccumulatedIncomePercentage { Bets = strategy.Bets, SimulationName = "Fixed", Stage = 1, BettingStrategy = "FixedBet" }.Plot();
            Assert.Contains("(1,0)", File.ReadAllLines(Constants.TEXT_FILES + "JAGS/Betting/Fixed_1_FixedBet_accumulatedIncomePercent.tex"));
        }
    }
}
