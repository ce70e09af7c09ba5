/*
 * Reads per-chain JAGS CODA output for a season model and stores one prediction per match under a
 * given simulation, using attack and defence values that vary by round. Construction triggers the
 * whole run. ExtractVariableInformation sums goal samples, per-match result probabilities and
 * per-team, per-round strengths over all chains, converts them to means and passes them to
 * SavePredictionsToDatabase. Each index line is taken to cover exactly SAMPLE_COUNT chain lines.
 */
using FootballPredictions.JAGS;
using FootballPredictions.Mappings;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using NHibernate;
using NHibernate.Linq;

namespace FootballPredictions.DataHandling.JAGSOutputHandlers
{
    public class JAGSSeasonOutputHandler
    {
        private PredictiveModel Model { get; set; }

        /// <summary>
        /// Supplied by the caller; its SimulationId is attached to every saved prediction, and no
        /// simulation row is created here.
        /// </summary>
        private Simulation Simulation { get; set; }

        public JAGSSeasonOutputHandler(PredictiveModel model, Simulation simulation)
        {
            this.Model = model;
            this.Simulation = simulation;
            this.ExtractVariableInformation();
        }

        private void ExtractVariableInformation()
        {
            int[,] goalsScored = new int[2, Model.NoMatches];

            // Indexed by 0-based team and 0-based round, mirroring attack[t, s] in the JAGS
            // output.
            double[,] attack = new double[Model.NoTeams, Model.NoRounds];
            double[,] defence = new double[Model.NoTeams, Model.NoRounds];
            double[,] probabilities = new double[Model.NoMatches, 3];

            for (int chainIdx = 0; chainIdx < Constants.CHAINS; chainIdx++)
            {

                using StreamReader codaIndexReader = new StreamReader(Constants.TEXT_FILES + "/JAGS/CODA" + chainIdx + "index.txt");
                using StreamReader codaChain1Reader = new StreamReader(Constants.TEXT_FILES + "/JAGS/CODA" + chainIdx + "chain1.txt");

                // Holds one match's home goal samples until the matching away block has been read.
                int[] homeGoalSamples = new int[Constants.SAMPLE_COUNT];
                int[] awayGoalSamples = new int[Constants.SAMPLE_COUNT];

                int goalSamplesRead = 0;

                string indexLine = codaIndexReader.ReadLine();
                while (indexLine != null)
                {

                    // For an entry like attack[4,12] the split gives field 1 = 4 (team) and field
                    // 2 = 12 (round); for goalsScored the fields are the home/away row and the
                    // match.
                    string[] indexFields = indexLine.Split(new Char[] { '[', ']', ',', ' ' });

                    // Reads SAMPLE_COUNT consecutive chain lines for the current index entry; the
                    // readers stay aligned only if every monitored variable has this many samples.
                    for (int i = 0; i < Constants.SAMPLE_COUNT; i++)
                    {

                        string line = codaChain1Reader.ReadLine();
                        string[] codaFields = line.Split(new Char[] { ' ' });

                        if (indexLine.StartsWith("goalsScored"))
                        {
                            goalsScored[Convert.ToInt32(indexFields[1]) - 1, Convert.ToInt32(indexFields[2]) - 1] += Convert.ToInt32(codaFields[2]);

                            // The first SAMPLE_COUNT goal lines of a match are home samples and
                            // the next SAMPLE_COUNT are away samples, relying on each match's home
                            // entry preceding its away entry in the index.
                            if (goalSamplesRead < Constants.SAMPLE_COUNT) homeGoalSamples[i] = Convert.ToInt32(codaFields[2]);
                            else awayGoalSamples[i] = Convert.ToInt32(codaFields[2]);

                            goalSamplesRead++;
                        }
                        else if (indexLine.StartsWith("attack"))
                        {
                            // Strengths are summed per team and round; values parse with en-GB
                            // culture so the decimal separator is a dot.
                            attack[Convert.ToInt32(indexFields[1]) - 1, Convert.ToInt32(indexFields[2]) - 1] +=
                                Convert.ToDouble(codaFields[2], CultureInfo.GetCultureInfo("en-GB"));
                        }
                        else if (indexLine.StartsWith("defence"))
                        {
                            defence[Convert.ToInt32(indexFields[1]) - 1, Convert.ToInt32(indexFields[2]) - 1] +=
                                Convert.ToDouble(codaFields[2], CultureInfo.GetCultureInfo("en-GB"));

                        }
                    }

                    // After both blocks (2 × SAMPLE_COUNT goal lines), the paired samples give
                    // this chain's result fractions for the match in field 2, and the buffers and
                    // counter are reset for the next match.
                    if (goalSamplesRead == Constants.SAMPLE_COUNT * 2)
                    {
                        double[] res = this.CalculateResultProbabilities(homeGoalSamples, awayGoalSamples);
                        probabilities[Convert.ToInt32(indexFields[2]) - 1, 0] += res[0];
                        probabilities[Convert.ToInt32(indexFields[2]) - 1, 1] += res[1];
                        probabilities[Convert.ToInt32(indexFields[2]) - 1, 2] += res[2];

                        homeGoalSamples = new int[Constants.SAMPLE_COUNT];
                        awayGoalSamples = new int[Constants.SAMPLE_COUNT];
                        goalSamplesRead = 0;
                    }

                    indexLine = codaIndexReader.ReadLine();
                }

            }


            for (int i = 0; i < Model.NoMatches; i++)
            {
                // Goal sums become means over all samples of all chains, rounded to whole goals;
                // e.g. 2 chains of 1000 samples with a total of 2600 give 1.3, stored as 1.
                goalsScored[0, i] = (int)Math.Round(goalsScored[0, i] / (double)(Constants.SAMPLE_COUNT * Constants.CHAINS));
                goalsScored[1, i] = (int)Math.Round(goalsScored[1, i] / (double)(Constants.SAMPLE_COUNT * Constants.CHAINS));
                probabilities[i, 0] = probabilities[i, 0] / Constants.CHAINS;
                probabilities[i, 1] = probabilities[i, 1] / Constants.CHAINS;
                probabilities[i, 2] = probabilities[i, 2] / Constants.CHAINS;
            }

            for (int i = 0; i < Model.NoTeams; i++)
            {
                // Every round of every team is averaged, so a round that received no samples stays
                // 0.
                for (int k = 0; k < Model.NoRounds; k++)
                {
                    attack[i, k] = attack[i, k] / (Constants.SAMPLE_COUNT * Constants.CHAINS);
                    defence[i, k] = defence[i, k] / (Constants.SAMPLE_COUNT * Constants.CHAINS);
                }
            }

            this.SavePredictionsToDatabase(goalsScored, attack, defence, probabilities);
        }

