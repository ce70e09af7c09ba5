/*
 * Runs the predictive models end to end through Program.Main and checks what they store: one
 * Simulation named after the model, predictions whose three probabilities sum to one, separate
 * team strengths and results. Other tests run one match at a time and recompute a stored strength
 * from the JAGS CODA files, shorten the season by deleting its last matches, and make JAGS reject
 * a bad model definition. Each test first calls TestData.Prepare for a fresh populated database
 * and small sampling settings in the static Constants, then changes only the settings it needs
 * before running.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using FootballPredictions.JAGS;
using FootballPredictions.JAGS.DixonColesDynamic;
using FootballPredictions.JAGS.RueSalvesen;
using FootballPredictions.Mappings;
using NHibernate;
using Xunit;

namespace FootballPredictions.Tests
{
    public class ModelTests
    {
        /// <summary>
        /// Loads all predictions of one simulation into a list so the assertions can walk it
        /// several times.
        /// </summary>
        private static List<Prediction> PredictionsOf(ISession session, int simulationId)
        {
            return session.Query<Prediction>().Where(p => p.Simulation.SimulationId == simulationId).ToList();
        }

        [Fact]
        public void SeasonSimulationStoresAPredictionStrengthsAndResultPerMatch()
        {
            TestData.Prepare();
            Constants.SIMULATION_MODEL = SimulationModel.RueSalvesen;

            Program.Main(new string[0]);

            using (ISession session = NHibernateConfig.OpenSession())
            {
                Simulation simulation = session.Query<Simulation>().Single();
                Assert.Equal("RueSalvesenPredictiveModel", simulation.Name);
                List<Prediction> predictions = PredictionsOf(session, simulation.SimulationId);
                // The season run is expected to predict all 76 matches, not only the 61 to 62
                // range that Prepare sets for per-match runs.
                Assert.Equal(76, predictions.Select(p => p.Match.MatchId).Distinct().Count());
                // The probabilities must add up to one to 9 decimal places.
                Assert.All(predictions, p => Assert.Equal(1.0, p.HomeProbability + p.DrawProbability + p.AwayProbability, 9));
                // 152 = 76 × 2: every prediction gets its own home and away strength rows, none
                // shared.
                Assert.Equal(152, predictions.SelectMany(p => new[] { p.HomeStrength.TeamStrengthId, p.AwayStrength.TeamStrengthId }).Distinct().Count());
                Assert.All(predictions, p => Assert.NotNull(p.Result));
            }
            // The output handler closes the CODA files of every chain.
            Assert.Empty(TestData.OpenFiles());
        }

        /// <summary>
        /// The other models run the same way and are told apart by the Simulation name each stores;
        /// only the count and probability sum are checked.
        /// </summary>
        [Theory]
        [InlineData(SimulationModel.DixonColes, "DixonColesDynamicPredictiveModel")]
        [InlineData(SimulationModel.DixonColesIndividual, "IndividualDixonColesDynamicPredictiveModel")]
        [InlineData(SimulationModel.GoalScaledRueSalvesen, "GoalScaledRueSalvesenPredictiveModel")]
        [InlineData(SimulationModel.DataIntensiveScaledAttackAndDefence, "DataIntensiveRueSalvesenPredictiveModel")]
        public void EveryPredictiveModelRunsForTheSeason(SimulationModel model, string name)
        {
            TestData.Prepare();
            Constants.SIMULATION_MODEL = model;

            Program.Main(new string[0]);

            using (ISession session = NHibernateConfig.OpenSession())
            {
                Simulation simulation = session.Query<Simulation>().Single();
                Assert.Equal(name, simulation.Name);
                List<Prediction> predictions = PredictionsOf(session, simulation.SimulationId);
                Assert.Equal(76, predictions.Count);
                Assert.All(predictions, p => Assert.Equal(1.0, p.HomeProbability + p.DrawProbability + p.AwayProbability, 9));
            }
        }

        [Fact]
        public void PerMatchSimulationStoresOnePredictionPerMatchWithTheStrengthOfItsRound()
        {
            TestData.Prepare();
            Constants.SIMULATION_MODEL = SimulationModel.RueSalvesen;
            // Per-match mode simulates each match from SIMULATION_START_MATCH to
            // SIMULATION_END_MATCH, 61 and 62 after Prepare, whose ids are 1061 and 1062.
            Constants.SEASON_SIMULATION = false;

            Program.Main(new string[0]);

            using (ISession session = NHibernateConfig.OpenSession())
            {
                List<Prediction> predictions = PredictionsOf(session, session.Query<Simulation>().Single().SimulationId);
                Assert.Equal(new[] { 1061, 1062 }, predictions.Select(p => p.Match.MatchId).OrderBy(id => id));

                // The CODA files are those of the last run, match 62: its home team's attack in the
                // round it plays that match is the mean over both chains.
                List<Match> matches = session.Query<Match>().OrderBy(m => m.DateAndTime).ToList();
                // Index 61 is the 62nd match by date, the last one simulated.
                Match match = matches[61];
                // The round is one more than the home team's earlier matches; if it played in 30
                // of the first 61, the round is 31.
                int round = matches.Take(61).Count(m => m.HomeTeam.TeamId == match.HomeTeam.TeamId || m.AwayTeam.TeamId == match.HomeTeam.TeamId) + 1;
                // Teams are numbered in the order they first appear, which is their id here.
                string node = "attack[" + match.HomeTeam.TeamId + "," + round + "]";
                // Each chain's index line gives the node's first line in its chain file; 100
                // samples from there are summed per chain, and dividing the two-chain total by 200
                // gives the mean. Chain lines hold the iteration and value separated by two
                // spaces, so Split(' ') leaves the value at index 2.
                double expected = Enumerable.Range(0, 2).Select(chain =>
                {
                    string[] index = File.ReadAllLines(Constants.TEXT_FILES + "JAGS/CODA" + chain + "index.txt").Single(l => l.StartsWith(node + " ")).Split(' ');
                    return File.ReadAllLines(Constants.TEXT_FILES + "JAGS/CODA" + chain + "chain1.txt")
                        .Skip(int.Parse(index[1]) - 1).Take(100).Sum(l => double.Parse(l.Split(' ')[2], CultureInfo.InvariantCulture));
                }).Sum() / 200;
                Assert.Equal(expected, predictions.Single(p => p.Match.MatchId == 1062).HomeStrength.Attack, 9);
            }
        }

        /// <summary>
        /// Deletes the matches after the given one through the session, with the rows that refer to them.
        /// </summary>
        private static void DeleteMatchesAfter(int matchId)
        {
            // Rows are removed in this order so each row referring to a player, team or match row
            // goes before the row it refers to; ToList loads each set before deleting it entity by
            // entity, and one commit applies all of it.
            using (ISession session = NHibernateConfig.OpenSession())
            using (ITransaction transaction = session.BeginTransaction())
            {
                session.Query<PlayerMatch>().Where(pm => pm.TeamMatch.Match.MatchId > matchId).ToList().ForEach(session.Delete);
                session.Query<TeamMatch>().Where(tm => tm.Match.MatchId > matchId).ToList().ForEach(session.Delete);
                session.Query<ProbableLineUp>().Where(l => l.Match.MatchId > matchId).ToList().ForEach(session.Delete);
                session.Query<Odds>().Where(o => o.Match.MatchId > matchId).ToList().ForEach(session.Delete);
                session.Query<Match>().Where(m => m.MatchId > matchId).ToList().ForEach(session.Delete);
                transaction.Commit();
            }
        }

        [Fact]
        public void AStageWithFewerOrUnevenRoundsIsModelled()
        {
            TestData.Prepare();

            // Without the last round every team plays 37 rounds; deleting its matches leaves the stage and teams.
            DeleteMatchesAfter(1074);
            using (ISession session = NHibernateConfig.OpenSession())
            {
                Assert.Equal(4, session.Query<Team>().Count());
                Assert.Equal(1, session.Query<Stage>().Count());
            }
            // Every model must count 37 rounds on the shortened data and build the data for match
            // 61 without throwing.
            foreach (PredictiveModel model in new PredictiveModel[] { new RueSalvesenPredictiveModel(), new DixonColesDynamicPredictiveModel(),
                         new IndividualDixonColesDynamicPredictiveModel(), new GoalScaledRueSalvesenPredictiveModel(), new DataIntensiveRueSalvesenPredictiveModel() })
            {
                Assert.Equal(37, model.NoRounds);
                model.GetMatchSpecificJagsData(61);
            }
            // A Dixon-Coles run for match 61 alone must then finish on the same data.
            Constants.SIMULATION_MODEL = SimulationModel.DixonColes;
            Constants.SEASON_SIMULATION = false;
            Constants.SIMULATION_END_MATCH = 61;
            Program.Main(new string[0]);

            // Without match 1074 two teams play 37 rounds and two 36.
            DeleteMatchesAfter(1073);
            // With two teams at 37 rounds and two at 36, the models still report 37.
            Assert.Equal(37, new DataIntensiveRueSalvesenPredictiveModel().NoRounds);
            Assert.Equal(37, new IndividualDixonColesDynamicPredictiveModel().NoRounds);
            Constants.SIMULATION_MODEL = SimulationModel.RueSalvesen;
            Constants.SEASON_SIMULATION = true;
            // A season run of Rue-Salvesen then covers the 73 matches that are left.
            Program.Main(new string[0]);

            using (ISession session = NHibernateConfig.OpenSession())
            {
                // The per-match Dixon-Coles run stored one prediction, for match 61, and the
                // season run one for each of the 73 remaining matches.
                Assert.Equal(1061, session.Query<Prediction>().Single(p => p.Simulation.Name == "DixonColesDynamicPredictiveModel").Match.MatchId);
                Assert.Equal(73, session.Query<Prediction>().Count(p => p.Simulation.Name == "RueSalvesenPredictiveModel"));
            }
        }

        /// <summary>
        /// The model text uses lambda without defining it, so JAGS rejects it; Initialize runs in
        /// the constructor, so constructing this class is what fails.
        /// </summary>
        private class BrokenSimulation : SeasonSimulator
        {
            public BrokenSimulation()
            {
                ModelDefinitionName = "Broken";
                ModelDefinitionDefinition = "model { goalsScored[1, 1] ~ dpois(lambda) }";
                Initialize(new RueSalvesenPredictiveModel());
            }
        }

        [Fact]
        public void AFailingJagsRunStopsWithJagsMessage()
        {
            TestData.Prepare();

            // Any exception type is accepted; only its message must carry the JAGS error text.
            Exception error = Assert.ThrowsAny<Exception>(() => new BrokenSimulation());

            Assert.Contains("Unknown variable lambda", error.Message);
        }
    }
}
