/*
 * Loads one stage's matches, players, per-match player records and probable lineups through
 * NHibernate. It then walks the matches in date order to build the matrices a JAGS model reads,
 * including an attack scale for each team and round. The constructor runs the database load before
 * the matrix pass, because the pass needs the team list, the match order and every player's zeroed
 * counters. Each match's scale comes from player and team totals gathered over earlier matches
 * only, and those totals are updated after it, so no match sees its own goals. The two JagsData
 * methods package these matrices, either for the whole season with later results hidden or for the
 * matches up to the one to predict.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using FootballPredictions.Mappings;
using NHibernate;
using NHibernate.Linq;
using SharpJags.Jags;
using SharpJags.Math;

namespace FootballPredictions.JAGS.DixonColesDynamic
{
    public class IndividualDixonColesDynamicPredictiveModel : PredictiveModel
    {
        /// <summary>
        /// Rows are teams in Teams order and columns are that team's rounds; each cell holds the
        /// scale for the team's match in that round, 1 is the neutral value, and cells of rounds a
        /// team never reaches stay 0.
        /// </summary>
        public Matrix<double> AttackScaleMx
        {
            get;
            set;
        }
        /// <summary>
        /// One row per match in date order: home team's round, home team's 1-based index, away
        /// team's round, away team's 1-based index.
        /// </summary>
        public Matrix<double> ScheduleMx
        {
            get;
            set;
        }
        /// <summary>
        /// Rows are teams and columns are rounds; a played round r holds r, so each row reads 1, 2,
        /// 3 and so on up to the team's match count, and stays 0 beyond it.
        /// </summary>
        public Matrix<double> SortedGameMx
        {
            get;
            set;
        }
        public List<PlayerMatch> PlayerMatches = new List<PlayerMatch>();
        /// <summary>
        /// Running per-player totals, filled only from matches already processed; all three
        /// dictionaries get new keys together, so a key found in one can be looked up in the
        /// others.
        /// </summary>
        public IDictionary<Player, int> PlayerGoalDictionary = new Dictionary<Player, int>();
        public IDictionary<Player, int> PlayerConcededDictionary = new Dictionary<Player, int>();
        public IDictionary<Player, int> PlayerMinutesPlayedDictionary = new Dictionary<Player, int>();
        /// <summary>
        /// Lineups stored ahead of a match, split by side; when one is present it is used instead
        /// of the lineup inferred from minutes played.
        /// </summary>
        public IDictionary<Match, ProbableLineUp> ProbableHomeLineups = new Dictionary<Match, ProbableLineUp>();
        public IDictionary<Match, ProbableLineUp> ProbableAwayLineups = new Dictionary<Match, ProbableLineUp>();

        /// <summary>
        /// All loading and matrix building happens on construction, so an instance is ready for the
        /// JagsData methods as soon as it exists.
        /// </summary>
        public IndividualDixonColesDynamicPredictiveModel()
        {
            AssignVariables();
        }

        public override void AssignVariables()
        {
            // The order matters: InitializeMatrices sizes its arrays from NoTeams, NoMatches and
            // NoRounds, and it looks up players in the dictionaries filled here.
            GetSeasonInformationFromDB();
            InitializeMatrices();
        }

        private void GetSeasonInformationFromDB()
        {
            using (ISession session = NHibernateConfig.OpenSession())
            {
                // The whole Match table is read with ToList and filtered in memory; teams are
                // collected in the order they first appear in this unsorted result, and that order
                // fixes every team index used later.
                var matches = session.Query<Match>().ToList().Where(g => g.Stage.StageId == Constants.STAGE_ID); //select all the matches from the database where the StageId = the specified StageId
                foreach (Match match in matches)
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
                // Sorting by kick-off time makes each team's round counter increase in playing
                // order.
                matches = matches.OrderBy(m => m.DateAndTime);
                foreach (var match in matches)
                {
                    Matches.Add(match);
                }

                NoTeams = Teams.Count();
                NoMatches = matches.Count();
                // The most matches any team plays, so every team's rounds fit; e.g. 380 matches
                // of 20 teams playing each other twice give 38 rounds.
                NoRounds = Teams.Max(t => matches.Count(m => m.HomeTeam == t || m.AwayTeam == t));

                var playerMatches = session.Query<PlayerMatch>().ToList().Where(pm => pm.TeamMatch.Match.Stage.StageId == Constants.STAGE_ID);

                //player means the players in the database
                var players = session.Query<Player>().ToList().SelectMany(p => playerMatches, (p, pm) => new { p, pm }).Where(a => a.p.PlayerId == a.pm.Player.PlayerId).Select(a => a.p);

                // The players query pairs every player with every PlayerMatch of the stage and
                // keeps the matching pairs, so a player appears once per appearance; Distinct is
                // needed because Dictionary.Add throws on a key already present.
                foreach (PlayerMatch pm in playerMatches.Distinct())
                {
                    PlayerMatches.Add(pm);
                }
                foreach (Player p in players.Distinct())
                {
                    PlayerGoalDictionary.Add(p, 0);
                    PlayerMinutesPlayedDictionary.Add(p, 0);
                    PlayerConcededDictionary.Add(p, 0);
                }
                // Each lineup is filed by comparing team ids with the match's home and away teams;
                // a lineup for neither side is dropped, and a second lineup for the same match and
                // side would make Add throw.
                var lineups = session.Query<ProbableLineUp>().ToList().Where(pl => pl.Match.Stage.StageId == Constants.STAGE_ID);
                foreach (var lineup in lineups)
                {
                    if (lineup.Team.TeamId == lineup.Match.HomeTeam.TeamId)
                    {
                        ProbableHomeLineups.Add(lineup.Match, lineup);
                    }
                    else if (lineup.Team.TeamId == lineup.Match.AwayTeam.TeamId)
                    {
                        ProbableAwayLineups.Add(lineup.Match, lineup);
                    }
                }
            }
        }

        /// <summary>
        /// Walks Matches once in date order, filling row curMatch of every matrix; it reads only
        /// totals from earlier matches before adding this match's goals and minutes.
        /// </summary>
        private void InitializeMatrices()
        {
            TeamMx = new double[NoMatches, 2];
            GoalMx = new double[NoMatches, 2];
            RoundMx = new double[NoMatches, 2];
            AttackScaleMx = new double[NoTeams, NoRounds];
            ScheduleMx = new double[NoMatches, 4];
            SortedGameMx = new double[NoTeams, NoRounds];

            //one entry per team: goals scored by this team and goals conceded by this team
            int[] goalsScoredByTeam = new int[NoTeams];
            int[] goalsConcededByTeam = new int[NoTeams];


            List<PlayerMatch> homePlayerMatches, awayPlayerMatches;
            // round[t] counts the matches team t has played including the current one, so it is
            // both the 1-based round number and one more than the number of earlier matches.
            double[] round = new double[NoTeams];
            int curMatch = 0;
            foreach(Match match in Matches)
            {
                //get the index of this teams name in teams list
                int homeTeamIndex = Teams.IndexOf(match.HomeTeam);
                int awayTeamIndex = Teams.IndexOf(match.AwayTeam);
                //add 1 to the round counter of both teams
                round[homeTeamIndex]++;
                round[awayTeamIndex]++;
                //team matrix contains all teams, with [home team, away team]
                TeamMx[curMatch, 0] = homeTeamIndex + 1;
                TeamMx[curMatch, 1] = awayTeamIndex + 1;
                //round matrix contains [round of the home team, round of the away team]
                RoundMx[curMatch, 0] = round[homeTeamIndex];
                RoundMx[curMatch, 1] = round[awayTeamIndex];
                //schedule matrix is the matchday+team of each match
                ScheduleMx[curMatch, 0] = RoundMx[curMatch, 0];
                ScheduleMx[curMatch, 1] = TeamMx[curMatch, 0];
                ScheduleMx[curMatch, 2] = RoundMx[curMatch, 1];
                ScheduleMx[curMatch, 3] = TeamMx[curMatch, 1];
                //sorted game matrix contains the matchdays
                SortedGameMx[homeTeamIndex, (int)RoundMx[curMatch, 0] - 1] = round[homeTeamIndex];
                // Column round - 1 receives round itself, so a team's fourth match writes 4 into
                // column 3; this stays in range because NoRounds is the largest match count of any
                // team.
                SortedGameMx[awayTeamIndex, (int)RoundMx[curMatch, 1] - 1] = round[awayTeamIndex];
                //goal matrix is the goals scored by each team in a match
                GoalMx[curMatch, 0] = match.HomeGoals;
                GoalMx[curMatch, 1] = match.AwayGoals;
                //instantiate lists of playermatches where a player played in this match
                homePlayerMatches = new List<PlayerMatch>();
                awayPlayerMatches = new List<PlayerMatch>();
                //add the playermatches to the relevant home/away team
                foreach (PlayerMatch playerMatch in PlayerMatches)
                {
                    // Every PlayerMatch of the stage is scanned for each match; a record whose
                    // team is not the home team goes to the away side.
                    if (playerMatch.TeamMatch.Match.MatchId == match.MatchId)
                    {
                        if (playerMatch.TeamMatch.Team.TeamId == match.HomeTeam.TeamId)
                        {
                            homePlayerMatches.Add(playerMatch);
                        }
                        else
                        {
                            awayPlayerMatches.Add(playerMatch);
                        }
                    }
                }
                //sort playerMatches so the we consider the lineup of players that played the most minutes
                homePlayerMatches = homePlayerMatches.OrderByDescending(hp => hp.MinsPlayed).ToList();
                awayPlayerMatches = awayPlayerMatches.OrderByDescending(ap => ap.MinsPlayed).ToList();
                //initialize team's attacking offensive contribution
                double homeTeamAttack = 0,
                       awayTeamAttack = 0;
                // A stored probable lineup is used first; otherwise, with at least 11 player
                // records, the 11 with the most minutes form the lineup; with fewer, the attack
                // stays 0 and the scale below falls back to 1.
                if (ProbableHomeLineups.ContainsKey(match))
                {
                    // Called before this match's player stats are added, so the contribution
                    // reflects only earlier matches.
                    homeTeamAttack = CalculateLineupAttackContribution(ProbableHomeLineups[match], curMatch);
                }
                else if (homePlayerMatches.Count > 10)
                {
                    // The fallback lineup takes the first 11 records of the list sorted just
                    // above; players with equal minutes keep their original order because
                    // OrderByDescending is stable.
                    homeTeamAttack = CalculateLineupAttackContribution(new ProbableLineUp()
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
                    }, curMatch);
                }
                if (ProbableAwayLineups.ContainsKey(match))
                {
                    awayTeamAttack = CalculateLineupAttackContribution(ProbableAwayLineups[match], curMatch);
                }
                else if (awayPlayerMatches.Count > 10)
                {
                    awayTeamAttack = CalculateLineupAttackContribution(new ProbableLineUp()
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
                    }, curMatch);
                }


                //now use attack stats up to this game to calculate new stats
                double homeTeamOffensiveAverage = (goalsScoredByTeam[homeTeamIndex] / Math.Max(1, ((round[homeTeamIndex] - 1) * 90)));
                // Goals per minute over the team's earlier matches, counting 90 minutes each; for
                // example, 6 goals before round 4 give 6 / (3 * 90) ≈ 0.0222. In round 1 the
                // divisor is Math.Max(1, 0) = 1, and the team has no goals yet.
                double awayTeamOffensiveAverage = (goalsScoredByTeam[awayTeamIndex] / Math.Max(1, ((round[awayTeamIndex] - 1) * 90)));
                // The scale compares the lineup's rate with the team's: a lineup whose 11 players
                // average 900 minutes and have 20 goals gives 20 / 900 ≈ 0.0222, which against
                // 0.0222 above yields 1. A team with no goals so far gets 1 instead of a division
                // by zero.
                var homeTeamScale = 0 == goalsScoredByTeam[homeTeamIndex] ? 1 : homeTeamAttack / homeTeamOffensiveAverage;
                var awayTeamScale = 0 == goalsScoredByTeam[awayTeamIndex] ? 1 : awayTeamAttack / awayTeamOffensiveAverage;
                // A zero scale, from a missing lineup or a lineup without goals, is stored as 1;
                // each team writes only the column of its current round.
                AttackScaleMx[homeTeamIndex, (int)round[homeTeamIndex] - 1] = (0 == homeTeamScale ? 1 : homeTeamScale);
                AttackScaleMx[awayTeamIndex, (int)round[awayTeamIndex] - 1] = (0 == awayTeamScale ? 1 : awayTeamScale);
                //update player-specific attack stats before moving on to next match
                foreach (var pm in homePlayerMatches)
                {
                    // Only players who were on the pitch add goals and minutes; the indexer needs
                    // the player to be a key already, which holds for players loaded from this
                    // stage's PlayerMatch records.
                    if (pm.MinsPlayed > 0)
                    {
                        PlayerGoalDictionary[pm.Player] += pm.Goals;
                        PlayerMinutesPlayedDictionary[pm.Player] += pm.MinsPlayed;
                    }
                }
                foreach (var pm in awayPlayerMatches)
                {
                    if (pm.MinsPlayed > 0)
                    {
                        PlayerGoalDictionary[pm.Player] += pm.Goals;
                        PlayerMinutesPlayedDictionary[pm.Player] += pm.MinsPlayed;
                    }
                }

                //finally update team-specific attack + defence stats before moving to next match
                goalsScoredByTeam[homeTeamIndex] += match.HomeGoals;
                // Team totals are updated last, so the averages for each team's next match include
                // this one.
                goalsScoredByTeam[awayTeamIndex] += match.AwayGoals;
                goalsConcededByTeam[awayTeamIndex] += match.HomeGoals;
                goalsConcededByTeam[homeTeamIndex] += match.AwayGoals;

                //move on to the next game 
                curMatch++;
            }
        }

        /// <summary>
        /// Rates a lineup as the total goals of its 11 players divided by their average minutes,
        /// using the running player totals at the time of the call.
        /// </summary>
        public double CalculateLineupAttackContribution(ProbableLineUp lineup, int matchidx)
        {
            double score = 0.0;
            double timePlayed = 0.0;
            double goals = 0.0;

            // ControlPlayerKey registers any unseen player here, before the goal lookups below,
            // which would otherwise throw KeyNotFoundException for a lineup player with no earlier
            // record; the int sum divided by 11.0 gives a double average.
            timePlayed += (PlayerMinutesPlayedDictionary[ControlPlayerKey(lineup.Player1)]
                + PlayerMinutesPlayedDictionary[ControlPlayerKey(lineup.Player2)]
                + PlayerMinutesPlayedDictionary[ControlPlayerKey(lineup.Player3)]
                + PlayerMinutesPlayedDictionary[ControlPlayerKey(lineup.Player4)]
                + PlayerMinutesPlayedDictionary[ControlPlayerKey(lineup.Player5)]
                + PlayerMinutesPlayedDictionary[ControlPlayerKey(lineup.Player6)]
                + PlayerMinutesPlayedDictionary[ControlPlayerKey(lineup.Player7)]
                + PlayerMinutesPlayedDictionary[ControlPlayerKey(lineup.Player8)]
                + PlayerMinutesPlayedDictionary[ControlPlayerKey(lineup.Player9)]
                + PlayerMinutesPlayedDictionary[ControlPlayerKey(lineup.Player10)]
                + PlayerMinutesPlayedDictionary[ControlPlayerKey(lineup.Player11)]) / 11.0;

            goals += PlayerGoalDictionary[lineup.Player1]
                + PlayerGoalDictionary[lineup.Player2]
                + PlayerGoalDictionary[lineup.Player3]
                + PlayerGoalDictionary[lineup.Player4]
                + PlayerGoalDictionary[lineup.Player5]
                + PlayerGoalDictionary[lineup.Player6]
                + PlayerGoalDictionary[lineup.Player7]
                + PlayerGoalDictionary[lineup.Player8]
                + PlayerGoalDictionary[lineup.Player9]
                + PlayerGoalDictionary[lineup.Player10]
                + PlayerGoalDictionary[lineup.Player11];

            // Dividing a total by an average equals 11 times total goals over total minutes; a
            // lineup with no recorded minutes divides by 1.
            score = goals / Math.Max(1, timePlayed);
            return score;
        }

        /// <summary>
        /// Returns a player's goals per minute from the running totals, with minutes floored at 1;
        /// an unknown player is added to all three dictionaries with zeros and gets 0.
        /// </summary>
        private double CalculatePlayerAttackContribution(Player player)
        {
            double attack = 0.0;

            if (PlayerGoalDictionary.ContainsKey(player))
            {
                attack = ((double)PlayerGoalDictionary[player]) / Math.Max(1, PlayerMinutesPlayedDictionary[player]);
            }
            else
            {
                PlayerGoalDictionary.Add(player, 0);
                PlayerConcededDictionary.Add(player, 0);
                PlayerMinutesPlayedDictionary.Add(player, 0);
            }
            return attack;
        }

        /// <summary>
        /// Adds an unseen player to all three dictionaries with zero counts, keeping their key sets
        /// equal, and returns the same player so the call can be used inline as a key.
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

        /// <summary>
        /// Builds data for predicting the matchNumber-th match in date order: the first matchNumber
        /// rows of the match matrices, with the last row's goals hidden. matchNumber must be
        /// between 1 and NoMatches because index matchNumber - 1 is written; for example, 11 passes
        /// ten known results and the eleventh as unknown.
        /// </summary>
        public override JagsData GetMatchSpecificJagsData(int matchNumber)
        {
            Matrix<double> goalsScored = new double[matchNumber, 2];

            Matrix<double> teams = new double[matchNumber, 2];
            Matrix<double> round = new double[matchNumber, 2];
            Matrix<double> schedule = new double[matchNumber, 4];

            Matrix<double> sortedGame = new double[NoTeams, NoRounds];

            for (int i = 0; i < matchNumber; i++)
            {
                goalsScored[i, 0] = GoalMx[i, 0];
                goalsScored[i, 1] = GoalMx[i, 1];
                teams[i, 0] = TeamMx[i, 0];
                teams[i, 1] = TeamMx[i, 1];
                round[i, 0] = RoundMx[i, 0];
                round[i, 1] = RoundMx[i, 1];
                // Schedule columns follow the ScheduleMx layout: home round, home team, away
                // round, away team.
                schedule[i, 0] = RoundMx[i, 0];
                schedule[i, 1] = TeamMx[i, 0];
                schedule[i, 2] = RoundMx[i, 1];
                schedule[i, 3] = TeamMx[i, 1];
            }
            //hide the result of the last game, which is the one to predict
            goalsScored[matchNumber - 1, 0] = double.NaN;
            goalsScored[matchNumber - 1, 1] = double.NaN;
            // sortedGame and scale cover the whole season, not just the first matchNumber matches.
            for (int i = 0; i < NoRounds; i++)
            {
                for (int j = 0; j < NoTeams; j++)
                {
                    sortedGame[j, i] = SortedGameMx[j, i];
                }
            }

            //set data for JAGS
            JagsData data = new JagsData();
            data.Add("schedule", schedule);
            data.Add("goalsScored", goalsScored);
            data.Add("sortedGame", sortedGame);
            data.Add("noGames", matchNumber);
            data.Add("noRounds", NoRounds);
            data.Add("noTeams", NoTeams);
            data.Add("scale", AttackScaleMx);
            return data;
        }

        public override JagsData GetSeasonSpecificData()
        {
            // Overwrites GoalMx in place for matches from index Constants.SIZE_OF_TRAINING_SET on;
            // because the shared matrix changes, later calls to GetMatchSpecificJagsData copy NaN
            // goals for those matches too.
            for (int i = 0; i < NoMatches; i++)
            {
                if (i >= Constants.SIZE_OF_TRAINING_SET)
                {
                    GoalMx[i, 0] = double.NaN;
                    GoalMx[i, 1] = double.NaN;
                }
            }

            //set data for JAGS
            JagsData data = new JagsData();
            data.Add("schedule", ScheduleMx);
            data.Add("goalsScored", GoalMx);
            data.Add("sortedGame", SortedGameMx);
            data.Add("noGames", NoMatches);
            data.Add("noRounds", NoRounds);
            data.Add("noTeams", NoTeams);
            data.Add("scale", AttackScaleMx);
            return data;
        }

        public override JagsData GetModelPriors()
        {
            return null;
        }
    }
}
