/*
 * Writes three pgfplots line charts, for home, draw and away, each plotting predicted probability
 * times odds for every bet in Bets order, into one .tex file.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;

namespace FootballPredictions.Evaluation.Betting.Plots
{
    public class ExpectedReturn : BettingPlot
    {
        public override void Plot()
        {
            var sectionStart = "\\begin{figure} \n" +
                               "\\centering \n" +
                               "\\begin{tikzpicture} \n" +
                               "\\begin{axis}\n" +
                               "[legend pos=outer north east, \n" +
                               "xlabel=Match, ylabel=Expected return] \n";
            var sectionEnd = "\\legend{Expected return} \n" +
                "\\end{axis} \n" +
                "\\end{tikzpicture}\\newline\\caption{<ENTER Figure Text>}% \n" +
                "\\label{pgfplots:<ENTER Caption>}% \n" +
                "\\end{figure}\n";

            // Each figure reuses the same header and footer; only the outcome letter changes.
            var output = sectionStart;
            output += CreateLinePlot('H');
            output += sectionEnd;

            var output2 = sectionStart;
            output2 += CreateLinePlot('D');
            output2 += sectionEnd;

            var output3 = sectionStart;
            output3 += CreateLinePlot('A');
            output3 += sectionEnd;


            using (var sw = new StreamWriter(Constants.TEXT_FILES + "/JAGS/BETTING/expectedReturn_" +
                                             SimulationName + "_" + Stage + "_" + BettingStrategy + ".tex"))
            {
                sw.Write(output + output2 + output3);
            }
        }

        /// <summary>
        /// Returns one coordinate series of probability × odds for the chosen outcome. Unlike
        /// CompareWithOdds there is no StartDate filter, so every bet is plotted at x equal to its
        /// index. A value above 1 means the probability exceeds 1/odds; e.g. 0.5 with odds 2.2
        /// gives 1.1, while 0.4 with 2.2 gives 0.88. An unknown letter yields an empty series.
        /// </summary>
        private String CreateLinePlot(char version)
        {
            var output = "";
            // The empty option list leaves colour and marks to the pgfplots defaults.
            output += "\\addplot[] coordinates {\n";

            for (int i = 0; i < Bets.Count(); i++)
            {
                    switch (version)
                    {
                        case 'D':
                            output += "(" + i + "," +
                                      (Bets[i].Prediction.DrawProbability*Bets[i].Odds.DrawOdds).ToString(CultureInfo.GetCultureInfo("en-GB")) + ")\n";
                            break;
                        case 'A':
                            output += "(" + i + "," +
                                      (Bets[i].Prediction.AwayProbability*Bets[i].Odds.AwayOdds).ToString(CultureInfo.GetCultureInfo("en-GB")) + ")\n";
                            break;
                        case 'H':
                            output += "(" + i + "," +
                                      (Bets[i].Prediction.HomeProbability*Bets[i].Odds.HomeOdds).ToString(CultureInfo.GetCultureInfo("en-GB")) + ")\n";
                            break;
                        default:
                            break;
                    }  
            }

            output += "};\n";
            return output;
        }
    }
}
