/*
 * Reads the upcoming fixtures of the current stage from a CSV file and stores each one as a Match
 * with its two probable line-ups. Each line is handled in its own transaction. The match is saved
 * first, then the home and away ProbableLineUp rows, which refer back to it through session.Get on
 * the same session. The file has no header line, and every line must have at least 28
 * comma-separated fields.
 */
using System;
using System.Collections.Generic;
using FootballPredictions.Mappings;
using NHibernate;
using System.IO;
using NHibernate.Linq;
using System.Globalization;

namespace FootballPredictions.DataHandling.PopulateDatabase
{
    public class PopulateUpcomingMatches
    {
        public PopulateUpcomingMatches()
        {

            using var file = new StreamReader(
                Constants.TEXT_FILES + Constants.STAGE_ID + "/upcomingFixtures.csv");

            using (ISession session = NHibernateConfig.OpenSession())
            {
                String line = "";

                while ((line = file.ReadLine()) != null)
                {
                    // Fields 0 to 2 are the match, home team and away team ids. Fields 3 and 4 are
                    // not read, and field 5 is the date.
                    var fields = line.Split(',');
                    int matchId = Convert.ToInt32(fields[0]);
                    int homeTeamId = Convert.ToInt32(fields[1]);
                    int awayTeamId = Convert.ToInt32(fields[2]);
                    // Goals start at zero, and Result is set to 'N' below. Betting.CalculateReturn
                    // only counts a payout on 'H', 'D' or 'A', so a bet on such a match returns
                    // minus its stake.
                    int homeGoals = 0;
                    int awayGoals = 0;
                    // The date is day, month and two-digit year, separated by slashes, and is
                    // parsed with the invariant culture.
                    DateTime dateAndTime = DateTime.ParseExact(fields[5], "dd/MM/yy",
                        CultureInfo.InvariantCulture);

                    List<int> playerIds = new List<int>();

                    // Fields 6 to 27 are 22 player ids. The first 11 make up the home line-up and
                    // the last 11 the away line-up, in Player1 to Player11 order.
                    for (int i = 6; i < 28; i++)
                    {
                        playerIds.Add(Convert.ToInt32(fields[i]));
                    }



                    using (ITransaction transaction = session.BeginTransaction())
                    {
                        Match match = new Match
                        {
                            MatchId = matchId,
                            HomeTeam = session.Get<Team>(homeTeamId),
                            AwayTeam = session.Get<Team>(awayTeamId),
                            HomeGoals = homeGoals,
                            AwayGoals = awayGoals,
                            DateAndTime = dateAndTime,
                            Result = 'N',
                            Stage = session.Get<Stage>(Constants.STAGE_ID)
                        };

                        // The match is saved before the line-ups so that
                        // session.Get<Match>(matchId) below gets this instance from the session.
                        session.SaveOrUpdate(match);

                        ProbableLineUp probableLineUpHome = new ProbableLineUp()
                        {
                            Player1 = session.Get<Player>(playerIds[0]),
                            Player2 = session.Get<Player>(playerIds[1]),
                            Player3 = session.Get<Player>(playerIds[2]),
                            Player4 = session.Get<Player>(playerIds[3]),
                            Player5 = session.Get<Player>(playerIds[4]),
                            Player6 = session.Get<Player>(playerIds[5]),
                            Player7 = session.Get<Player>(playerIds[6]),
                            Player8 = session.Get<Player>(playerIds[7]),
                            Player9 = session.Get<Player>(playerIds[8]),
                            Player10 = session.Get<Player>(playerIds[9]),
                            Player11 = session.Get<Player>(playerIds[10]),
                            Team = session.Get<Team>(homeTeamId),
                            Match = session.Get<Match>(matchId)
                        };

                        session.SaveOrUpdate(probableLineUpHome);

                        ProbableLineUp probableLineUpAway = new ProbableLineUp()
                        {
                            Player1 = session.Get<Player>(playerIds[11]),
                            Player2 = session.Get<Player>(playerIds[12]),
                            Player3 = session.Get<Player>(playerIds[13]),
                            Player4 = session.Get<Player>(playerIds[14]),
                            Player5 = session.Get<Player>(playerIds[15]),
                            Player6 = session.Get<Player>(playerIds[16]),
                            Player7 = session.Get<Player>(playerIds[17]),
                            Player8 = session.Get<Player>(playerIds[18]),
                            Player9 = session.Get<Player>(playerIds[19]),
                            Player10 = session.Get<Player>(playerIds[20]),
                            Player11 = session.Get<Player>(playerIds[21]),
                            Team = session.Get<Team>(awayTeamId),
                            Match = session.Get<Match>(matchId)
                        };

                        session.SaveOrUpdate(probableLineUpAway);
                        transaction.Commit();
                    }



                }


            }
        }
    }
}
