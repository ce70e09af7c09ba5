/*
 * Runs a configured JAGS model over a season and hands the results on. Initialize stores the model
 * and records a new Simulation through SimulationSaver. It then either runs JAGS once per match in
 * a configured range, each time with data up to that match, or once for the whole season, and
 * passes each run to the matching output handler. Afterwards, depending on Constants, it runs one
 * betting strategy and the RPS evaluation. Subclasses set the model name, text and monitors before
 * calling Initialize.
 */
using System.Collections.Generic;
using FootballPredictions.Mappings;
using SharpJags.Jags;
using SharpJags.Models;
using SharpJags.Parsing;
using Match = FootballPredictions.Mappings.Match;


using FootballPredictions.DataHandling;
using FootballPredictions.DataHandling.JAGSOutputHandlers;
using FootballPredictions.DataHandling.Plots;
using FootballPredictions.Evaluation.Betting;
using FootballPredictions.Evaluation.Betting.BettingStrategies;

using MathNet.Numerics.Statistics;
using NHibernate;
using NHibernate.Linq;
using Simulation = FootballPredictions.Mappings.Simulation;

namespace FootballPredictions.JAGS
{
    public abstract class SeasonSimulator
    {
        /// <summary>
        /// Parameters whose samples JAGS records; the same list is given to every run.
        /// </summary>
        public List<JagsMonitor> JagsMonitors = new List<JagsMonitor>();
        public string ModelDefinitionName { get; set; }
        public string ModelDefinitionDefinition { get; set; }
        public PredictiveModel Model { get; set; }

        public void Initialize(PredictiveModel model)
        {
            // The JAGS binary path is set globally before any run.
            JagsConfig.BinPath = Constants.BIN_PATH;
            Model = model;
            ModelDefinition jagsModelDefinition = new ModelDefinition {Name = ModelDefinitionName, Definition = ModelDefinitionDefinition};

            // The Simulation row is saved before any run so its record exists and can be passed to
            // each output handler and to the betting and RPS steps.
            Mappings.Simulation simulation = SimulationSaver.SaveSimulation(model);
            if (Constants.SEASON_SIMULATION == false)
            {

                // The range is inclusive at both ends: start 300 and end 310 give 11 separate JAGS
                // runs, each built afresh with that match's data and a new parser.
                for (int matchNumber = Constants.SIMULATION_START_MATCH;
                    matchNumber <= Constants.SIMULATION_END_MATCH;
                    matchNumber++)
                {

                    // Add the match specific data for each new iteration
                    JagsRun simulationRun = new JagsRun
                    {
                        WorkingDirectory = Constants.TEXT_FILES +"JAGS/",
                        ModelDefinition = jagsModelDefinition,
                        ModelPriors = model.GetModelPriors(),
                        ModelData = model.GetMatchSpecificJagsData(matchNumber),
                        Monitors = JagsMonitors,
                        Parameters = new MCMCParameters
                        {
                            BurnIn = Constants.BURN_IN,
                            SampleCount = Constants.SAMPLE_COUNT,
                            Chains = Constants.CHAINS
                        }
                    };

                    ModifiedCodaParser parser = new ModifiedCodaParser();

                    // Run JAGS
                    JagsWrapper.Run(simulationRun, parser);

                    // The handler is constructed for its side effects; the object itself is not
                    // kept.
                    new JAGSMatchOutputHandler(model, matchNumber, simulation);
                }   
            }
            else
            {
                // One run covers every match, and unlike the per-match branch no priors are set.
                JagsRun simulationRun = new JagsRun
                {
                    WorkingDirectory = Constants.TEXT_FILES + "JAGS/",
                    ModelDefinition = jagsModelDefinition,
                    // Add the season specific data
                    ModelData = Model.GetSeasonSpecificData(),
                    Monitors = JagsMonitors,
                    Parameters = new MCMCParameters
                    {
                        BurnIn = Constants.BURN_IN,
                        SampleCount = Constants.SAMPLE_COUNT,
                        Chains = Constants.CHAINS
                    }
                };

               ModifiedCodaParser parser = new ModifiedCodaParser();

                // Run JAGS
                JagsWrapper.Run(simulationRun, parser);

                new JAGSSeasonOutputHandler(model, simulation);
            }

            // Each strategy also does its work in its constructor. Wallpapering and Kelly are
            // given SIMULATION_ID_TO_PLOT, while the others get the id of the simulation just
            // saved. A BettingModel value with no case here does nothing.
            if (Constants.SIMULATE_BETS)
            {
                switch (Constants.BETTING_MODEL)
                {
                    case BettingModel.FixedBet:
                        new FixedBet(simulation.SimulationId, Constants.BOOKMAKER_ID, Constants.SAFETY_MARGIN);
                        break;
                    case BettingModel.FixedBetNew:
                        new FixedBetNew(simulation.SimulationId, Constants.BOOKMAKER_ID, Constants.SAFETY_MARGIN);
                        break;
                    case BettingModel.FixedReturn:
                        new FixedReturn(simulation.SimulationId, Constants.BOOKMAKER_ID, Constants.SAFETY_MARGIN);
                        break;
                    case BettingModel.ProbabilityBet:
                        new ProbabilityBet(simulation.SimulationId, Constants.BOOKMAKER_ID, Constants.SAFETY_MARGIN);
                        break;
                    case BettingModel.Wallpapering:
                        new Wallpapering(Constants.SIMULATION_ID_TO_PLOT, Constants.BOOKMAKER_ID, Constants.SAFETY_MARGIN);
                        break;
                    case BettingModel.Wallpapering2:
                        new Wallpapering2(simulation.SimulationId, Constants.BOOKMAKER_ID, Constants.SAFETY_MARGIN);
                        break;
                    case BettingModel.Kelly:
                        new Kelly(Constants.SIMULATION_ID_TO_PLOT, Constants.BOOKMAKER_ID, Constants.SAFETY_MARGIN);
                        break;
                }
            }

            // RPS generation runs after any betting, on the simulation just saved.
            if (Constants.GENERATE_RPS)
            {
                new DataHandling.GenerateRPS(simulation);
            }
        }
    }
}
