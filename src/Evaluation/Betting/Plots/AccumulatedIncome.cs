/*
 * Writes a LaTeX pgfplots figure of the running sum of bet returns, one point per bet in Bets
 * order, then a caption with total stakes, total return and their ratio, and finally the text from
 * Constants.StringOfConstants.
 */
using System.Globalization;
using System.IO;
using System.Web;

namespace FootballPredictions.Evaluation.Betting.Plots
{
    public class AccumulatedIncome : BettingPlot
    {
        public override void Plot()
        {
            using (var sw = new StreamWriter(Constants.TEXT_FILES + "JAGS/Betting/" + SimulationName + "_" +
                                             Stage.ToString() + "_" + BettingStrategy +
                                             "_accumulatedIncome.tex"))
            {
                var section = "\\begin{figure} \n" +
                              "\\centering \n" +
                              "\\begin{tikzpicture} \n" +
                              "\\begin{axis}\n" +
                              "[legend pos=outer north east, \n" +
                              "xlabel=Match, ylabel=Accumulated Income]";
                sw.WriteLine(section);
                sw.WriteLine("\\addplot[color=red,mark=x] coordinates {"); 

                int i = 0;
                double accumulatedIncome = 0;
                double totalBetsPlaced = 0;
                // The series starts at (0,0) so bet k sits at x = k; returns 2, -1, 3 give points
                // (1,2), (2,1), (3,4). The en-GB culture makes the decimal separator a point.
                sw.WriteLine("(" + i + "," + accumulatedIncome.ToString(CultureInfo.GetCultureInfo("en-GB")) + ")");
                    foreach (var bet in Bets)
                    {
                        i++;
                        accumulatedIncome += bet.Return;
                        // Stakes on all three outcomes are added, so the total counts every unit
                        // staked whichever outcome was backed.
                        totalBetsPlaced += bet.BetsPlaced[0] + bet.BetsPlaced[1] + bet.BetsPlaced[2];
                        sw.WriteLine("(" + i + "," + accumulatedIncome.ToString(CultureInfo.GetCultureInfo("en-GB")) + ")");
                    }
                    sw.WriteLine("};");
                    // Profit here is total return divided by total stakes; e.g. a return of 4 over
                    // 3 units staked gives about 1.33.
                    section = "\\legend{" + SimulationName + ": Accumulated Income} \n" +
                        "\\end{axis} \n" +
                        "\\end{tikzpicture}\\newline\\caption{Total bets placed: +" + totalBetsPlaced + "\n" +
                        "Total winnings: " + accumulatedIncome + "\n" +
                        "Profit: " + accumulatedIncome/totalBetsPlaced + "}% \n" +
                        "\\label{pgfplots:<ENTER Caption>}% \n" +
                        "\\end{figure}";
                sw.WriteLine(section);

                sw.Write(Constants.StringOfConstants());
            }
        }
    }
}
