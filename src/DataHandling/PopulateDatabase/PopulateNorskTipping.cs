/*
 * Registers the bookmaker with id "NT", then loads its home, draw and away odds for the current
 * stage from a CSV file into Odds rows. The constructor does both steps in one session. The
 * bookmaker is committed first, because each Odds row looks it up by that id. The file has a
 * header line, followed by three lines per match that hold the home, draw and away odds in that
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FootballPredictions.Mappings;
using System.IO;
using System.Globalization;
using NHibernate;
using NHibernate.Linq;

namespace FootballPredictions.DataHandling.PopulateDatabase
{
    public class PopulateNorskTipping
    {
        public PopulateNorskTipping()
        {
            using (var session = NHibernateConfig.OpenSession())
            {
                using (var transaction = session.BeginTransaction())
                {
                    Bookmaker bookmaker = new Bookmaker()
                    {
                        Name = "Norsk Tipping",
                        BookmakerId = "NT"
                    };

                    session.SaveOrUpdate(bookmaker);
                    transaction.Commit();
                }

                PopulateOddsFromNorskTipping(session);
            }
        }

        public void PopulateOddsFromNorskTipping(ISession session)
        {
            var file = new FileInfo(Constants.TEXT_FILES + Constants.STAGE_ID + "/Odds/langoddsenOdds.csv");
            using var reader = new StreamReader(file.FullName);

            // Skips the header line; line then holds the first line of a match's three-line group.
            String line = reader.ReadLine();
            line = reader.ReadLine();

            while (line != null)
            {

                // A group is read as a whole. If the lines after the header are not a multiple of
                // three, the last group gets a null line and Split throws.
                string line2 = reader.ReadLine();

                string line3 = reader.ReadLine();

                string[] values = line.Split(';');
                string[] values2 = line2.Split(';');
                string[] values3 = line3.Split(';');



                // Column 1 holds "Home - Away". Splitting on '-' and cutting one character from
                // each side leaves "Home" and "Away".
                string[] teams = values[1].Split('-');
                String homeTeam = teams[0].Substring(0, teams[0].Length - 1);
                String awayTeam = teams[1].Substring(1);
                // The date tells apart two meetings of the same teams in one stage.
                DateTime date = DateTime.ParseExact(values[0], "dd.MM.yyyy", CultureInfo.InvariantCulture);

                // Matches are filtered in memory; if no match has these teams on this date, First
                // below throws.
                System.Collections.Generic.IEnumerable<Match> matches =
                    session.Query<Match>()
                           .ToList()
                           .Where(
                               m =>
                                   m.Stage.StageId == Constants.STAGE_ID && m.HomeTeam.Name.Equals("'" + homeTeam + "'") &&
                                   m.AwayTeam.Name.Equals("'" + awayTeam + "'") && m.DateAndTime.Date == date);


                // The odds are in column 3 of each line and use Norwegian number formatting, where
                // the decimal separator is a comma.
                double homeOdds = Convert.ToDouble(values[3], CultureInfo.GetCultureInfo("nb-NO"));
                double drawOdds = Convert.ToDouble(values2[3], CultureInfo.GetCultureInfo("nb-NO"));
                double awayOdds = Convert.ToDouble(values3[3], CultureInfo.GetCultureInfo("nb-NO"));

                using (var transaction = session.BeginTransaction())
                {

                    Odds odds = new Odds()
                    {
                        Match = session.Get<Match>(matches.First().MatchId),
                        Bookmaker = session.Get<Bookmaker>("NT"),
                        HomeOdds = homeOdds,
                        DrawOdds = drawOdds,
                        AwayOdds = awayOdds
                    };

                    session.Save(odds);
                    transaction.Commit();
                }
                line = reader.ReadLine();
            }
        }
    }
}
