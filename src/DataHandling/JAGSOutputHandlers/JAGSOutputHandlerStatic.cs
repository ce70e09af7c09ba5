/*
 * Reads the sampled JAGS output for each chain from CODA index and chain text files. From it, it
 * builds averaged goals and home/draw/away probabilities for each match, plus one averaged attack
 * and defence value per team, and stores them as a new simulation in the database. The constructor
 * does all the work by calling ExtractVariableInformation, which sums values across chains, turns
 * the sums into means and hands the arrays to SavePredictionsToDatabase.
 * CalculateResultProbabilities is called once per match per chain, with that match's paired home
 * and away goal samples.
 */
using FootballPredictions.JAGS;
using FootballPredictions.Mappings;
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
    public class JAGSOutputHandlerStatic
    {
        private PredictiveModel Model { get; set; }

        public JAGSOutputHandlerStatic(PredictiveModel model)
        {
            this.Model = model;
            this.ExtractVariableInformation();
        }

        private void ExtractVariableInformation()
        {

            // Row 0 holds home goals and row 1 away goals for each match; it first collects sums
            // over all samples and chains, then is overwritten with rounded means.
            int[,] goalsScored = new int[2, Model.NoMatches];

            double[] attack = new double[Model.NoTeams];
            double[] defence = new double[Model.NoTeams];
            // Columns 0, 1 and 2 are home win, draw and away win; each chain adds its fractions,
            // and the total is later divided by the chain count.
            double[,] probabilities = new double[Model.NoMatches, 3];

            // Each chain has its own pair of files named by the zero-based chain index, e.g.
            // CODA0index.txt and CODA0chain1.txt for the first chain.
            for (int chainIdx = 0; chainIdx < Constants.CHAINS; chainIdx++)
            {

                using StreamReader codaIndexReader = new StreamReader(Constants.TEXT_FILES + "/JAGS/CODA" + chainIdx + "index.txt");
                using StreamReader codaChain1Reader = new StreamReader(Constants.TEXT_FILES + "/JAGS/CODA" + chainIdx + "chain1.txt");

                int[] homeGoalSamples = new int[Constants.SAMPLE_COUNT];
                int[] awayGoalSamples = new int[Constants.SAMPLE_COUNT];

                // Counts goal sample lines read for the current match; it runs from 0 up to twice
                // the per-variable line count and then resets.
                int goalSamplesRead = 0;

                string indexLine = codaIndexReader.ReadLine();
                while (indexLine != null)
                {

                    // Splitting on brackets, commas and spaces exposes the indices: for an entry
                    // such as goalsScored[2,7], field 1 is 2 (the home/away row) and field 2 is 7
                    // (the match), both 1-based.
                    string[] indexFields = indexLine.Split(new Char[] { '[', ']', ',', ' ' });

                    // Each index line covers a block of SAMPLE_COUNT / THINNING consecutive
                    // chain-file lines, so the two readers stay in step only if every monitored
                    // variable has exactly this many thinned samples.
                    for (int i = 0; i < Constants.SAMPLE_COUNT / Constants.THINNING; i++)
                    {

                        string line = codaChain1Reader.ReadLine();
                        // The sampled value is taken from the third space-separated field of the
                        // chain line.
                        string[] codaFields = line.Split(new Char[] { ' ' });

                        if (indexLine.StartsWith("goalsScored"))
                        {
                            goalsScored[Convert.ToInt32(indexFields[1]) - 1, Convert.ToInt32(indexFields[2]) - 1] += Convert.ToInt32(codaFields[2]);

                            // The first block of goal lines for a match fills the home array and
                            // the second fills the away array; this relies on each match's home
                            // entry being listed directly before its away entry.
                            if (goalSamplesRead < Constants.SAMPLE_COUNT / Constants.THINNING) homeGoalSamples[i] = Convert.ToInt32(codaFields[2]);
                            else awayGoalSamples[i] = Convert.ToInt32(codaFields[2]);

                            goalSamplesRead++;
                        }
                        else if (indexLine.StartsWith("attack"))
                        {
                            // Values are parsed with en-GB culture so a dot is read as the decimal
                            // separator on any machine; the 1-based team index becomes a 0-based
                            // array index.
                            attack[Convert.ToInt32(indexFields[1]) - 1] += Convert.ToDouble(codaFields[2], CultureInfo.GetCultureInfo("en-GB"));
                        }
                        else if (indexLine.StartsWith("defence"))
                        {
                            defence[Convert.ToInt32(indexFields[1]) - 1] += Convert.ToDouble(codaFields[2], CultureInfo.GetCultureInfo("en-GB"));

                        }

                    }

                    // Both blocks of a match are complete once the counter reaches twice the block
                    // size; with, say, 100 lines per block this fires after the 200th goal line,
                    // and the match index comes from the away entry just read.
                    if (goalSamplesRead == Constants.SAMPLE_COUNT * 2 / Constants.THINNING)
                    {
                        double[] res = this.CalculateResultProbabilities(homeGoalSamples, awayGoalSamples);
                        probabilities[Convert.ToInt32(indexFields[2]) - 1, 0] += res[0];
                        probabilities[Convert.ToInt32(indexFields[2]) - 1, 1] += res[1];
                        probabilities[Convert.ToInt32(indexFields[2]) - 1, 2] += res[2];

                        homeGoalSamples = new int[Constants.SAMPLE_COUNT / Constants.THINNING];
                        awayGoalSamples = new int[Constants.SAMPLE_COUNT / Constants.THINNING];
                        goalSamplesRead = 0;
                    }

                    indexLine = codaIndexReader.ReadLine();
                }

            }


            // Sums become means: each goal total is divided by the number of samples across all
            // chains and rounded to whole goals, e.g. a home total of 560 over 400 samples gives
            // 1.4, stored as 1.
            for (int i = 0; i < Model.NoMatches; i++)
            {
                goalsScored[0, i] = (int)Math.Round(goalsScored[0, i] / (double)(Constants.SAMPLE_COUNT * Constants.CHAINS / Constants.THINNING));
                goalsScored[1, i] = (int)Math.Round(goalsScored[1, i] / (double)(Constants.SAMPLE_COUNT * Constants.CHAINS / Constants.THINNING));
                probabilities[i, 0] = probabilities[i, 0] / Constants.CHAINS;
                probabilities[i, 1] = probabilities[i, 1] / Constants.CHAINS;
                probabilities[i, 2] = probabilities[i, 2] / Constants.CHAINS;
            }

            // Attack and defence sums are divided by the same total sample count but keep their
            // fractional values.
            for (int i = 0; i < Model.NoTeams; i++)
            {
                attack[i] = attack[i] / (Constants.SAMPLE_COUNT * Constants.CHAINS / Constants.THINNING);
                defence[i] = defence[i] / (Constants.SAMPLE_COUNT * Constants.CHAINS / Constants.THINNING);
            }
            
            this.SavePredictionsToDatabase(goalsScored, attack, defence, probabilities);
        }

        /// <summary>
        /// Counts, over one block of paired samples, how often the home count beats, equals or
        /// trails the away count, then divides by the block size; e.g. 45, 30 and 25 out of 100
        /// give {0.45, 0.30, 0.25}.
        /// </summary>
        private double[] CalculateResultProbabilities(int[] homeGoals, int[] awayGoals)
        {
            double homeWins = 0;
            double draws = 0;
            double awayWins = 0;

            for (int i = 0; i < Constants.SAMPLE_COUNT / Constants.THINNING; i++)
            {
                if (homeGoals[i] > awayGoals[i]) homeWins++;
                else if (homeGoals[i] == awayGoals[i]) draws++;
                else awayWins++;
            }

            double[] probabilities = { homeWins / (Constants.SAMPLE_COUNT / Constants.THINNING), 
                                         draws / (Constants.SAMPLE_COUNT / Constants.THINNING), 
                                         awayWins / (Constants.SAMPLE_COUNT / Constants.THINNING) };
            return probabilities;
        }

        /// <summary>
        /// Writes one Simulation row and then, for each match, a Result, two TeamStrength rows and
        /// a Prediction linking them, each step in its own transaction within a single session.
        /// </summary>
        private void SavePredictionsToDatabase(int[,] goalsScored, double[] attack, double[] defence, double[,] probabilities)
        {
            using (ISession session = NHibernateConfig.OpenSession())
            {
                int[] teamNoRounds = new int[Model.NoTeams];

                // The simulation is saved and committed first so its identifier can be attached to
                // every prediction.
                object simulationId;
                using (ITransaction transaction = session.BeginTransaction())
                {
                    simulationId = session.Save(new Simulation { Name = Model.GetType().Name });
                    transaction.Commit();
                }
                
                List<Team> teams = Model.Teams;
                List<Match> matches = Model.Matches;

                foreach (Match match in matches)
                {
                    // Array positions follow list order: a match's index in Model.Matches selects
                    // its goal and probability entries, and a team's index in Model.Teams selects
                    // its strength, so both orders must match the 1-based numbering of the JAGS
                    // output.
                    int matchIndex = matches.IndexOf(match);
                    int homeTeamIndex = teams.IndexOf(match.HomeTeam);
                    int awayTeamIndex = teams.IndexOf(match.AwayTeam);

                    object resultId;
                    using (ITransaction transaction = session.BeginTransaction())
                    {
                        int homeGoals = goalsScored[0, matchIndex];
                        int awayGoals = goalsScored[1, matchIndex];
                        // ToList loads every Result row before filtering, so the score comparison
                        // runs in memory; an existing row with the same rounded score is reused,
                        // otherwise a new one is saved.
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
                        // Each prediction gets fresh TeamStrength rows holding the team's single
                        // averaged attack and defence, so a team playing several matches gets one
                        // identical row per match.
                        TeamStrength homeStrength = new TeamStrength { Attack = attack[homeTeamIndex], Defence = defence[homeTeamIndex] };
                        TeamStrength awayStrength = new TeamStrength { Attack = attack[awayTeamIndex], Defence = defence[awayTeamIndex] };
                        teamNoRounds[homeTeamIndex]++;
                        teamNoRounds[awayTeamIndex]++;
                        homeStrengthId = session.Save(homeStrength);
                        awayStrengthId = session.Save(awayStrength);
                        transaction.Commit();
                    }

                    using (ITransaction transaction = session.BeginTransaction())
                    {
                        // Related entities are loaded through session.Get by identifier so the
                        // Prediction references objects tracked by this session.
                        Prediction prediction = new Prediction
                        {
                            Match = session.Get<Match>(match.MatchId),
                            Simulation = session.Get<Simulation>(simulationId),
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
