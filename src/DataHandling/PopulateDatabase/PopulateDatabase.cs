/*
 * Fills the database in dependency order: stage, teams and bookmakers before matches, then odds,
 * which need both.
 */
using NHibernate;

namespace FootballPredictions.DataHandling.PopulateDatabase
{
    public class PopulateDatabase
    {
        public PopulateDatabase()
        {
            new PopulateStage();
            new PopulateTeam();
            new PopulateBookmaker();
            new PopulateTeamMatch();
            new PopulateOdds();
            new PopulateNorskTipping();
        }
    }
}
