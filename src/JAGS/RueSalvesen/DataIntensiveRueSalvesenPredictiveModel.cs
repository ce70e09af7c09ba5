/*
 * Builds the data for a JAGS goals model from one stage's matches loaded through NHibernate,
 * adding per-team, per-round attack and defence scale factors derived from player and team match
 * statistics. The constructor loads matches, teams, team and player match records and submitted
 * lineups, then walks the matches in date order to fill the team, round, day and goal matrices.
 * For each match it compares the lineup's strength with the team's record from earlier matches and
 * stores that ratio as the scale. Only after that does it add the match's statistics to the
 * running totals. The public Get…Data methods package these matrices either up to one match, or
 * for a whole season with the later matches left unobserved.
 */
using FootballPredictions.Mappings;
using NHibernate.Linq;
using SharpJags.Jags;
using SharpJags.Math;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FootballPredictions.JAGS.RueSalvesen
{
    public class DataIntensiveRueSalvesenPredictiveModel : PredictiveModel
    {
        /// <summary>
        /// Ratio of lineup to team attack contribution, one row per team and one column per team
        /// round. Every played round holds a value, and it is 1 when there was nothing to compare.
        /// Cells for rounds a team never reaches keep the array default of 0.
        /// </summary>
        public Matrix<double> AttackScaleMx { get; set; }
        /// <summary>
        /// Same layout and rules as AttackScaleMx, built from the defence contributions.
        /// </summary>
        public Matrix<double> DefenceScaleMx { get; set; }

        public List<PlayerMatch> PlayerMatches = new List<PlayerMatch>();
        public List<TeamMatch> TeamMatches = new List<TeamMatch>();
        /// <summary>
        /// Running statistics per player id, covering only the matches already processed by
        /// InitializeMatrices. Lineup players never seen in a player match are added with zero
        /// totals by ControlPlayerKey.
        /// </summary>
        public IDictionary<int, PlayerIndividual> PlayerDictionary = new Dictionary<int, PlayerIndividual>();
        /// <summary>
        /// Running statistics per team id; each team gets an entry the first time it appears in a
        /// loaded match.
        /// </summary>
        public IDictionary<int, TeamIndividual> TeamDictionary = new Dictionary<int, TeamIndividual>();

        /// <summary>
        /// Submitted lineups keyed by match, one per side; Add throws if a second home lineup
        /// arrives for the same match.
        /// </summary>
        public IDictionary<Match, ProbableLineUp> ProbableHomeLineups = new Dictionary<Match, ProbableLineUp>();
        public IDictionary<Match, ProbableLineUp> ProbableAwayLineups = new Dictionary<Match, ProbableLineUp>();

        public DataIntensiveRueSalvesenPredictiveModel()
        {
            // Everything is loaded and computed here, so a new instance needs an open database and
            // at least one match in the stage.
            AssignVariables();
        }

        public override void AssignVariables()
        {
            // The database load must come first, because InitializeMatrices sizes its arrays from
            // NoTeams, NoMatches and NoRounds, which are set by that load.
            this.GetSeasonInformationFromDB();
            this.InitializeMatrices();
        }

        /// <summary>
        /// Declare variables with information from Db if possible
        /// </summary>
        private void GetSeasonInformationFromDB()
        {

            IEnumerable<Match> matches;
            IEnumerable<TeamMatch> teamMatches;
            IEnumerable<Player> players;
            IEnumerable<ProbableLineUp> probableLineUps;

            using (var session = NHibernateConfig.OpenSession())
            {
                // The whole Match table is loaded and then filtered in memory to the configured
                // stage.
                matches = session.Query<Match>().ToList().Where(g => g.Stage.StageId == Constants.STAGE_ID);
                foreach (Match m in matches)
                {
                    //put the teams involved in this match into groups, add id number so they can be indexed
                    if (!this.Teams.Contains(m.HomeTeam))
                    {
                        this.Teams.Add(m.HomeTeam);
                        this.TeamDictionary.Add(m.HomeTeam.TeamId, new TeamIndividual() { Id = m.HomeTeam.TeamId });
                    }

                    if (!this.Teams.Contains(m.AwayTeam))
                    {
                        this.Teams.Add(m.AwayTeam);
                        this.TeamDictionary.Add(m.AwayTeam.TeamId, new TeamIndividual() { Id = m.AwayTeam.TeamId });
                    }

                }

                // put the matches in datetime date order
                matches = matches.OrderBy(m => m.DateAndTime);

                //loop through sorted matches, add them to the matches group in date order
                foreach (Match m in matches)
                {
                    this.Matches.Add(m);
                }

                this.NoTeams = Teams.Count();
                this.NoMatches = matches.Count();
                // The most matches any team plays, so every team's rounds fit. With 20 teams
                // playing each other twice in 380 matches this gives 38.
                this.NoRounds = Teams.Max(t => matches.Count(m => m.HomeTeam == t || m.AwayTeam == t));

                teamMatches = session.Query<TeamMatch>().ToList()
                    .Where(tm => tm.Match.Stage.StageId == Constants.STAGE_ID);
                // Distinct on each record type keeps repeated rows out of the lists that are
                // searched per match later.
                foreach(TeamMatch tm in teamMatches.Distinct())
                {
                    this.TeamMatches.Add(tm);
                }

                IEnumerable<PlayerMatch> playerMatches = session.Query<PlayerMatch>().ToList()
                    .Where(pm => pm.TeamMatch.Match.Stage.StageId == Constants.STAGE_ID);

                // Pairs every player with every player-match and keeps the pairs whose ids agree,
                // yielding a player once for each of their match rows.
                players = (session.Query<Player>().ToList().SelectMany(p => playerMatches, (p, pm) => new { p, pm })
                    .Where(a => a.p.PlayerId == a.pm.Player.PlayerId)
                    .Select(a => a.p));
                foreach (PlayerMatch pm in playerMatches.Distinct())
                {
                    this.PlayerMatches.Add(pm);
                }
                // Distinct is applied before keying by id, since Dictionary.Add throws on a
                // repeated key.
                foreach (Player p in players.Distinct())
                {
                    this.PlayerDictionary.Add(p.PlayerId, new PlayerIndividual() { Id = p.PlayerId });
                }

                probableLineUps = session.Query<ProbableLineUp>().ToList().Where(pl => pl.Match.Stage.StageId == Constants.STAGE_ID);
                foreach (ProbableLineUp pl in probableLineUps)
                {
                    // A lineup whose team is neither side of its match is ignored.
                    if (pl.Team.TeamId == pl.Match.HomeTeam.TeamId)
                    {
                        this.ProbableHomeLineups.Add(pl.Match, pl);
                    }else if (pl.Team.TeamId == pl.Match.AwayTeam.TeamId)
                    {
                        this.ProbableAwayLineups.Add(pl.Match, pl);
                    }
                }


            }
        }

        /// <summary>
        /// Inits variables with information from DB
        /// </summary>
        private void InitializeMatrices()
        {
            // One row per match, holding home and away values in columns 0 and 1.
            TeamMx = new double[NoMatches, 2];
            GoalMx = new double[NoMatches, 2];
            RoundMx = new double[NoMatches, 2];
            // One row per team and one column per team round, holding days since the first match
            // of the stage.
            DayMx = new double[NoTeams, NoRounds];
            AttackScaleMx = new double[NoTeams, NoRounds];
            DefenceScaleMx = new double[NoTeams, NoRounds];

            // Day offsets are measured from the earliest match; First throws if the stage has no
            // matches.
            StartTime = (Matches.First().DateAndTime.Ticks);

            double[] games = new double[NoTeams]; // number of matches played so far by the teams
            int matchCount = 0;
            foreach (Match match in this.Matches)
            {
                int homeTeamIndex = Teams.IndexOf(match.HomeTeam);
                int awayTeamIndex = Teams.IndexOf(match.AwayTeam);

                // Counts are incremented before use, so round numbers start at 1. For example, a
                // team's third match stores 3 in RoundMx, and its day and scale values go in
                // column 2.
                games[homeTeamIndex]++;
                games[awayTeamIndex]++;

                // Team indices are stored 1-based for JAGS, so the first team in Teams is written
                // as 1.
                TeamMx[matchCount, 0] = homeTeamIndex + 1;
                TeamMx[matchCount, 1] = awayTeamIndex + 1;

                RoundMx[matchCount, 0] = games[homeTeamIndex];
                RoundMx[matchCount, 1] = games[awayTeamIndex];

                // TimeSpan.Days truncates, so a match 21 days and 5 hours after the first one is
                // stored as 21.
                DayMx[homeTeamIndex, (int)games[homeTeamIndex] - 1] = new TimeSpan(match.DateAndTime.Ticks - StartTime).Days;
                DayMx[awayTeamIndex, (int)games[awayTeamIndex] - 1] = new TimeSpan(match.DateAndTime.Ticks - StartTime).Days;

                GoalMx[matchCount, 0] = match.HomeGoals;
                GoalMx[matchCount, 1] = match.AwayGoals;

                // update the teams and players that played in the match, find the actual line up that played in the match
                List<PlayerMatch> homePlayersInvolved = new List<PlayerMatch>();
                List<PlayerMatch> awayPlayersInvolved = new List<PlayerMatch>();
                //find the team related to the match
                TeamMatch homeTeamMatch = this.TeamMatches.Find(t => t.Match.MatchId == match.MatchId && t.Team.TeamId == match.HomeTeam.TeamId);
                TeamMatch awayTeamMatch = this.TeamMatches.Find(t => t.Match.MatchId == match.MatchId && t.Team.TeamId == match.AwayTeam.TeamId);
                foreach (PlayerMatch playerMatch in this.PlayerMatches)
                {
                    if (playerMatch.TeamMatch.Match.MatchId == match.MatchId)
                    {
                        // Any entry for this match that is not the home team's goes to the away
                        // list.
                        if (playerMatch.TeamMatch.Team.TeamId == match.HomeTeam.TeamId)
                        {
                            homePlayersInvolved.Add(playerMatch); //create the list of players from the database that played for this match (i.e the actual lineup)
                        }
                        else
                        {
                            awayPlayersInvolved.Add(playerMatch);
                        }
                    }
                }
                // sort by the players who have played the most minutes
                homePlayersInvolved = homePlayersInvolved.OrderByDescending(hp => hp.MinsPlayed).ToList();
                awayPlayersInvolved = awayPlayersInvolved.OrderByDescending(ap => ap.MinsPlayed).ToList();

                //calculate the scalings, which requires ALL of the players involved in the match require update
                double homeLineupAttackContribution = 0, awayLineupAttackContribution = 0, homeLineupDefenceContribution = 0, awayLineupDefenceContribution = 0;
                // if the home team has submitted a line up already
                if (ProbableHomeLineups.ContainsKey(match))
                {
                    homeLineupAttackContribution = CalculateLineupAttackContribution(ProbableHomeLineups[match], matchCount);
                    homeLineupDefenceContribution = CalculateLineupDefenceContribution(ProbableHomeLineups[match], matchCount); 
                }
                else if (homePlayersInvolved.Count > 10) // come up with a probable line up
                {
                    ProbableLineUp alternativeHomeTeamLineUp = GetAlterantiveLineUp(homePlayersInvolved, match, match.HomeTeam);
                    //find the contribution that has been submitted
                    homeLineupAttackContribution = CalculateLineupAttackContribution(alternativeHomeTeamLineUp, matchCount);
                    homeLineupDefenceContribution = CalculateLineupDefenceContribution(alternativeHomeTeamLineUp, matchCount);
                }
                if (ProbableAwayLineups.ContainsKey(match))
                {
                    awayLineupAttackContribution = CalculateLineupAttackContribution(ProbableAwayLineups[match], matchCount);
                    awayLineupDefenceContribution = CalculateLineupDefenceContribution(ProbableAwayLineups[match], matchCount);
                }
                else if (awayPlayersInvolved.Count > 10)
                {
                    ProbableLineUp alternativeAwayTeamLineUp = GetAlterantiveLineUp(awayPlayersInvolved, match, match.AwayTeam);
                    awayLineupAttackContribution = CalculateLineupAttackContribution(alternativeAwayTeamLineUp, matchCount);
                    awayLineupDefenceContribution = CalculateLineupDefenceContribution(alternativeAwayTeamLineUp, matchCount);
                }
                // Team totals are read here, before this match's statistics are added at the end
                // of the loop. Each scale therefore compares players and team on earlier matches
                // only.
                double homeTeamAttackContribution = CalculateTeamAttackContribution(TeamDictionary[match.HomeTeam.TeamId]);
                double awayTeamAttackContribution = CalculateTeamAttackContribution(TeamDictionary[match.AwayTeam.TeamId]);
                double homeTeamDefenceContribution = CalculateTeamDefenceContribution(TeamDictionary[match.HomeTeam.TeamId]);
                double awayTeamDefenceContribution = CalculateTeamDefenceContribution(TeamDictionary[match.AwayTeam.TeamId]);

                // EMP ADAPTATION:
                // Final step  - calculate ratio of lineup contribution to playeindividual contribution
                double homeAttackRatio = (homeTeamAttackContribution == 0) ? 1 : homeLineupAttackContribution / homeTeamAttackContribution;
                double awayAttackRatio = (awayTeamAttackContribution == 0) ? 1 : awayLineupAttackContribution / awayTeamAttackContribution;

                double homeDefenceRatio = (homeTeamDefenceContribution == 0) ? 1 : homeLineupDefenceContribution / homeTeamDefenceContribution;
                double awayDefenceRatio = (awayTeamDefenceContribution == 0) ? 1 : awayLineupDefenceContribution / awayTeamDefenceContribution; 

                // A zero ratio, which comes from a lineup whose players have no record, is stored
                // as 1. In the first match of the stage every scale is therefore 1.
                AttackScaleMx[homeTeamIndex, (int)games[homeTeamIndex] - 1] = (homeAttackRatio == 0) ? 1 : homeAttackRatio;
                AttackScaleMx[awayTeamIndex, (int)games[awayTeamIndex] - 1] = (awayAttackRatio == 0) ? 1 : awayAttackRatio;

                DefenceScaleMx[homeTeamIndex, (int)games[homeTeamIndex] - 1] = (homeDefenceRatio == 0) ? 1 : homeDefenceRatio;
                DefenceScaleMx[awayTeamIndex, (int)games[awayTeamIndex] - 1] = (awayDefenceRatio == 0) ? 1 : awayDefenceRatio;

                // update player individuals
                foreach (PlayerMatch playerMatch in homePlayersInvolved)
                {
                    // Entries with zero minutes are skipped, so unused players add nothing to the
                    // running totals.
                    if (playerMatch.MinsPlayed > 0)
                    {
                        UpdatePlayerIndividual(playerMatch);
                    }
                }
                foreach (PlayerMatch playerMatch in awayPlayersInvolved)
                {
                    if (playerMatch.MinsPlayed > 0)
                    {
                        UpdatePlayerIndividual(playerMatch);
                    }
                }

                // Team totals are updated last, so the next match involving these teams sees this
                // one.
                UpdateTeamIndividual(homeTeamMatch);
                UpdateTeamIndividual(awayTeamMatch);

                // The row counter advances once per match, keeping the rows aligned with the
                // date-ordered Matches.
                matchCount++;
            }
        }

        /// <summary>
        /// Calculates a team's attack contribution from its accumulated statistics
        /// </summary>
        /// <param name="team">The team's accumulated statistics</param>
        /// <returns>the attack contribution of the team</returns>
        private double CalculateTeamAttackContribution(TeamIndividual team)
        {
            // Each counter is divided by the minutes played times a fixed constant, then the terms
            // are weighted. The attack weights add up to exactly 1. Max(1.0, …) avoids dividing by
            // zero before a team has played, and since all counters are then 0 the result is 0.
            // Team minutes grow by 90 per match.
            return (team.GoalsScoredSoFar / (Math.Max(1.0, team.MinutesPlayedSoFar * 1.4))) * 0.4513 +
                                (team.ScoringAttSoFar / (Math.Max(1.0, team.MinutesPlayedSoFar * 14.11))) * 0.045 +
                                (team.OnTargetScoringAttSoFar / (Math.Max(1.0, team.MinutesPlayedSoFar * 4.63))) * 0.135 +
                                (team.TotalThroughBallSoFar / (Math.Max(1.0, team.MinutesPlayedSoFar * 1.7))) * 0.283 +
                                (team.TotalAttAssist / (Math.Max(1.0, team.MinutesPlayedSoFar * 10.52))) * 0.084 +
                                (team.SuccessfulPassesSoFar / (Math.Max(1.0, team.MinutesPlayedSoFar * 367))) * 0.0017;
        }

        /// <summary>
        /// Calculates a team's defence contribution from its accumulated statistics
        /// </summary>
        /// <param name="team">The team's accumulated statistics</param>
        /// <returns>the defence contribution of the team</returns>
        private double CalculateTeamDefenceContribution(TeamIndividual team)
        {
            // The same scheme as the attack contribution, using tackles, clearances, interceptions
            // and duels won. The four weights also add up to 1.
            return (team.TotalTackle / (Math.Max(1.0, team.MinutesPlayedSoFar * 18.39))) * 0.319 +
                                (team.TotalClearance / (Math.Max(1.0, team.MinutesPlayedSoFar * 30.99))) * 0.19 +
                                (team.Interception / (Math.Max(1.0, team.MinutesPlayedSoFar * 15.77))) * 0.373 +
                                (team.DuelWon / (Math.Max(1.0, team.MinutesPlayedSoFar * 49.69))) * 0.118;
        }

        private double CalculatePlayerAttackContribution(PlayerIndividual player)
        {
            // The minutes are floored at 90, so a player with a short spell is rated as if over a
            // full match. For example, one goal in 10 minutes gives 1/(90*1.4) rather than
            // 1/(10*1.4).
            int minutesDenominator = (player.MinutesPlayedSoFar < 90) ? 90 : player.MinutesPlayedSoFar;
            // The integer counters are divided by a double expression, so the division is in
            // floating point. The pass term divides by an int, so it casts its counter.
            return (player.GoalsScoredSoFar / (minutesDenominator * 1.4)) * 0.4513 +
                   (player.ScoringAttSoFar / (minutesDenominator * 14.11)) * 0.045 +
                   (player.OnTargetScoringAttSoFar / (minutesDenominator * 4.63)) * 0.135 +
                   (player.TotalThroughBallSoFar / (minutesDenominator * 1.7)) * 0.283 +
                   (player.TotalAttAssist / (minutesDenominator * 10.52)) * 0.084 +
                   ((double)player.SuccessfulPassesSoFar / (minutesDenominator * 367)) * 0.0017;
        }

        private double CalculatePlayerDefenceContribution(PlayerIndividual player)
        {
            // The same 90-minute floor as the attack contribution; the weights match the team
            // defence formula.
            int minutesDenominator = (player.MinutesPlayedSoFar < 90) ? 90 : player.MinutesPlayedSoFar;
            return (player.TotalTackle / (minutesDenominator * 18.39)) * 0.319 +
                   (player.TotalClearance / (minutesDenominator * 30.99)) * 0.19 +
                   (player.Interception / (minutesDenominator * 15.77)) * 0.373 +
                   (player.DuelWon / (minutesDenominator * 49.69)) * 0.118;
        }

        /// <summary>
        /// Sums the attack contribution of all eleven lineup slots from their totals at this point
        /// in the season. A player with no record adds 0.
        /// </summary>
        private double CalculateLineupAttackContribution(ProbableLineUp lineup, int matchidx)
        {
            double contribution = 0;
            // ControlPlayerKey runs before the lookup, so the indexer cannot throw for a lineup
            // player missing from the dictionary.
            contribution += CalculatePlayerAttackContribution(PlayerDictionary[ControlPlayerKey(lineup.Player1)]);
            contribution += CalculatePlayerAttackContribution(PlayerDictionary[ControlPlayerKey(lineup.Player2)]);
            contribution += CalculatePlayerAttackContribution(PlayerDictionary[ControlPlayerKey(lineup.Player3)]);
            contribution += CalculatePlayerAttackContribution(PlayerDictionary[ControlPlayerKey(lineup.Player4)]);
            contribution += CalculatePlayerAttackContribution(PlayerDictionary[ControlPlayerKey(lineup.Player5)]);
            contribution += CalculatePlayerAttackContribution(PlayerDictionary[ControlPlayerKey(lineup.Player6)]);
            contribution += CalculatePlayerAttackContribution(PlayerDictionary[ControlPlayerKey(lineup.Player7)]);
            contribution += CalculatePlayerAttackContribution(PlayerDictionary[ControlPlayerKey(lineup.Player8)]);
            contribution += CalculatePlayerAttackContribution(PlayerDictionary[ControlPlayerKey(lineup.Player9)]);
            contribution += CalculatePlayerAttackContribution(PlayerDictionary[ControlPlayerKey(lineup.Player10)]);
            contribution += CalculatePlayerAttackContribution(PlayerDictionary[ControlPlayerKey(lineup.Player11)]);
            return contribution;
        }

        /// <summary>
        /// Defence counterpart of CalculateLineupAttackContribution, summed over the same eleven
        /// slots.
        /// </summary>
        private double CalculateLineupDefenceContribution(ProbableLineUp lineup, int matchidx)
        {
            double contribution = 0;
            contribution += CalculatePlayerDefenceContribution(PlayerDictionary[ControlPlayerKey(lineup.Player1)]);
            contribution += CalculatePlayerDefenceContribution(PlayerDictionary[ControlPlayerKey(lineup.Player2)]);
            contribution += CalculatePlayerDefenceContribution(PlayerDictionary[ControlPlayerKey(lineup.Player3)]);
            contribution += CalculatePlayerDefenceContribution(PlayerDictionary[ControlPlayerKey(lineup.Player4)]);
            contribution += CalculatePlayerDefenceContribution(PlayerDictionary[ControlPlayerKey(lineup.Player5)]);
            contribution += CalculatePlayerDefenceContribution(PlayerDictionary[ControlPlayerKey(lineup.Player6)]);
            contribution += CalculatePlayerDefenceContribution(PlayerDictionary[ControlPlayerKey(lineup.Player7)]);
            contribution += CalculatePlayerDefenceContribution(PlayerDictionary[ControlPlayerKey(lineup.Player8)]);
            contribution += CalculatePlayerDefenceContribution(PlayerDictionary[ControlPlayerKey(lineup.Player9)]);
            contribution += CalculatePlayerDefenceContribution(PlayerDictionary[ControlPlayerKey(lineup.Player10)]);
            contribution += CalculatePlayerDefenceContribution(PlayerDictionary[ControlPlayerKey(lineup.Player11)]);
            return contribution;
        }

        /// <summary>
        /// Ensures the player has an entry, creating one with zero totals if needed, and returns
        /// the id used as the dictionary key.
        /// </summary>
        private int ControlPlayerKey(Player player)
        {
            if (!PlayerDictionary.ContainsKey(player.PlayerId))
            {
                PlayerDictionary.Add(player.PlayerId, new PlayerIndividual() { Id = player.PlayerId });
            }
            return player.PlayerId;
        }

        /// <summary>
        /// Updates the player's individual information from the given player match
        /// </summary>
        /// <param name="playerMatch"></param>
        private void UpdatePlayerIndividual(PlayerMatch playerMatch)
        {
            // increment the PlayerIndividual's individual stats using the passed in PlayerMatch
            PlayerDictionary[playerMatch.Player.PlayerId].GoalsScoredSoFar += playerMatch.Goals;
            PlayerDictionary[playerMatch.Player.PlayerId].ScoringAttSoFar += playerMatch.TotalScoringAtt;
            PlayerDictionary[playerMatch.Player.PlayerId].OnTargetScoringAttSoFar += playerMatch.OntargetScoringAtt;
            // The share of accurate passes in this match. Max(1, …) keeps a player with no passes
            // from dividing by zero.
            PlayerDictionary[playerMatch.Player.PlayerId].PassingAccuracySoFar += ((double)playerMatch.AccuratePass / Math.Max(1, playerMatch.TotalPass));
            PlayerDictionary[playerMatch.Player.PlayerId].TotalThroughBallSoFar += playerMatch.TotalThroughBall;
            // Dribbles are counted from the contests won in the match.
            PlayerDictionary[playerMatch.Player.PlayerId].DribblesSoFar += playerMatch.WonContest;
            PlayerDictionary[playerMatch.Player.PlayerId].TotalAttAssist += playerMatch.TotalAttAssist;
            PlayerDictionary[playerMatch.Player.PlayerId].MinutesPlayedSoFar += playerMatch.MinsPlayed;
            PlayerDictionary[playerMatch.Player.PlayerId].SuccessfulPassesSoFar += playerMatch.AccuratePass;

            PlayerDictionary[playerMatch.Player.PlayerId].TotalTackle += playerMatch.TotalTackle;
            PlayerDictionary[playerMatch.Player.PlayerId].LastManTackle += playerMatch.LastManTackle;
            PlayerDictionary[playerMatch.Player.PlayerId].TotalClearance += playerMatch.TotalClearance;
            PlayerDictionary[playerMatch.Player.PlayerId].SixYardBlock += playerMatch.SixYardBlock;
            PlayerDictionary[playerMatch.Player.PlayerId].Interception += playerMatch.Interception;
            PlayerDictionary[playerMatch.Player.PlayerId].DuelWon += playerMatch.DuelWon;
        }

        /// <summary>
        /// Updates the team's information from a given team match
        /// </summary>
        /// <param name="teamMatch"></param>
        private void UpdateTeamIndividual(TeamMatch teamMatch)
        {
            if (teamMatch == null) return; // an upcoming match has no TeamMatch and adds nothing
            //increment the TeamIndividual's individual stats using the passed in TeamMatch
            TeamDictionary[teamMatch.Team.TeamId].GoalsScoredSoFar += teamMatch.Goals;
            TeamDictionary[teamMatch.Team.TeamId].ScoringAttSoFar += teamMatch.TotalScoringAtt;
            TeamDictionary[teamMatch.Team.TeamId].OnTargetScoringAttSoFar += teamMatch.OntargetScoringAtt;
            // Like the player version, this adds one accuracy ratio per match, with Max guarding
            // against matches with no passes.
            TeamDictionary[teamMatch.Team.TeamId].PassingAccuracySoFar += ((double)teamMatch.AccuratePass / Math.Max(1, teamMatch.TotalPass));
            TeamDictionary[teamMatch.Team.TeamId].TotalThroughBallSoFar += teamMatch.TotalThroughBall;
            TeamDictionary[teamMatch.Team.TeamId].DribblesSoFar += teamMatch.WonContest;
            TeamDictionary[teamMatch.Team.TeamId].TotalAttAssist += teamMatch.TotalAttAssist;
            // Every recorded match adds a flat 90 minutes, regardless of the minutes actually
            // played.
            TeamDictionary[teamMatch.Team.TeamId].MinutesPlayedSoFar += 90;
            TeamDictionary[teamMatch.Team.TeamId].SuccessfulPassesSoFar += teamMatch.AccuratePass;  

            TeamDictionary[teamMatch.Team.TeamId].TotalTackle += teamMatch.TotalTackle;
            TeamDictionary[teamMatch.Team.TeamId].LastManTackle += teamMatch.LastManTackle;
            TeamDictionary[teamMatch.Team.TeamId].TotalClearance += teamMatch.TotalClearance;
            TeamDictionary[teamMatch.Team.TeamId].SixYardBlock += teamMatch.SixYardBlock;
            TeamDictionary[teamMatch.Team.TeamId].Interception += teamMatch.Interception;
            TeamDictionary[teamMatch.Team.TeamId].DuelWon += teamMatch.DuelWon;
        }

        /// <summary>
        /// Creating an alternative line up for the model using the top 11 players from a team if a submitted lineup
        /// is not available.
        /// </summary>
        /// <param name="playersInvolved"></param>
        /// <param name="match"></param>
        /// <param name="team"></param>
        /// <returns></returns>
        private ProbableLineUp GetAlterantiveLineUp(List<PlayerMatch> playersInvolved, Match match, Team team)
        {
            // Needs at least eleven player entries for the team in this match; the callers check
            // this.
            ProbableLineUp lineup = new ProbableLineUp()
            {
                Player1 = playersInvolved[0].Player,
                Player2 = playersInvolved[1].Player,
                Player3 = playersInvolved[2].Player,
                Player4 = playersInvolved[3].Player,
                Player5 = playersInvolved[4].Player,
                Player6 = playersInvolved[5].Player,
                Player7 = playersInvolved[6].Player,
                Player8 = playersInvolved[7].Player,
                Player9 = playersInvolved[8].Player,
                Player10 = playersInvolved[9].Player,
                Player11 = playersInvolved[10].Player,
                Team = team,
                Match = match
            };
            return lineup;
        }

        public override JagsData GetMatchSpecificJagsData(int matchNumber)
        {
            
            // Rows are sized to matchNumber, which must be between 1 and NoMatches. A value of 0
            // makes the NaN assignment below index row -1.
            Matrix<double> goalMatchMx = new double[matchNumber, 2];
            Matrix<double> teamMatchMx = new double[matchNumber, 2];
            Matrix<double> daysMatchMx = new double[NoTeams, NoRounds];
            Matrix<double> roundMatchMx = new double[matchNumber, 2];

            for (int matchCount = 0; matchCount < matchNumber; matchCount++)
            {
                goalMatchMx[matchCount, 0] = this.GoalMx[matchCount, 0];
                goalMatchMx[matchCount, 1] = this.GoalMx[matchCount, 1];

                teamMatchMx[matchCount, 0] = this.TeamMx[matchCount, 0];
                teamMatchMx[matchCount, 1] = this.TeamMx[matchCount, 1];

                roundMatchMx[matchCount, 0] = this.RoundMx[matchCount, 0];
                roundMatchMx[matchCount, 1] = this.RoundMx[matchCount, 1];
            }

            // The last included match has its goals set to NaN, so JAGS treats them as unobserved.
            // For example, matchNumber 5 copies rows 0 to 4 and blanks row 4.
            goalMatchMx[matchNumber - 1, 0] = double.NaN;
            goalMatchMx[matchNumber - 1, 1] = double.NaN;


            // The whole days matrix is copied, including rounds after matchNumber.
            for (int roundCount = 0; roundCount < NoRounds; roundCount++)
            {
                for (int teamCount = 0; teamCount < NoTeams; teamCount++)
                {
                    daysMatchMx[teamCount, roundCount] = this.DayMx[teamCount, roundCount];
                }
            }

            JagsData jdat = new JagsData();
            jdat.Add("team", teamMatchMx);
            jdat.Add("round", roundMatchMx);
            jdat.Add("days", daysMatchMx);
            jdat.Add("goalsScored", goalMatchMx);
            jdat.Add("noMatches", matchNumber);
            jdat.Add("noRounds", NoRounds);
            jdat.Add("noTeams", NoTeams);
            // The scale matrices are passed whole and not trimmed to matchNumber.
            jdat.Add("ascale", this.AttackScaleMx);
            jdat.Add("dscale", this.DefenceScaleMx);
            
            return jdat;
        }

        /// <summary>
        /// Gets season related JAGS data from a complete season, setting the last round's matches not played
        /// </summary>
        /// <returns></returns>
        public override JagsData GetSeasonSpecificData()
        {
            

            int matchCount;
            // This writes NaN into GoalMx itself, so these rows stay blank for any later call,
            // including GetMatchSpecificJagsData. If SIZE_OF_TRAINING_SET is at least NoMatches,
            // nothing changes.
            for (matchCount = Constants.SIZE_OF_TRAINING_SET; matchCount < NoMatches; matchCount++)
            {
                GoalMx[matchCount, 0] = double.NaN;
                GoalMx[matchCount, 1] = double.NaN;
            }

            JagsData jdat = new JagsData();
            // The model's own matrices are handed over rather than copies.
            jdat.Add("team", TeamMx);
            jdat.Add("round", RoundMx);
            jdat.Add("days", DayMx);
            jdat.Add("goalsScored", GoalMx);
            jdat.Add("noMatches", NoMatches);
            jdat.Add("noRounds", this.NoRounds);
            jdat.Add("noTeams", NoTeams);
            jdat.Add("ascale", AttackScaleMx);
            jdat.Add("dscale", DefenceScaleMx);
            return jdat;
        } 

        /// <summary>
        /// Gets model priors when initializing the model
        /// </summary>
        /// <returns></returns>
        public override JagsData GetModelPriors()
        {
            // No priors are supplied; callers receive null.
            return null;
        }
    }
}
