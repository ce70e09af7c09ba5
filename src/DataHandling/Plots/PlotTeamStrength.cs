/*
 * Draws one team's attack and defence strength across the matches of a stage in one simulation, as
 * a pgfplots figure. Plot first calls GetTeamStrengths, which loads the Simulation into Sim and
 * collects the team's strength for each predicted match in date order. GeneratePlotCoordinates
 * turns that list into two curves. Sim.Name is only set after that first step, and it is needed
 * for the output file name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Linq;
using System.IO;
using System.Globalization;
using FootballPredictions.Mappings;

namespace FootballPredictions.DataHandling.Plots
{
    public class PlotTeamStrength
    {
        /// <summary>
        /// Only GetTeamStrengths assigns this, so it stays null until Plot has fetched the
        /// strengths.
        /// </summary>
        Simulation Sim;
        public String TeamName { get; set; }
        public int StageId { get; set; }
        public int SimulationId { get; set; }

        public void Plot()
        {
            var teamStrengths = GetTeamStrengths();

            String plotText = GeneratePlotCoordinates(teamStrengths);

            String beginText = "\\begin{figure}\n" +
                               "\\centering\n" +
                               "\\begin{tikzpicture}\n" +
                               "\\begin{axis} \n" +
                               "[xlabel=Round] \n";

            String endText = "\\legend{Attack strength, Defence strength}\n" +
                             "\\end{axis}\n" +
                             "\\end{tikzpicture}\n" +
                             "\\label{fig:<enter label here>}\n" +
                             "\\caption{Team strength for " + TeamName + " in the " + StageId + " season}\n" +
                             "\\end{figure}\n";

            using (StreamWriter file = new StreamWriter(Constants.TEXT_FILES + "/JAGS/teamStrength_" + TeamName + "_" + StageId + "_" + Sim.Name  + ".tex"))
            {
                file.Write(beginText + plotText + endText);
            }
        }

        private List<TeamStrength> GetTeamStrengths()
        {
            var teamStrengths = new List<TeamStrength>();

            using (ISession session = NHibernateConfig.OpenSession())
            {
                Sim = session.Get<Simulation>(SimulationId);
                // All predictions are loaded and then filtered in memory. The comparison wraps
                // TeamName in single quotes, so a stored name matches only in that quoted form.
                var predictions = session.Query<Prediction>().ToList().Where(
                    p =>
                        p.Match.Stage.StageId == StageId &&
                        (p.Match.HomeTeam.Name == "'" + TeamName + "'" ||
                         p.Match.AwayTeam.Name == "'" + TeamName + "'") && p.Simulation.SimulationId == SimulationId);

                predictions = predictions.OrderBy(p => p.Match.DateAndTime);
                foreach (var prediction in predictions.ToList())
                {
                    // If the team is at home in the match, HomeStrength is used. Any other match
                    // that passed the filter has the team away, so AwayStrength is used.
                    if (prediction.Match.HomeTeam.Name == "'" + TeamName + "'")
                    {
                        var teamStrength =
                            session.Get<TeamStrength>(prediction.HomeStrength.TeamStrengthId);
                        teamStrengths.Add(teamStrength);
                    }
                    else
                    {
                        var teamStrength =
                            session.Get<TeamStrength>(prediction.AwayStrength.TeamStrengthId);
                        teamStrengths.Add(teamStrength);
                    }
                }
            }

            return teamStrengths;

        }

        private String GeneratePlotCoordinates(List<TeamStrength> teamStrengths)
        {
            String attackPlotText = "\\addplot [smooth,color=red] plot coordinates { \n";
            String defencePlotText = "\\addplot [smooth,color=blue] plot coordinates { \n";

            // The x axis starts at 20 and rises by one per match. The third match in date order is
            // therefore plotted at x = 22.
            int i = 20;

            foreach (var strength in teamStrengths)
            {
                // The "F3" format with en-GB gives three decimals and a '.' separator, so 1.23456
                // is written as 1.235.
                attackPlotText += "(" + i + "," + strength.Attack.ToString("F3", CultureInfo.GetCultureInfo("en-GB")) + ")\n";
                defencePlotText += "(" + i + "," + strength.Defence.ToString("F3", CultureInfo.GetCultureInfo("en-GB")) + ")\n";
                i++;
            }
            attackPlotText += "};\n";
            defencePlotText += "};\n";

            return attackPlotText + defencePlotText;
        }
    }
}
