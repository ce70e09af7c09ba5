/*
 * Writes a pgfplots figure of one simulation's per-match RPS values and a flat line at their
 * average, as a .tex file under the JAGS/RPS folder. Either constructor loads the simulation's
 * predictions into the object and then writes the file at once, so creating an instance is the
 * whole operation. The values come from an RPS object built for the same simulation id. The x axis
 * layout depends on Constants.SEASON_SIMULATION.
 */
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Linq;
using FootballPredictions.Evaluation;
using FootballPredictions.Mappings;

namespace FootballPredictions.DataHandling.Plots
{
    public class GenerateRPS
    {
        /// <summary>
        /// Loads the simulation by its id in its own session and fills the predictions in a
        /// separate session. It then writes the file using the id passed in.
        /// </summary>
        public GenerateRPS(int i)
        {
            using(var session = NHibernateConfig.OpenSession())
            {
                Simulation = session.Get<Simulation>(i);
                Predictions = GetPredictionList(Simulation);
            }
            
            WriteRPSToTex(i);
        }

        public GenerateRPS(Simulation simulation)
        {
            Simulation = simulation;
            Predictions = GetPredictionList(simulation);

            WriteRPSToTex(Simulation.SimulationId);
        }

        /// <summary>
        /// Loads every Prediction row and filters it in memory by simulation id. The list is built
        /// before the session closes, so the caller gets a plain list.
        /// </summary>
        private List<Prediction> GetPredictionList(Simulation simulation)
        {
            using(var session = NHibernateConfig.OpenSession())
            {
                using (var transaction = session.BeginTransaction())
                {
                    var query = session.Query<Prediction>().ToList().Where(p => p.Simulation.SimulationId == simulation?.SimulationId);
                    var predictionList = new List<Prediction>();

                    foreach(var p in query)
                    {
                        predictionList.Add(p);
                    }

                    return predictionList;

                }
                
            }
            
        }

        public void WriteRPSToTex(int simulationId)
        {
            // The file name combines sample count, burn-in, chains and simulation id, so runs with
            // different settings write to different files.
            using(var writer = new System.IO.StreamWriter(Constants.TEXT_FILES + "JAGS/RPS/" + Constants.SAMPLE_COUNT + "_" + Constants.BURN_IN + "_" + Constants.CHAINS + "_" + simulationId + "_output.tex"))
            {
                var startTag = "\\begin{figure} \n\\centering \n\\begin{tikzpicture} \n\\begin{axis}\n[legend pos=outer north east, \nxlabel=Match, ylabel=RPS]";
                var endTag = "\\legend{SimulationId" + simulationId + ",Avg " + simulationId + ",} \n\\end{axis} \n\\end{tikzpicture}\\newline\\caption{<ENTER Figure Text>}% \n\\label{pgfplots:<ENTER Caption>}% \n\\end{figure}";

                writer.WriteLine(startTag);
                writer.WriteLine("\\addplot[color=red,mark=x] coordinates {");
            
                // RPSs is iterated in order, so a value's position becomes its match number on the
                // x axis.
                RPS rps = new RPS(simulationId);

                var RPSs = rps.RPSs;
                var i = 0;
            
                if(Constants.SEASON_SIMULATION)
                {
            
                    foreach(double d in RPSs)
                    {
                        // In season mode the matches in the training set are skipped and x
                        // restarts at 1 for the first match after it.
                        if(i >= Constants.SIZE_OF_TRAINING_SET)
                            writer.WriteLine("(" + (i-Constants.SIZE_OF_TRAINING_SET + 1) + "," + d.ToString(System.Globalization.CultureInfo.GetCultureInfo("en-GB")) + ")");
                        i++;
                    }

                    writer.WriteLine("};");
                    writer.WriteLine("\\addplot[color=yellow,mark=x] coordinates {");
                
                    i = 0;

                    var RPSAvg = rps.AvgRps;
                    // The average is drawn as a two-point horizontal line. In season mode it ends
                    // at the number of matches after the training set: for example, 40 values with
                    // a training set of 30 give points at x 0 and 10.
                    writer.WriteLine("(" + 0 + "," + RPSAvg.ToString(System.Globalization.CultureInfo.GetCultureInfo("en-GB")) + ")");
                    writer.WriteLine("(" + (RPSs.Count - Constants.SIZE_OF_TRAINING_SET) + "," + RPSAvg.ToString(System.Globalization.CultureInfo.GetCultureInfo("en-GB")) + ")");
                    writer.WriteLine("};");

                }
                else
                {
                    foreach(double d in RPSs)
                    {
                        writer.WriteLine("(" + i + "," + d.ToString(System.Globalization.CultureInfo.GetCultureInfo("en-GB")) + ")");
                        i++;
                    }

                    writer.WriteLine("};");
                    writer.WriteLine("\\addplot[color=yellow,mark=x] coordinates {");
                
                    i = 0;

                    var RPSAvg = rps.AvgRps;
                    writer.WriteLine("(" + 0 + "," + RPSAvg.ToString(System.Globalization.CultureInfo.GetCultureInfo("en-GB")) + ")");
                    // Outside season mode the values sit at x 0 to Count - 1, while the average
                    // line runs from 0 to Count.
                    writer.WriteLine("(" + RPSs.Count + "," + RPSAvg.ToString(System.Globalization.CultureInfo.GetCultureInfo("en-GB")) + ")");
                    writer.WriteLine("};");

                }

                writer.WriteLine(endTag);
                writer.Write(Constants.StringOfConstants());
            }

        }


        /// <summary>
        /// Filled by the constructors; WriteRPSToTex itself works only from the id it is given.
        /// </summary>
        private FootballPredictions.Mappings.Simulation Simulation;
        private List<Prediction> Predictions = new List<Prediction>();

        

    }
}
