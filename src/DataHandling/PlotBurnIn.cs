/*
 * Reads sample values from a JAGS CODA output text file and plots them as a pgfplots line figure.
 * It skips a fixed number of leading lines, parses the next SAMPLE_COUNT / THINNING lines and
 * writes every tenth value to a .tex file named after the sample, burn-in and chain constants.
 */
using System;
using System.Linq;
using FootballPredictions.Mappings;
using NHibernate;
using NHibernate.Linq;
using System.IO;
using System.Globalization;
using MathNet.Numerics.Distributions;
using FootballPredictions.Evaluation;

namespace FootballPredictions.DataHandling
{
    /// <summary>
    /// This class plots the Burn in samples in a tex tikz figure.
    /// </summary>
    public class PlotBurnIn
    {
        //plot burnIn

        public void WriteSamplesToTex()
        {

            using StreamReader Reader = new StreamReader(Constants.TEXT_FILES + "JAGS/CODA0chain1.txt");
            // Integer division, e.g. 10000 samples with thinning 5 give 2000 slots.
            double[] samples = new double[Constants.SAMPLE_COUNT / Constants.THINNING];
            int burnIn = 152000;
            int iter = 0;
            // After this first read and the 152000 reads of the loop, line holds the file's
            // 152001st line, the first one parsed.
            string line = Reader.ReadLine();
            while (iter < burnIn)
            {
                iter++;
                line = Reader.ReadLine();
            }
            iter = 0;
            while (iter < samples.Count())
            {
                string[] split = line.Split(' ');
                // The value is the third field of a split on single spaces; consecutive spaces
                // yield empty fields that count toward the index.
                samples[iter] = Convert.ToDouble(split[2], CultureInfo.GetCultureInfo("en-GB"));
                line = Reader.ReadLine();
                iter++;
            }

            StreamWriter outFile = new StreamWriter(Constants.TEXT_FILES +
                "JAGS/" + Constants.SAMPLE_COUNT + "_" +
                Constants.BURN_IN + "_" +
                Constants.CHAINS + "_" + "burnInTest.tex");

            string begin = "\\begin{figure}" +
                          " \n\\centering" +
                          " \n\\begin{tikzpicture}" +
                          " \n\\begin{axis}\n[legend pos=outer north east," +
                          " \nxlabel=X," +
                          " ylabel=Value]";
            string end = "\\legend{Samples}" +
                          " \n\\end{axis} \n\\end{tikzpicture}" +
                          "\\newline\\caption{<ENTER Figure Text>}%" +
                          " \n\\label{pgfplots:<ENTER Caption>}%" +
                          " \n\\end{figure}";

            outFile.WriteLine(begin);
            outFile.WriteLine("\\addplot[color=blue] coordinates {");

            iter = 0;

            foreach (double sample in samples)
            {
                // Only every tenth sample is plotted, at its original index: 2000 samples give 200
                // points at x = 0, 10, ..., 1990.
                if (iter % 10 == 0)
                {
                    outFile.WriteLine("(" + iter + "," +
                        sample.ToString(CultureInfo.GetCultureInfo("en-GB")) + ")");
                }
                iter++;
            }
            outFile.WriteLine("};");

            outFile.WriteLine(end);
            outFile.Close();

        }
    }
}
