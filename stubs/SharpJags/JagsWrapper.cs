// Replacement for SharpJags (not served by any registry): writes the model, data and scripts,
// runs one real jags process per chain and hands the CODA files to the caller's parser.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using SharpJags.Collections;
using SharpJags.Math;
using SharpJags.Parsing;

namespace SharpJags.Jags
{
    public static class JagsWrapper
    {
        private static readonly Encoding Utf8NoBom = new UTF8Encoding(false);
        private static readonly string[] ErrorMarks = { "RUNTIME ERROR", "Failed", "Error", "Too many arguments" };

        public static SampleCollection Run(JagsRun run, ISampleParser parser)
        {
            string dir = run.WorkingDirectory;
            Directory.CreateDirectory(dir);
            foreach (string old in Directory.GetFiles(dir, "CODA*"))
                File.Delete(old);

            string modelFile = run.ModelDefinition.Name + ".jags";
            File.WriteAllText(Path.Combine(dir, modelFile), run.ModelDefinition.Definition, Utf8NoBom);
            File.WriteAllText(Path.Combine(dir, "jagsData.r"), Dump(run.ModelData), Utf8NoBom);
            if (run.ModelPriors != null)
                File.WriteAllText(Path.Combine(dir, "jagsPriors.r"), Dump(run.ModelPriors), Utf8NoBom);

            int chains = run.Parameters.Chains;
            int seed = new Random().Next(1, 1000000);
            var processes = new List<Process>();
            var errors = new List<System.Threading.Tasks.Task<string>>();
            for (int i = 0; i < chains; i++)
            {
                File.WriteAllText(Path.Combine(dir, "inits" + i + ".r"),
                    "\".RNG.name\" <- \"base::Mersenne-Twister\"\n\".RNG.seed\" <- " + (seed + i) + "\n", Utf8NoBom);

                var script = new StringBuilder();
                script.AppendLine("model in \"" + modelFile + "\"");
                script.AppendLine("data in \"jagsData.r\"");
                script.AppendLine("compile, nchains(1)");
                if (run.ModelPriors != null)
                    script.AppendLine("parameters in \"jagsPriors.r\"");
                script.AppendLine("parameters in \"inits" + i + ".r\"");
                script.AppendLine("initialize");
                script.AppendLine("update " + run.Parameters.BurnIn);
                foreach (JagsMonitor monitor in run.Monitors)
                    script.AppendLine("monitor " + monitor.ParameterName + ", thin(" + monitor.Thin + ")");
                script.AppendLine("update " + run.Parameters.SampleCount);
                script.AppendLine("coda *, stem(CODA" + i + ")");
                script.AppendLine("exit");
                File.WriteAllText(Path.Combine(dir, "run" + i + ".cmd"), script.ToString(), Utf8NoBom);

                var start = new ProcessStartInfo(Path.Combine(JagsConfig.BinPath ?? "", "jags"), "run" + i + ".cmd")
                {
                    WorkingDirectory = dir,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                Process process = Process.Start(start);
                process.StandardOutput.ReadToEndAsync();
                errors.Add(process.StandardError.ReadToEndAsync());
                processes.Add(process);
            }

            for (int i = 0; i < chains; i++)
            {
                processes[i].WaitForExit();
                string stderr = errors[i].Result;
                bool failed = processes[i].ExitCode != 0
                    || stderr.Split('\n').Any(line => ErrorMarks.Any(mark => line.Contains(mark)))
                    || !File.Exists(Path.Combine(dir, "CODA" + i + "index.txt"))
                    || !File.Exists(Path.Combine(dir, "CODA" + i + "chain1.txt"));
                if (failed)
                    throw new InvalidOperationException("JAGS chain " + i + " failed (exit code " + processes[i].ExitCode + "): " + stderr);
            }

            return parser.Parse(dir, "CODA0index.txt", "CODA{0}chain1.txt", chains);
        }

        /// <summary>
        /// R dump format: one "name &lt;- value" line per entry; a matrix is written row by row with
        /// its dimensions swapped, so JAGS reads x[j+1,i+1] = M[i,j].
        /// </summary>
        private static string Dump(JagsData data)
        {
            var text = new StringBuilder();
            foreach (KeyValuePair<string, object> entry in data.Entries)
            {
                text.Append(entry.Key).Append(" <- ");
                if (entry.Value is Matrix<double> matrix)
                {
                    var values = new List<string>();
                    for (int row = 0; row < matrix.Rows; row++)
                        for (int col = 0; col < matrix.Cols; col++)
                            values.Add(Number(matrix[row, col]));
                    text.Append("structure(c(" + string.Join(", ", values) + "), .Dim=c(" + matrix.Cols + "," + matrix.Rows + "))");
                }
                else if (entry.Value is double number)
                    text.Append(Number(number));
                else
                    text.Append(Convert.ToString(entry.Value, CultureInfo.InvariantCulture));
                text.Append('\n');
            }
            return text.ToString();
        }

        private static string Number(double value)
        {
            return double.IsNaN(value) ? "NA" : value.ToString("R", CultureInfo.InvariantCulture);
        }
    }
}
