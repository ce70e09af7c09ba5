/*
 * Drives the analysis and plotting code end to end: each test resets data and settings through
 * TestData.Prepare, runs one analysis class, and checks the database rows or the LaTeX files it
 * writes under Constants.TEXT_FILES + "JAGS/". Constants are shared statics, so each test sets the
 * values it needs after Prepare and before the code that reads them. Several tests end by
 * asserting TestData.OpenFiles() is empty, which fails if a reader leaves a file open, also on a
 * path that throws. The evaluation tests get their simulation from TestData.StorePredictions,
 * whose returned id appears in the queries and file names.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using FootballPredictions.DataHandling;
using FootballPredictions.DataHandling.PopulateDatabase;
using FootballPredictions.Evaluation;
using FootballPredictions.JAGS;
using FootballPredictions.Mappings;
using NHibernate;
using Xunit;
using PlotMonitorValues = FootballPredictions.DataHandling.Plots.PlotMonitorValues;
using PlotTeamStrength = FootballPredictions.DataHandling.Plots.PlotTeamStrength;

namespace FootballPredictions.Tests
{
    public class AnalysisTests
    {
        [Fact]
        public void UpcomingFixturesAreAddedWithTheirLineUpsAndPredicted()
        {
            TestData.Prepare();

            new PopulateUpcomingMatches();
            Assert.Empty(TestData.OpenFiles());
            // Main picks the simulation class from this static, so it has to be set before the
            // call; the fixtures added above are then among the matches it predicts.
            Constants.SIMULATION_MODEL = SimulationModel.DataIntensiveScaledAttack;
            Program.Main(new string[0]);

            using (ISession session = NHibernateConfig.OpenSession())
            {
                Match upcoming = session.Get<Match>(1077);
                // The fixture's result is 'N', which RPS.Score counts as none of home, draw or
                // away.
                Assert.Equal('N', upcoming.Result);
                Assert.Equal(4, upcoming.HomeTeam.TeamId);
                Assert.Equal(new System.DateTime(2013, 12, 7), upcoming.DateAndTime);
                Assert.NotNull(session.Get<Match>(1078));
                var lineUps = session.Query<ProbableLineUp>().Where(l => l.Match.MatchId == 1077).ToList();
                // Assert.Equal on sequences compares in order, so the line-ups must come back with
                // player 400 before player 100.
                Assert.Equal(new[] { 400, 100 }, lineUps.Select(l => l.Player1.PlayerId));
                // The fixtures have line-ups but no TeamMatch, and the data-intensive model predicts them.
                var predictions = session.Query<Prediction>().Where(p => p.Match.MatchId > 1076).ToList();
                // Sorted before comparing so query order does not matter; exactly these two
                // fixtures, and no other match above 1076, must have predictions.
                Assert.Equal(new[] { 1077, 1078 }, predictions.Select(p => p.Match.MatchId).OrderBy(id => id));
                // The three probabilities of each prediction must sum to 1 after rounding to 9
                // decimals.
                Assert.All(predictions, p => Assert.Equal(1.0, p.HomeProbability + p.DrawProbability + p.AwayProbability, 9));
            }
        }

        [Fact]
        public void BurnInPlotsChainZeroAfterTheSkippedLines()
        {
            TestData.Prepare(populated: false);
            // Line i holds i and i * 0.5, so each plotted value can be traced back to its line.
            File.WriteAllLines(Constants.TEXT_FILES + "JAGS/CODA0chain1.txt", Enumerable.Range(1, 152100).Select(i => i + "  " + i * 0.5));

            new PlotBurnIn().WriteSamplesToTex();
            Assert.Empty(TestData.OpenFiles());

            string[] lines = File.ReadAllLines(Constants.TEXT_FILES + "JAGS/100_100_2_burnInTest.tex");
            Assert.Contains("(0,76000.5)", lines);
            Assert.Contains("(90,76045.5)", lines);
        }

        [Fact]
        public void MonitorValuesPlotsEachChainOfOneNode()
        {
            TestData.Prepare(populated: false);
            // Matches the three samples per chain written next; the autocorrelation test shows
            // that asking for more samples than a chain holds fails.
            Constants.SAMPLES_AFTER_THINNING = 3;
            TestData.WriteCoda("attack[1,5]", new[] { 0.25, 0.5, 0.75 }, new[] { 1.5, 2.5, 3.5 });

            // Node attack[1,5] is found by name and indices in the CODA index written by
            // WriteCoda.
            new PlotMonitorValues("attack", 1, 5).CreatePlot();

            string trace = File.ReadAllText(Constants.TEXT_FILES + "JAGS/monitorValuePlot_100_1_1_5_attack.tex");
            // The first chain's three samples at x = 0, 1, 2, then the second chain as a new green
            // addplot restarting at x = 0.
            Assert.Contains("(0,0.25) \n(1,0.5) \n(2,0.75) \n}; \n\\addplot [color=green] plot coordinates { \n(0,1.5)", trace);
            // The same call also writes a distribution plot beside the trace.
            Assert.True(File.Exists(Constants.TEXT_FILES + "JAGS/distributionPlot_100_1_1_5_attack.tex"));
            // A node that is not in the CODA index is not plotted from another node's samples.
            Assert.Throws<System.ArgumentException>(() => new PlotMonitorValues("attack", 2, 5).CreatePlot());
            Assert.Empty(TestData.OpenFiles());
        }

        [Fact]
        public void AutocorrelationOfOneNodeByLag()
        {
            TestData.Prepare(populated: false);
            Constants.SAMPLES_AFTER_THINNING = 6;
            // A single chain alternating around its mean 1.5, so each deviation of +0.5 is
            // followed by -0.5 and the reverse.
            TestData.WriteCoda("attack[2,3]", new[] { 1.0, 2.0, 1.0, 2.0, 1.0, 2.0 });

            new Autocorrelation("attack", 2, 3, 2).CreatePlot();

            // Takes the first two coordinate lines "(x,y)" and parses y with the invariant
            // culture, splitting on ',' and ')'.
            double[] byLag = File.ReadAllLines(Constants.TEXT_FILES + "JAGS/autocorrelation_100_1_2_3_attack.tex")
                .Where(l => l.StartsWith("(")).Take(2).Select(l => double.Parse(l.Split(',', ')')[1], CultureInfo.InvariantCulture)).ToArray();
            // The series against itself gives 1; shifted by one step, every pair has opposite
            // deviations, giving -1.
            Assert.Equal(1.0, byLag[0], 9);
            Assert.Equal(-1.0, byLag[1], 9);
            // attack[2,4] is not in the CODA index, so the lookup fails rather than plotting
            // another node.
            Assert.Throws<System.ArgumentException>(() => new Autocorrelation("attack", 2, 4, 2).CreatePlot());
            // A chain shorter than the samples asked for fails, and its file is closed all the same.
            Constants.SAMPLES_AFTER_THINNING = 7;
            Assert.ThrowsAny<System.Exception>(() => new Autocorrelation("attack", 2, 3, 2).CreatePlot());
            Assert.Empty(TestData.OpenFiles());
        }

        [Fact]
        public void TeamStrengthPlotsTheTeamsStrengthInEachOfItsMatches()
        {
            TestData.Prepare();
            int simulationId = TestData.StorePredictions("Fixed", 0.5, 0.3, 0.2);

            // The file name joins the team, the stage id 1 and "Fixed", the name passed to
            // StorePredictions.
            new PlotTeamStrength { TeamName = "Molde", StageId = 1, SimulationId = simulationId }.Plot();

            string plot = File.ReadAllText(Constants.TEXT_FILES + "JAGS/teamStrength_Molde_1_Fixed.tex");
            // Molde is the away side of the first match (index 0) and at home in the fourth (index 3).
            Assert.Contains("(20,100.000)\n(21,3.000)", plot);
            // The same values appear again with the sign flipped, in a second series.
            Assert.Contains("(20,-100.000)\n(21,-3.000)", plot);
        }

        [Fact]
        public void PredictionsAreComparedWithMarginFreeOdds()
        {
            TestData.Prepare();
            int simulationId = TestData.StorePredictions("Fixed", 0.5, 0.3, 0.2);
            string file = Constants.TEXT_FILES + "JAGS/Comparison/" + simulationId + "_NT_comparison.tex";
            // The first match, stored first, is moved after the season: it is plotted last.
            using (ISession session = NHibernateConfig.OpenSession())
            {
                // Match 1001 keeps the lowest id but now has the latest date, so finding it at x =
                // 75, the last point, shows the points are ordered by date rather than by id or
                // storage order.
                session.Get<Match>(1001).DateAndTime = new System.DateTime(2014, 1, 1);
                session.Flush();
            }

            new DataHandling.Plots.PredictionsAndOddsComparison().Compare("NT", simulationId);
            string plots = File.ReadAllText(file);
            // The class of the same name in DataHandling writes to the same file; comparing with
            // the text saved from the Plots class shows both give identical output.
            new DataHandling.PredictionsAndOddsComparison().Compare("NT", simulationId);

            Assert.Equal(plots, File.ReadAllText(file));
            // First match: NT odds 1,64 / 3,77 / 4,11 give home (1 / 1.64) / (1 / 1.64 + 1 / 3.77 + 1 / 4.11).
            double home = (1 / 1.64) / (1 / 1.64 + 1 / 3.77 + 1 / 4.11);
            // Formatted with the en-GB culture, whose decimal point is '.', so the text matches
            // the number as the plot writes it.
            Assert.Contains("(75," + home.ToString(CultureInfo.GetCultureInfo("en-GB")) + ")", plots);
            // Split yields one more piece than there are separators, so subtracting 1 counts the
            // six \addplot commands.
            Assert.Equal(6, plots.Split("\\addplot").Length - 1);
        }

        [Fact]
        public void RpsFiguresAreCombinedIntoOne()
        {
            TestData.Prepare();
            int first = TestData.StorePredictions("Fixed", 0.5, 0.3, 0.2);
            int second = TestData.StorePredictions("Fixed", 0.2, 0.3, 0.5);
            // Each call writes "100_100_2_<id>_output.tex" under JAGS/RPS, the names handed to the
            // combiner next.
            new GenerateRPS(first);
            new GenerateRPS(second);

            CombineRPSPlots.CombinePlotsRPS(new[] { "100_100_2_" + first + "_output.tex", "100_100_2_" + second + "_output.tex" });

            Assert.Empty(TestData.OpenFiles());
            // The combined file name is "combinedRPSSim" followed by the two ids joined with no
            // separator.
            string combined = File.ReadAllText(Constants.TEXT_FILES + "JAGS/RPS/combinedRPSSim" + first + second + ".tex");
            // Two plots per simulation, its scores and its average, in the order the legend below
            // lists them.
            Assert.Equal(4, combined.Split("\\addplot").Length - 1);
            Assert.Contains("\\legend{SimulationId" + first + ",Avg " + first + ",SimulationId" + second + ",Avg " + second + ",}", combined);
        }

        [Fact]
        public void CombinedSimulationAveragesThePredictions()
        {
            TestData.Prepare();
            int first = TestData.StorePredictions("Fixed", 0.5, 0.3, 0.2);
            int second = TestData.StorePredictions("Fixed", 0.2, 0.3, 0.5);
            // The second run lists match 1002 before 1001, whose prediction differs.
            using (ISession session = NHibernateConfig.OpenSession())
            {
                // Ordered by PredictionId, these are the second simulation's first two stored
                // predictions; swapping their matches puts match 1001 on the second row, which
                // then gets home 0.8 and away 0.1.
                var rows = session.Query<Prediction>().Where(p => p.Simulation.SimulationId == second).OrderBy(p => p.PredictionId).Take(2).ToList();
                Match firstMatch = rows[0].Match;
                rows[0].Match = rows[1].Match;
                rows[1].Match = firstMatch;
                rows[1].HomeProbability = 0.8;
                rows[1].AwayProbability = 0.1;
                session.Flush();
            }

            // The averages below only hold if predictions are paired by match, not by position.
            new CombineSimulations(new[] { first, second }).Combine();

            using (ISession session = NHibernateConfig.OpenSession())
            {
                // The combined simulation is the one with the highest id, stored last.
                Simulation combined = session.Query<Simulation>().OrderByDescending(s => s.SimulationId).First();
                // The new simulation records 4 chains for the two runs combined.
                Assert.Equal(4, combined.Chains);
                var predictions = session.Query<Prediction>().Where(p => p.Simulation.SimulationId == combined.SimulationId).ToList();
                // One averaged prediction per match: 76, not 152.
                Assert.Equal(76, predictions.Count);
                // Other matches: home (0.5 + 0.2) / 2 = 0.35, draw 0.3, away (0.2 + 0.5) / 2 =
                // 0.35.
                Assert.All(predictions.Where(p => p.Match.MatchId != 1001), p => Assert.Equal(new[] { 0.35, 0.3, 0.35 },
                    new[] { p.HomeProbability, p.DrawProbability, p.AwayProbability }.Select(x => System.Math.Round(x, 9))));
                Prediction match1001 = predictions.Single(p => p.Match.MatchId == 1001);
                // Match 1001: home (0.5 + 0.8) / 2 = 0.65, draw 0.3, away (0.2 + 0.1) / 2 = 0.15;
                // rounding to 9 decimals absorbs floating-point error.
                Assert.Equal(new[] { 0.65, 0.3, 0.15 },
                    new[] { match1001.HomeProbability, match1001.DrawProbability, match1001.AwayProbability }.Select(x => System.Math.Round(x, 9)));
            }
        }
    }
}
