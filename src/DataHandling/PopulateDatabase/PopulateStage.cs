/*
 * Saves a single Stage built from the stage id, country, league and year in Constants, in one
 * transaction. Other populators read files and filter matches by the same Constants.STAGE_ID.
 */
using FootballPredictions.Mappings;
using NHibernate;

namespace FootballPredictions.DataHandling.PopulateDatabase
{
    public class PopulateStage
    {
        #region Constructors
        public PopulateStage()
        {
            using (var session = NHibernateConfig.OpenSession())
            {
                using (var transaction = session.BeginTransaction())
                {
                    var stage = new Stage();

                    //Set various properties
                    stage.StageId = Constants.STAGE_ID;
                    stage.Country = Constants.COUNTRY;
                    stage.League = Constants.LEAGUE;
                    stage.Year = Constants.YEAR;

                    session.SaveOrUpdate(stage);
                    transaction.Commit();
                }


            }
        } 
        #endregion
    }
}
