/*
 * Loads one stage's teams and date-ordered matches and packages them as JAGS data for the whole
 * season, hiding results past the training-set size as NaN. The constructor fills Teams, Matches
 * and the counts, which GetSeasonSpecificData needs to size and fill its matrices; per-match data
 * is not supported.
 */
using System;
using System.Linq;
using FootballPredictions.Mappings;
using NHibernate;
using NHibernate.Linq;
using SharpJags.Jags;
using SharpJags.Math;

namespace FootballPredictions.JAGS.DixonColesStatic
{
    public class DixonColesStaticPredictiveModel : PredictiveModel
    {
        public DixonColesStaticPredictiveModel()
        {
            AssignVariables();
        }

        public override void AssignVariables()
        {
            using (ISession session = NHibernateConfig.OpenSession())
            {
                using (session.BeginTransaction())
                {
                    var games = session.Query<Match>().ToList().Where(g => g.Stage.StageId == Constants.STAGE_ID); //select all the matches from the database where the StageId = the specified StageId
                    foreach (var game in games)
                    {
                        if (!Teams.Contains(game.HomeTeam))
                        {
                            Teams.Add(game.HomeTeam);
                        }
                        if (!Teams.Contains(game.AwayTeam))
                        {
                            Teams.Add(game.AwayTeam);
                        }
                    }
                    games = games.OrderBy(m => m.DateAndTime);
                    foreach (var match in games)
                    {
                        Matches.Add(match);
                    }
                    NoTeams = Teams.Count();
                    NoMatches = games.Count();
                    // Each match counts toward two teams, so 380 matches among 20 teams give 380 /
                    // 20 * 2 = 38 rounds; the int cast truncates any fraction.
                    NoRounds = (int)(NoMatches / (double)NoTeams * 2);
                }
            }
        }

        public override JagsData GetSeasonSpecificData()
        {
            // The matrices are rebuilt from Matches on every call, so repeated calls give the same
            // data.
            TeamMx = new double[NoMatches, 2];
            GoalMx = new double[NoMatches, 2];
            RoundMx = new double[NoMatches, 2];
            DayMx = new double[NoTeams, NoRounds];

            double[] roundCounter = new double[NoTeams];
            int count = 0;
            foreach (Match m in Matches)
            {
                int homeTeamIndex = Teams.IndexOf(m.HomeTeam);
                int awayTeamIndex = Teams.IndexOf(m.AwayTeam);
                roundCounter[homeTeamIndex]++;
                roundCounter[awayTeamIndex]++;
                // Team indices are 1-based, following the order in which teams first appeared in
                // the unsorted query.
                TeamMx[count, 0] = homeTeamIndex + 1;
                TeamMx[count, 1] = awayTeamIndex + 1;
                RoundMx[count, 0] = roundCounter[homeTeamIndex];
                RoundMx[count, 1] = roundCounter[awayTeamIndex];
                //if we are modelling older season, we should not be allowed to include data from 'future'
                if(count >= Constants.SIZE_OF_TRAINING_SET)
                {
                    GoalMx[count, 0] = double.NaN;
                    GoalMx[count, 1] = double.NaN;
                }
                else
                {
                    GoalMx[count, 0] = m.HomeGoals;
                    GoalMx[count, 1] = m.AwayGoals;
                }
                count++;
            }

            JagsData data = new JagsData();
            data.Add("team", TeamMx);
            // The same team matrix is passed under both the team and schedule names.
            data.Add("schedule", TeamMx);
            data.Add("goalsScored", GoalMx);
            data.Add("noGames", NoMatches);
            data.Add("noRounds", NoRounds);
            data.Add("noTeams", NoTeams);
            return data;
        }

        public override JagsData GetMatchSpecificJagsData(int matchNumber)
        {
            // This model builds no per-match data; calling this throws NotSupportedException.
            throw new NotSupportedException();
        }

        public override JagsData GetModelPriors()
        {
            return null;
        }
    }
}
