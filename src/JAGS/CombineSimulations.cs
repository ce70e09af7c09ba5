/*
 * Merges several stored MCMC runs of the same model into one new simulation by averaging their
 * per-match predictions. Combine checks that every run shares name, sample count and burn-in, sums
 * their chain counts, and loads each run's predictions sorted by match id. It then saves the new
 * Simulation. For each position in the first run's list, it averages the outcome probabilities,
 * both teams' attack and defence, and the predicted goals across runs. The new strength and result
 * rows are saved before the predictions that point at them, all in one NHibernate session.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.Statistics;
using FootballPredictions.Mappings;
using NHibernate;
using NHibernate.Linq;
using Match = FootballPredictions.Mappings.Match;
using TeamStrength = FootballPredictions.Mappings.TeamStrength;

namespace FootballPredictions.JAGS
{
    public class CombineSimulations
    {
        /// <summary>
        /// Ids of the simulations to merge. The first one sets the name, sample count and burn-in
        /// that the rest must match, and an empty array makes Combine throw on the first index.
        /// </summary>
        public int[] SimulationsToCombine;

        public CombineSimulations(int[] simulations)
        {
            SimulationsToCombine = simulations;
        }

        public void Combine()
        {
            List<List<Prediction>> allPredictions = new List<List<Prediction>>();
            Simulation firstSimulation;
            using (ISession session = NHibernateConfig.OpenSession())
            {
                // The first run supplies the reference settings, and its Chains count starts the
                // total that later runs add to, so three runs of 4 chains each give 12.
                firstSimulation = session.Get<Simulation>(SimulationsToCombine[0]);
                int burnin = firstSimulation.BurnIn;
                int sampleCount = firstSimulation.SampleCount;
                int chains = firstSimulation.Chains;
                string name = firstSimulation.Name;

                IEnumerable<Prediction> predictions;
                for (int i = 0; i < SimulationsToCombine.Length; i++)
                {
                    if (i != 0)
                    {
                        firstSimulation = session.Get<Simulation>(SimulationsToCombine[i]);
                        chains += firstSimulation.Chains;
                        // A mismatch aborts before anything is written, since the new Simulation
                        // is only saved after this loop.
                        if (sampleCount != firstSimulation.SampleCount || burnin != firstSimulation.BurnIn || !name.Equals(firstSimulation.Name))
                        {
                            throw new Exception(
                                "Simulations have to have the same value for name, number of samples and burn in in order to be combined!");
                        }
                    }
                    // Every prediction row is read on each pass, and this run's own rows are
                    // picked out in memory.
                    List<Prediction> innerList = session.Query<Prediction>().ToList();
                    // Averaging later pairs the runs' predictions by position, so each run's list
                    // is put in match order; each run must hold the same matches.
                    predictions = innerList.Where(p => p.Simulation.SimulationId == SimulationsToCombine[i]);
                    allPredictions.Add(predictions.OrderBy(p => p.Match.MatchId).ToList());
                }


                Simulation simulation;
                // Saved and committed first so the combined predictions below can reference the
                // new simulation.
                using (ITransaction transaction = session.BeginTransaction())
                {
                    simulation = new Simulation()
                    {
                        BurnIn = burnin,
                        Chains = chains,
                        Name = name,
                        SampleCount = sampleCount,
                        StartTime = DateTime.Now,
                    };
                    session.Save(simulation);
                    transaction.Commit();
                }

                // Averaging and saving
                List<Prediction> combinedPredictions = new List<Prediction>();
                // Positions come from the first run's list. A run with fewer predictions makes the
                // indexing below throw, and extra predictions in other runs are ignored.
                for (int noMatch = 0; noMatch < allPredictions[0].Count(); noMatch++)
                {
                    Match match = session.Get<Match>(allPredictions[0][noMatch].Match.MatchId);
                    double homeProb = 0;
                    double drawProb = 0;
                    double awayProb = 0;
                    TeamStrength homeStrength = new TeamStrength();
                    TeamStrength awayStrength = new TeamStrength();
                    Result result = new Result();

                    // Sums go into fresh TeamStrength and Result objects, reading each referenced
                    // strength and result row by its id.
                    for (int noSim = 0; noSim < SimulationsToCombine.Length; noSim++)
                    {
                        homeProb += allPredictions[noSim][noMatch].HomeProbability;
                        drawProb += allPredictions[noSim][noMatch].DrawProbability;
                        awayProb += allPredictions[noSim][noMatch].AwayProbability;
                        homeStrength.Attack += session.Get<TeamStrength>(allPredictions[noSim][noMatch].HomeStrength.TeamStrengthId).Attack;
                        homeStrength.Defence += session.Get<TeamStrength>(allPredictions[noSim][noMatch].HomeStrength.TeamStrengthId).Defence;
                        awayStrength.Attack += session.Get<TeamStrength>(allPredictions[noSim][noMatch].AwayStrength.TeamStrengthId).Attack;
                        awayStrength.Defence += session.Get<TeamStrength>(allPredictions[noSim][noMatch].AwayStrength.TeamStrengthId).Defence;
                        result.HomeGoals += session.Get<Result>(allPredictions[noSim][noMatch].Result.ResultId).HomeGoals;
                        result.AwayGoals += session.Get<Result>(allPredictions[noSim][noMatch].Result.ResultId).AwayGoals;
                    }

                    // Plain means: for two runs with home probabilities 0.40 and 0.50 the combined
                    // value is 0.45.
                    homeProb /= SimulationsToCombine.Length;
                    drawProb /= SimulationsToCombine.Length;
                    awayProb /= SimulationsToCombine.Length;
                    homeStrength.Attack = homeStrength.Attack / SimulationsToCombine.Length;
                    homeStrength.Defence = homeStrength.Defence / SimulationsToCombine.Length;
                    awayStrength.Attack = awayStrength.Attack / SimulationsToCombine.Length;
                    awayStrength.Defence = awayStrength.Defence / SimulationsToCombine.Length;
                    // Goal counts are integers, so summed goals go through DivideAndRound; for
                    // three runs with 1, 2 and 2 home goals the sum 5 becomes 2.
                    result.HomeGoals = DivideAndRound(result.HomeGoals, SimulationsToCombine.Length);
                    result.AwayGoals = DivideAndRound(result.AwayGoals, SimulationsToCombine.Length);
                    // The new strength and result rows are saved per match before the prediction
                    // that refers to them is built.
                    using (ITransaction transaction = session.BeginTransaction())
                    {
                        session.Save(homeStrength);
                        session.Save(awayStrength);
                        session.SaveOrUpdate(result);
                        transaction.Commit();
                    }
                    combinedPredictions.Add(new Prediction()
                    {
                        Simulation = simulation,
                        HomeProbability = homeProb,
                        DrawProbability = drawProb,
                        AwayProbability = awayProb,
                        HomeStrength = homeStrength,
                        AwayStrength = awayStrength,
                        Match = match,
                        Result = result,
                    });
                }

                // All combined predictions are written together in one final transaction.
                using (ITransaction transaction = session.BeginTransaction())
                {
                    foreach (Prediction prediction in combinedPredictions)
                    {
                        session.Save(prediction);
                    }
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Rounds a/b to the nearest integer. IEEERemainder gives a - b*round(a/b), with ties going
        /// to even, so a non-negative remainder means the quotient was rounded down and Floor
        /// agrees, while a negative one means it was rounded up and Ceiling agrees. For 7/3 the
        /// remainder is 1 and the result 2; for 8/3 it is -1 and the result 3; for the tie 5/2 it
        /// is 1 and the result 2.
        /// </summary>
        private int DivideAndRound(int a, int b)
        {
            double criteria = Math.IEEERemainder(a, b);

            if (criteria >= 0)
                return (int)Math.Floor(a / (double)b);

            return (int)Math.Ceiling(a / (double)b);
        }
    }
}
