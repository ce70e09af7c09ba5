/*
 * Reads one stage's matches, player appearances and expected lineups through NHibernate and turns
 * them into the arrays a JAGS goal model takes: 1-based team numbers, each team's running round
 * number, day offsets, scores, and an attack scale per team and round. The constructor runs
 * AssignVariables, which loads from the database first because InitializeMatrices relies on the
 * filled Teams, Matches, counts and player dictionaries. InitializeMatrices walks the matches in
 * date order and updates player and team totals only after a match's scale is set, so every scale
 * uses earlier matches alone. The two JagsData methods then package these arrays, with the scores
 * to be predicted set to NaN.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate.Linq;
using SharpJags.Jags;
using SharpJags.Math;
using FootballPredictions.Mappings;

namespace FootballPredictions.JAGS.RueSalvesen
{
    public class GoalScaledRueSalvesenPredictiveModel : PredictiveModel
    {
        /// <summary>
        /// Indexed [team, round] with zero-based indices and filled in InitializeMatrices with the
        /// ratio of lineup to team scoring rate. A ratio of 0 is written as 1, and cells past a
        /// team's last round keep the array default.
        /// </summary>
        public Matrix<double> AttackScaleMx { get; set; }
        /// <summary>
        /// Appearance rows for this stage, passed through Distinct, and scanned once per match in
        /// InitializeMatrices.
        /// </summary>
        public List<PlayerMatch> PlayerMatches = new List<PlayerMatch>();
        /// <summary>
        /// Running goal and minute totals keyed by player start at 0 and grow as InitializeMatrices
        /// passes each match, so while a match is handled they hold earlier matches only.
        /// </summary>
        public IDictionary<Player, int> PlayerGoalDictionary = new Dictionary<Player, int>();
        public IDictionary<Player, int> PlayerConcededDictionary = new Dictionary<Player, int>();
        public IDictionary<Player, int> PlayerMinutesPlayedDictionary = new Dictionary<Player, int>();
        /// <summary>
        /// Expected lineups, split by side and keyed by match; a match without one falls back to
        /// the players with the most minutes.
        /// </summary>
        public IDictionary<Match, ProbableLineUp> ProbableHomeLineups = new Dictionary<Match, ProbableLineUp>();
        public IDictionary<Match, ProbableLineUp> ProbableAwayLineups = new Dictionary<Match, ProbableLineUp>();

        /// <summary>
        /// Construction already loads the stage from the database and builds all matrices.
        /// </summary>
        public GoalScaledRueSalvesenPredictiveModel()
            : base()
        {
            AssignVariables();
        }

        #region Public Methods
        /// <summary>
        /// Order matters: InitializeMatrices reads Teams, Matches, NoTeams, NoRounds and the player
        /// dictionaries that GetSeasonInformationFromDB fills.
        /// </summary>
        public override void AssignVariables()
        {
            GetSeasonInformationFromDB();
            InitializeMatrices();
        }
        private void GetSeasonInformationFromDB()
        {
            IEnumerable<Match> matches = null;
            IEnumerable<Player> players = null;
            IEnumerable<ProbableLineUp> probableLineUps = null;
            using (var session = NHibernateConfig.OpenSession())
            {
                // All matches are loaded and then filtered in memory by stage. Teams takes each
                // team at its first appearance in this unsorted sequence, and that position
                // becomes the team's index.
                matches = session.Query<Match>().ToList().Where(g => g.Stage.StageId == Constants.STAGE_ID);

                foreach (Match match in matches)
                {
                    if (!Teams.Contains(match.HomeTeam))
                        Teams.Add(match.HomeTeam);
                    if (!Teams.Contains(match.AwayTeam))
                        Teams.Add(match.AwayTeam);
                }

                // Date order fixes the rows of every matrix and makes the per-team round counters
                // in InitializeMatrices count matches in the order they were played.
                matches = matches.OrderBy(m => m.DateAndTime);

                foreach (Match match in matches)
                    Matches.Add(match);

                NoTeams = Teams.Count();
                NoMatches = matches.Count();
                // The most matches any team plays, so an uneven schedule fits too. For example,
                // 380 matches of 20 teams playing each other twice give 38 rounds.
                NoRounds = Teams.Max(t => matches.Count(m => m.HomeTeam == t || m.AwayTeam == t));

                IEnumerable<PlayerMatch> playerMatches = session.Query<PlayerMatch>().ToList().Where(pm => pm.TeamMatch.Match.Stage.StageId == Constants.STAGE_ID);
                // Each player is paired with every appearance row and kept where the ids match, so
                // a player appears once per appearance until Distinct below.
                players = session.Query<Player>().ToList()
                    .SelectMany(p => playerMatches, (p, pm) => new { p = p, pm = pm })
                    .Where(a => a.p.PlayerId == a.pm.Player.PlayerId)
                    .Select(a => a.p);

                foreach (PlayerMatch pm in playerMatches.Distinct())
                    PlayerMatches.Add(pm);

                foreach (Player player in players.Distinct())
                {
                    PlayerGoalDictionary.Add(player, 0);
                    PlayerMinutesPlayedDictionary.Add(player, 0);
                    PlayerConcededDictionary.Add(player, 0);
                }

                // A lineup goes to the home or away map by comparing team ids, and one for neither
                // side is dropped. Dictionary.Add throws on a second lineup for the same match and
                // side.
                probableLineUps = session.Query<ProbableLineUp>().ToList().Where(pl => pl.Match.Stage.StageId == Constants.STAGE_ID);
                foreach (ProbableLineUp lineup in probableLineUps)
                {
                    if (lineup.Team.TeamId == lineup.Match.HomeTeam.TeamId)
                        ProbableHomeLineups.Add(lineup.Match, lineup);
                    else if (lineup.Team.TeamId == lineup.Match.AwayTeam.TeamId)
                    {
                        ProbableAwayLineups.Add(lineup.Match, lineup);
                    }
                }
            }
        }
        /// <summary>
        /// Rows of TeamMx, GoalMx and RoundMx follow Matches, while DayMx and AttackScaleMx are
        /// [team, round]. Matches must be non-empty, since First() supplies StartTime.
        /// </summary>
        private void InitializeMatrices()
        {
            // Sizes
            TeamMx = new double[NoMatches, 2];
            GoalMx = new double[NoMatches, 2];
            RoundMx = new double[NoMatches, 2];
            DayMx = new double[NoTeams, NoRounds];
            AttackScaleMx = new double[NoTeams, NoRounds];

            int[] teamGoalsScored = new int[NoTeams];
            int[] teamGoalsConceded = new int[NoTeams];

            StartTime = Matches.First().DateAndTime.Ticks;

            // Per-team count of matches seen, incremented before use, so for the current match it
            // equals that team's round number; a team's third match gives 3.
            double[] roundCounter = new double[NoTeams];

            int i = 0;
            foreach (Match match in Matches)
            {
                int homeIdx = Teams.IndexOf(match.HomeTeam);
                int awayIdx = Teams.IndexOf(match.AwayTeam);

                roundCounter[homeIdx]++;
                roundCounter[awayIdx]++;

                // Stored 1-based because JAGS arrays start at 1.
                TeamMx[i, 0] = homeIdx + 1;
                TeamMx[i, 1] = awayIdx + 1;
                RoundMx[i, 0] = roundCounter[homeIdx];
                RoundMx[i, 1] = roundCounter[awayIdx];

                // The column is the team's own match count minus one, so row homeIdx records the
                // day offset from the season's first match for each of its rounds.
                DayMx[homeIdx, (int)(roundCounter[homeIdx] - 1)] = (new TimeSpan(match.DateAndTime.Ticks - StartTime).Days);
                // Whole days only: TimeSpan.Days drops the hours, so two kick-offs on one day
                // share an offset.
                DayMx[awayIdx, (int)(roundCounter[awayIdx] - 1)] = (new TimeSpan(match.DateAndTime.Ticks - StartTime).Days);

                GoalMx[i, 0] = match.HomeGoals;
                GoalMx[i, 1] = match.AwayGoals;


                // Rows whose team is not the home team count as away.
                List<PlayerMatch> homePlayerMatches = new List<PlayerMatch>();
                List<PlayerMatch> awayPlayerMatches = new List<PlayerMatch>();

                // Create lists of PlayerMatches for this match, grouped by team
                foreach (PlayerMatch pm in PlayerMatches)
                {
                    if (pm.TeamMatch.Match.MatchId == match.MatchId)
                    {
                        if (pm.TeamMatch.Team.TeamId == match.HomeTeam.TeamId)
                            homePlayerMatches.Add(pm);
                        else
                            awayPlayerMatches.Add(pm);
                    }
                }

                // Most minutes first, so the first eleven rows form the fallback lineup below.
                homePlayerMatches = homePlayerMatches.OrderByDescending(hp => hp.MinsPlayed).ToList();
                awayPlayerMatches = awayPlayerMatches.OrderByDescending(ap => ap.MinsPlayed).ToList();

                double homeLineupAttackContribution = 0.0;
                double awayLineupAttackContribution = 0.0;

                // When no probable lineup was stored, the eleven players with the most minutes in
                // this match stand in for it. With fewer than 11 PlayerMatch rows for a side, its
                // contribution stays 0 and its scale 1.
                if (ProbableHomeLineups.ContainsKey(match))
                    homeLineupAttackContribution = CalculateLineupAttackContribution(ProbableHomeLineups[match], i);
                else if (homePlayerMatches.Count > 10)
                    homeLineupAttackContribution = CalculateLineupAttackContribution(new ProbableLineUp()
                    {
                        Player1 = homePlayerMatches[0].Player,
                        Player2 = homePlayerMatches[1].Player,
                        Player3 = homePlayerMatches[2].Player,
                        Player4 = homePlayerMatches[3].Player,
                        Player5 = homePlayerMatches[4].Player,
                        Player6 = homePlayerMatches[5].Player,
                        Player7 = homePlayerMatches[6].Player,
                        Player8 = homePlayerMatches[7].Player,
                        Player9 = homePlayerMatches[8].Player,
                        Player10 = homePlayerMatches[9].Player,
                        Player11 = homePlayerMatches[10].Player,
                        Team = match.HomeTeam,
                        Match = match
                    }, i);

                if (ProbableAwayLineups.ContainsKey(match))
                    awayLineupAttackContribution = CalculateLineupAttackContribution(ProbableAwayLineups[match], i);
                else if (awayPlayerMatches.Count > 10)
                    awayLineupAttackContribution = CalculateLineupAttackContribution(new ProbableLineUp()
                    {
                        Player1 = awayPlayerMatches[0].Player,
                        Player2 = awayPlayerMatches[1].Player,
                        Player3 = awayPlayerMatches[2].Player,
                        Player4 = awayPlayerMatches[3].Player,
                        Player5 = awayPlayerMatches[4].Player,
                        Player6 = awayPlayerMatches[5].Player,
                        Player7 = awayPlayerMatches[6].Player,
                        Player8 = awayPlayerMatches[7].Player,
                        Player9 = awayPlayerMatches[8].Player,
                        Player10 = awayPlayerMatches[9].Player,
                        Player11 = awayPlayerMatches[10].Player,
                        Team = match.AwayTeam,
                        Match = match
                    }, i);

                // Team goals per minute over its earlier matches, counting 90 minutes for each.
                // The floor of 1 covers a first match, where goals are 0 and the rate is 0.
                // Example: 6 goals in 4 earlier matches gives 6 / 360 ≈ 0.0167.
                double homeScore = teamGoalsScored[homeIdx] / Math.Max(1, (roundCounter[homeIdx] - 1) * 90.0);
                double awayScore = teamGoalsScored[awayIdx] / Math.Max(1, (roundCounter[awayIdx] - 1) * 90.0);

                // The scale compares the lineup's rate with the team's. A lineup rate of 0.0333
                // against 0.0167 gives 2, doubling that team's attack for this round, and a team
                // rate of 0 gives 1.
                double homeScale = homeScore == 0 ? 1.0 : (homeLineupAttackContribution / homeScore);
                double awayScale = awayScore == 0 ? 1.0 : (awayLineupAttackContribution / awayScore);

                // A ratio of 0, as when the lineup has no goals yet, is also stored as 1, so no
                // written entry is 0. The column is the team's round minus one.
                AttackScaleMx[homeIdx, (int)roundCounter[homeIdx] - 1] = homeScale == 0 ? 1.0 : homeScale;
                AttackScaleMx[awayIdx, (int)roundCounter[awayIdx] - 1] = awayScale == 0 ? 1.0 : awayScale;

                // Update the dictionaries
                foreach (PlayerMatch pm in homePlayerMatches)
                {
                    if (pm.MinsPlayed > 0)
                    {
                        PlayerGoalDictionary[pm.Player] = PlayerGoalDictionary[pm.Player] + pm.Goals;
                        PlayerMinutesPlayedDictionary[pm.Player] = PlayerMinutesPlayedDictionary[pm.Player] + pm.MinsPlayed;
                    }
                }
                foreach (PlayerMatch pm in awayPlayerMatches)
                {
                    if (pm.MinsPlayed > 0)
                    {
                        PlayerGoalDictionary[pm.Player] = PlayerGoalDictionary[pm.Player] + pm.Goals;
                        PlayerMinutesPlayedDictionary[pm.Player] = PlayerMinutesPlayedDictionary[pm.Player] + pm.MinsPlayed;
                    }
                }

                // Team goal totals also update after use and feed the next match's homeScore and
                // awayScore.
                teamGoalsScored[homeIdx] += match.HomeGoals;
                teamGoalsScored[awayIdx] += match.AwayGoals;

                teamGoalsConceded[awayIdx] += match.HomeGoals;
                teamGoalsConceded[homeIdx] += match.AwayGoals;

                i++;
            }

        }
        /// <summary>
        /// Sums the eleven players' goals so far and divides by their mean minutes so far, with a
        /// floor of 1. Example: 10 goals over 3300 total minutes gives a mean of 300, and 10 / 300
        /// ≈ 0.0333. The minutes sum runs first and passes each player through ControlPlayerKey,
        /// which registers unseen players at zero, so the goal lookups that follow find every key.
        /// </summary>
        public double CalculateLineupAttackContribution(ProbableLineUp lineup, int matchidx)
        {
            double score = 0.0;
            double timePlayed = 0.0;
            double goals = 0.0;

            timePlayed += (PlayerMinutesPlayedDictionary[ControlPlayerKey(lineup.Player1)] +
                            PlayerMinutesPlayedDictionary[ControlPlayerKey(lineup.Player2)] +
                            PlayerMinutesPlayedDictionary[ControlPlayerKey(lineup.Player3)] +
                            PlayerMinutesPlayedDictionary[ControlPlayerKey(lineup.Player4)] +
                            PlayerMinutesPlayedDictionary[ControlPlayerKey(lineup.Player5)] +
                            PlayerMinutesPlayedDictionary[ControlPlayerKey(lineup.Player6)] +
                            PlayerMinutesPlayedDictionary[ControlPlayerKey(lineup.Player7)] +
                            PlayerMinutesPlayedDictionary[ControlPlayerKey(lineup.Player8)] +
                            PlayerMinutesPlayedDictionary[ControlPlayerKey(lineup.Player9)] +
                            PlayerMinutesPlayedDictionary[ControlPlayerKey(lineup.Player10)] +
                            PlayerMinutesPlayedDictionary[ControlPlayerKey(lineup.Player11)]) / 11d;

            goals += (PlayerGoalDictionary[lineup.Player1] +
                    PlayerGoalDictionary[lineup.Player2] +
                    PlayerGoalDictionary[lineup.Player3] +
                    PlayerGoalDictionary[lineup.Player4] +
                    PlayerGoalDictionary[lineup.Player5] +
                    PlayerGoalDictionary[lineup.Player6] +
                    PlayerGoalDictionary[lineup.Player7] +
                    PlayerGoalDictionary[lineup.Player8] +
                    PlayerGoalDictionary[lineup.Player9] +
                    PlayerGoalDictionary[lineup.Player10] +
                    PlayerGoalDictionary[lineup.Player11]);

            score = goals / Math.Max(1, timePlayed);

            return score;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Goals per minute played for one player, with minutes floored at 1. An unknown player is
        /// registered at zero in all three dictionaries and scores 0.
        /// </summary>
        private double CalculatePlayerAttackContribution(Player player)
        {
            double score = 0.0;

            if (PlayerGoalDictionary.ContainsKey(player))
                score = ((double)PlayerGoalDictionary[player] / Math.Max(1, PlayerMinutesPlayedDictionary[player]));
            else
            {
                PlayerGoalDictionary.Add(player, 0);
                PlayerConcededDictionary.Add(player, 0);
                PlayerMinutesPlayedDictionary.Add(player, 0);
            }

            return score;
        }
        /// <summary>
        /// Wraps a dictionary key so that a lineup player with no appearance rows reads as 0 rather
        /// than missing; returns the same player.
        /// </summary>
        private Player ControlPlayerKey(Player player)
        {
            if (!PlayerGoalDictionary.ContainsKey(player))
            {
                PlayerGoalDictionary.Add(player, 0);
                PlayerConcededDictionary.Add(player, 0);
                PlayerMinutesPlayedDictionary.Add(player, 0);
            }

            return player;
        }
        #endregion

        #region JagsData Methods
        /// <summary>
        /// Copies the first matchNumber matches and sets the last one's score to NaN, so
        /// matchNumber must be at least 1. For matchNumber 101, rows 0 to 100 are copied and row
        /// 100 is blanked. Days and scale are passed whole, not cut to those matches.
        /// </summary>
        public override JagsData GetMatchSpecificJagsData(int matchNumber)
        {

            Matrix<double> goalMatchMx = new double[matchNumber, 2],
                            teamMatchMx = new double[matchNumber, 2],
                            roundMatchMx = new double[matchNumber, 2],
                            daysMatchMx = new double[NoTeams, NoRounds];

            int i;
            for (i = 0; i < matchNumber; i++)
            {
                goalMatchMx[i, 0] = GoalMx[i, 0];
                goalMatchMx[i, 1] = GoalMx[i, 1];

                teamMatchMx[i, 0] = TeamMx[i, 0];
                teamMatchMx[i, 1] = TeamMx[i, 1];

                roundMatchMx[i, 0] = RoundMx[i, 0];
                roundMatchMx[i, 1] = RoundMx[i, 1];
            }

            // Missing data for the last match..
            goalMatchMx[matchNumber - 1, 0] = Double.NaN;
            goalMatchMx[matchNumber - 1, 1] = Double.NaN;

            int j;
            // Element-by-element copy of DayMx into the new matrix.
            for (i = 0; i < NoRounds; i++)
            {
                for (j = 0; j < NoTeams; j++)
                {
                    daysMatchMx[j, i] = DayMx[j, i];
                }
            }

            JagsData data = new JagsData();

            data.Add("team", teamMatchMx);
            data.Add("round", roundMatchMx);
            data.Add("days", daysMatchMx);
            data.Add("goalsScored", goalMatchMx);
            data.Add("noMatches", matchNumber);
            data.Add("noRounds", NoRounds);
            data.Add("noTeams", NoTeams);
            data.Add("scale", AttackScaleMx);

            return data;
        }
        /// <summary>
        /// Writes NaN into GoalMx itself from row SIZE_OF_TRAINING_SET on, so the change persists
        /// and later GetMatchSpecificJagsData calls copy those NaN rows too. If
        /// SIZE_OF_TRAINING_SET is at least NoMatches, no score is blanked.
        /// </summary>
        public override JagsData GetSeasonSpecificData()
        {
            // Missing data for the matches after the training set
            int i;
            for (i = Constants.SIZE_OF_TRAINING_SET; i < NoMatches; i++)
            {
                GoalMx[i, 0] = Double.NaN;
                GoalMx[i, 1] = Double.NaN;
            }

            JagsData data = new JagsData();

            data.Add("team", TeamMx);
            data.Add("round", RoundMx);
            data.Add("days", DayMx);
            data.Add("goalsScored", GoalMx);
            data.Add("noMatches", NoMatches);
            data.Add("noRounds", NoRounds);
            data.Add("noTeams", NoTeams);
            data.Add("scale", AttackScaleMx);

            return data;
        }
        /// <summary>
        /// No priors are supplied; null is returned.
        /// </summary>
        public override JagsData GetModelPriors()
        {
            return null;
        }
        #endregion
    }
}
