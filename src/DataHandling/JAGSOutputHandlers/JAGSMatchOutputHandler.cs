/*
 * Reads the thinned JAGS samples stored in CODA files for every chain and averages goals, attack
 * and defence over all samples. It also turns each match's paired home and away goal samples into
 * home win, draw and away win probabilities. All the work runs from the constructor:
 * ExtractVariableInformation parses the files and calls CalculateResultProbabilities once per
 * match per chain. It then averages over chains and passes the arrays to
 * SavePredictionsToDatabase. Only the match picked by MatchNumber is written, as a Result, two
 * TeamStrength rows and a Prediction tied to the given Simulation.
 */
using System;
using System.Linq;
using System.IO;
using System.Globalization;
using FootballPredictions.JAGS;
using FootballPredictions.Mappings;
using NHibernate;
using NHibernate.Linq;

namespace FootballPredictions.DataHandling.JAGSOutputHandlers
{
    public class JAGSMatchOutputHandler
    {
        private PredictiveModel Model { get; set; }
        private int MatchNumber { get; set; }
        private Simulation Simulation { get; set; }
        /// <summary>
        /// Number of samples kept per monitored value in one chain, for example ceil(1000 / 3) =
        /// 334 with 1000 samples and thinning 3. Every index entry is assumed to span exactly this
        /// many lines in the chain file.
        /// </summary>
        private int SamplesAfterThinning = (int)Math.Ceiling((double)Constants.SAMPLE_COUNT / Constants.THINNING);
        
        /// <summary>
        /// Building the handler does all the work, so the files are read and the rows saved before
        /// the constructor returns; MatchNumber is 1-based.
        /// </summary>
        public JAGSMatchOutputHandler(PredictiveModel model, int matchNumber, Simulation simulation)
        {
            Model = model;
            MatchNumber = matchNumber;
            Simulation = simulation;
            ExtractVariableInformation();
        }

