/*
 * Draws one scatter point per bet, with x the predicted probability of the outcome staked on and y
 * the bet's return. A zero line runs across the probability axis. The result is written as a LaTeX
 * figure named by simulation, stage and strategy.
 */
namespace FootballPredictions.Evaluation.Betting.Plots
{
    using System;
    using System.Globalization;
    using System.IO;

    public class BetProbabilityPlot : BettingPlot
    {
        public override void Plot()
        {
            String beginText = "\\begin{figure}\n" +
                               "\\centering\n" +
                               "\\begin{tikzpicture}\n" +
                               "\\begin{axis} [xmin=0,xmax=1, xlabel=Probability, ylabel=Return]\n" +
                               "\\addplot[scatter,only marks,\n" +
                               "point meta=explicit symbolic,\n" +
                               "mark size=0.6pt,\n" +
                               "scatter/classes=\n" +
                               "{a={mark=o,green},b={mark=o,red},c={mark=o,black}}]\n" +
                               "table[meta=label] {\n" +
                               "x y label\n";


            var textPlot = "";

            double probability;
            double resultReturn;
            // Only the first positive stake, checked in the order home, draw, away, decides which
            // probability is used. A bet with no positive stake stays at (0, 0).
            foreach (var bet in Bets)
            {
                probability = 0;
                resultReturn = 0;
                if (bet.BetsPlaced[0] > 0)
                {
                    probability = bet.Prediction.HomeProbability;
                    resultReturn = bet.Return;
                }
                else if (bet.BetsPlaced[1] > 0)
                {
                    probability = bet.Prediction.DrawProbability;
                    resultReturn = bet.Return;
                }
                else if (bet.BetsPlaced[2] > 0)
                {
                    probability = bet.Prediction.AwayProbability;
                    resultReturn = bet.Return;
                }

                // These map to the scatter/classes above: a (green) for a positive return, b (red)
                // for a negative one, and c (black) for exactly zero.
                var color = bet.Return > 0 ? "a" : "b";
                if (bet.Return == 0)
                {
                    color = "c";
                }

                textPlot += probability.ToString(CultureInfo.GetCultureInfo("en-GB")) + " " +
                            resultReturn.ToString(CultureInfo.GetCultureInfo("en-GB")) +
                            " " + color + "\n";
            }

            // update limits=false stops the zero line from widening the axis beyond what the
            // points and xmin/xmax set.
            var endText = "};\n" +
                          "\\addplot [black, sharp plot, update limits=false] coordinates {\n" +
                          "(0,0)(1,0)};\n" +
                          "\\end{axis}\n" +
                          "\\end{tikzpicture}\n" +
                          "\\end{figure}\n";
            using (var file = new StreamWriter(Constants.TEXT_FILES + "JAGS/Betting/"+SimulationName+"_"+Stage+"_" + BettingStrategy + "_BetReturnPlot.tex"))
            {
                file.Write(beginText + textPlot + endText);
            }
        }
    }
}
