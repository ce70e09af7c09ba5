/*
 * Merges several RPS figure files, as written by GenerateRPS.WriteRPSToTex, into one pgfplots
 * figure. For each name it reads the file from the JAGS/RPS folder, restyles every \addplot block
 * with a colour and mark from getColorAndMark and copies its coordinates, and keeps the text of
 * the file's \legend line. The kept legends are joined after all plots and the result is written
 * to a new .tex file in the same folder.
 */
using System;
using MathNet.Numerics.LinearAlgebra;
using System.Linq;

using NHibernate.Linq;
using System.IO;
using FootballPredictions.Evaluation;

namespace FootballPredictions.DataHandling
{
    /// <summary>
    /// Combines the tex plots of the RPS
    /// from the given files into one figure.
    /// </summary>
    public static class CombineRPSPlots
    {
        public static void CombinePlotsRPS(string[] fileNames)
        {
            string texString = "";
            string fileString = "combinedRPSSim";
            string[] fileNameSplit;
            string[] legend = new string[fileNames.Count()];
            int legendCount = 0;
            int legendIterator = 0;

            string begin = "\\begin{figure}" +
                           " \n\\centering" +
                           " \n\\begin{tikzpicture}" +
                           " \n\\begin{axis}\n[legend pos=outer north east," +
                           " \nxlabel=Match," +
                           " ylabel=RPS]";
            string legendString = "\\legend{";
            string end = "}" +
                         " \n\\end{axis} \n\\end{tikzpicture}" +
                         "\\newline\\caption{<ENTER Figure Text>}%" +
                         " \n\\label{pgfplots:<ENTER Caption>}%" +
                         " \n\\end{figure}";
            texString += begin + "\n";

            //plot everything to file
            foreach (string fileName in fileNames)
            {
                fileNameSplit = fileName.Split('_');
                // Index 3 of an underscore split of a name like
                // SAMPLE_COUNT_BURN_IN_CHAINS_id_output.tex is the simulation id, so ids 5 and 7
                // give combinedRPSSim57.
                fileString += fileNameSplit[3];
                using StreamReader Reader = new StreamReader(Constants.TEXT_FILES + "JAGS/RPS/" + fileName);

                string line = "";

                while ((line = Reader.ReadLine()) != null)
                {
                    if (line.StartsWith("\\addplot["))
                    {
                        // legendCount runs across all files, so with two plots per file the second
                        // file's plots get styles 2 and 3.
                        string[] colorAndMark = getColorAndMark(legendCount++);
                        texString += "\\addplot[color=" + colorAndMark[0] + ",mark=" + colorAndMark[1] + "] coordinates {" + "\n";

                        // Copies the coordinate lines up to and including the closing "};",
                        // dropping the old \addplot header so the new style applies.
                        while (!line.StartsWith("};"))
                        {
                            line = Reader.ReadLine();
                            texString += line + "\n";
                        }
                    }

                    else if (line.StartsWith("\\legend{"))
                    {
                        fileNameSplit = line.Split('{', '}');
                        // Keeps the text inside the braces, e.g. "SimulationId5,Avg 5,"; its
                        // trailing comma lets the legends be joined below without separators.
                        legend[legendIterator++] = fileNameSplit[1];
                    }
                }
            }

            for (int i = 0; i < legend.Count(); i++)
            {
                legendString += legend[i];
            }
            texString += legendString + end;
            StreamWriter outFile = new StreamWriter(Constants.TEXT_FILES + "JAGS/RPS/" + fileString + ".tex");
            outFile.Write(texString);
            outFile.Close();
        }

        /// <summary>
        /// Generates a color and a mark on the basis of the given
        /// int.
        /// </summary>
        /// <param name="count">The number of coded colors for the plot.</param>
        /// <returns></returns>
        private static string[] getColorAndMark(int count)
        {
            string[] colors = new string[] { "blue", "green", "red", "orange", "black", "yellow" };
            string[] marks = new string[] { "x", "o" };
            // The colour index wraps at 5 and the mark at 2, so count 3 gives orange with o and
            // count 6 gives green with x.
            return new string[] { colors[count % 5], marks[count % 2] };
        }
    }
}
