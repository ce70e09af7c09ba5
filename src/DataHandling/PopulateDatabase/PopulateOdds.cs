/*
 * Reads the stage's odds.csv and stores one Odds row per match and bookmaker, holding home, draw
 * and away prices. Each header is a bookmaker code followed by one letter, H, D or A. For every
 * data row, the match is found by stage, team names and date. Each column whose code is a saved
 * bookmaker first finds or creates the Odds row, then sets the price named by the letter. Matches
 * and bookmakers must already be in the database.
 */
using System;
using System.Linq;
using NHibernate;
using NHibernate.Linq;
using System.IO;

namespace FootballPredictions.DataHandling.PopulateDatabase
{
    public class PopulateOdds
    {
        public PopulateOdds()
        {
            var fileInfo = new FileInfo(Constants.TEXT_FILES + Constants.STAGE_ID + "/Odds/odds.csv");

            using var sr = new StreamReader(fileInfo.FullName);

            using (var session = NHibernateConfig.OpenSession())
            {
                
                var headerLine = sr.ReadLine();
                // The headers are kept so each field can be paired with its column by position
                // through count.
                var headers = headerLine.Split(',');

                var line = sr.ReadLine();

                while(line != null)
                {
                    var fields = line.Split(',');

                    var homeTeam = fields[2];
                    var awayTeam = fields[3];
                    // The date tells apart two meetings of the same teams in one stage.
                    var date = DateTime.ParseExact(fields[1], "dd/MM/yy", System.Globalization.CultureInfo.InvariantCulture);

                    // Loads all matches and filters them in memory. Stored team names are compared
                    // with the CSV names wrapped in single quotes, so the stored names must carry
                    // those quotes.
                    var matches = session.Query<Mappings.Match>().ToList().Where(m => m.Stage.StageId == Constants.STAGE_ID && m.HomeTeam.Name.Equals("'" + homeTeam + "'") && m.AwayTeam.Name.Equals("'" + awayTeam + "'") && m.DateAndTime.Date == date);

                    var count = 0;

                    foreach (string s in headers)
                    {
                        // Drops the last letter: a header "LBH" gives the code "LB", and the
                        // letter H selects HomeOdds. Headers whose code is not a saved bookmaker
                        // are skipped.
                        var bookmakerId = s.Substring(0, s.Length - 1);

                        var bookmaker = session.Get<Mappings.Bookmaker>(bookmakerId);

                        if (bookmaker != null)
                        {
                            Mappings.Odds odds;
                            using (var transaction1 = session.BeginTransaction())
                            {
                                // Finds any existing row for this match and bookmaker, so that one
                                // bookmaker's three columns update a single Odds row. First throws
                                // if no match was found for the CSV row.
                                var query = session.Query<Mappings.Odds>().ToList().Where(o => o.Match == matches.First() && o.Bookmaker == bookmaker);
                                if (query.Count() == 0)
                                {
                                    odds = new Mappings.Odds();
                                    odds.Match = session.Get<Mappings.Match>(matches.First().MatchId);
                                    odds.Bookmaker = bookmaker;
                                    session.Save(odds);
                                    transaction1.Commit();
                                }
                                else
                                {
                                    odds = query.First();
                                }
                            }

                            // The price is written in its own transaction, so an Odds row is
                            // updated once per H, D or A column.
                            using (var transaction2 = session.BeginTransaction())
                            {
                                var updatedOdds = session.Get<Mappings.Odds>(odds.OddsId);

                                var number = fields[count];
                                if (s.Last().Equals('H'))
                                {
                                    // An empty cell stores 0 instead of failing to parse.
                                    if (number.Equals(""))
                                    {
                                        updatedOdds.HomeOdds = 0;
                                    }
                                    else
                                    {
                                        updatedOdds.HomeOdds = Convert.ToDouble(fields[count], System.Globalization.CultureInfo.GetCultureInfo("en-GB"));
                                    }

                                }
                                else if (s.Last().Equals('D'))
                                {
                                    if (number.Equals(""))
                                    {
                                        updatedOdds.DrawOdds = 0;
                                    }
                                    else
                                    {
                                        updatedOdds.DrawOdds = Convert.ToDouble(fields[count], System.Globalization.CultureInfo.GetCultureInfo("en-GB"));
                                    }

                                }
                                else if (s.Last().Equals('A'))
                                {
                                    if (number.Equals(""))
                                    {
                                        updatedOdds.AwayOdds = 0;
                                    }
                                    else
                                    {
                                        updatedOdds.AwayOdds = Convert.ToDouble(fields[count], System.Globalization.CultureInfo.GetCultureInfo("en-GB"));
                                    }

                                }

                                session.Update(updatedOdds);
                                transaction2.Commit();
                            }
                            
                        }
                        // count advances for every header, whether skipped or not, so it stays
                        // aligned with fields.
                        count++;
                    }
                    line = sr.ReadLine();
                }
            }
        }
    }
}
