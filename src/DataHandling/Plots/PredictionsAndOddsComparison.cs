/*
 * Compares a simulation's predicted home, draw and away probabilities with the probabilities
 * implied by one bookmaker's odds, and writes three pgfplots figures to one .tex file. Compare
 * runs the steps in order. It loads and date-sorts the predictions, which also sets StageId, then
 * loads the bookmaker's odds for that stage keyed by match id. Finally it fills a six-column
 * matrix per match and writes it out. The odds loading reads StageId, so the prediction step must
 * run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FootballPredictions.Mappings;
using NHibernate;
using NHibernate.Linq;

namespace FootballPredictions.DataHandling.Plots

{
    public class PredictionsAndOddsComparison
    {
        IList<Prediction> Predictions;
        IDictionary<int, Odds> Odds;
        int StageId;
        /// <summary>
        /// Holds one row per prediction in date order. Columns 0, 2 and 4 hold the predicted home,
        /// draw and away probabilities, and columns 1, 3 and 5 hold the matching implied
        /// probabilities.
        /// </summary>
        double[,] ComparisonArray;

        public PredictionsAndOddsComparison()
        {
            
        }

        public void Compare(string bookmakerID, int simulationId)
        {
            SetPredictionsBySimulationId(simulationId);
            Predictions = Predictions.OrderBy(p => p.Match.DateAndTime).ToList();

            SetOddsByBookmakerId(bookmakerID, simulationId);

            ComparisonArray = new double[Predictions.Count(), 6];

            int count = 0;

            foreach(Prediction prediction in Predictions)
            {
                using(var session = NHibernateConfig.OpenSession())
                {
                    // Every prediction's match needs an odds entry for this bookmaker; otherwise
                    // the dictionary lookups below throw.
                    var matchId = session.Get<Match>(prediction.Match.MatchId).MatchId;

                    ComparisonArray[count, 0] = prediction.HomeProbability;
                    // Each implied probability is the inverse of the odds divided by the sum of
                    // all three inverses, which makes the three sum to 1. With odds 2.0, 3.0 and
                    // 3.0, the inverses are 0.5, 0.333 and 0.333, summing to 1.167, so home
                    // becomes 0.429.
                    ComparisonArray[count, 1] = (1 / Odds[matchId].HomeOdds) / (1 / Odds[matchId].HomeOdds + 1 / Odds[matchId].DrawOdds +  1 / Odds[matchId].AwayOdds);
                    ComparisonArray[count, 2] = prediction.DrawProbability;
                    ComparisonArray[count, 3] = (1 / Odds[matchId].DrawOdds) / (1 / Odds[matchId].HomeOdds + 1 / Odds[matchId].DrawOdds + 1 / Odds[matchId].AwayOdds);
                    ComparisonArray[count, 4] = prediction.AwayProbability;
                    ComparisonArray[count, 5] = (1 / Odds[matchId].AwayOdds) / (1 / Odds[matchId].HomeOdds + 1 / Odds[matchId].DrawOdds + 1 / Odds[matchId].AwayOdds);
                   
            }
                count++;
            }

            WriteComparisonToTex(simulationId, bookmakerID);

        }

        private void SetPredictionsBySimulationId(int simulationId)
        {
            using(var session = NHibernateConfig.OpenSession())
            {
                var predictionList = session.Query<Prediction>().ToList();
                IEnumerable<Prediction> query = predictionList.Where(p => p.Simulation.SimulationId == simulationId);

                this.Predictions = query.OrderBy(p => p.Match.DateAndTime).ToList();
                // First throws when the simulation has no predictions. The stage of the earliest
                // match is taken as the stage of all of them.
                this.StageId = query.First().Match.Stage.StageId;
            }
        }

    private void SetOddsByBookmakerId(string bookmakerId, int simulationId)
        {

            using(var session = NHibernateConfig.OpenSession())
            {
                var oddsList = session.Query<Odds>().ToList();
                IEnumerable<Odds> query = oddsList.Where(o => o.Bookmaker.BookmakerId == bookmakerId && o.Match.Stage.StageId == this.StageId);
                // ToDictionary throws if the bookmaker has two odds rows for the same match in
                // this stage.
                Odds = query.ToDictionary(o => o.Match.MatchId);
            }
        }

        private void WriteComparisonToTex(int simulationId, string bookmakerId)
        {
            var fullText = "";
            var count = 0;
            var startTag = "\\begin{figure} \n\\centering \n\\begin{tikzpicture} \n\\begin{axis}\n[legend pos=outer north east, \nxlabel=Match, ylabel=Probability]";
            var endTag = "\\legend{Probability, Odds} \n\\end{axis} \n\\end{tikzpicture}\\newline\\caption{<ENTER Figure Text>}% \n\\label{pgfplots:<ENTER Caption>}% \n\\end{figure}\n";

            fullText = fullText + startTag + "\n";

            // The three loops emit one figure each for home, draw and away. Each figure plots a
            // predicted column against its implied column, with x as the match's position in date
            // order.
            for(var j = 0; j < 2; j++) {
                var colorAndMark = GetColorAndMark(count++);

                fullText += "\\addplot[color=" + colorAndMark[0] + ",mark=" + colorAndMark[1] + "] coordinates {\n";

                for(var i = 0; i < Predictions.Count(); i++)
                {
                    fullText += "(" + i + "," + ComparisonArray[i, j].ToString(System.Globalization.CultureInfo.GetCultureInfo("en-GB")) + ")\n";
                }

                fullText += "};\n";
            }

            fullText += endTag;

            fullText = fullText + startTag + "\n";
            for (var j = 2; j < 4; j++) {
                var colorAndMark = GetColorAndMark(count++);

                fullText += "\\addplot[color=" + colorAndMark[0] + ",mark=" + colorAndMark[1] + "] coordinates {\n";

                for(var i = 0; i < Predictions.Count(); i++)
                {
                    fullText += "(" + i + "," + ComparisonArray[i, j].ToString(System.Globalization.CultureInfo.GetCultureInfo("en-GB")) + ")\n";
                }

                fullText += "};\n";
            }

            fullText += endTag;

            fullText = fullText + startTag + "\n";
            for (var j = 4; j < 6; j++) {
                var colorAndMark = GetColorAndMark(count++);

                fullText += "\\addplot[color=" + colorAndMark[0] + ",mark=" + colorAndMark[1] + "] coordinates {\n";

                for(var i = 0; i < Predictions.Count(); i++)
                {
                    fullText += "(" + i + "," + ComparisonArray[i, j].ToString(System.Globalization.CultureInfo.GetCultureInfo("en-GB")) + ")\n";
                }

                fullText += "};\n";
            }

            fullText += endTag;

            using (var writer = new System.IO.StreamWriter(Constants.TEXT_FILES + "JAGS/Comparison/" + simulationId + "_" + bookmakerId + "_comparison.tex"))
            {
                writer.Write(fullText);
            }

        }

        private string[] GetColorAndMark(int count)
        {
            string[] colors = new string[]{"blue", "orange", "blue", "orange", "blue", "orange"};
            string[] marks = new string[]{"x", "o"};

            // Even counts give blue with x marks and odd counts give orange with o. So in every
            // figure the prediction is blue and the odds are orange, in the same order as the
            // legend.
            return new string[]{colors[count % 6], marks[count % 2]};
        }
    }
}