        private void ExtractVariableInformation()
        {
            // Row 0 holds home goals and row 1 away goals per match; the values are sums until
            // they are averaged after the chain loop.
            var goalsScored = new int[2, Model.NoMatches];
            // The second index is the team's round, the same round count that
            // SavePredictionsToDatabase rebuilds from Model.Matches.
            var attack = new double[Model.NoTeams, Model.NoRounds];
            var defence = new double[Model.NoTeams, Model.NoRounds];

            // Per match: home win, draw and away win probability, summed over chains and then
            // divided by Constants.CHAINS.
            var probabilities = new double[Model.NoMatches,3];

            // Chain i has its own index file and chain file, and the two are matched up by entry
            // order.
            for (int i = 0; i < Constants.CHAINS; i++)
            {
                //Streams to read text files
                using StreamReader indexStream = new StreamReader(Constants.TEXT_FILES + "/JAGS/CODA" + i + "index.txt");
                using StreamReader chainStream = new StreamReader(Constants.TEXT_FILES + "/JAGS/CODA" + i + "chain1.txt");

                int[] homeArray = new int[SamplesAfterThinning];
                int[] awayArray = new int[SamplesAfterThinning];
                // Counts goalsScored samples read since the last finished match. Below
                // SamplesAfterThinning they go to homeArray, and from there up to twice that value
                // they go to awayArray.
                int k = 0;

                string index = indexStream.ReadLine();

                while (index != null)
                {
                    // An index such as "attack[3,7]" splits into "attack", "3", "7", ...; element
                    // 1 is the row or team and element 2 the match or round, both 1-based.
                    string[] splitIndex = index.Split(new char[] { '[', ']', ',', ' ' });

                    // Exactly SamplesAfterThinning lines are read for every entry, even one whose
                    // name matches no branch, so the chain reader stays lined up with the next
                    // index line.
                    for (int j = 0; j < SamplesAfterThinning; j++)
                    {
                        string line = chainStream.ReadLine();
                        // The sampled value is taken from the third space-separated field.
                        string[] split = line.Split(new char[] { ' ' });

                        if (index.StartsWith("goalsScored"))
                        {
                            goalsScored[Convert.ToInt32(splitIndex[1]) - 1, Convert.ToInt32(splitIndex[2]) - 1] += Convert.ToInt32(split[2]);
                            // Relies on the index listing goalsScored[1,g] directly before
                            // goalsScored[2,g], so the first block fills homeArray and the next
                            // block, for the same match, fills awayArray.
                            if (k < SamplesAfterThinning)
                            {
                                homeArray[j] = Convert.ToInt32(split[2]);
                            }
                            else
                            {
                                awayArray[j] = Convert.ToInt32(split[2]);
                            }
                            k++;
                        }
                        else if (index.StartsWith("attack"))
                        {
                            // The en-GB culture makes the parse read '.' as the decimal separator
                            // whatever the machine's culture is.
                            attack[Convert.ToInt32(splitIndex[1]) - 1, Convert.ToInt32(splitIndex[2]) - 1] += Convert.ToDouble(split[2], (new CultureInfo("en-GB")));
                        }
                        else if (index.StartsWith("defence"))
                        {
                            defence[Convert.ToInt32(splitIndex[1]) - 1, Convert.ToInt32(splitIndex[2]) - 1] += Convert.ToDouble(split[2], (new CultureInfo("en-GB")));
                        }
                    }
                    // Only true once the home and away blocks of one match are both read.
                    // splitIndex here belongs to the away entry, whose second index is the same
                    // match number.
                    if (k == SamplesAfterThinning * 2) // Current match has been calculated
                    {
                        double[] results = CalculateResultProbabilities(homeArray, awayArray);
                        probabilities[Convert.ToInt32(splitIndex[2]) - 1, 0] += results[0];
                        probabilities[Convert.ToInt32(splitIndex[2]) - 1, 1] += results[1];
                        probabilities[Convert.ToInt32(splitIndex[2]) - 1, 2] += results[2];
                        // Fresh arrays and k = 0 let the next match's samples start from empty.
                        homeArray = new int[SamplesAfterThinning];
                        awayArray = new int[SamplesAfterThinning];
                        k = 0;
                    }

                    index = indexStream.ReadLine();
                }

                indexStream.Close();
                chainStream.Close();

            }
           
                for (int i = 0; i < Model.NoMatches; i++)
                {
                    // Mean over all kept samples of all chains, rounded to a whole goal with
                    // Math.Round's default to-even rule, so a mean of 2.5 gives 2 and 1.5 gives 2.
                    goalsScored[0, i] = (int)Math.Round((double)goalsScored[0, i] / (SamplesAfterThinning * Constants.CHAINS));
                    goalsScored[1, i] = (int)Math.Round((double)goalsScored[1, i] / (SamplesAfterThinning * Constants.CHAINS));

                    // Each chain already added a fraction, so dividing by the chain count gives
                    // the mean across chains.
                    probabilities[i, 0] = probabilities[i, 0] / Constants.CHAINS;
                    probabilities[i, 1] = probabilities[i, 1] / Constants.CHAINS;
                    probabilities[i, 2] = probabilities[i, 2] / Constants.CHAINS;
                }

                for (int i = 0; i < Model.NoTeams; i++)
                {
                    for (int j = 0; j < Model.NoRounds; j++)
                    {
                        // Same averaging as for goals, but the values stay doubles.
                        attack[i, j] = attack[i, j] / (SamplesAfterThinning * Constants.CHAINS);
                        defence[i, j] = defence[i, j] / (SamplesAfterThinning * Constants.CHAINS);
                    }
                }

            SavePredictionsToDatabase(goalsScored, attack, defence, probabilities);
        }

