/*
 * Loads one stage's matches, teams, per-match team and player statistics and probable line-ups
 * through NHibernate, then turns them into the matrices that a JAGS model reads. The constructor
 * calls AssignVariables, which fills the lists and counts first; InitializeMatrices depends on
 * them, so that order must hold. For each match in date order it records team indices, each team's
 * round number, days since the first match and goals. It also records an attack scale that
 * compares the line-up's per-minute output with the team's output in earlier matches. The two data
 * methods then package these matrices, marking goals to be predicted as NaN.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FootballPredictions.Mappings;
using FootballPredictions.JAGS.RueSalvesen;
using SharpJags.Jags;
using SharpJags.Math;
using NHibernate.Linq;

namespace FootballPredictions.JAGS.RueSalvesen
{
  public class ScaledAttackAndDefenceIndividualRueSalvesenPredictiveModel : PredictiveModel
  {
    /// <summary>
    /// One row per team and one column per round of that team, filled in InitializeMatrices and
    /// sent to JAGS as "aScale"; cells for rounds a team never reaches are never written.
    /// </summary>
    public Matrix<double> AttackScaleMx { get; set; }

    /// <summary>
    /// Filled in GetSeasonInformationFromDB and filtered per match in InitializeMatrices to players
    /// with minutes, which supply the fallback line-ups.
    /// </summary>
    public List<PlayerMatch> PlayerMatches = new List<PlayerMatch>();
    public List<PlayerIndividual> PlayerIndividuals = new List<PlayerIndividual>();
    public List<TeamIndividual> TeamIndividuals = new List<TeamIndividual>();
    /// <summary>
    /// Keyed by match; Dictionary.Add throws if two home line-ups for the same match are loaded.
    /// </summary>
    public IDictionary<Match, ProbableLineUp> ProbableHomeLineups = new Dictionary<Match, ProbableLineUp>();
    public IDictionary<Match, ProbableLineUp> ProbableAwayLineups = new Dictionary<Match, ProbableLineUp>();

    public ScaledAttackAndDefenceIndividualRueSalvesenPredictiveModel() : base()
    {
      AssignVariables();
    }

    /// <summary>
    /// Loading must precede InitializeMatrices, which reads Matches, Teams, PlayerMatches, the
    /// line-up dictionaries and the counts set while loading.
    /// </summary>
    public override void AssignVariables()
    {
      GetSeasonInformationFromDB();
      InitializeMatrices();
    }

    /// <summary>
    /// Each query loads its whole table with ToList and filters in memory, so every repeated call
    /// inside the loops reads the table again.
    /// </summary>
    private void GetSeasonInformationFromDB()
    {
      using (var session = NHibernateConfig.OpenSession())
      {
        // get team and match details
        var gameListQuery = session.Query<Match>().ToList().Where(g => g.Stage.StageId == Constants.STAGE_ID);
        // Teams and TeamIndividuals are appended together, so position k of each describes the
        // same team when both start empty.
        foreach(Match match in gameListQuery)
        {
          if (!Teams.Contains(match.HomeTeam))
          {
            Teams.Add(match.HomeTeam);
            TeamIndividuals.Add(new TeamIndividual(){Id = match.HomeTeam.TeamId});
          }
          if (!Teams.Contains(match.AwayTeam))
          {
            Teams.Add(match.AwayTeam);
            TeamIndividuals.Add(new TeamIndividual(){Id = match.AwayTeam.TeamId});
          }
        }

        // The sequence is lazy over an in-memory list, so every later enumeration yields matches
        // in date order; a row number therefore means the same match for teams, players and the
        // matrices.
        gameListQuery = gameListQuery.OrderBy(m => m.DateAndTime);
        int matchNo = 0;
        
        foreach(Match match in gameListQuery)
        {
          Matches.Add(match);
          IEnumerable<TeamMatch> teamMatchQuery = session.Query<TeamMatch>().ToList().Where(tm => tm.Match.MatchId == match.MatchId);

          // initialise 0th element as match
          foreach (TeamIndividual t in TeamIndividuals)
          {
            // Column 0 of each row holds the match id and column 1 the value; every team gets a
            // row for every match, and only the teams that played get column 1 set.
            t.Matches[matchNo, 0] = match.MatchId;
            t.Goals[matchNo, 0] = match.MatchId;
            t.TotalPass[matchNo, 0] = match.MatchId;
            t.TotalScoringAtt[matchNo, 0] = match.MatchId;

            foreach(TeamMatch tm in teamMatchQuery)
            {
              if (t.Id == tm.Team.TeamId)
              {
                // A team is credited with 90 minutes for each match it has a TeamMatch row for,
                // which the team rate in CalculateTeamAttackContribution divides by.
                t.Matches[matchNo, 1] = 90;
                t.Goals[matchNo, 1] = tm.Goals;
                t.TotalPass[matchNo, 1] = tm.TotalPass;
                t.TotalScoringAtt[matchNo, 1] = tm.TotalScoringAtt;
              }
            }
          }

          matchNo++;
        }

        NoTeams = Teams.Count();
        // NoMatches is the count of the stage's matches.
        NoMatches = gameListQuery.Count();
        // The most matches any team plays. For example, 380 matches of 20 teams playing each
        // other twice give 38 rounds.
        NoRounds = Teams.Max(t => gameListQuery.Count(m => m.HomeTeam == t || m.AwayTeam == t));


        IEnumerable<PlayerMatch> playerMatches = session.Query<PlayerMatch>().ToList().Where(pm => pm.TeamMatch.Match.Stage.StageId == Constants.STAGE_ID);
        // Pairs every player with every player-match of the stage and keeps the matching pairs, so
        // a player appears once per match played; Distinct below removes the repeats.
        IEnumerable<Player> players = session.Query<Player>().ToList().SelectMany(p => playerMatches, (p, pm) => new{p,pm}).Where(b => b.p.PlayerId == b.pm.Player.PlayerId).Select(b => b.p);

        foreach (PlayerMatch pm in playerMatches.Distinct())
        {
          PlayerMatches.Add(pm);
        }

        foreach (Player player in players.Distinct())
        {
          PlayerIndividuals.Add(new PlayerIndividual(){Id = player.PlayerId});
          int matchcount = 0;


          // The player just added, whose rows are filled below.
          PlayerIndividual currentPlayer = PlayerIndividuals.Last();
          // Reads this player's rows from every stage; only those whose match id appears in the
          // rows set above are kept.
          IEnumerable<PlayerMatch> playerMatchesOfPlayer = session.Query<PlayerMatch>().ToList().Where(pm => pm.Player.PlayerId == currentPlayer.Id);

          foreach (Match match in gameListQuery)
          {

            // Player rows follow the same date order as team rows, so index i refers to the same
            // match in both.
            currentPlayer.Matches[matchcount, 0] = match.MatchId;
            currentPlayer.Goals[matchcount, 0] = match.MatchId;
            currentPlayer.TotalScoringAtt[matchcount, 0] = match.MatchId;
            currentPlayer.TotalPass[matchcount, 0] = match.MatchId;

            matchcount++;
          }
          
          foreach (PlayerMatch pm in playerMatchesOfPlayer)
          {
            // Searches the first 380 rows for the row of this match and stops at the first hit.
            for (int i = 0; i < 380; i++)
            {
              if (pm.Player.PlayerId == currentPlayer.Id && pm.TeamMatch.Match.MatchId == currentPlayer.Matches[i, 0])
              {
                currentPlayer.Matches[i, 1] = pm.MinsPlayed;
                currentPlayer.Goals[i, 1] = pm.Goals;
                currentPlayer.TotalScoringAtt[i, 1] = pm.TotalScoringAtt;
                currentPlayer.TotalPass[i, 1] = pm.TotalPass;
                // The same player-match row is added to PlayerMatches here as well as in the loop
                // above.
                PlayerMatches.Add(pm);
                break;
              }
            }
          }
        }

        IEnumerable<ProbableLineUp> lineupsInSeason = session.Query<ProbableLineUp>().ToList().Where(pl => pl.Match.Stage.StageId == Constants.STAGE_ID);

        foreach(ProbableLineUp lineup in lineupsInSeason)
        {
          // A line-up whose team is neither side of its match is skipped.
          if(lineup.Team.TeamId == lineup.Match.HomeTeam.TeamId)
          {
            ProbableHomeLineups.Add(lineup.Match, lineup);
          }
          else if(lineup.Team.TeamId == lineup.Match.AwayTeam.TeamId)
          {
            ProbableAwayLineups.Add(lineup.Match, lineup);
          }
        }

      }
    }

    /// <summary>
    /// Row j of each match matrix is the j-th match by date, the same index used for the per-player
    /// and per-team rows.
    /// </summary>
    private void InitializeMatrices()
    {
      TeamMx = new double[NoMatches, 2];
      GoalMx = new double[NoMatches, 2];
      RoundMx = new double[NoMatches, 2];
      DayMx = new double[NoTeams, NoRounds];

      AttackScaleMx = new double[NoTeams, NoRounds];
      
      int[] goalsFor = new int[NoTeams];
      int[] goalsAgainst = new int[NoTeams];
      
      // Matches.First throws when the stage has no matches.
      StartTime = Matches.First().DateAndTime.Ticks;
      double[] roundNumber = new double[NoTeams];
      
      int j = 0;
      
      foreach(Match match in Matches)
      {
        int homeIndex = Teams.IndexOf(match.HomeTeam);
        int awayIndex = Teams.IndexOf(match.AwayTeam);
        
        // Counts matches per team including this one; a team's third match gets round 3 and writes
        // column 2 of DayMx and AttackScaleMx.
        roundNumber[homeIndex]++;
        roundNumber[awayIndex]++;
        
        // Team indices are stored 1-based, matching JAGS array indexing.
        TeamMx[j, 0] = homeIndex + 1;
        TeamMx[j, 1] = awayIndex + 1;
        RoundMx[j, 0] = roundNumber[homeIndex];
        RoundMx[j, 1] = roundNumber[awayIndex];
        // Whole days since the first match; a match 10 days and 5 hours after it gives 10.
        DayMx[homeIndex, (int)(roundNumber[homeIndex] - 1)] = new TimeSpan(match.DateAndTime.Ticks - StartTime).Days;
        DayMx[awayIndex, (int)(roundNumber[awayIndex] - 1)] = new TimeSpan(match.DateAndTime.Ticks - StartTime).Days;
        GoalMx[j, 0] = match.HomeGoals;
        GoalMx[j, 1] = match.AwayGoals;

        List<PlayerMatch> homePlayerMatches = new List<PlayerMatch>();
        List<PlayerMatch> awayPlayerMatches = new List<PlayerMatch>();

        foreach(PlayerMatch pm in PlayerMatches)
        {
          // Only players with minutes in this match are kept; any team id other than the home
          // team's counts as away.
          if(pm.TeamMatch.Match.MatchId == match.MatchId & pm.MinsPlayed > 0)
          {
            if (pm.TeamMatch.Team.TeamId == match.HomeTeam.TeamId)
            {
              homePlayerMatches.Add(pm);
            }
            else
            {
              awayPlayerMatches.Add(pm);
            }
          }
        }

        double lineupAttackHome = 0.0;
        double lineupAttackAway = 0.0;
        // check if lineups exist
        if(ProbableHomeLineups.ContainsKey(match))
        {
          // Passing j limits the player sums to matches before this one.
          lineupAttackHome = CalculateLineupAttackContribution(ProbableHomeLineups[match], j);
        }
        else if (homePlayerMatches.Count > 10)
        {
          // With no probable line-up stored, the first eleven players who had minutes in this
          // match stand in for it. With fewer than eleven such players the line-up value stays 0.
          lineupAttackHome = CalculateLineupAttackContribution(new ProbableLineUp(){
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
            Match = match}, j);
        }
      
        if(ProbableAwayLineups.ContainsKey(match))
        {
          lineupAttackAway = CalculateLineupAttackContribution(ProbableAwayLineups[match], j);
        }
        else if (awayPlayerMatches.Count > 10)
        {
          lineupAttackAway = CalculateLineupAttackContribution(new ProbableLineUp(){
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
            Match = match}, j);
        }

        // Team rates also use only matches before j, so both sides of the ratio come from the same
        // earlier matches.
        double teamAttackHome = CalculateTeamAttackContribution(Teams[homeIndex], j);
        double teamAttackAway = CalculateTeamAttackContribution(Teams[awayIndex], j);

        // The scale compares the fielded eleven's per-minute attacking output with the team's own
        // output up to this match. For example, a line-up value of 0.12 against a team value of
        // 0.06 gives 2.0. A team with no output yet gets 1.
        double homescale = teamAttackHome == 0 ? 1 : lineupAttackHome / teamAttackHome;
        double awayscale = teamAttackAway == 0 ? 1 : lineupAttackAway / teamAttackAway;
        

        // A zero scale, such as a line-up value of 0 when no line-up could be built, is replaced
        // by 1 so the team's attack is left unscaled.
        AttackScaleMx[homeIndex, (int)roundNumber[homeIndex] - 1] = homescale == 0.0 ? 1.0 : homescale;
        AttackScaleMx[awayIndex, (int)roundNumber[awayIndex] - 1] = awayscale == 0.0 ? 1.0 : awayscale;

        goalsFor[homeIndex] += match.HomeGoals;
        goalsFor[awayIndex] += match.AwayGoals;
        goalsAgainst[awayIndex] += match.HomeGoals;
        goalsAgainst[homeIndex]+= match.AwayGoals;
        
        j++;
      }
      
    }

    /// <summary>
    /// Sums, rather than averages, the eleven players' per-minute rates; a player without a
    /// PlayerIndividual adds 0.
    /// </summary>
    public double CalculateLineupAttackContribution(ProbableLineUp lineup, int matchidx)
    {
      double value = 0.0;
      
      value += CalculatePlayerAttackContribution(lineup.Player1, matchidx);
      value += CalculatePlayerAttackContribution(lineup.Player2, matchidx);
      value += CalculatePlayerAttackContribution(lineup.Player3, matchidx);
      value += CalculatePlayerAttackContribution(lineup.Player4, matchidx);
      value += CalculatePlayerAttackContribution(lineup.Player5, matchidx);
      value += CalculatePlayerAttackContribution(lineup.Player6, matchidx);
      value += CalculatePlayerAttackContribution(lineup.Player7, matchidx);
      value += CalculatePlayerAttackContribution(lineup.Player8, matchidx);
      value += CalculatePlayerAttackContribution(lineup.Player9, matchidx);
      value += CalculatePlayerAttackContribution(lineup.Player10, matchidx);
      value += CalculatePlayerAttackContribution(lineup.Player11, matchidx);

      return value;
    }

    /// <summary>
    /// CalculatePlayerDefenceContribution returns 0 for every player, so this average of eleven
    /// values is 0.
    /// </summary>
    public double CalculateLineupDefenceContribution(ProbableLineUp lineup, int matchidx)
    {
      double value = 0.0;
      
      value += CalculatePlayerDefenceContribution(lineup.Player1);
      value += CalculatePlayerDefenceContribution(lineup.Player2);
      value += CalculatePlayerDefenceContribution(lineup.Player3);
      value += CalculatePlayerDefenceContribution(lineup.Player4);
      value += CalculatePlayerDefenceContribution(lineup.Player5);
      value += CalculatePlayerDefenceContribution(lineup.Player6);
      value += CalculatePlayerDefenceContribution(lineup.Player7);
      value += CalculatePlayerDefenceContribution(lineup.Player8);
      value += CalculatePlayerDefenceContribution(lineup.Player9);
      value += CalculatePlayerDefenceContribution(lineup.Player10);
      value += CalculatePlayerDefenceContribution(lineup.Player11);
      
      return value / 11;
    }

    /// <summary>
    /// Finds the player's row by linear search and returns 0 when none matches.
    /// </summary>
    private double CalculatePlayerAttackContribution(Player player, int matchidx)
    {
      foreach (PlayerIndividual pi in PlayerIndividuals)
      {
        int goals = 0, scoringAttempts = 0, passes = 0, minutes = 0;

        if (player.PlayerId == pi.Id)
        {
          // The sum runs up to matchidx, so only earlier matches count, not the one predicted.
          // This relies on rows being in date order.
          for (int i = 0; i < matchidx; i++)
          {
            goals += pi.Goals[i, 1];
            scoringAttempts += pi.TotalScoringAtt[i, 1];
            passes += pi.TotalPass[i, 1];
            minutes += pi.Matches[i, 1];
          }

          // Goals weigh 1, scoring attempts one fifth and passes one twentieth, divided by minutes
          // with a floor of 1; 2 goals, 10 attempts and 200 passes over 450 minutes give (2 + 2 +
          // 10) / 450 ≈ 0.031.
          double contribution = (goals + (scoringAttempts / 5.0) + (passes / 20.0)) / Math.Max(1,minutes);
          return contribution;
        }
      }

      return 0.0;
    }

    /// <summary>
    /// Same pattern as the player rate, but attempts are divided by 1.5 and minutes are 90 per
    /// recorded match.
    /// </summary>
    private double CalculateTeamAttackContribution(Team team, int matchidx)
    {
      foreach (TeamIndividual ti in TeamIndividuals)
      {
        int goals = 0, scoringAttempts = 0, passes = 0, minutes = 0;

        if (team.TeamId == ti.Id)
        {
          for (int i = 0; i < matchidx; i++)
          {
            goals += ti.Goals[i, 1];
            scoringAttempts += ti.TotalScoringAtt[i, 1];
            passes += ti.TotalPass[i, 1];
            minutes += ti.Matches[i, 1];
          }

          // Over three earlier matches with 4 goals, 30 attempts and 1200 passes this gives (4 +
          // 20 + 60) / 270 ≈ 0.311; before any recorded match it gives 0, which makes the scale 1.
          double contribution = (goals + (scoringAttempts / 1.5) + (passes / 20.0)) / Math.Max(1,minutes);
          return contribution;
        }
      }

      return 0.0;
    }

    private double CalculatePlayerDefenceContribution(Player player)
    {
      double value = 0.0;
      
      return value;
    }

    /// <summary>
    /// Writes NaN into GoalMx itself, not a copy, so later calls to GetMatchSpecificJagsData also
    /// see these rows as unknown.
    /// </summary>
    public override JagsData GetSeasonSpecificData()
    {
      // fill values for games that havent occured
      for (int j = Constants.SIZE_OF_TRAINING_SET; j < NoMatches; j++)
      {
        // JAGS treats NaN entries as unobserved and samples them, which is how matches past the
        // training set are predicted.
        GoalMx[j, 0] = Double.NaN;
        GoalMx[j, 1] = Double.NaN;
      }
      
      JagsData jagsData = new JagsData();
      
      jagsData.Add("team", TeamMx);
      jagsData.Add("round", RoundMx);
      jagsData.Add("days", DayMx);
      jagsData.Add("goalsScored", GoalMx);
      jagsData.Add("noMatches", NoMatches);
      jagsData.Add("noRounds", NoRounds);
      jagsData.Add("noTeams", NoTeams);
      jagsData.Add("aScale", AttackScaleMx);
      
      return jagsData;
    }

    public override JagsData GetMatchSpecificJagsData(int matchNumber)
    {
      // Keeps only the first matchNumber matches, so matchNumber must be at least 1 or the NaN
      // writes below index row -1 and throw.
      Matrix<double> newGoalMx = new double[matchNumber, 2];
      Matrix<double> newTeamMx = new double[matchNumber, 2];
      Matrix<double> newRoundMx = new double[matchNumber, 2];
      Matrix<double> newDayMx = new double[NoTeams, NoRounds];

      for (int j = 0; j < matchNumber; j++)
      {
        newGoalMx[j, 0] = GoalMx[j, 0];
        newGoalMx[j, 1] = GoalMx[j, 1];
        newTeamMx[j, 0] = TeamMx[j, 0];
        newTeamMx[j, 1] = TeamMx[j, 1];
        newRoundMx[j, 0] = RoundMx[j, 0];
        newRoundMx[j, 1] = RoundMx[j, 1];
      }
      
      // The last kept match is the one being predicted; with matchNumber 200, rows 0 to 198 keep
      // their goals and row 199 is NaN.
      newGoalMx[matchNumber-1, 0] = Double.NaN;
      newGoalMx[matchNumber-1, 1] = Double.NaN;

      // The day matrix is copied whole, including rounds after the predicted match, since its size
      // does not depend on matchNumber.
      for (int j = 0; j < NoRounds; j++)
      {
        for (int i = 0; i < NoTeams; i++)
        {
          newDayMx[i, j] = DayMx[i, j];
        }
      }
      
      JagsData jagsData = new JagsData();
      jagsData.Add("team", newTeamMx);
      jagsData.Add("round", newRoundMx);
      jagsData.Add("days", newDayMx);
      jagsData.Add("goalsScored", newGoalMx);
      jagsData.Add("noMatches", matchNumber);
      jagsData.Add("noRounds", NoRounds);
      jagsData.Add("noTeams", NoTeams);
      // The attack scale matrix is passed whole, not cut down to the kept matches.
      jagsData.Add("aScale", AttackScaleMx);

      return jagsData;
    }

    /// <summary>
    /// No priors are supplied; callers receive null.
    /// </summary>
    public override JagsData GetModelPriors()
    {
      return null;
    }
  }
}
