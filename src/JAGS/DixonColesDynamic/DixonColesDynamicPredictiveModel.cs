/*
 * Loads the matches of one stage and turns them into the index matrices the dynamic JAGS model
 * reads: team numbers, each side's running game count for its team, the goals, and a per-team
 * table of game numbers. The constructor fills all of this at once, so the Get methods only slice
 * or mask it. Per-match data keeps the matches up to a given one and hides that match's goals.
 * Season data hides every goal after the training set, changing GoalMx itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.Statistics;
using FootballPredictions.Mappings;
using NHibernate;
using NHibernate.Linq;
using SharpJags.Jags;
using SharpJags.Math;

namespace FootballPredictions.JAGS.DixonColesDynamic
{
    public class DixonColesDynamicPredictiveModel: PredictiveModel
    {
        public Matrix<double> ScheduleMX { get; set; }
        public Matrix<double> SortedGameMx { get; set; }
       
        public DixonColesDynamicPredictiveModel()
	    {
            AssignVariables();
	    }

        public override void AssignVariables()
        {
            IEnumerable<Match> allMatches;
            using (ISession session = NHibernateConfig.OpenSession())
            {
                using (var tx = session.BeginTransaction())
                {
                    // Every match is loaded, then filtered by stage in memory. The result stays a
                    // deferred query, so each later Count() or enumeration runs the filter and the
                    // sort again.
                    allMatches = session.Query<Match>().ToList().Where(g=>g.Stage.StageId==Constants.STAGE_ID);

                    // Teams get numbers in the order they first appear here, before sorting by
                    // date; a team's list position plus one is its number in the JAGS data.
                    foreach (Match match in allMatches)
                    {
                        if (!Teams.Contains(match.HomeTeam))
                        {
                            Teams.Add(match.HomeTeam);
                        }
                        if (!Teams.Contains(match.AwayTeam))
                        {
                            Teams.Add(match.AwayTeam);
                        }
                    }
                    // Matches is filled in date order, so row noMatch of every matrix below
                    // describes Matches[noMatch].
                    allMatches = allMatches.OrderBy(m => m.DateAndTime);
                    foreach (Match match in allMatches)
                    {
                        Matches.Add(match);
                    }
                    NoTeams = Teams.Count();
                    NoMatches = allMatches.Count();
                    // The most matches any team plays: in a double round robin, 20 teams and 380
                    // matches give 38 rounds per team.
                    NoRounds = Teams.Max(t => allMatches.Count(m => m.HomeTeam == t || m.AwayTeam == t));

                    //Matrices
                    TeamMx = new double[NoMatches, 2];
                    GoalMx = new double[NoMatches, 2];
                    RoundMx = new double[NoMatches, 2];
                    ScheduleMX = new double[NoMatches, 4];
                    SortedGameMx = new double[NoTeams, NoRounds];

                    // Running count of games played so far by each team, indexed like Teams.
                    double[] teamPlayed = new double[NoTeams];

                    int homeIndex, awayIndex;
                    for (int noMatch = 0; noMatch < allMatches.Count(); noMatch++)
                    {
                        Match match = Matches[noMatch];
                        homeIndex = Teams.IndexOf(match.HomeTeam);
                        awayIndex = Teams.IndexOf(match.AwayTeam);
                        teamPlayed[homeIndex] = teamPlayed[homeIndex] + 1;
                        teamPlayed[awayIndex] = teamPlayed[awayIndex] + 1;

                        // Team numbers are 1-based to match JAGS indexing.
                        TeamMx[noMatch, 0] = homeIndex + 1;
                        TeamMx[noMatch, 1] = awayIndex + 1;
                        
                        // Each side's count after this match is its game number for that team,
                        // starting at 1, so a team's third match stores 3.
                        RoundMx[noMatch, 0] = teamPlayed[homeIndex];
                        RoundMx[noMatch, 1] = teamPlayed[awayIndex];
                        
                        // Schedule row layout is home game number, home team, away game number,
                        // away team, the order the model reads as schedule[1] to schedule[4].
                        ScheduleMX[noMatch, 0] = RoundMx[noMatch, 0];
                        ScheduleMX[noMatch, 1] = TeamMx[noMatch, 0];
                        ScheduleMX[noMatch, 2] = RoundMx[noMatch, 1];
                        ScheduleMX[noMatch, 3] = TeamMx[noMatch, 1];

                        // Cell [team, k-1] ends up holding k for every game k the team played; a
                        // team with fewer than NoRounds games keeps 0 in its last cells.
                        SortedGameMx[homeIndex, (int)RoundMx[noMatch, 0] - 1] = teamPlayed[homeIndex];
                        SortedGameMx[awayIndex, (int)RoundMx[noMatch, 1] - 1] = teamPlayed[awayIndex];
                        GoalMx[noMatch, 0] = match.HomeGoals;
                        GoalMx[noMatch, 1] = match.AwayGoals;

                    }
                }
            }
        }

         /// <summary>
         /// matchNumber counts matches from 1 and must lie between 1 and NoMatches; a value of 0
         /// makes the NaN step below index row -1.
         /// </summary>
         public override JagsData GetMatchSpecificJagsData(int matchNumber)
        {
            // This method returns the match specific data needed for this
            // model: the results of all matches up to the given match,
            // with the result of that match left unobserved.
            Matrix<double> goalsScored = new double[matchNumber, 2];
            Matrix<double> teamMXNEW = new double[matchNumber, 2];
            Matrix<double> roundMXNEW = new double[matchNumber, 2];
            Matrix<double> scheduleMXNEW = new double[matchNumber, 4];
            Matrix<double> sortedGameMXNEW = new double[NoTeams, NoRounds];
            
            for (int game = 0; game < matchNumber; game++){
                goalsScored[game, 0] = GoalMx[game, 0];
                goalsScored[game, 1] = GoalMx[game, 1];
                teamMXNEW[game, 0] = TeamMx[game, 0];
                teamMXNEW[game, 1] = TeamMx[game, 1];
                roundMXNEW[game, 0] = RoundMx[game, 0];
                roundMXNEW[game, 1] = RoundMx[game, 1];
                scheduleMXNEW[game, 0] = RoundMx[game, 0];
                scheduleMXNEW[game, 1] = TeamMx[game, 0];
                scheduleMXNEW[game, 2] = RoundMx[game, 1];
                scheduleMXNEW[game, 3] = TeamMx[game, 1];
            }

            // NaN marks the goals as missing, so JAGS samples them instead of conditioning on
            // them. For matchNumber 5, rows 0 to 3 are observed and row 4 is predicted.
            goalsScored[matchNumber - 1, 0] = Double.NaN;
            goalsScored[matchNumber - 1, 1] = Double.NaN;

            // The whole game-number table is passed unchanged.
            for (int round = 0; round < NoRounds; round++)
            {
                for (int team = 0; team < NoTeams; team++)
                {
                    sortedGameMXNEW[team, round] = SortedGameMx[team, round];

                }
            }

            //Input for Jags Program
            var jagsData = new JagsData();
            jagsData.Add("sortedGame", sortedGameMXNEW);
            jagsData.Add("schedule", scheduleMXNEW);
            jagsData.Add("goalsScored", goalsScored);
            jagsData.Add("noGames", matchNumber);
            jagsData.Add("noRounds", NoRounds);
            jagsData.Add("noTeams", NoTeams);

            return jagsData;
        }

        public override JagsData GetSeasonSpecificData()
        {
           
            // Matches from SIZE_OF_TRAINING_SET onward get NaN goals in the shared GoalMx itself,
            // so they stay hidden for any later call. With 380 matches and a training size of 300,
            // the last 80 are predicted.
            for (int i = Constants.SIZE_OF_TRAINING_SET; i < NoMatches; i++)
            {
                GoalMx[i, 0] = Double.NaN;
                GoalMx[i, 1] = Double.NaN;
            }
            var jagsData = new JagsData();
            jagsData.Add("sortedGame", SortedGameMx);
            jagsData.Add("schedule", ScheduleMX);
            jagsData.Add("goalsScored", GoalMx);
            jagsData.Add("noGames", NoMatches);
            jagsData.Add("noRounds", NoRounds);
            jagsData.Add("noTeams", NoTeams);
            return jagsData;
        }

        public override JagsData GetModelPriors()
        {
            // No priors are supplied; SeasonSimulator passes this null as ModelPriors in its
            // per-match runs.
            return null;
        }

    }
}
