/*
 * Loads one stage's matches through NHibernate and turns them into the matrices a JAGS goal model
 * reads, then hands them out as JagsData. The constructor runs AssignVariables, which fills the
 * shared fields Teams, Matches, TeamMx, RoundMx, DayMx and GoalMx and the counts NoTeams,
 * NoMatches and NoRounds. Both data getters read those fields, so they rely on that load having
 * finished. GetSeasonSpecificData marks test-set scores as unknown for a whole-season run.
 * GetMatchSpecificJagsData cuts the data down to the matches up to one chosen match and marks that
 * match as unknown.
 */
using MathNet.Numerics.LinearAlgebra.Double;
using System;
using System.Linq;
using FootballPredictions.Mappings;
using System.Collections.Generic;
using SharpJags.Jags;
using SharpJags.Math;
using NHibernate.Linq;

namespace FootballPredictions.JAGS.RueSalvesen
{
    public class RueSalvesenPredictiveModel : PredictiveModel
    {
        #region Constructors
        public RueSalvesenPredictiveModel()
        {
            AssignVariables();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Override the JagsData.
        /// </summary>
        /// <returns>The object containing all JagsData.</returns>
        public override JagsData GetSeasonSpecificData()
        {
            // Set NaN in all goal data belonging to the test set
            for (int i = Constants.SIZE_OF_TRAINING_SET; i < NoMatches; i++)
            {
                // GoalMx is changed in place, not copied, so once this runs the test-set scores
                // are gone for every later call, GetMatchSpecificJagsData included. With 380
                // matches and a training set of 300, rows 300 to 379 are blanked; if
                // SIZE_OF_TRAINING_SET is at least NoMatches, nothing changes.
                this.GoalMx[i, 0] = double.NaN;
                this.GoalMx[i, 1] = double.NaN;
            }

            // noMatches stays the full match count, so the blanked rows still take part in the
            // model's match loop.
            JagsData data = new JagsData();
            data.Add("team", this.TeamMx);
            data.Add("round", this.RoundMx);
            data.Add("days", this.DayMx);
            data.Add("goalsScored", this.GoalMx);
            data.Add("noMatches", this.NoMatches);
            data.Add("noRounds", this.NoRounds);
            data.Add("noTeams", this.NoTeams);

            return data;
        }

        /// <summary>
        /// matchNumber counts the matches kept, including the one to predict. For matchNumber 5,
        /// rows 0 to 4 are copied and row 4 is then blanked, which leaves four observed scores. It
        /// must be at least 1, because row matchNumber - 1 is written, and at most NoMatches.
        /// </summary>
        public override JagsData GetMatchSpecificJagsData(int matchNumber)
        {

            Matrix<double> teamMatchMx     = new double[matchNumber, 2];
            Matrix<double> goalMatchMx     = new double[matchNumber, 2];
            Matrix<double> roundMatchMx    = new double[matchNumber, 2];

            // Copies every round column of DayMx.
            Matrix<double> daysMatchMx     = new double[this.NoTeams, this.NoRounds];


            // Add known data
            for (int i = 0; i < matchNumber; i++)
            {
                goalMatchMx[i, 0]       = GoalMx[i, 0];
                goalMatchMx[i, 1]       = GoalMx[i, 1];
                teamMatchMx[i, 0]       = TeamMx[i, 0];
                teamMatchMx[i, 1]       = TeamMx[i, 1];
                roundMatchMx[i, 0]      = RoundMx[i, 0];
                roundMatchMx[i, 1]      = RoundMx[i, 1];

            }


            // Add unknown match
            goalMatchMx[matchNumber - 1, 0] = double.NaN;
            goalMatchMx[matchNumber - 1, 1] = double.NaN;

            // Days are copied for every team and round, not just those reached by the kept
            // matches, so the round indices in roundMatchMx always find a column.
            for (int rnd = 0; rnd < this.NoRounds; rnd++)
            {
                for (int team = 0; team < this.NoTeams; team++)
                {
                    daysMatchMx[team, rnd]   = DayMx[team, rnd];
                }
            }

            JagsData data = new JagsData();
           
            data.Add("team", teamMatchMx);
            data.Add("round", roundMatchMx);
            data.Add("days", daysMatchMx);
            data.Add("goalsScored", goalMatchMx);
            // noMatches becomes matchNumber, so the model's match loop covers only the copied
            // rows.
            data.Add("noMatches", matchNumber);
            data.Add("noRounds", this.NoRounds);
            data.Add("noTeams", this.NoTeams);

            return data;
        }

        #region AbstractBaseClass
        public override JagsData GetModelPriors()
        {
            Matrix<double> attackPriorMx   = new double[NoRounds, NoTeams];
            Matrix<double> defencePriorMx  = new double[NoRounds, NoTeams];

            for (int rnd = 0; rnd < NoRounds; rnd++)
            {
                for (int team = 0; team < NoTeams; team++)
                {
                    attackPriorMx[rnd, team]   = 1.5;
                    defencePriorMx[rnd, team]  = 1.5;
                }
            }

            return null;
        }

        /// <summary>
        /// Team indices are positions in Teams, which is filled from the unsorted stage list before
        /// the date sort. A team's index therefore depends on where it first appears in the query
        /// result, not on dates.
        /// </summary>
        public override void AssignVariables()
        {
            using (var session = NHibernateConfig.OpenSession())
            {
                IEnumerable<Match> matches;

                using (session.BeginTransaction())
                {
                    // ToList loads every match and the stage filter then runs in memory. The
                    // result stays deferred, so each later enumeration and Count reruns the filter
                    // on that list.
                    matches = session.Query<Match>().ToList()
                                                    .Where(g => g.Stage.StageId == Constants.STAGE_ID);

                    // Get all distinct teams
                    foreach (Match m in matches)
                    {
                        if (!Teams.Contains(m.HomeTeam))
                            Teams.Add(m.HomeTeam);

                        if (!Teams.Contains(m.AwayTeam))
                            Teams.Add(m.AwayTeam);
                    }

                    // Order by datetime
                    matches = matches.OrderBy(m => m.DateAndTime);

                    // Add ordered matches to list
                    foreach (Match match in matches)
                    {
                        Matches.Add(match);
                    }

                    this.NoTeams = Teams.Count();
                    this.NoMatches = matches.Count();
                    // The most matches any team plays, so every team's rounds fit. For example, 380
                    // matches of 20 teams playing each other home and away give 38 rounds.
                    this.NoRounds = Teams.Max(t => matches.Count(m => m.HomeTeam == t || m.AwayTeam == t));
                }

                // Setup JAGS matrices
                this.TeamMx          = new double[NoMatches, 2];
                this.GoalMx          = new double[NoMatches, 2];
                this.RoundMx         = new double[NoMatches, 2];

                this.DayMx           = new double[NoTeams, NoRounds];


                // Days are counted from the earliest match. First throws if the stage has no
                // matches.
                this.StartTime    = Matches.First().DateAndTime.Ticks;

                // Counts how many matches each team has played
                var gamesPlayed     = new DenseVector(NoTeams);

                // Add all data to matrices
                int matchNo       = 0;

                foreach (Match match in Matches)
                {
                    // Example: a home team at index 2 playing its third game, 14 days after the
                    // first match, gets TeamMx 3, RoundMx 3 and DayMx[2, 2] = 14. TimeSpan.Days
                    // keeps whole days only, so 13.9 days gives 13.
                    int homeIndex = Teams.IndexOf(match.HomeTeam);
                    int awayIndex = Teams.IndexOf(match.AwayTeam);

                    // Update games played
                    gamesPlayed[homeIndex]     = gamesPlayed[homeIndex] + 1;
                    gamesPlayed[awayIndex]     = gamesPlayed[awayIndex] + 1;

                    // Add to team matrix
                    this.TeamMx[matchNo, 0]    = homeIndex + 1;
                    this.TeamMx[matchNo, 1]    = awayIndex + 1;

                    // Add to current round matrix
                    this.RoundMx[matchNo, 0]   = gamesPlayed[homeIndex];
                    this.RoundMx[matchNo, 1]   = gamesPlayed[awayIndex];

                    // Add to round time matrix
                    DayMx[homeIndex, (int)(gamesPlayed[homeIndex] - 1)]     = new TimeSpan(match.DateAndTime.Ticks - StartTime).Days;
                    DayMx[awayIndex, (int)(gamesPlayed[awayIndex] - 1)]     = new TimeSpan(match.DateAndTime.Ticks - StartTime).Days;

                    // Add to goal matrix
                    this.GoalMx[matchNo, 0]    = match.HomeGoals;
                    this.GoalMx[matchNo, 1]    = match.AwayGoals;

                    // Rows follow the date order of Matches, so row i of each per-match matrix
                    // describes the same match.
                    matchNo++;
                }
            }
        }
        #endregion
        #endregion
    }
}
