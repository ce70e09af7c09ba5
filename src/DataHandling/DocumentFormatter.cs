/*
 * Turns a match data file into a plain comma-separated file that later parsing reads line by line
 * for match info, teams and players. FormatMatchDocument reads the source file and sends each
 * recognised line to one of three private formatters according to its prefix. It drops everything
 * else and writes the result under the stage's FormattedFiles folder. An existing output file is
 * reused, so a source is only formatted once per stage id and file name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace FootballPredictions.DataHandling
{
    public class DocumentFormatter
    {

        #region Constructors
        public DocumentFormatter()
        {
        }
        #endregion

        #region Public methods
        public string FormatMatchDocument(FileInfo document)
        {
            //This class formats a .csv file which can later be parsed to get match results for each player etc.

            //Get filepath of the document we are formatting:
            string formattedDocument = Constants.TEXT_FILES + Constants.STAGE_ID + "/FormattedFiles/" + document.Name;

            // The output file acts as a cache: if it exists it is returned untouched, so changes
            // to the formatters only reach documents whose formatted file has been deleted.
            if(File.Exists(formattedDocument))
                return formattedDocument;

            using StreamReader sr = new StreamReader(document.FullName);

            string line;
            IList<string> fullText = new List<string>();

            while((line = sr.ReadLine()) != null)
            {
                if(line.StartsWith("var initialData"))
                {
                    line = FormatFirstLine(line);
                }
                else if(line.StartsWith(", [["))
                {
                    line = FormatTeamAndKeeperLine(line);
                }
                else if(line.Equals("]"))
                {
                    // A closing bracket line also consumes the line after it. Only when that line
                    // looks like a player entry is it formatted as a team-and-keeper pair;
                    // otherwise both lines are dropped.
                    string next = sr.ReadLine();
                    //Skip lines containing substitute players:
                    if(next != null && next.StartsWith(",[") && next.Length > 6)
                    {
                        line = FormatTeamAndKeeperLine(next);
                    }
                    else
                        continue;
                }
                else if(line.StartsWith(",[") && line.Length > 6)
                {
                    line = FormatPlayerLine(line);
                }
                else if(line.StartsWith("home:") || line.StartsWith("away:"))
                {
                    //Keep the line unchanged
                }
                else
                {
                    continue; //Skip any unnecessary lines
                }

                fullText.Add(line);
            }

            using(var writer = new System.IO.StreamWriter(formattedDocument))
            {
                foreach(string s in fullText)
                {
                    writer.WriteLine(s);
                }
            }

            return formattedDocument;

        }
        #endregion

        #region Private methods
        private string FormatPlayerLine(string line)
        {
            // Example: ",['Name',7]" loses its brackets and quotes to become ",Name,7", so the
            // result reads "Player,Name,7"; the separating comma comes from the input itself.
            var newLine = "Player";

            line = line.Replace("[", "");
            line = line.Replace("]", "");
            line = line.Replace("'", "");

            newLine = newLine + line;

            return newLine;
        }

        private string FormatTeamAndKeeperLine(string line)
        {
            line = line.Substring(2);
            line = line.Replace("'", "");

            // The team part keeps the first bracket of the separator and the keeper part starts
            // after its seven characters. One call returns two output lines joined by a newline.
            var separatorIndex = line.IndexOf("]]]],[[");

            var team = line.Substring(0, separatorIndex + 1);
            var keeper = line.Substring(separatorIndex + 7);

            team = team.Replace("[", "");
            team = team.Replace("]", "");

            keeper = keeper.Replace("[", "");
            keeper = keeper.Replace("]", "");

            return "Team," + team + "\n" + "Player," + keeper;
        }

        private string FormatFirstLine(string line)
        {
            line = Regex.Replace(line, "[^0-9,/:' ]", ""); //Filter all but relevant characters
            line = line.Trim(); //Trim the string

            string[] split = line.Split(new char[] {','});
            line = "MatchInfo";

            for(var i = 0; i < split.Length; i++)
            {
                // Keeps fields 0, 1, 4 and the last one; with six fields that gives 0, 1, 4 and 5.
                // No field is added twice, because each index is tested once.
                if(i == 0 || i == 1 || i == 4 || i == split.Length - 1)
                     line = line + "," + split[i];
            }

            return line;
        }
        #endregion
    }
}
