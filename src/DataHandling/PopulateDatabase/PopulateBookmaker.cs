/*
 * Saves a fixed list of fifteen bookmakers in one transaction when constructed. Each BookmakerId
 * is the short code that prefixes odds columns in the odds CSV. PopulateOdds recovers that code by
 * dropping the column header's last letter, so an id here must match those headers exactly for its
 * odds to be loaded.
 */
using NHibernate;
using FootballPredictions.Mappings;

namespace FootballPredictions.DataHandling.PopulateDatabase
{
    public class PopulateBookmaker
    {
        public PopulateBookmaker()
        {
            using (var session = NHibernateConfig.OpenSession())
            {
                using (var transaction = session.BeginTransaction())
                {
                    // The ids are the keys looked up by session.Get in PopulateOdds and compared
                    // with the bookmaker argument of Compare. The names are only descriptive.
                    var bet365 = new Bookmaker() { Name = "Bet365", BookmakerId = "B365" };
                    var blueSquare = new Bookmaker() { Name = "BlueSquare", BookmakerId = "BS" };
                    var betWin = new Bookmaker() { Name = "Bet&Win", BookmakerId = "BW" };
                    var gamebookers = new Bookmaker() { Name = "Gamebookers", BookmakerId = "GB" };
                    var interwetten = new Bookmaker() { Name = "Interwetten", BookmakerId = "IW" };
                    var ladbrokes = new Bookmaker() { Name = "Ladbrokes", BookmakerId = "LB" };
                    var pinnacleSports = new Bookmaker() { Name = "Pinnacle Sports", BookmakerId = "PS" };
                    var sportingOdds = new Bookmaker() { Name = "Sporting Odds", BookmakerId = "SO" };
                    var sportingbet = new Bookmaker() { Name = "Sportingbet", BookmakerId = "SB" };
                    var stanJames = new Bookmaker() { Name = "Stan James", BookmakerId = "SJ" };
                    var stanleybet = new Bookmaker() { Name = "Stanleybet", BookmakerId = "SY" };
                    var vcBet = new Bookmaker() { Name = "VC Bet", BookmakerId = "VC" };
                    var williamHill = new Bookmaker() { Name = "William Hill", BookmakerId = "WH" };
                    var betbrainMaximumOdds = new Bookmaker() { Name = "Betbrain Maximum Odds", BookmakerId = "BbMx" };
                    var betbrainAverageOdds = new Bookmaker() { Name = "Betbrain Average Odds", BookmakerId = "BbAv" };

                    session.SaveOrUpdate(bet365);
                    session.SaveOrUpdate(blueSquare);
                    session.SaveOrUpdate(betWin);
                    session.SaveOrUpdate(gamebookers);
                    session.SaveOrUpdate(interwetten);
                    session.SaveOrUpdate(ladbrokes);
                    session.SaveOrUpdate(pinnacleSports);
                    session.SaveOrUpdate(sportingOdds);
                    session.SaveOrUpdate(sportingbet);
                    session.SaveOrUpdate(stanJames);
                    session.SaveOrUpdate(stanleybet);
                    session.SaveOrUpdate(vcBet);
                    session.SaveOrUpdate(williamHill);
                    session.SaveOrUpdate(betbrainMaximumOdds);
                    session.SaveOrUpdate(betbrainAverageOdds);
                    
                    // All fifteen rows are committed together, so a failure before this point
                    // leaves none of them saved.
                    transaction.Commit();

                }
                
            }
        }
    }
}
