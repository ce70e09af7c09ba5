/*
 * Holds one match's three outcome stakes, the odds and prediction used, and the return computed
 * for them.
 */
using FootballPredictions.DataHandling.PopulateDatabase;
using FootballPredictions.Mappings;
namespace FootballPredictions.Evaluation.Betting
{
    public class Bet
    {
        public double[] BetsPlaced { get; set; }

        public double Return { get; set; }

        public Match Match { get; set; }

        public Odds Odds { get; set; }

        public Prediction Prediction { get; set; }
    }
}
