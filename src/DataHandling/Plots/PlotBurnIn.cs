/*
 * Reads one chain's samples from a JAGS CODA text file, skipping a fixed number of leading lines,
 * and writes every tenth sample as a pgfplots trace to a burn-in test .tex file. The number of
 * samples read is SAMPLE_COUNT divided by THINNING, using integer division.
 */
using System;
using System.Linq;
using System.IO;

namespace FootballPredictions.DataHandling.Plots
{
    public class PlotBurnIn
    {
        public void WriteSamplesToTex()
        {
            using var sr = new StreamReader(Constants.TEXT_FILES + "JAGS/CODA0chain1.txt");
            var samples = new double[Constants.SAMPLE_COUNT/Constants.THINNING]; //Divide by the thinning to get actual sample size

            var burnIn = 152000;


            var skipped = 0;
            var line = sr.ReadLine();

            // After this loop, line holds the line at zero-based index burnIn, which is the first
            // one kept.
            while(skipped < burnIn)
            {
                skipped++;
                line = sr.ReadLine();
            }


            var count = 0;
            while(count < samples.Count())
            {
                string[] vals = line.Split(' ');
                // Each line is split on single spaces and field index 2 is parsed, so the file's
                // column layout must match.
                samples[count] = Convert.ToDouble(vals[2], System.Globalization.CultureInfo.GetCultureInfo("en-GB"));
            line = sr.ReadLine();
                count++;
            }

            using (var writer = new System.IO.StreamWriter(Constants.TEXT_FILES + "JAGS/" + Constants.SAMPLE_COUNT + "_" + Constants.BURN_IN + "_" + Constants.CHAINS + "_burnInTest.tex"))
            {

                var startTag = "\\begin{figure} \n\\centering \n\\begin{tikzpicture} \n\\begin{axis}\n[legend pos=outer north east, \nxlabel=X, ylabel=Value]";
                var endTag = "\\legend{Samples} \n\\end{axis} \n\\end{tikzpicture}\\newline\\caption{<ENTER Figure Text>}% \n\\label{pgfplots:<ENTER Caption>}% \n\\end{figure}";

                writer.WriteLine(startTag);
                writer.WriteLine("\\addplot[color=blue] coordinates {");
          

                    count = 0;
                    foreach(double d in samples)
                    {
                        // Only every tenth sample is plotted, and each keeps its original index as
                        // x: points at 0, 10, 20 and so on.
                        if(count % 10 == 0)
                            writer.WriteLine("(" + count + "," + d.ToString(System.Globalization.CultureInfo.GetCultureInfo("en-GB")) + ")");
                        count++;
                    }

                    writer.WriteLine("};");
                    writer.WriteLine(endTag);

            }


        }



    }
}