        /// <summary>
        /// Returns the share of SAMPLE_COUNT paired samples ending in a home win, draw and away
        /// win, in that order; e.g. 500, 250 and 250 give {0.5, 0.25, 0.25}.
        /// </summary>
        private double[] CalculateResultProbabilities(int[] homeGoals, int[] awayGoals)
        {
            double homeWins = 0;
            double draws = 0;
            double awayWins = 0;

            for (int i = 0; i < Constants.SAMPLE_COUNT; i++)
            {
                if (homeGoals[i] > awayGoals[i]) homeWins++;
                else if (homeGoals[i] == awayGoals[i]) draws++;
                else awayWins++;
            }

            double[] probabilities = { homeWins / Constants.SAMPLE_COUNT, draws / Constants.SAMPLE_COUNT, awayWins / Constants.SAMPLE_COUNT };
            return probabilities;
        }

        /// <summary>
        /// For each match, finds or creates a Result with the rounded score and saves two
        /// round-specific TeamStrength rows. It then saves a Prediction linking them to the match
        /// and the given simulation, each step in its own transaction.
        /// </summary>
        private void SavePredictionsToDatabase(int[,] goalsScored, double[,] attack, double[,] defence, double[,] probabilities)
        {
            using (ISession session = NHibernateConfig.OpenSession())
            {
                // Counts how many matches each team has had so far in list order; that count is
                // the round column used for the team's strength in its next match.
                int[] teamNoRounds = new int[Model.NoTeams];
                List<Team> teams = Model.Teams;
                List<Match> matches = Model.Matches;
                foreach (Match match in matches)
                {
                    // The position in Model.Matches selects goal and probability entries, and
                    // positions in Model.Teams select strength rows, so both lists must follow the
                    // numbering of the JAGS output.
                    int matchIndex = matches.IndexOf(match);
                    int homeTeamIndex = teams.IndexOf(match.HomeTeam);
                    int awayTeamIndex = teams.IndexOf(match.AwayTeam);

                    object resultId;
                    using (ITransaction transaction = session.BeginTransaction())
                    {
                        int homeGoals = goalsScored[0, matchIndex];
                        int awayGoals = goalsScored[1, matchIndex];
                        // ToList loads every Result before the in-memory filter; a row with the
                        // same rounded score is reused, otherwise a new one is saved.
                        var query = session.Query<Result>()
                            .ToList()
                            .Where(r => r.HomeGoals == homeGoals && r.AwayGoals == awayGoals);

                        if (query.Count() == 0)
                        {
                            Result result = new Result { HomeGoals = homeGoals, AwayGoals = awayGoals };
                            resultId = session.Save(result);
                            transaction.Commit();
                        }
                        else
                        {
                            resultId = query.First().ResultId;
                        }
                    }

                    object homeStrengthId;
                    object awayStrengthId;
                    using (ITransaction transaction = session.BeginTransaction())
                    {
                        // A team's k-th match in list order reads round column k-1, e.g. its third
                        // match uses column 2. This needs each team's matches listed
                        // chronologically and no team playing more than NoRounds matches, or the
                        // index runs out of range.
                        TeamStrength homeStrength = new TeamStrength { Attack = attack[homeTeamIndex, teamNoRounds[homeTeamIndex]], Defence = defence[homeTeamIndex, teamNoRounds[homeTeamIndex]] };
                        TeamStrength awayStrength = new TeamStrength { Attack = attack[awayTeamIndex, teamNoRounds[awayTeamIndex]], Defence = defence[awayTeamIndex, teamNoRounds[awayTeamIndex]] };
                        // Counters advance only after both strengths are read, so this match uses
                        // each team's round before the match itself is counted.
                        teamNoRounds[homeTeamIndex]++;
                        teamNoRounds[awayTeamIndex]++;
                        homeStrengthId = session.Save(homeStrength);
                        awayStrengthId = session.Save(awayStrength);
                        transaction.Commit();
                    }

                    using (ITransaction transaction = session.BeginTransaction())
                    {
                        // Entities are fetched through the session by identifier so the prediction
                        // references objects tracked by this session.
                        Prediction prediction = new Prediction
                        {
                            Match = session.Get<Match>(match.MatchId),
                            Simulation = session.Get<Simulation>(Simulation.SimulationId),
                            HomeProbability = probabilities[matchIndex, 0],
                            DrawProbability = probabilities[matchIndex, 1],
                            AwayProbability = probabilities[matchIndex, 2],
                            HomeStrength = session.Get<TeamStrength>(homeStrengthId),
                            AwayStrength = session.Get<TeamStrength>(awayStrengthId),
                            Result = session.Get<Result>(resultId)
                        };
                        session.Save(prediction);
                        transaction.Commit();
                    }
                }
            }
        }
    }
}