        /// <summary>
        /// Pairs the i-th home sample with the i-th away sample and counts outcomes. With home
        /// [2,1,0,1] and away [0,1,2,0] over four samples there are two home wins, one draw and one
        /// away win, giving [0.5, 0.25, 0.25]; the three values always sum to 1.
        /// </summary>
        private double[] CalculateResultProbabilities(int[] homeGoals, int[] awayGoals)
        {
            //Counters for home, draw and away wins respectively
            double h = 0.0;
            double d = 0.0;
            double a = 0.0;
            for (int i = 0; i < SamplesAfterThinning; i++)
            {
                {
                    if (homeGoals[i] > awayGoals[i]) h++;
                    else if (homeGoals[i] == awayGoals[i]) d++;
                    else a++;
                }
            }
            var probabilities = new double[] { h / SamplesAfterThinning, d / SamplesAfterThinning, a / SamplesAfterThinning };
            return probabilities;
        }

        /// <summary>
        /// Uses one session with three transactions in turn: the result, then both team strengths,
        /// then the prediction that loads them back by id. Each transaction commits on its own, so
        /// rows from an earlier step stay saved if a later step throws.
        /// </summary>
        private void SavePredictionsToDatabase(int[,] goalsScored, double[,] attack, double[,] defence, double[,] probabilities)
        {
            using (var session = NHibernateConfig.OpenSession())
            {
                //Counter for number of entries per team in respective team strength tables
                var numberOfEntries = new int[Model.NoTeams];
                var teams = Model.Teams;
                var matches = Model.Matches;
                // MatchNumber is 1-based, so match 1 is Matches[0].
                var match = matches[MatchNumber - 1];
                var matchIndex = MatchNumber - 1; //MatchNumber - 1
                var homeIndex = teams.IndexOf(match.HomeTeam);
                var awayIndex = teams.IndexOf(match.AwayTeam);
                // Each team's round is the number of matches it played before this one.
                for (int i = 0; i < matchIndex; i++)
                {
                    // Example: if the home team appears twice among the earlier matches, its round
                    // is 2 and attack[homeIndex, 2] is read below.
                    numberOfEntries[teams.IndexOf(matches[i].HomeTeam)]++;
                    numberOfEntries[teams.IndexOf(matches[i].AwayTeam)]++;
                }

                object homeStrengthId;
                object awayStrengthId;
                object resultId;

                using (var transaction = session.BeginTransaction())
                {
                    //Save result
                    var homeGoals = goalsScored[0, matchIndex];
                    var awayGoals = goalsScored[1, matchIndex];

                    // All stored results are loaded into memory before they are filtered on the
                    // rounded score.
                    var results = session.Query<Result>().ToList()
                        .Where(r => r.HomeGoals == homeGoals && r.AwayGoals == awayGoals);

                    // Each score is stored once: a new Result row is saved only when no row has
                    // the same home and away goals, otherwise the existing row's id is reused.
                    if (results.Count() == 0)
                    {
                        var result = new Result
                        {
                            HomeGoals = homeGoals,
                            AwayGoals = awayGoals
                        };

                        resultId = session.Save(result);
                        transaction.Commit();
                    }
                    else
                    {
                        // Nothing was written on this path, so the transaction ends without a
                        // commit.
                        resultId = results.First().ResultId;
                    }
                }

                using (var transaction = session.BeginTransaction())
                {
                    //Save team strengths
                    var homeStrength = new TeamStrength
                    {
                        Attack = attack[homeIndex, numberOfEntries[homeIndex]],
                        Defence = defence[homeIndex, numberOfEntries[homeIndex]],
                    };

                    var awayStrength = new TeamStrength
                    {
                        Attack = attack[awayIndex, numberOfEntries[awayIndex]],
                        Defence = defence[awayIndex, numberOfEntries[awayIndex]],
                    };

                    numberOfEntries[homeIndex]++;
                    numberOfEntries[awayIndex]++;

                    // The ids returned by Save are used in the next transaction to link the
                    // prediction to these rows.
                    homeStrengthId = session.Save(homeStrength);
                    awayStrengthId = session.Save(awayStrength);
                    transaction.Commit();
                }



                using (var transaction = session.BeginTransaction())
                {
                    // Match and simulation are loaded by id through this session rather than taken
                    // from the objects the model and caller hold.
                    var prediction = new Prediction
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
