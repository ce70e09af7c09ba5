using MathNet.Numerics.Statistics;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace FootballPredictions.Evaluation
{
    /// <summary>
    /// Reads one parameter's MCMC chain from the CODA output, computes its autocorrelation for lags
    /// 0 to MaxTimeDistance-1, and writes the result as a pgfplots figure.
    /// </summary>
    public class Autocorrelation
    {
        /* Variables */
        private string SampleType;
        private int TeamNumber;
        private int RoundNumber;
        private int MaxTimeDistance;

        /* Collections */
        IList<double> Samples = new List<double>(),
                      AutoCorrValues = new List<double>();

        /* Methods */
        /// <summary>
        /// Class for calculating and creating an autocorrelation plot
        /// </summary>
        /// <param name="sampleType">Type of parameter to build plot for.</param>
        /// <param name="teamNumber">The parameters team number.</param>
        /// <param name="roundNumber">The parameters round number.</param>
        /// <param name="maxTimeDistance">How many lags the plot will span.</param>
        public Autocorrelation(string sampleType, int teamNumber, int roundNumber, int maxTimeDistance)
        {
            this.SampleType = sampleType;
            this.TeamNumber = teamNumber;
            this.RoundNumber = roundNumber;
            this.MaxTimeDistance = maxTimeDistance;
        }

        /// <summary>
        /// Creates autocorrelation plot
        /// </summary>
        public void CreatePlot()
        {
            ReadCodaChain();
            GenerateAutoCorrValues();
            PrintAutoCorrelationPlot();
        }

        /// <summary>
        /// Reads MCMC samples from file
        /// </summary>
        private void ReadCodaChain()
        {
            using StreamReader indexFile = new StreamReader(Constants.TEXT_FILES + "/JAGS/CODA0index.txt");
            String lineValue = "";
            int idx = 0;
            while ((lineValue = indexFile.ReadLine()) != null)
            {
                if (lineValue.StartsWith(this.SampleType))
                {
                    // A name such as "theta[3,7] 1201 ..." splits into "theta", "3", "7", so the
                    // first index is the team and the second is the round.
                    String[] tokens = lineValue.Split('[', ',', ']');
                    if (Convert.ToInt32(tokens[1]) == this.TeamNumber)
                    {
                        if (Convert.ToInt32(tokens[2]) == this.RoundNumber)
                        {
                            // The number after the first space is the 1-based chain line where
                            // this node's samples start.
                            idx = Convert.ToInt32(lineValue.Split(' ')[1]);
                            break;
                        }
                    }
                }
            }
            indexFile.Close();
            if (idx == 0)
                throw new ArgumentException("No " + this.SampleType + "[" + this.TeamNumber + "," + this.RoundNumber + "] in the CODA index");

            using StreamReader codaChains = new StreamReader(Constants.TEXT_FILES + "/JAGS/CODA0chain1.txt");
            for (int i = 0; i < idx - 1; i++)
            {
                codaChains.ReadLine();
            }

            for (int i = 0; i < Constants.SAMPLES_AFTER_THINNING; i++)
            {
                // Reads the third space-separated field of each line; the file must have
                // SAMPLES_AFTER_THINNING lines from idx, or ReadLine returns null and the call
                // throws.
                Samples.Add(Convert.ToDouble((codaChains.ReadLine().Split(' '))[2], CultureInfo.GetCultureInfo("en-GB")));
            }
            codaChains.Close();
        }

        /// <summary>
        /// Generates list of autocorrelations for spans
        /// </summary>
        private void GenerateAutoCorrValues()
        {
            // Lag 0 compares the series with itself, so this first value is 1 unless the samples
            // are constant.
            AutoCorrValues.Add(CalculateAutoCorrelation(Samples, Samples));
            for (int n = 1; n < this.MaxTimeDistance; n++)
            {
                IList<double> tailValues = new List<double>();
                IList<double> headValues = new List<double>();

                // For lag n, tail holds samples 0..N-n-1 and head holds samples n..N-1, so the
                // pairs are (x[i], x[i+n]); for example N=1000 and n=5 give two lists of 995
                // values.
                for (int i = 0; i < Samples.Count(); i++)
                {
                    if (i < Samples.Count() - n)
                    {
                        tailValues.Add(Samples[i]);
                    }
                    if (i >= n)
                    {
                        headValues.Add(Samples[i]);
                    }
                }
                AutoCorrValues.Add(CalculateAutoCorrelation(tailValues, headValues));
            }
        }

        /// <summary>
        /// Calculates autocorrelation for two sets of samples
        /// </summary>
        /// <param name="samples1">Tail samples</param>
        /// <param name="samples2">Head samples</param>
        /// <returns>Pearson correlation coefficient</returns>
        private double CalculateAutoCorrelation(IList<double> samples1, IList<double> samples2)
        {
            return Correlation.Pearson(samples1, samples2);
        }

        /// <summary>
        /// Prints the plot to file
        /// </summary>
        private void PrintAutoCorrelationPlot()
        {
            String preCode = "\\begin{figure} \n" +
                             "\\centering \n" +
                             "\\begin{tikzpicture} \n" +
                             "\\begin{axis} \n" +
                             "[legend pos=outer north east, \n" +
                             "xlabel=k, ylabel=Correlation coefficient] \n" +
                             "\\addplot [ybar, color=blue, fill] plot coordinates { \n";
            String mid = "";
            for (int i = 0; i < AutoCorrValues.Count(); i++)
            {
                // The en-GB culture makes decimals use a point, which LaTeX coordinates need,
                // whatever the machine's culture is.
                mid += "(" + i + "," + AutoCorrValues[i].ToString(CultureInfo.GetCultureInfo("en-GB")) + ") \n";
            }
            String postCode = "}; \n" +
                               "\\addplot [black, sharp plot, update limits = false] coordinates { \n" +
                               "(0,0) \n" +
                               "(" + this.MaxTimeDistance + ",0) \n" +
                               "}; \n" +
                               "\\legend{Autocorrelation} \n" +
                               "\\end{axis} \n" +
                               "\\end{tikzpicture}\\newline" +
                               "\\caption{Correlation, thinning " + Constants.THINNING + "}% \n" +
                               "\\label{pgfplots:<ENTER Caption>}% \n" +
                               "\\end{figure}";

            StreamWriter outFile = new StreamWriter(Constants.TEXT_FILES + "JAGS/autocorrelation_" + Constants.SAMPLE_COUNT + "_" + Constants.THINNING + "_"
                 + this.TeamNumber + "_" + this.RoundNumber + "_" + this.SampleType + ".tex");
            outFile.Write(preCode + mid + postCode);
            outFile.Close();
        }
    }
}
