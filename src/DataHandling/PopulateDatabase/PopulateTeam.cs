/*
 * Creates or updates a team for each line of the stage's legacy-matches.csv, using the first field
 * as the integer TeamId and the second as the name. Every line gets its own session and
 * transaction, so a failure stops the run but leaves earlier teams committed.
 */
using System;
using System.IO;
using FootballPredictions.Mappings;
using NHibernate;

namespace FootballPredictions.DataHandling.PopulateDatabase
{
    public class PopulateTeam
    {
        public PopulateTeam()
        {
            //Construct filepath to match file
            using var sr = new StreamReader(Constants.TEXT_FILES + Constants.STAGE_ID + "/legacy-matches.csv");

            string line;
            string[] split;

            while((line = sr.ReadLine()) != null)
            {
                split = line.Split(',');

                // Convert.ToInt32 throws on a non-numeric first field, so the file must not have a
                // header line.
                var id = Convert.ToInt32(split[0]);
                var name = split[1];

                using (var session = NHibernateConfig.OpenSession())
                {
                    using (var transaction = session.BeginTransaction())
                    {
                        var team = new Team();

                        //Set variables
                        team.TeamId = id;
                        team.Name = name;

                        //Save the team, or update it if it already exists in the database
                        session.SaveOrUpdate(team);
                        transaction.Commit();
                    }
                }
            }
        }
    }
}
