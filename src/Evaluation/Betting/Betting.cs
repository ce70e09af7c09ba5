/*
 * Shared base for betting strategies. Init loads the simulation and bookmaker and gathers that
 * simulation's predictions. It then lets the subclass bet on each one through BetOnIndex, and
 * finally writes the expected-return plot and the statistics table. Subclass constructors set
 * BettingStrategy before calling Init, because the plots read it. Bets and Predictions are only
 * ever appended to, so calling Init twice adds a second copy of each.
 */
using System.Collections.Generic;
using System.Linq;
using FootballPredictions.Evaluation.Betting.BettingStrategies;
using FootballPredictions.Evaluation.Betting.Plots;
using FootballPredictions.Mappings;
using NHibernate;
using NHibernate.Linq;

namespace FootballPredictions.Evaluation.Betting
{
    public abstract partial class Betting
    {
        public List<Bet> Bets = new List<Bet>();
        public List<Prediction> Predictions=new List<Prediction>();

        public Simulation Simulation { get; set; }

        public Bookmaker Bookmaker { get; set; }

        public List<Odds> Odds=new List<Odds>(); 

        public int Stage;

        public string BettingStrategy;

        public double SafetyMargin { get; set; }

        public void Init(int simulationNo, string bookmakerId, double safetyMargin)
        {
            SimulationNo = simulationNo;
            using (ISession session = NHibernateConfig.OpenSession())
            {
                Simulation = session.Get<Simulation>(simulationNo);
                Bookmaker = session.Get<Bookmaker>(bookmakerId);
            }


            SafetyMargin = safetyMargin;
            // The order matters: AssignVariables needs Simulation, PlaceBets needs Predictions,
            // and CreatePlots needs Bets.
            AssignVariables();
            PlaceBets();
            CreatePlots();
        }

        public void PlaceBets()
        {
            // In a season simulation, the first SIZE_OF_TRAINING_SET predictions, in the order
            // they were loaded, get no bets.
            if (Constants.SEASON_SIMULATION)
            {
                for (int i = Constants.SIZE_OF_TRAINING_SET; i < Predictions.Count; i++)
                {
                    BetOnIndex(i);
                }
            }
            else{
                for (int i = 0; i < Predictions.Count; i++)
                {
                    BetOnIndex(i);
                }
            }
        }

        public void AssignVariables()
        {
            using (ISession session = NHibernateConfig.OpenSession())
            {
                var predictions = session.Query<Prediction>().ToList().Where(
                p => p.Simulation.SimulationId == Simulation.SimulationId);
                foreach (var prediction in predictions)
                {
                    Predictions.Add(prediction);
                }

                // First throws if the simulation has no predictions. The stage is taken from the
                // first prediction loaded.
                Stage = Predictions.First().Match.Stage.StageId;
            }
        }

        public abstract void BetOnIndex(int i);

        /// <summary>
        /// betsPlaced holds the stakes on home, draw and away at indexes 0, 1 and 2. The return is
        /// the payout minus the total stake. A stake of 1 on a draw at odds 3.2 returns 2.2 if the
        /// match is drawn and -1 otherwise.
        /// </summary>
        public void CalculateReturn(char matchResult, Odds odds, Prediction prediction, double[] betsPlaced)
        {
            double returnValue = 0;
            if (matchResult == 'H')
            {
                returnValue += odds.HomeOdds*betsPlaced[0];
            }
            if (matchResult == 'D')
            {
                returnValue += odds.DrawOdds*betsPlaced[1];
            }
            if (matchResult == 'A')
            {
                returnValue += odds.AwayOdds*betsPlaced[2];
            }

            Bets.Add(new Bet()
            {
                BetsPlaced = betsPlaced,
                Match = odds.Match,
                Odds = odds,
                Prediction = prediction,
                Return = returnValue - (betsPlaced[0] + betsPlaced[1] + betsPlaced[2]),
            }
                );
        }

        /// <summary>
        /// Probability times odds, minus UNIT. With UNIT equal to 1, a probability of 0.5 at odds
        /// 2.2 gives 0.1.
        /// </summary>
        public double ExpectedReturn(double odds, double probability)
        {
            return probability*odds - Constants.UNIT;
        }

        private void CreatePlots()
        {
            var returnPlot = new ExpectedReturn()
            {
                Bets = Bets,
                BettingStrategy = BettingStrategy,
                SimulationName = Simulation.Name,
                Stage = Stage
            };

            returnPlot.Plot();

            var statisticsTable = new StatisticsTable()
            {
                Bets = Bets,
                BettingStrategy = BettingStrategy,
                SimulationName = Simulation.Name,
                Stage = Stage,
                StartDate = Constants.START_DATE_FOR_PLOTS
            };

            statisticsTable.Plot();
        }
    }
}
