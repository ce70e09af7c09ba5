/*
 * Checks the database import. One test builds a fresh schema, loads the copied data folder, counts
 * the imported rows and checks one match in detail. The other drops a table and expects a restart
 * with table creation off to report the mismatch instead of importing. Both tests set the static
 * Constants flags before constructing NHibernateConfig, since in these tests that constructor is
 * where the schema and import happen.
 */
using System;
using System.IO;
using System.Linq;
using FootballPredictions.Mappings;
using NHibernate;
using Xunit;

namespace FootballPredictions.Tests
{
    public class DatabaseTests
    {
        [Fact]
        public void CreatesAndFillsTheDatabaseFromTheDataFolder()
        {
            // populated: false leaves the copy without a database file, so the import starts from
            // nothing; Prepare also clears both flags, which is why they are set again here.
            TestData.Prepare(populated: false);
            Constants.ADD_NEW_TABLE = true;
            Constants.UPDATE_DATABASE = true;

            new NHibernateConfig();

            using (ISession session = NHibernateConfig.OpenSession())
            {
                // Only teams whose stored name begins with a single quote are counted, so all four
                // must be stored that way.
                Assert.Equal(4, session.Query<Team>().Count(t => t.Name.StartsWith("'")));
                Assert.Equal(16, session.Query<Bookmaker>().Count());
                Assert.Equal(76, session.Query<Match>().Count());
                // match_1001.txt ends its first line with '1 : 1'.
                Match first = session.Get<Match>(1001);
                Assert.Equal(new[] { 1, 1 }, new[] { first.HomeGoals, first.AwayGoals });
                // 'D' is the draw code, matching the 1 : 1 score.
                Assert.Equal('D', first.Result);
                Assert.Equal(new DateTime(2013, 3, 16, 18, 0, 0), first.DateAndTime);
                // Each of these bookmakers must cover all 76 matches; Distinct stops a match with
                // several odds rows for one bookmaker from counting twice.
                foreach (string bookmaker in new[] { "B365", "PS", "NT" })
                    Assert.Equal(76, session.Query<Odds>().Where(o => o.Bookmaker.BookmakerId == bookmaker).Select(o => o.Match.MatchId).Distinct().Count());
                // The first row of langoddsenOdds.csv: Rosenborg - Molde, home 1,64.
                Assert.Equal(1.64, session.Query<Odds>().Single(o => o.Match.MatchId == 1001 && o.Bookmaker.BookmakerId == "NT").HomeOdds);
                // Two team rows per match: 76 × 2 = 152.
                Assert.Equal(152, session.Query<TeamMatch>().Count());
                // 22 player rows per match: 76 × 22 = 1672.
                Assert.Equal(76 * 22, session.Query<PlayerMatch>().Count());
                Assert.Equal(152, session.Query<ProbableLineUp>().Count());
            }
            // Every input file read by the import is closed again.
            Assert.Empty(TestData.OpenFiles());
        }

        [Fact]
        public void SchemaThatDoesNotMatchIsReportedAndNotFilled()
        {
            // The schema is first built in full, then Odds is dropped so the database no longer
            // matches the mappings.
            TestData.Prepare(populated: false);
            Constants.ADD_NEW_TABLE = true;
            new NHibernateConfig();
            using (ISession session = NHibernateConfig.OpenSession())
                session.CreateSQLQuery("DROP TABLE Odds").ExecuteUpdate();

            Constants.ADD_NEW_TABLE = false;
            Constants.UPDATE_DATABASE = true;
            // The failure is expected on the console rather than thrown; restoring the writer in
            // finally keeps later tests on the real console even if the constructor throws.
            var output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                new NHibernateConfig();
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Contains("Schema validation failed", output.ToString());
            // No matches at all shows the import was skipped after validation failed.
            using (ISession session = NHibernateConfig.OpenSession())
                Assert.Equal(0, session.Query<Match>().Count());
        }
    }
}
