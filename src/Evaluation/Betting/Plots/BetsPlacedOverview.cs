/*
 * Draws each bet as a point of predicted probability against odds for the outcome it staked on,
 * coloured by whether its return was positive, negative or zero, over the curve odds =
 * 1/probability; the figure is built as one string and written to a .tex file at the end.
 */
using FootballPredictions.Mappings;
using NHibernate.Linq;
using System.Globalization;
using System.IO;
using System.Web;

namespace FootballPredictions.Evaluation.Betting.Plots
{
    public class BetsPlacedOverview : BettingPlot
    {
        public override void Plot()
        {
            // A point above the 1/x curve has probability × odds > 1; e.g. probability 0.5 with
            // odds 2.5 sits above the curve's height of 2.
            var header = "\\begin{figure}\n"+
                "\\centering\n"+
                "\\begin{tikzpicture}\n"+
                "\\begin{axis} [xmin=0,xmax=1,ymin=0,ymax=20,xlabel=Probability, ylabel=Odds]\n" + 
                "\\addplot[domain=0:1, samples=200] {1/x};\n" +
                "\\addplot[scatter,only marks,\n" +
                "point meta=explicit symbolic,\n" +
                "mark size=0.6pt,\n" +
                "scatter/classes=\n" +
                "{a={mark=o,green},b={mark=o,red},c={mark=o,black}}]\n" +
                "table[meta=label] {\n" +
                "x y label\n";
		

            var data = "";

            foreach (Bet b in Bets)
            {
                double probLine = 0;
                double odds = 0;

                // Only the first outcome with a positive stake is used, checked home, draw, away;
                // a bet with no stake stays at (0,0).
                if(b.BetsPlaced[0] > 0)
                {
                    probLine = b.Prediction.HomeProbability;
                    odds = b.Odds.HomeOdds;
                } else
                if (b.BetsPlaced[1] > 0)
                {
                    probLine = b.Prediction.DrawProbability;
                    odds = b.Odds.DrawOdds;
                }
                else
                if (b.BetsPlaced[2] > 0)
                {
                    probLine = b.Prediction.AwayProbability;
                    odds = b.Odds.AwayOdds;
                }

                // Class a is green for a positive return, b red for a negative one and c black for
                // exactly zero, matching the scatter classes in the header.
                var type = b.Return > 0 ? "a" : "b";
                if (b.Return == 0)
                    type = "c";
                data += probLine.ToString(CultureInfo.GetCultureInfo("en-GB")) + " " + odds.ToString(CultureInfo.GetCultureInfo("en-GB")) + " " + type +"\n";
            }

            var footer = "};\n" +
                "\\end{axis}\n" +
                "\\end{tikzpicture}\n"+
                "\\end{figure}\n";


            using (var sw = new StreamWriter(Constants.TEXT_FILES + "JAGS/Betting/" + SimulationName + "_" + 
                Stage + "_" + BettingStrategy +
                "_BetsPlacedOverview.tex"))
            {
                sw.Write(header + data + footer);
            }
        }
    }
}
