/*
 * Runs one simulation, chosen by Constants.SIMULATION_MODEL, after first constructing
 * NHibernateConfig. The constructed objects are never kept, so all the work Main starts is done
 * inside their constructors. Tests set SIMULATION_MODEL themselves and then call Main directly.
 */
using FootballPredictions.JAGS.DixonColesDynamic;
using FootballPredictions.JAGS.RueSalvesen;

namespace FootballPredictions
{
    public class Program
    {
        public static void Main(string[] args)
        {
            new NHibernateConfig();

            // The default NoSimulation, like any model without a case here, matches nothing, so
            // Main then does no more than construct NHibernateConfig.
            switch (Constants.SIMULATION_MODEL)
            {
                case SimulationModel.DixonColes:
                    new DixonColesDynamicSimulation();
                    break;
                case SimulationModel.DixonColesIndividual:
                    new IndividualDixonColesDynamicSimulation();
                    break;
                case SimulationModel.RueSalvesen:
                    new RueSalvesenSimulation();
                    break;
                case SimulationModel.GoalScaledRueSalvesen:
                    new GoalScaledRueSalvesenSimulation();
                    break;
                case SimulationModel.DataIntensiveScaledAttack:
                    new DataIntensiveScaledAttackSimulation();
                    break;
                case SimulationModel.DataIntensiveScaledAttackAndDefence:
                    new DataIntensiveScaledAttackAndDefenceSimulation();
                    break;
            }
        }
    }
}
