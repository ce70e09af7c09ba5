using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Linq;
using FootballPredictions.Mappings;
using System.IO;
using System.Globalization;
using MathNet.Numerics.Distributions;

namespace FootballPredictions.DataHandling
{
    /// <summary>
    /// A class the allows to compare the
    /// bookmakers' odds with our predictions given by simulation.
    /// </summary>
    public class PredictionsAndOddsComparison
    {
        /// <summary>
        /// Order of this list fixes the row order of ComparisonArray and thus the x index of every
        /// plotted point.
        /// </summary>
        private IList<Prediction> Predictions;
        //dictionary with matchId, Odds
        private IDictionary<int, Odds> Odds;
        //first home match success Probabilities, 
        //then their odds
        //then draw probabilities, their odds
        //then away probabilities, their odds
        private double[,] ComparisonArray;

        public PredictionsAndOddsComparison()
        {

        }

        /// <summary>
        /// Compares a given bookmaker with the predictions received,
        /// given that simulation. The result is written to a tex,
        /// so that it can be tikzed in a latex document.
        /// </summary>
        /// <param name="bookmakerID"></param>
        /// <param name="simulationId"></param>
        public void Compare(string bookmakerID, int simulationId)
        {
            SetPredictionsBySimulationId(simulationId);
            // The plotted points follow match date, not the order the predictions were loaded in.
            Predictions = Predictions.OrderBy(p => p.Match.DateAndTime).ToList();
            SetOddsByBookmakerId(bookmakerID, simulationId);

            //transform odds into probabilities.
            ComparisonArray =
                new double[Predictions.Count(), 6];
            int i = 0;
            foreach (Prediction prediction in Predictions)
            {
                // A session is opened per prediction only to reload the match; the id read back
                // equals prediction.Match.MatchId.
                using (ISession session = NHibernateConfig.OpenSession())
                {                    
                    int matchId = session.Get<Match>(prediction.Match.MatchId).MatchId;
                    ComparisonArray[i, 0] = prediction.HomeProbability;
                    // Inverse odds are divided by their sum to remove the bookmaker margin so the
                    // three values add to 1; e.g. odds 2.0, 3.5, 4.0 give 0.5, 0.286, 0.25,
                    // summing to 1.036, and home becomes 0.5/1.036 ≈ 0.483. A match with no odds
                    // for this bookmaker throws KeyNotFoundException.
                    ComparisonArray[i, 1] = (1/Odds[matchId].HomeOdds)/((1 / Odds[matchId].HomeOdds) + 
                        (1 / Odds[matchId].DrawOdds) + (1 / Odds[matchId].AwayOdds));

                    ComparisonArray[i, 2] = prediction.DrawProbability;
                    ComparisonArray[i, 3] = (1 / Odds[matchId].DrawOdds)/((1 / Odds[matchId].HomeOdds) +
                        (1 / Odds[matchId].DrawOdds) + (1 / Odds[matchId].AwayOdds));

                    ComparisonArray[i, 4] = prediction.AwayProbability;
                    ComparisonArray[i, 5] = (1 / Odds[matchId].AwayOdds) / ((1 / Odds[matchId].HomeOdds) +
                        (1 / Odds[matchId].DrawOdds) + (1 / Odds[matchId].AwayOdds));
                }
                i++;
            }
            WriteComparisonToTex(simulationId, bookmakerID);
        }

        /// <summary>
        /// Sets the fields predictions with the predictions
        /// from the given simulation.
        /// </summary>
        /// <param name="simulationId">The id of the simulation.</param>
        private void SetPredictionsBySimulationId(int simulationId)
        {
            using (ISession session = NHibernateConfig.OpenSession())
            {
                // All predictions are loaded and filtered in memory, not in the database.
                IEnumerable<Prediction> queryEnumerable =
                    session.Query<Prediction>().Fetch(p => p.Match).ToList().Where(p
                        => p.Simulation.SimulationId == simulationId);
                // Copied into a list while the session is open, so the rows stay usable after it
                // closes.
                Predictions = queryEnumerable.ToList();
            }
        }

