/*
 * Creates and commits a Simulation row named after the model's runtime class name, then returns it
 * so its SimulationId can label that run's predictions.
 */
using FootballPredictions.Mappings;
using FootballPredictions.JAGS;
using NHibernate;

namespace FootballPredictions.DataHandling.JAGSOutputHandlers
{
    public class SimulationSaver
    {
        public static Simulation SaveSimulation(PredictiveModel model)
        {
            using (var session = NHibernateConfig.OpenSession())
            using (var transaction = session.BeginTransaction())
            {
                var sim = new Simulation { Name = model.GetType().Name };
                session.Save(sim);
                transaction.Commit();
                return sim;
            }
        }
    }
}
