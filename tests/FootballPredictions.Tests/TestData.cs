/*
 * Prepares isolated test runs: each call copies the repository's data folder into a new temporary
 * directory, points the static Constants at it with small simulation settings and can supply a
 * database filled by the import. The first populated call runs the import and saves the resulting
 * database, and later populated calls copy that file instead of importing again. Helpers store
 * fake predictions, list files this process still holds open under the data folder, and write CODA
 * index and chain files in the layout the model code reads.
 */
using System;
using System.IO;
using System.Linq;
using FootballPredictions;
using FootballPredictions.Mappings;
using NHibernate;
using Xunit;

// The program keeps its settings and session factory in static fields, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FootballPredictions.Tests
{
    /// <summary>
    /// Gives each test its own copy of the shipped data folder and database, with small MCMC settings.
    /// </summary>
    public static class TestData
    {
        /// <summary>
        /// Path of a database filled once by the import; null until the first populated Prepare,
        /// then copied by every later one in the process.
        /// </summary>
        private static string populatedDatabase;

        public static string Prepare(bool populated = true)
        {
            string root = AppContext.BaseDirectory;
            // Walks up from the build output directory to the nearest ancestor holding data/1.
            while (!Directory.Exists(Path.Combine(root, "data", "1")))
                root = Path.GetDirectoryName(root);
            // A new GUID-named folder per call keeps tests from seeing each other's files.
            string folder = Path.Combine(Path.GetTempPath(), "fp-" + Guid.NewGuid().ToString("N"));
            // Folders the program writes into are made up front; both Betting spellings are
            // created so each exists on case-sensitive file systems.
            foreach (string sub in new[] { "JAGS/RPS", "JAGS/Comparison", "JAGS/Betting", "JAGS/BETTING", "1/FormattedFiles" })
                Directory.CreateDirectory(Path.Combine(folder, sub));
            foreach (string file in Directory.GetFiles(Path.Combine(root, "data", "1"), "*", SearchOption.AllDirectories)
                         .Where(f => !f.Contains("FormattedFiles")))
            {
                // Paths stay relative to data, so data/1/x lands at folder/1/x.
                string target = Path.Combine(folder, Path.GetRelativePath(Path.Combine(root, "data"), file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }

            // The trailing slash is needed because other paths are built by appending to it, as in
            // TEXT_FILES + "JAGS/CODA".
            Constants.TEXT_FILES = folder + "/";
            Constants.DATABASE = folder + "/test.db";
            Constants.STAGE_ID = 1;
            Constants.SIMULATION_MODEL = SimulationModel.NoSimulation;
            Constants.SEASON_SIMULATION = true;
            // 60 training matches, then matches 61 and 62 simulated, with 100 burn-in and 100
            // samples on 2 chains to keep runs short.
            Constants.SIZE_OF_TRAINING_SET = 60;
            Constants.SIMULATION_START_MATCH = 61;
            Constants.SIMULATION_END_MATCH = 62;
            Constants.BURN_IN = 100;
            Constants.SAMPLE_COUNT = 100;
            Constants.SAMPLES_AFTER_THINNING = 100;
            Constants.CHAINS = 2;
            Constants.SIMULATE_BETS = false;
            Constants.GENERATE_RPS = false;
            Constants.BOOKMAKER_ID = "NT";
            Constants.SAFETY_MARGIN = 0.0;

            // After the first populated call the saved database is copied in, so both flags below
            // stay false and NHibernateConfig only opens it; on the first call they are true and
            // the import builds it.
            if (populated && populatedDatabase != null)
                File.Copy(populatedDatabase, Constants.DATABASE);
            Constants.ADD_NEW_TABLE = populated && populatedDatabase == null;
            Constants.UPDATE_DATABASE = Constants.ADD_NEW_TABLE;
            if (populated)
            {
                new NHibernateConfig();
                if (populatedDatabase == null)
                {
                    populatedDatabase = Path.Combine(Path.GetTempPath(), "fp-populated-" + Guid.NewGuid().ToString("N") + ".db");
                    File.Copy(Constants.DATABASE, populatedDatabase);
                }
            }
            // Both flags are cleared so any NHibernateConfig built later by the program uses the
            // existing database without creating tables or importing.
            Constants.ADD_NEW_TABLE = false;
            Constants.UPDATE_DATABASE = false;
            return folder;
        }

        /// <summary>
        /// Stores a simulation with one prediction per match, in date order, with the given
        /// probabilities; the team strengths count up with the match index.
        /// </summary>
        public static int StorePredictions(string name, double home, double draw, double away)
        {
            using (ISession session = NHibernateConfig.OpenSession())
            using (ITransaction transaction = session.BeginTransaction())
            {
                var simulation = new Simulation { Name = name };
                session.Save(simulation);
                // One 1–0 Result row is shared by every prediction.
                var result = new Result { HomeGoals = 1, AwayGoals = 0 };
                session.Save(result);
                int index = 0;
                foreach (Match match in session.Query<Match>().OrderBy(m => m.DateAndTime).ToList())
                {
                    // The strengths encode the match index: the 5th match by date gets home attack
                    // 4 and defence -4, away attack 104 and defence -104.
                    var homeStrength = new TeamStrength { Attack = index, Defence = -index };
                    var awayStrength = new TeamStrength { Attack = 100 + index, Defence = -100 - index };
                    session.Save(homeStrength);
                    session.Save(awayStrength);
                    session.Save(new Prediction
                    {
                        Simulation = simulation, Match = match, Result = result,
                        HomeStrength = homeStrength, AwayStrength = awayStrength,
                        HomeProbability = home, DrawProbability = draw, AwayProbability = away
                    });
                    index++;
                }
                transaction.Commit();
                return simulation.SimulationId;
            }
        }

        /// <summary>
        /// The files under the data folder that this process still holds open, the database left out.
        /// </summary>
        public static string[] OpenFiles()
        {
            // Each entry in Linux's /proc/self/fd is a link to something the process has open;
            // entries that are not links give null and are dropped, as are targets outside
            // TEXT_FILES and the database.
            return Directory.GetFiles("/proc/self/fd").Select(fd => new FileInfo(fd).LinkTarget)
                .Where(target => target != null && target.StartsWith(Constants.TEXT_FILES) && !target.Contains(".db")).ToArray();
        }

        /// <summary>
        /// Writes CODA index and chain files as JAGS does: one node, one file pair per chain.
        /// </summary>
        public static void WriteCoda(string node, params double[][] chains)
        {
            for (int chain = 0; chain < chains.Length; chain++)
            {
                double[] values = chains[chain];
                File.WriteAllText(Constants.TEXT_FILES + "JAGS/CODA" + chain + "index.txt",
                    "other[1,1] 1 " + values.Length + "\n" + node + " " + (values.Length + 1) + " " + 2 * values.Length + "\n");
                File.WriteAllLines(Constants.TEXT_FILES + "JAGS/CODA" + chain + "chain1.txt",
                    values.Select((v, i) => (i + 1) + "  -1").Concat(values.Select((v, i) => (i + 1) + "  " + v.ToString(System.Globalization.CultureInfo.InvariantCulture))));
            }
        }
    }
}
