/*
 * Builds three pgfplots figures, for home, draw and away in that order, each comparing the
 * bookmaker's implied probability 1/odds with the model's probability across the bets and marking
 * which outcomes were backed and whether they won; all three go into one .tex file. Plot wraps a
 * shared header and footer around CreateLinePlot and CreateScatterPlot, and both helpers apply the
 * same StartDate filter and index-based x, so their points line up.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;

namespace FootballPredictions.Evaluation.Betting.Plots
{
    public class CompareWithOdds : BettingPlot
    {
        /// <summary>
        /// Bets on matches dated before this are left out of both plots; if it is never set it
        /// holds DateTime.MinValue and every bet is kept.
        /// </summary>
        public DateTime StartDate { get; set; }

        public override void Plot()
        {
            var sectionStart = "\\begin{figure} \n" +
                               "\\centering \n" +
                               "\\begin{tikzpicture} \n" +
                               "\\begin{axis}\n" +
                               "[legend pos=outer north east, \n" +
                               "xlabel=Match, ylabel=Probability] \n";
            var sectionEnd = "\\legend{1/Odds, Probability, Won, Lost, No bet} \n" +
                "\\end{axis} \n" +
                "\\end{tikzpicture}\\newline\\caption{<ENTER Figure Text>}% \n" +
                "\\label{pgfplots:<ENTER Caption>}% \n" +
                "\\end{figure}\n";

            // The header and footer strings are reused unchanged, so the three figures differ only
            // in the outcome letter passed to the helpers.
            var output = sectionStart;
            output += CreateLinePlot('H');
            output += CreateScatterPlot('H');
            output += sectionEnd;

            var output2 = sectionStart;
            output2 += CreateLinePlot('D');
            output2 += CreateScatterPlot('D');
            output2 += sectionEnd;

            var output3 = sectionStart;
            output3 += CreateLinePlot('A');
            output3 += CreateScatterPlot('A');
            output3 += sectionEnd;


            using (var sw = new StreamWriter(Constants.TEXT_FILES + "/JAGS/BETTING/comparison_" +
                                             SimulationName + "_" + Stage + "_" + BettingStrategy + ".tex"))
            {
                sw.Write(output + output2 + output3);
            }
        }

        /// <summary>
        /// Returns two coordinate series for the chosen outcome: first 1/odds in blue, then the
        /// model probability in orange. colorNo is local and starts at 0 on every call, so the
        /// colours never swap between figures; an unknown letter yields two empty series.
        /// </summary>
        private String CreateLinePlot(char version)
        {
            var output = "";
            int colorNo = 0;
            var color = new[] { "blue", "orange" };
            output += "\\addplot[color=" + color[colorNo++%2] + "] coordinates {\n";

            // x is the index into Bets, not a count of plotted points, so bets excluded by
            // StartDate leave a gap in x instead of shifting later points; odds of 2.5 plot at
            // 0.4.
            for (int i = 0; i < Bets.Count(); i++)
            {
                // CompareTo not returning -1 keeps matches at or after StartDate.
                if (Bets[i].Match.DateAndTime.CompareTo(StartDate) != -1)
                    switch (version)
                    {
                        case 'D':
                            output += "(" + i + "," + (1/Bets[i].Odds.DrawOdds).ToString(CultureInfo.GetCultureInfo("en-GB")) + ")\n";
                            break;
                        case 'A':
                            output += "(" + i + "," + (1/Bets[i].Odds.AwayOdds).ToString(CultureInfo.GetCultureInfo("en-GB")) + ")\n";
                            break;
                        case 'H':
                            output += "(" + i + "," + (1 / Bets[i].Odds.HomeOdds).ToString(CultureInfo.GetCultureInfo("en-GB")) + ")\n";
                            break;
                        default:
                            break;
                    }
                
            }

            output += "};\n";

            output += "\\addplot[color=" + color[colorNo++ % 2] + "] coordinates {\n";

            for (int i = 0; i < Bets.Count(); i++)
            {
                if (Bets[i].Match.DateAndTime.CompareTo(StartDate) != -1)
                    switch (version)
                    {
                        case 'D':
                            output += "(" + i + "," + (Bets[i].Prediction.DrawProbability).ToString(CultureInfo.GetCultureInfo("en-GB")) + ")\n";
                            break;
                        case 'A':
                            output += "(" + i + "," + (Bets[i].Prediction.AwayProbability).ToString(CultureInfo.GetCultureInfo("en-GB")) + ")\n";
                            break;
                        case 'H':
                            output += "(" + i + "," + (Bets[i].Prediction.HomeProbability).ToString(CultureInfo.GetCultureInfo("en-GB")) + ")\n";
                            break;
                        default:
                            break;
                    }

            }

            output += "};\n";

            return output;
        }
        /// <summary>
        /// Returns one scatter series with a marker at the model probability of the chosen outcome
        /// for each bet passing the StartDate filter, using the same index x as CreateLinePlot.
        /// </summary>
        private String CreateScatterPlot(char version)
        {
            var output = "\\addplot[scatter,only marks,\n" +
                "point meta=explicit symbolic,\n" +
                "mark size=0.6pt,\n" +
                "scatter/classes=\n" +
                "{a={mark=oplus*,green},b={mark=halfcircle*,red},c={mark=o,black}}]\n" +
                "table[meta=label] {\n" +
                "x y label\n";
            var data = "";

            for (int i = 0; i < Bets.Count(); i++)
            {
                if (Bets[i].Match.DateAndTime.CompareTo(StartDate) != -1)
                    switch (version)
                    {
                        case 'D':
                            var colorD = "c";
                            // The else belongs to the inner if: class a when this outcome was
                            // staked and returned more than 0, b when staked with a return of 0 or
                            // less, and c when this outcome was not staked, even if another one
                            // was.
                            if (Bets[i].BetsPlaced[1] > 0)
                                if (Bets[i].Return > 0)
                                    colorD = "a";
                                else
                                    colorD = "b";

                            data += i + " " + Bets[i].Prediction.DrawProbability.ToString(CultureInfo.GetCultureInfo("en-GB")) + " " + colorD +
                                    "\n";
                            break;
                        case 'A':
                            var colorA = "c";
                            // Same classification for away, using the away stake.
                            if (Bets[i].BetsPlaced[2] > 0)
                                if (Bets[i].Return > 0)
                                    colorA = "a";
                                else
                                    colorA = "b";

                            data += i + " " + Bets[i].Prediction.AwayProbability.ToString(CultureInfo.GetCultureInfo("en-GB")) + " " + colorA +
                                    "\n";
                            break;
                        case 'H':
                            var color = "c";
                            // Same classification for home, using the home stake.
                            if (Bets[i].BetsPlaced[0] > 0)
                                if (Bets[i].Return > 0)
                                    color = "a";
                                else
                                    color = "b";

                            data += i + " " + Bets[i].Prediction.HomeProbability.ToString(CultureInfo.GetCultureInfo("en-GB")) + " " + color + "\n";
                            break;
                        default:
                            break;
                    }

            }

            output += data + "};\n";

            return output;
        }
    }
}
