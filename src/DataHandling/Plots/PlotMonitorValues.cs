/*
 * Loads the MCMC samples of one monitored variable, chosen by name and by team and round indices,
 * from the per-chain CODA files under TEXT_FILES/JAGS, and writes two pgfplots figures from them.
 * CreatePlot sets the order: ReadCodaChain fills _samples with one list per chain, then the trace
 * plot and the distribution plot both read that shared list. Each figure goes to its own .tex
 * file, named by sample count, thinning, team, round and variable name. Nothing clears _samples,
 * so a second CreatePlot on one instance adds to the lists already read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
namespace FootballPredictions.DataHandling.Plots
{
    public class PlotMonitorValues
    {
        /// <summary>
        /// The outer index is the chain number and the inner index is the sample's position in that
        /// chain.
        /// </summary>
        private readonly IList<IList<double>> _samples = new List<IList<double>>();
        private string _sampleType;
        private int _teamNumber;
        private int _roundNumber;

        public PlotMonitorValues(string sampleType, int teamNumber, int roundNumber)
        {
            _sampleType = sampleType;
            _teamNumber = teamNumber;
            _roundNumber = roundNumber;

        }

        public void CreatePlot()
        {
            ReadCodaChain();
            PrintMonitorValuesPlot();
            PrintDistributionPlot();
        }

        /// <summary>
        /// For each chain, it takes the first index line that matches the variable, team and round,
        /// and reads the line number given there. It then reads SAMPLES_AFTER_THINNING consecutive
        /// lines of that chain's file, starting at that line.
        /// </summary>
        private void ReadCodaChain()
        {
            for (int i = 0; i < Constants.CHAINS; i++)
            {
                _samples.Add(new List<double>());
                using var indexFile =
                    new StreamReader(Constants.TEXT_FILES + "/JAGS/CODA" + i +
                                     "index.txt");
                string line = "";
                int codaIndex = 0;
                while ((line = indexFile.ReadLine()) != null)
                {
                    // Splitting on '[', ',' and ']' puts the first index at position 1 and the
                    // second at position 2. A line "x[3,5] 1001 2000" gives "3" and "5", and
                    // splitting it on spaces gives codaIndex 1001. StartsWith is a prefix test, so
                    // a short _sampleType also matches longer names that begin with it.
                    if (line.StartsWith(_sampleType) &&
                        Convert.ToInt32(line.Split('[', ',', ']')[1]) == _teamNumber)
                    {
                        if (Convert.ToInt32(line.Split('[', ',', ']')[2]) == _roundNumber)
                        {
                            codaIndex = Convert.ToInt32(line.Split(' ')[1]);
                            break;
                        }
                    }
                }

                indexFile.Close();
                // Zero means "not found": codaIndex starts at 0, and only a matching line changes
                // it.
                if (codaIndex == 0)
                    throw new ArgumentException("No " + _sampleType + "[" + _teamNumber + "," + _roundNumber + "] in the CODA index");

                using var chainFile =
                    new StreamReader(Constants.TEXT_FILES + "/JAGS/CODA" + i +
                                     "chain1.txt");

                // Skips codaIndex - 1 lines so the next read is line codaIndex.
                for (int k = 0; k < codaIndex - 1; k++)
                {
                    chainFile.ReadLine();
                }

                // Each chain line is split on single spaces, and its third field is parsed as the
                // value. The en-GB culture expects '.' as the decimal separator.
                for (int j = 0; j < Constants.SAMPLES_AFTER_THINNING; j++)
                {
                    String [] lineArray=chainFile.ReadLine().Split(' ');
                    String valueSample = lineArray[2];
                    _samples[i].Add(Convert.ToDouble(valueSample, CultureInfo.GetCultureInfo("en-GB")));
                }

                chainFile.Close();
            }
        }

        private void PrintMonitorValuesPlot()
        {
            // There is one colour per chain, indexed by chain number, so this needs CHAINS to be
            // at most three.
            string[] colors = { "red", "green", "blue" };

            var texBegin = "\\begin{figure} \n\\centering \n\\begin{tikzpicture} \n\\begin{axis} \n" +
                           "[legend pos=outer north east, \nxlabel=Samples, ylabel=Value] \n";
            var texPlot = "";
            for (int i = 0; i < Constants.CHAINS; i++)
            {
                texPlot += "\\addplot [color=" + colors[i] + "] plot coordinates { \n";
                for (int j = 0; j < _samples[i].Count(); j++)
                {
                    texPlot += "(" + j + "," + _samples[i][j].ToString(CultureInfo.GetCultureInfo("en-GB")) +
                               ") \n";
                }

                texPlot += "}; \n";
            }

            var texEnd = "\\legend{Sample values} \n" +
                         "\\end{axis} \n" +
                         "\\end{tikzpicture}" +
                         "\\newline" +
                         "\\caption{Monitor " + _sampleType + "values for team " + _teamNumber + "}% \n" +
                         "\\label{pgfplots:<ENTER Caption>}% \n" +
                         "\\end{figure}";

            var plotFile = new StreamWriter(Constants.TEXT_FILES + "JAGS/monitorValuePlot_" + Constants.SAMPLE_COUNT +
                                                "_" + Constants.THINNING + "_" + _teamNumber + "_" + _roundNumber + "_" + _sampleType + ".tex");


            plotFile.Write(texBegin + texPlot + texEnd);

            plotFile.Close();
        }

        private void PrintDistributionPlot()
        {
            String beginText = "\\begin{figure}\n" +
                               "\\centering\n" +
                               "\\begin{tikzpicture}\n" +
                               "\\begin{axis}[legend pos=outer north east, \n" +
                               "xlabel=Value, ylabel=Count] \n";

            String plotText = GenerateDistributionPlotCoordinates();

            String endText = "\\legend{Chain 1, Chain 2, Chain 3}\n" +
                             "\\end{axis}\n" +
                             "\\end{tikzpicture}\n" +
                             "\\caption{Distribution plot of sample values for an " + _sampleType + " variable for " + _samples.Count + "" +
                             " chains}\n" +
                             "\\label{fig:<enter label here>}\n" +
                             "\\end{figure}";

            // Named like the monitor plot, so plots of other variables do not overwrite it.
            using (StreamWriter file = new StreamWriter(Constants.TEXT_FILES + "JAGS/distributionPlot_" + Constants.SAMPLE_COUNT +
                                                "_" + Constants.THINNING + "_" + _teamNumber + "_" + _roundNumber + "_" + _sampleType + ".tex"))
            {
                file.Write(beginText + plotText + endText);
            }
        }

        /// <summary>
        /// It builds a 40-point histogram for each chain over one shared range, so all the curves
        /// use the same x positions.
        /// </summary>
        private String GenerateDistributionPlotCoordinates()
        {

            String plotText = "";
            String[] colors = { "red", "green", "blue" };
            int colorIndex = 0;

            // Both bounds start at zero, so the range always contains zero. For example, samples
            // that all lie between 0.5 and 1.5 give minValue 0 and maxValue 1.5.
            double maxValue = 0;
            double minValue = 0;

            int resolution = 40;

            foreach (var chain in _samples)
            {
                if (chain.Max() > maxValue)
                {
                    maxValue = chain.Max();
                }

                if (chain.Min() < minValue)
                {
                    minValue = chain.Min();
                }
            }

            foreach (var chain in _samples)
            {
                double step = (maxValue - minValue)/resolution;
                double[] values = new double[resolution];
                Dictionary<double, int> valueCounts = new Dictionary<double, int>();
                // The points run from minValue up to maxValue - step, so maxValue itself is not a
                // point. For a range of 0 to 4, step is 0.1 and the points are 0, 0.1, ..., 3.9.
                // Later lookups use these same stored doubles as keys, so they match exactly.
                for (int i = 0; i < resolution; i++)
                {
                    values[i] = minValue + i*step;
                    valueCounts.Add(values[i], 0);
                }
                foreach (var value in chain)
                {
                    double validValue = 0;
                    // A sample goes to the nearer end of the interval it falls in, and a tie goes
                    // to the upper end. A sample at or above the last point goes to that point.
                    // With step 0.1, 0.26 lies in [0.2, 0.3), is nearer 0.3 and counts there,
                    // while 3.95 counts at 3.9.
                    for (int i = 0; i < resolution - 1; i++)
                    {
                        if (value >= values[i] && value < values[i + 1])
                        {
                            double differenceLow = Math.Abs(value - values[i]);
                            double differenceHigh = Math.Abs(value - values[i + 1]);

                            if (differenceLow < differenceHigh)
                            {
                                validValue = values[i];

                            }
                            else
                            {
                                validValue = values[i + 1];
                            }

                        }
                        else if (value >= values[resolution - 1])
                        {
                            validValue = values[resolution - 1];
                        }
                    }
                    valueCounts[validValue]++;
                }

                // Colours cycle through the three entries, one chain at a time. Only points with a
                // nonzero count are written, so the curve joins the nonempty points directly.
                plotText += "\\addplot [smooth, color=" + colors[colorIndex] + "] plot coordinates {\n";
                colorIndex = (colorIndex + 1)%colors.Length;
                foreach (var v in values)
                {
                    if (valueCounts[v] != 0)
                    {
                        plotText += "(" + v.ToString(CultureInfo.GetCultureInfo("en-GB")) + "," +
                                    valueCounts[v] + ")\n";
                    }
                }
                plotText += "};\n";
            }
            
            return plotText;
        }
    }
}
