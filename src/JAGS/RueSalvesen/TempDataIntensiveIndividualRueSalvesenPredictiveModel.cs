/*
 * Loads one configured stage's matches, teams, per-player match statistics and stored probable
 * lineups through an NHibernate session, then turns them into the matrices a JAGS goal model
 * reads. GetSeasonInformationFromDB must run before InitializeMatrices, because the matrices are
 * sized from the team, match and round counts it sets; the constructor calls both through
 * AssignVariables. Matches are kept in date order. That chronological index is shared by the match
 * matrices and by the rows of every player's statistic arrays. For each match, each side's
 * expected eleven is rated from its players' earlier per-minute output and divided by the team's
 * goal rate so far, which gives the per-team, per-round attack scale. GetSeasonSpecificData and
 * GetMatchSpecificJagsData then package these matrices and hide the goals of the matches to be
 * predicted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FootballPredictions.Mappings;
using SharpJags.Math;
using NHibernate.Linq;
using SharpJags.Jags;


namespace FootballPredictions.JAGS.RueSalvesen {
    public class TempDataIntensiveIndividualRueSalvesenPredictiveModel : PredictiveModel {
        /// <summary>
        /// One row per team (in Teams order) and one column per team round. Each entry is the
        /// lineup attack rating over the team's goal rate for that round. InitializeMatrices fills
        /// it, and it is handed to the model as scale.
        /// </summary>
        public Matrix<double> AttackScaleMx { get; set; }

        /// <summary>
        /// Player-match records for the stage. InitializeMatrices scans this list to find who
        /// played in each match, so it must be filled before that method runs.
        /// </summary>
        public List<PlayerMatch> PlayerMatches = new List<PlayerMatch>();
        /// <summary>
        /// One entry per distinct player seen in the stage. Each holds statistic arrays whose rows
        /// follow the date order of Matches.
        /// </summary>
        public List<PlayerIndividual> Players = new List<PlayerIndividual>();
        /// <summary>
        /// Stored probable lineups keyed by match, split by whether the lineup's team is the home
        /// or away side. A key found here takes precedence over the lineup built from match
        /// records.
        /// </summary>
        public IDictionary<Match, ProbableLineUp> ProbableHomeLineups = new Dictionary<Match, ProbableLineUp>();
        public IDictionary<Match, ProbableLineUp> ProbableAwayLineups = new Dictionary<Match, ProbableLineUp>();

        public TempDataIntensiveIndividualRueSalvesenPredictiveModel() {
            AssignVariables();
        }

        /// <summary>
        /// Order matters: the matrix sizes and StartTime come from what the database load sets.
        /// </summary>
        public override void AssignVariables() {
            GetSeasonInformationFromDB();
            InitializeMatrices();
        }

        // Get all match-data from the matches in the configured stage
        private void GetSeasonInformationFromDB() {
            using (var session = NHibernateConfig.OpenSession()) {
                // Select matches in appropriate stage, add to matches IEnumerable
                var matches = session.Query<Match>().ToList().Where(g => g.Stage.StageId == Constants.STAGE_ID);

                // Iterate over matches, add teams, if there is some duplication, do not worry, there is no duplication of teams
                foreach (var currentMatch in matches) {
                    // Contains before Add keeps each team once. A team's position in Teams becomes
                    // its index in every team matrix.
                    if (!Teams.Contains(currentMatch.HomeTeam)) {
                        Teams.Add(currentMatch.HomeTeam);
                    }
                    if (!Teams.Contains(currentMatch.AwayTeam)) {
                        Teams.Add(currentMatch.AwayTeam);
                    }
                }
                // Order matches by date so that pattern of rounds occur over time, as in, round 1 occurs first, round 2 second etc.
                matches = matches.OrderBy(m => m.DateAndTime);

                // Add matches to matchlist
                foreach (var currentMatch in matches) {
                    Matches.Add(currentMatch);
                }

                NoTeams = Teams.Count();
                NoMatches = matches.Count();
                // The most matches any team plays: a double round robin of 20 teams in 380
                // matches gives 38 rounds.
                NoRounds = Teams.Max(t => matches.Count(m => m.HomeTeam == t || m.AwayTeam == t)); // 38 rounds

                // Add PlayerMatches (not all matches)
                var playerMatches = session.Query<PlayerMatch>().ToList().Where(pm => pm.TeamMatch.Match.Stage.StageId == Constants.STAGE_ID);
                // Extract all Players from PlayerMatch
                var players = from p in session.Query<Player>().ToList()
                              from pm in playerMatches
                              where p.PlayerId == pm.Player.PlayerId
                              select p;

                // Distinct collapses repeated records before they go into PlayerMatches.
                foreach (var playerMatch in playerMatches.Distinct()) {
                    PlayerMatches.Add(playerMatch);
                }
            
                // The join yields a player once per match record, and Distinct collapses those
                // repeats so each player gets one PlayerIndividual.
                foreach(var currentPlayer in players.Distinct()) {
                    
                    Players.Add(new PlayerIndividual { Id = currentPlayer.PlayerId });
                    // Column 0 of each statistic array gets the match id of row i, in date order.
                    // Column 1 is filled later with the player's figure, so a match the player
                    // missed keeps 0 there.
                    int i = 0;
                    foreach (var currentMatch in matches) {
                        Players.Last().Matches[i, 0] = currentMatch.MatchId;
                        Players.Last().Goals[i, 0] = currentMatch.MatchId;
                        Players.Last().TotalScoringAtt[i, 0] = currentMatch.MatchId;
                        Players.Last().TotalPass[i, 0] = currentMatch.MatchId;
                        i++;
                    }

                    // This query is not limited to the stage. Records for other matches find no
                    // row with their match id and are skipped.
                    var playerMatchesPlayer = from pm in session.Query<PlayerMatch>().ToList()
                                              where pm.Player.PlayerId == currentPlayer.PlayerId
                                              select pm;

                    foreach (var currentPlayerMatch in playerMatchesPlayer) {
                        // Searches the rows for the one whose column 0 holds this record's match
                        // id. It writes minutes, goals, attempts and passes into column 1 and
                        // stops at the first hit.
                        for (int j = 0; j < 380; j++) {
                            if (currentPlayerMatch.Player.PlayerId == Players.Last().Id && currentPlayerMatch.TeamMatch.Match.MatchId == Players.Last().Matches[j,0]) {
                                Players.Last().Matches[j, 1] = currentPlayerMatch.MinsPlayed;
                                Players.Last().Goals[j, 1] = currentPlayerMatch.Goals;
                                Players.Last().TotalScoringAtt[j, 1] = currentPlayerMatch.TotalScoringAtt;
                                Players.Last().TotalPass[j, 1] = currentPlayerMatch.TotalPass;
                                PlayerMatches.Add(currentPlayerMatch);
                                break;
                            }
                        }
                    }
                }

                // Get lineups for always available probable starting XI
                var lineups = session.Query<ProbableLineUp>().ToList().Where(pl => pl.Match.Stage.StageId == Constants.STAGE_ID);

                // A lineup goes to the home or away map by comparing its team id with the match's
                // two sides. Dictionary.Add throws ArgumentException if a second lineup arrives
                // for the same side of a match. A lineup that matches neither side is dropped.
                foreach (var lineup in lineups) {
                    if (lineup.Team.TeamId == lineup.Match.HomeTeam.TeamId) {
                        ProbableHomeLineups.Add(lineup.Match, lineup);
                    }
                    else if (lineup.Team.TeamId == lineup.Match.AwayTeam.TeamId) {
                        ProbableAwayLineups.Add(lineup.Match, lineup);
                    }
                }
           }
        }

        private void InitializeMatrices() {
            TeamMx = new double[NoMatches, 2];     // 2 columns(home/away), one row per match
            GoalMx = new double[NoMatches, 2];     // 2 columns(home/away), one row per match
            RoundMx = new double[NoMatches, 2];    // 2 columns(home/away), one row per match

            DayMx = new double[NoTeams, NoRounds];      // one row per team, one column per round
            AttackScaleMx = new double[NoTeams, NoRounds];

            // Running goal totals per team. They are updated only after a match is processed, so
            // each match sees totals from earlier matches only.
            int[] totalgoalsscored = new int[NoTeams];
            int[] totalgoalsconceded = new int[NoTeams];

            // Find all matches, assign values to TeamMx
            StartTime = Matches.First().DateAndTime.Ticks;

            // Used for roundNumber = roundNumber + 1;
            var roundNumber = new double[NoTeams];
            int currentMatchIndex = 0;

            foreach (var currentMatch in Matches) {
                int homeIndex = Teams.IndexOf(currentMatch.HomeTeam);
                int awayIndex = Teams.IndexOf(currentMatch.AwayTeam);
                // roundNumber counts games played per team, so after the increment it is the team's
                // 1-based round for this match.
                roundNumber[homeIndex]++;
                roundNumber[awayIndex]++;

                // Team indices are stored 1-based because JAGS arrays start at 1, so Teams
                // position 0 becomes 1.
                TeamMx[currentMatchIndex, 0] = homeIndex + 1;
                TeamMx[currentMatchIndex, 1] = awayIndex + 1;

                RoundMx[currentMatchIndex, 0] = roundNumber[homeIndex];
                RoundMx[currentMatchIndex, 1] = roundNumber[awayIndex];

                // Days since the stage's first match, stored at the team's round column. For
                // example, a team's third game played 14 days after the opener writes 14 at column
                // 2.
                DayMx[homeIndex, (int)(roundNumber[homeIndex] - 1)] = new TimeSpan(currentMatch.DateAndTime.Ticks - StartTime).Days;
                DayMx[awayIndex, (int)(roundNumber[awayIndex] - 1)] = new TimeSpan(currentMatch.DateAndTime.Ticks - StartTime).Days;

                // goals scored in home / away match
                GoalMx[currentMatchIndex, 0] = currentMatch.HomeGoals;
                GoalMx[currentMatchIndex, 1] = currentMatch.AwayGoals;

                List<PlayerMatch> homeLineup = new List<PlayerMatch>();
                List<PlayerMatch> awayLineup = new List<PlayerMatch>();
                // Collects this match's records with minutes above zero and splits them by team
                // id. Any record not belonging to the home team goes to the away list.
                foreach (var playerMatch in PlayerMatches) {
                    if (playerMatch.TeamMatch.Match.MatchId == currentMatch.MatchId && playerMatch.MinsPlayed > 0) {
                        if (playerMatch.TeamMatch.Team.TeamId == currentMatch.HomeTeam.TeamId) {
                            homeLineup.Add(playerMatch);
                        }
                        else {
                            awayLineup.Add(playerMatch);
                        }
                    }
                }
                // If lineup exists, use it
                double homestartingEleven = 0;
                double awaystartingEleven = 0;
                // A stored probable lineup wins. Otherwise, with at least 11 players who have
                // minutes, the first 11 in PlayerMatches order are rated. With fewer, the rating
                // stays 0.
                if (ProbableHomeLineups.ContainsKey(currentMatch) ) {
                    homestartingEleven = CalculateLineupAttackContribution(ProbableHomeLineups[currentMatch],currentMatchIndex);
                }
                else if (homeLineup.Count > 10) {
                    // Take starting eleven from current match (naive)
                    homestartingEleven = CalculateLineupAttackContribution(new ProbableLineUp {
                        Player1 = homeLineup[0].Player,
                        Player2 = homeLineup[1].Player,
                        Player3 = homeLineup[2].Player,
                        Player4 = homeLineup[3].Player,
                        Player5 = homeLineup[4].Player,
                        Player6 = homeLineup[5].Player,
                        Player7 = homeLineup[6].Player,
                        Player8 = homeLineup[7].Player,
                        Player9 = homeLineup[8].Player,
                        Player10 = homeLineup[9].Player,
                        Player11 = homeLineup[10].Player,
                        Team = currentMatch.HomeTeam,
                        Match = currentMatch
                    }, currentMatchIndex);
                    
                }
                if (ProbableAwayLineups.ContainsKey(currentMatch)) {
                    awaystartingEleven = CalculateLineupAttackContribution(ProbableAwayLineups[currentMatch], currentMatchIndex);
                }
                else if (awayLineup.Count > 10) {
                    // Take starting eleven from current match (naive)
                    awaystartingEleven = CalculateLineupAttackContribution(new ProbableLineUp {
                        Player1 = awayLineup[0].Player,
                        Player2 = awayLineup[1].Player,
                        Player3 = awayLineup[2].Player,
                        Player4 = awayLineup[3].Player,
                        Player5 = awayLineup[4].Player,
                        Player6 = awayLineup[5].Player,
                        Player7 = awayLineup[6].Player,
                        Player8 = awayLineup[7].Player,
                        Player9 = awayLineup[8].Player,
                        Player10 = awayLineup[9].Player,
                        Player11 = awayLineup[10].Player,
                        Team = currentMatch.AwayTeam,
                        Match = currentMatch
                    }, currentMatchIndex);
                }
                // Goals per minute so far: goals before this match over games played including
                // this one times 90, e.g. 12 goals, roundNumber 10 gives 12 / 900.
                var homeGoalRate = totalgoalsscored[homeIndex] / Math.Max(1, roundNumber[homeIndex] * 90);
                var awayGoalRate = totalgoalsscored[awayIndex] / Math.Max(1, roundNumber[awayIndex] * 90);

                // The lineup rating relative to the team's rate; a team with no goals yet gets 1.
                var homeScale = homeGoalRate == 0 ? 1 : homestartingEleven / homeGoalRate;
                var awayScale = awayGoalRate == 0 ? 1 : awaystartingEleven / awayGoalRate;

                // A zero scale, such as a lineup with no earlier minutes, is replaced by 1, which
                // the model turns into log(1) = 0 and leaves attack unshifted. Example: a lineup
                // rating of 6.0 with a goal rate of 12/900 gives a scale of 6.0 / 0.01333 = 450.
                AttackScaleMx[homeIndex, (int)roundNumber[homeIndex]-1] = homeScale == 0 ? 1 : homeScale;
                AttackScaleMx[awayIndex, (int)roundNumber[awayIndex]-1] = awayScale == 0 ? 1 : awayScale;

                // Totals are updated after the scale is computed, so a match's own goals never
                // feed its own scale.
                totalgoalsscored[homeIndex] += currentMatch.HomeGoals;
                totalgoalsscored[awayIndex] += currentMatch.AwayGoals;

                totalgoalsconceded[awayIndex] += currentMatch.HomeGoals;
                totalgoalsconceded[homeIndex] += currentMatch.AwayGoals;

                currentMatchIndex++;
            }
        }

        /// <summary>
        /// Sums the eleven players' attack ratings, each counted from matches before matchidx. A
        /// player not in Players adds 0. matchidx is a row in the date-ordered match list, and the
        /// same row indexes the player arrays.
        /// </summary>
        public double CalculateLineupAttackContribution(ProbableLineUp lineup, int matchidx) {
            double res = 0;
            res += CalculatePlayerAttackContribution(lineup.Player1, matchidx);
            res += CalculatePlayerAttackContribution(lineup.Player2, matchidx);
            res += CalculatePlayerAttackContribution(lineup.Player3, matchidx);
            res += CalculatePlayerAttackContribution(lineup.Player4, matchidx);
            res += CalculatePlayerAttackContribution(lineup.Player5, matchidx);
            res += CalculatePlayerAttackContribution(lineup.Player6, matchidx);
            res += CalculatePlayerAttackContribution(lineup.Player7, matchidx);
            res += CalculatePlayerAttackContribution(lineup.Player8, matchidx);
            res += CalculatePlayerAttackContribution(lineup.Player9, matchidx);
            res += CalculatePlayerAttackContribution(lineup.Player10, matchidx);
            res += CalculatePlayerAttackContribution(lineup.Player11, matchidx);

            return res;
        }

        /// <summary>
        /// Returns the mean of the eleven per-player defence values.
        /// </summary>
        public double CalculateLineupDefenceContribution(ProbableLineUp lineup, int matchidx) {
            double res = 0;
            res += CalculatePlayerDefenceContribution(lineup.Player1);
            res += CalculatePlayerDefenceContribution(lineup.Player2);
            res += CalculatePlayerDefenceContribution(lineup.Player3);
            res += CalculatePlayerDefenceContribution(lineup.Player4);
            res += CalculatePlayerDefenceContribution(lineup.Player5);
            res += CalculatePlayerDefenceContribution(lineup.Player6);
            res += CalculatePlayerDefenceContribution(lineup.Player7);
            res += CalculatePlayerDefenceContribution(lineup.Player8);
            res += CalculatePlayerDefenceContribution(lineup.Player9);
            res += CalculatePlayerDefenceContribution(lineup.Player10);
            res += CalculatePlayerDefenceContribution(lineup.Player11);

            return res / 11d;
        }

        /// <summary>
        /// Rating is (goals + scoring attempts + passes) over minutes played, over all matches
        /// before matchidx, e.g. 2 + 10 + 400 in 600 minutes gives 0.687.
        /// </summary>
        private double CalculatePlayerAttackContribution(Player player, int matchidx) {
            // Assign scaling factor based on attack strength of individual players
            foreach (var currentPlayer in Players) {
                var totalGoals = 0;
                var totalScoringAtt = 0;
                var totalPass = 0;
                var minutesPlayed = 0;
                // Linear scan for the player's entry. The method returns from inside the loop at
                // the first id match.
                if (player.PlayerId == currentPlayer.Id) {
                    // Only earlier matches count, not the one being predicted.
                    for (int m = 0; m < matchidx; m++) {
                        totalGoals += currentPlayer.Goals[m, 1];
                        totalScoringAtt += currentPlayer.TotalScoringAtt[m, 1];
                        totalPass += currentPlayer.TotalPass[m, 1];
                        minutesPlayed += currentPlayer.Matches[m, 1];
                    }
                    // Math.Max(1, ...) keeps a player with no earlier minutes from dividing by
                    // zero, and the cast makes the division floating point.
                    var unweightedContribution = (totalGoals + totalScoringAtt + totalPass) / (double)Math.Max(1, minutesPlayed);
                    return unweightedContribution;
                }
            }
            // A player with no PlayerIndividual, for example one who appears only in a stored
            // lineup, contributes 0.
            return 0;
        }
        private double CalculatePlayerDefenceContribution(Player player) {
            double unweightedContribution = 0;
            return unweightedContribution;
        }


        /// <summary>
        /// Rows from Constants.SIZE_OF_TRAINING_SET to the end get NaN goals, so only the earlier
        /// matches carry scores. GoalMx is changed in place, so later readers of it see the NaN
        /// too.
        /// </summary>
        public override JagsData GetSeasonSpecificData() {
            for (int i = Constants.SIZE_OF_TRAINING_SET; i < NoMatches; i++) {
                GoalMx[i, 0] = Double.NaN;
                GoalMx[i, 1] = Double.NaN;  
            }
            var data = new JagsData();
            // These keys must match the data names used in the model text: team, round, days,
            // goalsScored, noMatches, noRounds, noTeams and scale.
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

        // Every nth week will include the data of the previous weeks (n being the parameter passed to this function)
        public override JagsData GetMatchSpecificJagsData(int matchNumber) {
            // Builds data for the first matchNumber matches only, with the last of them given NaN
            // goals. For example, matchNumber 100 keeps rows 0 to 99 and hides row 99's score.
            // matchNumber must be at least 1, or the index matchNumber - 1 is out of range.
            Matrix<double> newGoalMx = new double[matchNumber, 2];
            Matrix<double> newTeamMx = new double[matchNumber, 2];
            Matrix<double> newRoundMx = new double[matchNumber, 2];
            Matrix<double> newDayMx = new double[NoTeams, NoRounds];
            for (int i = 0; i < matchNumber; i++) {
                newGoalMx[i, 0] = GoalMx[i, 0];
                newGoalMx[i, 1] = GoalMx[i, 1];
                newTeamMx[i, 0] = TeamMx[i, 0];
                newTeamMx[i, 1] = TeamMx[i, 1];
                newRoundMx[i, 0] = RoundMx[i, 0];
                newRoundMx[i, 1] = RoundMx[i, 1];
            }

            newGoalMx[matchNumber - 1, 0] = Double.NaN;
            newGoalMx[matchNumber - 1, 1] = Double.NaN;

            // The day matrix is copied whole, because its columns are per-team rounds and are not
            // cut by match count.
            for (int i = 0; i < NoRounds; i++) {
                for (int j = 0; j < NoTeams; j++) {
                    newDayMx[j, i] = DayMx[j, i];          
                }
            }
            var data = new JagsData();
            data.Add("team", newTeamMx);
            data.Add("round", newRoundMx);
            data.Add("days", newDayMx);
            data.Add("goalsScored", newGoalMx);
            data.Add("noMatches", matchNumber);
            data.Add("noRounds", NoRounds);
            data.Add("noTeams", NoTeams);
            // The full attack scale is passed as is, not trimmed to matchNumber.
            data.Add("scale", AttackScaleMx);
            return data;
        }

        public override JagsData GetModelPriors()
        {
            return null;
        }
    }
}
