/*
 * Imports one stage's raw match text files into the database through NHibernate, all from the
 * constructor. Each .txt file under the stage's RawFiles folder is reformatted by
 * DocumentFormatter and given a match id made from the digits of its file name. It is then read
 * line by line, and each line is routed by its prefix to FirstLine, TeamLine, PlayerLine or
 * ProbableLineUpLine. The handlers share state through the properties: FirstLine sets the team ids
 * the lineup lines use, and TeamLine sets currentTeamMatch, which the following player lines
 * attach to. So the match line must come before the team lines, and each team line before its
 * players; every handler opens its own session and commits on its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using FootballPredictions.Mappings;
using System.Globalization;
using Match = FootballPredictions.Mappings.Match;

namespace FootballPredictions.DataHandling.PopulateDatabase
{
    public class PopulateTeamMatch
    {
        /// <summary>
        /// Match key for the file being read. It is set before any of the file's lines are handled,
        /// and FirstLine uses it as the new match's id while TeamLine and ProbableLineUpLine use it
        /// to look that match up.
        /// </summary>
        public int MatchId { get; set; }

        /// <summary>
        /// Home and away team ids from the latest MatchInfo line; ProbableLineUpLine picks one of
        /// them by the line's prefix. Neither is reset between files, so a file without a MatchInfo
        /// line reuses the previous file's ids.
        /// </summary>
        public int HomeTeamId { get; set; }

        public int AwayTeamId { get; set; }

        /// <summary>
        /// The TeamMatch most recently saved by TeamLine. PlayerLine links every player row to it,
        /// so players are credited to the team whose line came last; it is not cleared per file and
        /// is null until the first team line.
        /// </summary>
        public TeamMatch currentTeamMatch { get; set; }


        /// <summary>
        /// Does the whole import on construction, enumerating, parsing and saving, so creating an
        /// instance writes to the database.
        /// </summary>
        public PopulateTeamMatch()
        {
            String searchPattern = "*.txt";
            var directory = new DirectoryInfo(Constants.TEXT_FILES + Constants.STAGE_ID + "/RawFiles");
            // AllDirectories includes files in subfolders; files are processed in whatever order
            // the enumeration yields them.
            var rawFiles = directory.EnumerateFiles(searchPattern, SearchOption.AllDirectories);

            foreach (var currentFile in rawFiles)
            {
                DocumentFormatter formatter = new DocumentFormatter();
                using StreamReader reader = new StreamReader(formatter.FormatMatchDocument(currentFile));
                // Keeps only the digits of the file name, so "match1234.txt" gives 1234. Digits
                // from several parts of the name are joined into one number, and a name with no
                // digits leaves an empty string, on which Convert.ToInt32 throws FormatException.
                MatchId = Convert.ToInt32(Regex.Replace(currentFile.Name, "[^0-9]", ""));
                string line = "";

                // Lines whose prefix matches none of the four cases are skipped; the checks are
                // case-sensitive, so "home" and "away" must be lower case while the other tags are
                // capitalised.
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.StartsWith("MatchInfo"))
                    {
                        FirstLine(line);
                    }
                    else if (line.StartsWith("Team"))
                    {
                        TeamLine(line);
                    }
                    else if (line.StartsWith("Player"))
                    {
                        PlayerLine(line);
                    }
                    else if (line.StartsWith("home") || line.StartsWith("away"))
                    {
                        ProbableLineUpLine(line);
                    }
                }
            }
        }

        /// <summary>
        /// Parses the match header, saves the Match and remembers the two team ids. Fields are
        /// comma-separated: [1] home team id, [2] away team id, [3] kick-off time, [4] score; a
        /// comma inside any field would shift them.
        /// </summary>
        public void FirstLine(string line)
        {
            string[] tokens = line.Split(',');

            HomeTeamId = Convert.ToInt32(tokens[1]);
            AwayTeamId = Convert.ToInt32(tokens[2]);

            String timeString = tokens[3];
            // Single quotes are stripped first; ParseExact then needs a two-digit month and day, a
            // four-digit year and a 24-hour time, or it throws FormatException.
            timeString = timeString.Replace("'", "");
            DateTime DateAndTime = DateTime.ParseExact(timeString, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

            // Spaces are removed and the score is split on ':'. For example "'2 : 1'" becomes "'2"
            // and "1'", the quotes are stripped, and the result is 2 and 1, giving 'H'.
            string[] score = tokens[4].Replace(" ", "").Split(':');
            int homeGoals = Convert.ToInt32(score[0].Replace("'", ""));
            int awayGoals = Convert.ToInt32(score[1].Replace("'", ""));

            // 'D' stays when the goals are equal; 'H' or 'A' marks the side with more goals.
            char result = 'D';
            if (homeGoals > awayGoals)
            {
                result = 'H';
            }
            else if (homeGoals < awayGoals)
            {
                result = 'A';
            }

            using (NHibernate.ISession session = NHibernateConfig.OpenSession())
            {
                using (NHibernate.ITransaction transaction = session.BeginTransaction())
                {
                    // Stage and teams are loaded by id in this session; session.Get returns null
                    // when no row has that id, so the Match would then be saved without that
                    // reference.
                    var newMatch = new Match
                    {
                        MatchId = MatchId,
                        Stage = session.Get<Stage>(Constants.STAGE_ID),
                        HomeTeam = session.Get<Team>(HomeTeamId),
                        AwayTeam = session.Get<Team>(AwayTeamId),
                        HomeGoals = homeGoals,
                        AwayGoals = awayGoals,
                        Result = result,
                        DateAndTime = DateAndTime
                    };
                    // The match is committed here so that later team and lineup lines, each in a
                    // new session, can load it by MatchId.
                    session.SaveOrUpdate(newMatch);
                    transaction.Commit();
                }
            }
        }


        /// <summary>
        /// Parses one team's match statistics and saves them as a TeamMatch. [1] is the team id and
        /// [3] the rating ([2] is not read); from [4] on the tokens are name/value pairs, and an
        /// odd number of pair tokens makes tokens[i + 1] throw IndexOutOfRangeException.
        /// </summary>
        public void TeamLine(string line)
        {
            string[] tokens = line.Split(',');

            int teamId = Convert.ToInt32(tokens[1]);
            // InvariantCulture makes '.' the decimal separator whatever the machine's culture is.
            double rating = Convert.ToDouble(tokens[3], CultureInfo.InvariantCulture);
            double possession = 0;

            IDictionary<string, int> attributes = new Dictionary<string, int>();

            for (int i = 4; i < tokens.Length; i += 2)
            {
                // Possession is the one attribute read as a double, so it is kept out of the int
                // dictionary.
                if (tokens[i].Equals("possession_percentage"))
                {
                    possession = Convert.ToDouble(tokens[i + 1], CultureInfo.InvariantCulture);
                }
                else
                {
                    // A repeated attribute name keeps its first value; later ones are ignored.
                    if(!attributes.ContainsKey(tokens[i]))
                    {
                        attributes.Add(tokens[i], Convert.ToInt32(tokens[i + 1]));
                    }
                }
            }



            using (NHibernate.ISession session = NHibernateConfig.OpenSession())
            {
                using (NHibernate.ITransaction transaction = session.BeginTransaction())
                {
                    // Every named statistic defaults to 0 through checkValue when it is absent
                    // from the line. Match is loaded by MatchId, so it finds a row only if
                    // FirstLine for this file has already committed.
                    var teamMatch = new TeamMatch
                    {
                        /* Identification */
                        Team = session.Get<Team>(teamId),
                        Match = session.Get<Match>(MatchId),
                        /* Rating and possession */
                        Rating = rating,
                        PossessionPercentage = possession,
                        /* Misc. */
                        Goals = checkValue(attributes, "goals"),
                        OwnGoals = checkValue(attributes, "own_goals"),
                        OwnGoalAccrued = checkValue(attributes, "own_goal_accrued"),
                        AttPenGoal = checkValue(attributes, "att_pen_goal"),
                        /* Creative passing */
                        Touches = checkValue(attributes, "touches"),
                        UnsuccessfulTouch = checkValue(attributes, "unsuccessful_touch"),
                        GoalAssist = checkValue(attributes, "goal_assist"),
                        TotalPass = checkValue(attributes, "total_pass"),
                        AccuratePass = checkValue(attributes, "accurate_pass"),
                        TotalThroughBall = checkValue(attributes, "total_through_ball"),
                        AccurateThroughBall = checkValue(attributes, "accurate_through_ball"),
                        TotalFinalThirdPasses = checkValue(attributes, "total_final_third_passes"),
                        SuccessfulFinalThirdPasses = checkValue(attributes, "successful_final_third_passes"),
                        TotalAttAssist = checkValue(attributes, "total_att_assist"),
                        OfftargetAttAssist = checkValue(attributes, "offtarget_att_assist"),
                        BigChanceCreated = checkValue(attributes, "big_chance_created"),
                        TotalOffside = checkValue(attributes, "total_offside"),
                        Dipossessed = checkValue(attributes, "dispossessed"),
                        /* Attacking */
                        TotalScoringAtt = checkValue(attributes, "total_scoring_att"),
                        BlockedScoringAtt = checkValue(attributes, "blocked_scoring_att"),
                        OntargetScoringAtt = checkValue(attributes, "ontarget_scoring_att"),
                        ShotOffTarget = checkValue(attributes, "shot_off_target"),
                        PostScoringAtt = checkValue(attributes, "post_scoring_att"),
                        BigChanceMissed = checkValue(attributes, "big_chance_missed"),
                        /* Defensive */
                        TotalTackle = checkValue(attributes, "total_tackle"),
                        LastManTackle = checkValue(attributes, "last_man_tackle"),
                        TotalClearance = checkValue(attributes, "total_clearance"),
                        EffectiveClearance = checkValue(attributes, "effective_clearance"),
                        SixYardBlock = checkValue(attributes, "six_yard_block"),
                        ClearanceOffLine = checkValue(attributes, "clearance_off_line"),
                        ErrorLeadToGoal = checkValue(attributes, "error_lead_to_goal"),
                        ErrorLeadToShot = checkValue(attributes, "error_lead_to_shot"),
                        Interception = checkValue(attributes, "interception"),
                        InterceptionWon = checkValue(attributes, "interception_won"),
                        BallRecovery = checkValue(attributes, "ball_recovery"),
                        /* Disciplinary */
                        CornerTaken = checkValue(attributes, "won_corners"),
                        TotalThrows = checkValue(attributes, "total_throws"),
                        PenaltyConceded = checkValue(attributes, "penalty_conceded"),
                        FkFoulWon = checkValue(attributes, "fk_foul_won"),
                        FkFoulLost = checkValue(attributes, "fk_foul_lost"),
                        YellowCard = checkValue(attributes, "yellow_card"),
                        RedCard = checkValue(attributes, "red_card"),
                        /* Duels */
                        AerialLost = checkValue(attributes, "aerial_lost"),
                        AerialWon = checkValue(attributes, "aerial_won"),
                        DuelLost = checkValue(attributes, "duel_lost"),
                        DuelWon = checkValue(attributes, "duel_won"),
                        WonContest = checkValue(attributes, "won_contest"),
                        TotalContest = checkValue(attributes, "total_contest"),
                        /* Goalkeeper */
                        PenaltySave = checkValue(attributes, "penalty_save")
                    };
                    session.SaveOrUpdate(teamMatch);
                    transaction.Commit();

                    // Kept after the commit so the player lines that follow attach to this team's
                    // row.
                    this.currentTeamMatch = teamMatch;
                }
            }
        }

        /// <summary>
        /// Parses one player's line. It upserts the Player by id with its name, then, only when a
        /// position was given, saves a PlayerMatch linked to currentTeamMatch; tokens are [1] id,
        /// [2] name, [3] rating, then name/value pairs from [4].
        /// </summary>
        public void PlayerLine(string line)
        {
            string[] tokens = line.Split(',');

            int playerId = Convert.ToInt32(tokens[1]);
            string name = tokens[2];
            double rating = Convert.ToDouble(tokens[3], CultureInfo.InvariantCulture);
            string position = "";

            IDictionary<string, int> attributes = new Dictionary<string, int>();

            // Within the pairs, "position" is kept as text, any name starting with "rating" is
            // skipped with its value unparsed, and every other value must parse as an integer.
            for (int i = 4; i < tokens.Length; i += 2)
            {
                if (tokens[i].Equals("position"))
                {
                    position = tokens[i + 1];
                }
                else if(tokens[i].StartsWith("rating"))
                {
                    //IGNORE
                }
                else
                {
                    // A one-character name ends parsing; that token and all after it are ignored.
                    if (tokens[i].Length == 1)
                    {
                        break;
                    }
                    // Unlike TeamLine, Add here throws ArgumentException if the same name appears
                    // twice in one line.
                    attributes.Add(tokens[i], Convert.ToInt32(tokens[i + 1]));
                }
            }

            using (NHibernate.ISession session = NHibernateConfig.OpenSession())
            {
                using (NHibernate.ITransaction transaction = session.BeginTransaction())
                {
                    // Load-or-create keeps one Player per id and refreshes its name on every line;
                    // committing here lets the second session below load it.
                    Player player = session.Get<Player>(playerId);
                    if (player == null)
                    {
                        player = new Player
                        {
                            PlayerId = playerId
                        };
                    }
                    player.Name = name;
                    session.SaveOrUpdate(player);
                    transaction.Commit();
                }
            }

            /* We do not save the players representing the statistics "total_home/away_player".
             * Neither to we save players that were active in the match, but did not play */
            if (position != "")
            {
                // currentTeamMatch comes from the latest TeamLine call, which may belong to an
                // earlier file if this file has no team line before its players.
                using (NHibernate.ISession session = NHibernateConfig.OpenSession())
                {
                    using (NHibernate.ITransaction transaction = session.BeginTransaction())
                    {
                        // The flags are true only for a stored value of exactly 1, so a missing
                        // key reads as 0 and gives false.
                        var playerMatch = new PlayerMatch
                        {
                            TeamMatch = currentTeamMatch,
                            Player = session.Get<Player>(playerId),
                            GameStarted = checkValue(attributes, "game_started") == 1,
                            MinsPlayed = checkValue(attributes, "mins_played"),
                            ManOfTheMatch = checkValue(attributes, "man_of_the_match") == 1,
                            Rating = rating,
                            Position = position,
                            FormationPlace = checkValue(attributes, "formation_place"),
                            Saves = checkValue(attributes, "saves"),
                            GoodHighClaim = checkValue(attributes, "good_high_claim"),
                            PenaltySave = checkValue(attributes, "penalty_save"),
                            Goals = checkValue(attributes, "goals"),
                            OwnGoals = checkValue(attributes, "own_goals"),
                            OwnGoalAccrued = checkValue(attributes, "own_goal_accrued"),
                            AttPenGoal = checkValue(attributes, "att_pen_goal"),
                            Touches = checkValue(attributes, "touches"),
                            UnsuccessfulTouch = checkValue(attributes, "unsuccessful_touch"),
                            GoalAssist = checkValue(attributes, "goal_assist"),
                            TotalPass = checkValue(attributes, "total_pass"),
                            AccuratePass = checkValue(attributes, "accurate_pass"),
                            TotalThroughBall = checkValue(attributes, "total_through_ball"),
                            AccurateThroughBall = checkValue(attributes, "accurate_through_ball"),
                            TotalFinalThirdPasses = checkValue(attributes, "total_final_third_passes"),
                            SuccessfulFinalThirdPasses = checkValue(attributes, "successful_final_third_passes"),
                            TotalAttAssist = checkValue(attributes, "total_att_assist"),
                            OfftargetAttAssist = checkValue(attributes, "offtarget_att_assist"),
                            BigChanceCreated = checkValue(attributes, "big_chance_created"),
                            TotalOffside = checkValue(attributes, "total_offside"),
                            Dispossessed = checkValue(attributes, "dispossessed"),
                            TotalScoringAtt = checkValue(attributes, "total_scoring_att"),
                            BlockedScoringAtt = checkValue(attributes, "blocked_scoring_att"),
                            OntargetScoringAtt = checkValue(attributes, "ontarget_scoring_att"),
                            ShotOffTarget = checkValue(attributes, "shot_off_target"),
                            PostScoringAtt = checkValue(attributes, "post_scoring_att"),
                            BigChanceMissed = checkValue(attributes, "big_chance_missed"),
                            TotalTackle = checkValue(attributes, "total_tackle"),
                            LastManTackle = checkValue(attributes, "last_man_tackle"),
                            TotalClearance = checkValue(attributes, "total_clearance"),
                            EffectiveClearance = checkValue(attributes, "effective_clearance"),
                            SixYardBlock = checkValue(attributes, "six_yard_block"),
                            ClearanceOffLine = checkValue(attributes, "clearance_off_line"),
                            ErrorLeadToGoal = checkValue(attributes, "error_lead_to_goal"),
                            ErrorLeadToShot = checkValue(attributes, "error_lead_to_shot"),
                            Interception = checkValue(attributes, "interception"),
                            InterceptionWon = checkValue(attributes, "interception_won"),
                            BallRecovery = checkValue(attributes, "ball_recovery"),
                            WonCorners = checkValue(attributes, "won_corners"),
                            TotalThrows = checkValue(attributes, "total_throws"),
                            PenaltyConceded = checkValue(attributes, "penalty_conceded"),
                            Fouls = checkValue(attributes, "fouls"),
                            YellowCard = checkValue(attributes, "yellow_card"),
                            RedCard = checkValue(attributes, "red_card"),
                            AerialWon = checkValue(attributes, "aerial_won"),
                            AerialLost = checkValue(attributes, "aerial_lost"),
                            DuelWon = checkValue(attributes, "duel_won"),
                            DuelLost = checkValue(attributes, "duel_lost"),
                            WonContest = checkValue(attributes, "won_contest"),
                            TotalContest = checkValue(attributes, "total_contest")
                        };
                        session.SaveOrUpdate(playerMatch);
                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Saves a probable lineup of eleven players for the home or away team of the current
        /// match, picking the team id by the line's prefix.
        /// </summary>
        public void ProbableLineUpLine(string line)
        {
            int teamId = HomeTeamId;

            if (line.StartsWith("away"))
            {
                teamId = AwayTeamId;
            }

            // Drops the first six characters, the four-letter side name and the two characters
            // after it, so the ids start at index 0.
            line = line.Substring(6);

            string[] tokens = line.Split(',');
            int[] players = new int[11];

            for (int i = 0; i < 11; i++)
            {
                // Only the first eleven ids are read. Fewer than eleven makes tokens[i] throw
                // IndexOutOfRangeException, and any extras are ignored.
                players[i] = Convert.ToInt32(tokens[i]);
            }

            using (NHibernate.ISession session = NHibernateConfig.OpenSession())
            {
                // Each unknown id gets a Player row holding just the id, so the lineup's
                // references resolve. A transaction is committed only when a row was added, and a
                // repeated id is found by Get the second time and is not saved again.
                foreach (int player in players)
                {
                    using (NHibernate.ITransaction transaction = session.BeginTransaction())
                    {
                        if (session.Get<Player>(player) == null)
                        {
                            var emptyPlayer = new Player
                            {
                                PlayerId = player
                            };
                            session.Save(emptyPlayer);
                            transaction.Commit();
                        }
                    }
                }
                // All eleven players now exist, so the lineup is built in one transaction; Match
                // and Team are loaded by id and are null if absent.
                using (NHibernate.ITransaction transaction = session.BeginTransaction())
                {
                    var probableLineup = new ProbableLineUp
                    {
                        Match = session.Get<Match>(MatchId),
                        Team = session.Get<Team>(teamId),
                        Player1 = session.Get<Player>(players[0]),
                        Player2 = session.Get<Player>(players[1]),
                        Player3 = session.Get<Player>(players[2]),
                        Player4 = session.Get<Player>(players[3]),
                        Player5 = session.Get<Player>(players[4]),
                        Player6 = session.Get<Player>(players[5]),
                        Player7 = session.Get<Player>(players[6]),
                        Player8 = session.Get<Player>(players[7]),
                        Player9 = session.Get<Player>(players[8]),
                        Player10 = session.Get<Player>(players[9]),
                        Player11 = session.Get<Player>(players[10])
                    };
                    session.SaveOrUpdate(probableLineup);
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Returns 0 for any missing statistic, so absent values are saved as 0 rather than left
        /// unset.
        /// </summary>
        private int checkValue(IDictionary<string, int> attributes, string key)
        {
            if(!attributes.ContainsKey(key)) {
                return 0;
            }
            return attributes[key];
        }
    }
}