        /// <summary>
        /// Sets the fields of the odds with the odds
        /// of the given bookmaker and simulation.
        /// </summary>
        /// <param name="bookmakerId">The id of the bookmaker.</param>
        /// <param name="simulationId">The id of the simulation.</param>
        private void SetOddsByBookmakerId(string bookmakerId, int simulationId)
        {
            using (ISession session = NHibernateConfig.OpenSession())
            {
                IEnumerable<Odds> queryEnumerable =
                    session.Query<Odds>().ToList().Where
                    (o => o.Bookmaker.BookmakerId == bookmakerId
                    && o.Match.Stage.StageId == Constants.STAGE_ID);
                // ToDictionary throws if the bookmaker has two odds rows for the same match in
                // this stage.
                Odds = queryEnumerable.ToDictionary(o => o.Match.MatchId);
            }
        }

        /// <summary>
        /// Writes three figures, home, draw and away, each with the prediction and the bookmaker
        /// line over the match index.
        /// </summary>
        private void WriteComparisonToTex(int simulationId, string bookmakerId)
        {
            string texString = "";
            int i = 0;
            string begin = "\\begin{figure}" +
                          " \n\\centering" +
                          " \n\\begin{tikzpicture}" +
                          " \n\\begin{axis}\n[legend pos=outer north east," +
                          " \nxlabel=Match," +
                          " ylabel=Probability]";
            string end = "\\legend{Probability, Odds}" +
                          " \n\\end{axis} \n\\end{tikzpicture}" +
                          "\\newline\\caption{<ENTER Figure Text>}%" +
                          " \n\\label{pgfplots:<ENTER Caption>}%" +
                          " \n\\end{figure}\n";
            // Each figure reuses the same preamble and legend; only the columns plotted differ.
            texString += begin + "\n";

            //plot Home probabilities
            for (int m = 0; m < 2; m++)
            {
                // i keeps counting across the figures, so with the alternating palette the
                // prediction is always blue with "x" and the odds orange with "o".
                string[] colorAndMark = GetColorAndMark(i++);
                texString += "\\addplot[color="
                    + colorAndMark[0] + ",mark="
                    + colorAndMark[1] + "] coordinates {" + "\n";
                for (int j = 0; j < Predictions.Count(); j++)
                {
                    // The en-GB culture forces '.' as the decimal separator, which pgfplots needs
                    // whatever the machine's locale is.
                    texString += "(" + j + "," +
                     ComparisonArray[j,m].ToString(
                         CultureInfo.GetCultureInfo("en-GB")) + ")" + "\n";
                }
                texString += "};\n";
            }
            texString += end;

            texString += begin + "\n";

            //plot Draw probabilities
            for (int m = 2; m < 4; m++)
            {
                string[] colorAndMark = GetColorAndMark(i++);
                texString += "\\addplot[color="
                    + colorAndMark[0] + ",mark="
                    + colorAndMark[1] + "] coordinates {" + "\n";
                for (int j = 0; j < Predictions.Count(); j++)
                {

                    texString += "(" + j + "," +
                     ComparisonArray[j, m].ToString(
                         CultureInfo.GetCultureInfo("en-GB")) + ")" + "\n";
                }
                texString += "};\n";
            }
            texString += end;
            texString += begin + "\n";

            //plot away probabilities
            for (int m = 4; m < 6; m++)
            {
                string[] colorAndMark = GetColorAndMark(i++);
                texString += "\\addplot[color="
                    + colorAndMark[0] + ",mark="
                    + colorAndMark[1] + "] coordinates {" + "\n";
                for (int j = 0; j < Predictions.Count(); j++)
                {

                    texString += "(" + j + "," +
                     ComparisonArray[j, m].ToString(
                         CultureInfo.GetCultureInfo("en-GB")) + ")" + "\n";
                }
                texString += "};\n";
            }
            texString += end;

            StreamWriter outFile = new StreamWriter(Constants.TEXT_FILES +
                "JAGS/Comparison/" + simulationId + "_" + bookmakerId + "_comparison.tex");
            outFile.Write(texString);
            outFile.Close();
        }

        /// <summary>
        /// Generates a color and a mark on the basis of the given
        /// int.
        /// </summary>
        /// <param name="count">The number of coded colors for the plot.</param>
        /// <returns></returns>
        private string[] GetColorAndMark(int count)
        {
            string[] colors = new string[] { "blue", "orange", "blue", "orange", "blue", "orange" };
            string[] marks = new string[] { "x", "o"};
            return new string[] { colors[count % 6], marks[count % 2] };
        }
    }
}
