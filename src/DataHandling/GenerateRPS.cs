/*
 * Writes the ranked probability scores of one simulation as a pgfplots figure file. Either
 * constructor resolves the simulation, loads its predictions through GetPredictionList in a
 * separate NHibernate session and then calls WriteRPSToTex, so constructing the object is what
 * produces the file. WriteRPSToTex takes the per-match scores and their average from RPS and plots
 * two series: the individual scores in red and a flat yellow line at the average. Its file name
 * and legend are the input that CombinePlotsRPS reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FootballPredictions.Mappings;
using NHibernate;
using NHibernate.Linq;
using System.IO;
using System.Globalization;
using FootballPredictions.Evaluation;

namespace FootballPredictions.DataHandling
{
    /// <summary>
    /// Generates an output Style .tex file for the plot of
    /// the RPS.
    /// </summary>
    public class GenerateRPS
    {
        private Simulation Simulation;
        private List<Prediction> Predictions = new List<Prediction>();

        /// <summary>
        /// For an unknown id session.Get returns null, GetPredictionList then returns an empty
        /// list, and the file is still written for that id.
        /// </summary>
        public GenerateRPS(int i)
        {
            using (ISession session = NHibernateConfig.OpenSession())
            {
                Simulation = session.Get<Simulation>(i);
                Predictions = GetPredictionList(Simulation);
            }
                WriteRPSToTex(i);
        }

        /// <summary>
        /// The given object is used as is; only its SimulationId names the output file.
        /// </summary>
        public GenerateRPS(Simulation simulation)
        {
            this.Simulation = simulation;
            Predictions = GetPredictionList(simulation);
            WriteRPSToTex(Simulation.SimulationId);
        }

        /// <summary>
        /// All predictions are loaded into memory and filtered there; the matches are copied into a
        /// new list that outlives the session.
        /// </summary>
        private List<Prediction> GetPredictionList(Simulation simulation)
        {
            using (ISession session = NHibernateConfig.OpenSession())
            {
                using (ITransaction transaction = session.BeginTransaction())
                {
                    // Matches by id, so a simulation loaded in another session is found too.
                    IEnumerable<Prediction> predictions = session.Query<Prediction>().ToList().Where(p => p.Simulation.SimulationId == simulation?.SimulationId);
                    List<Prediction> returnPredictions = new List<Prediction>();
                    foreach (Prediction p in predictions) {
                        returnPredictions.Add(p);
                    }
                    return returnPredictions;
                }
            }
        }

        /// <summary>
        /// Writes the RPS to a tex file in the style of the pgf specs.
        /// </summary>
        /// <param name="simulationId"></param>
        public void WriteRPSToTex(int simulationId)
        {
            //writes the RPSs to the given tex output file
            StreamWriter outFile = new StreamWriter(Constants.TEXT_FILES + "JAGS/RPS/"
                + Constants.SAMPLE_COUNT + "_" +
                Constants.BURN_IN + "_" +
                Constants.CHAINS + "_" +
                simulationId + "_output.tex");

            string begin = "\\begin{figure}" +
                          " \n\\centering" +
                          " \n\\begin{tikzpicture}" +
                          " \n\\begin{axis}\n[legend pos=outer north east," +
                          " \nxlabel=Match," +
                          " ylabel=RPS]";
            // The legend ends in a comma so CombinePlotsRPS can append legends from several files
            // without adding separators.
            string end = "\\legend{SimulationId" + simulationId + ",Avg " + simulationId + ",}" +
                          " \n\\end{axis} \n\\end{tikzpicture}" +
                          "\\newline\\caption{<ENTER Figure Text>}%" +
                          " \n\\label{pgfplots:<ENTER Caption>}%" +
                          " \n\\end{figure}";

            outFile.WriteLine(begin);
            // CombinePlotsRPS replaces this header line with its own style but copies the
            // coordinates up to the "};" line.
            outFile.WriteLine("\\addplot[color=red,mark=x] coordinates {");

            //get all Rankedprobabilityscores
            RPS scores = new RPS(simulationId);
            List<double> rpss = scores.RPSs;
            int iter = 0;
            //write every RPS in file, with iter as index on the x-axis
            if (Constants.SEASON_SIMULATION)
            {
                foreach (double rps in rpss)
                {
                    // The first SIZE_OF_TRAINING_SET scores are skipped, so x starts at 1;
                    // e.g. with a training set of 100, score 101 is plotted at x = 1.
                    if (iter >= Constants.SIZE_OF_TRAINING_SET)
                    {
                        // The en-GB culture writes a period as decimal separator, as pgfplots
                        // coordinates need, whatever the machine's culture.
                        outFile.WriteLine("(" + (iter - Constants.SIZE_OF_TRAINING_SET + 1) + "," +
                           rps.ToString(CultureInfo.GetCultureInfo("en-GB")) + ")");
                    }
                    iter++;
                }
                outFile.WriteLine("};");
                outFile.WriteLine("\\addplot[color=yellow,mark=x] coordinates {");
                iter = 0;
                double avgRps = scores.AvgRps;
                outFile.WriteLine("(" + 0 + "," +
                   avgRps.ToString(CultureInfo.GetCultureInfo("en-GB")) + ")");
                // The average line spans the plotted x range: with 380 scores and a training set
                // of 100 it runs from x = 0 to x = 280.
                outFile.WriteLine("(" + (rpss.Count() - Constants.SIZE_OF_TRAINING_SET) + "," +
                   avgRps.ToString(CultureInfo.GetCultureInfo("en-GB")) + ")");
                outFile.WriteLine("};");
            }
            else
            {
                // Without a training set every score is plotted, with x from 0 to Count - 1.
                foreach (double rps in rpss)
                {
                    outFile.WriteLine("(" + iter + "," +
                       rps.ToString(CultureInfo.GetCultureInfo("en-GB")) + ")");
                    iter++;
                }
                outFile.WriteLine("};");
                outFile.WriteLine("\\addplot[color=yellow,mark=x] coordinates {");
                iter = 0;
                double avgRps = scores.AvgRps;
                outFile.WriteLine("(" + 0 + "," +
                   avgRps.ToString(CultureInfo.GetCultureInfo("en-GB")) + ")");
                // Here the average line runs from 0 to Count, e.g. 0 to 380 for 380 scores, one
                // step past the last score's x.
                outFile.WriteLine("(" + rpss.Count() + "," +
                   avgRps.ToString(CultureInfo.GetCultureInfo("en-GB")) + ")");
                outFile.WriteLine("};");
            }
            outFile.WriteLine(end);

            // Appended after \end{figure}, so it lies outside the figure environment.
            outFile.Write(Constants.StringOfConstants());
            outFile.Close();
        }
    }
}
