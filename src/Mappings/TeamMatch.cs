/*
 * Holds one team's statistics for one match and maps them to a table through NHibernate's
 * mapping-by-code. Each row joins a required team and a required match, so a match with two sides
 * gives two rows. The map class lists every statistic as a plain column named after its property.
 * The team and match are never saved through this entity, so callers must persist them first.
 */
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;

namespace FootballPredictions.Mappings
{
    /// <summary>
    /// One team's figures for a single match. Members are virtual so NHibernate can proxy the class
    /// for lazy loading.
    /// </summary>
    public class TeamMatch
    {
        public virtual int TeamMatchId { get; set; }
        public virtual Team Team { get; set; }
        public virtual Match Match { get; set; }

        /// <summary>
        /// The two fractional figures are doubles, and every other statistic is a whole-number
        /// count.
        /// </summary>
        public virtual double Rating { get; set; }
        public virtual double PossessionPercentage { get; set; }
        /// <summary>
        /// Goals and OwnGoals are separate counts, so any total built from them is left to the code
        /// that reads them.
        /// </summary>
        public virtual int Goals { get; set; }
        public virtual int OwnGoals { get; set; }
        public virtual int OwnGoalAccrued { get; set; }
        public virtual int AttPenGoal { get; set; }
        public virtual int Touches { get; set; }
        public virtual int UnsuccessfulTouch { get; set; }
        public virtual int GoalAssist { get; set; }
        /// <summary>
        /// Several statistics come in pairs, with an attempt count and a success count (TotalPass
        /// and AccuratePass, TotalContest and WonContest). A success rate is the second divided by
        /// the first, for example 450 accurate of 500 total gives 0.9. Callers must guard against a
        /// zero total.
        /// </summary>
        public virtual int TotalPass { get; set; }
        public virtual int AccuratePass { get; set; }
        public virtual int TotalThroughBall { get; set; }
        public virtual int AccurateThroughBall { get; set; }
        public virtual int TotalFinalThirdPasses { get; set; }
        public virtual int SuccessfulFinalThirdPasses { get; set; }
        public virtual int TotalAttAssist { get; set; }
        public virtual int OfftargetAttAssist { get; set; }
        public virtual int BigChanceCreated { get; set; }
        public virtual int TotalOffside { get; set; }
        public virtual int Dipossessed { get; set; }
        public virtual int TotalScoringAtt { get; set; }
        public virtual int BlockedScoringAtt { get; set; }
        public virtual int OntargetScoringAtt { get; set; }
        public virtual int ShotOffTarget { get; set; }
        public virtual int PostScoringAtt { get; set; }
        public virtual int BigChanceMissed { get; set; }
        public virtual int TotalTackle { get; set; }
        public virtual int LastManTackle { get; set; }
        public virtual int TotalClearance { get; set; }
        public virtual int EffectiveClearance { get; set; }
        public virtual int SixYardBlock { get; set; }
        public virtual int ClearanceOffLine { get; set; }
        public virtual int ErrorLeadToGoal { get; set; }
        public virtual int ErrorLeadToShot { get; set; }
        public virtual int Interception { get; set; }
        public virtual int InterceptionWon { get; set; }
        public virtual int BallRecovery { get; set; }
        public virtual int CornerTaken { get; set; }
        public virtual int TotalThrows { get; set; }
        public virtual int PenaltyConceded { get; set; }
        public virtual int FkFoulWon { get; set; }
        public virtual int FkFoulLost { get; set; }
        public virtual int YellowCard { get; set; }
        public virtual int RedCard { get; set; }
        public virtual int AerialLost { get; set; }
        public virtual int AerialWon { get; set; }
        /// <summary>
        /// DuelLost and DuelWon, and likewise AerialLost and AerialWon, count each side of a
        /// contest separately, so the total is their sum. For example, 20 won and 15 lost makes 35
        /// duels.
        /// </summary>
        public virtual int DuelLost { get; set; }
        public virtual int DuelWon { get; set; }
        public virtual int WonContest { get; set; }
        public virtual int TotalContest { get; set; }
        public virtual int PenaltySave { get; set; }
    }

    /// <summary>
    /// Every statistic needs both a property on TeamMatch and a Property line here. A property left
    /// out of this list is neither stored nor loaded.
    /// </summary>
    public class TeamMatchMap : ClassMapping<TeamMatch>
    {
        public TeamMatchMap()
        {
            // The key comes from an identity column and is assigned on insert.
            Id(x => x.TeamMatchId, m => m.Generator(Generators.Identity));

            // Column names default to the property names. Listing order has no effect, so the
            // order here may differ from the class without harm.
            Property(x => x.Rating);
            Property(x => x.PossessionPercentage);
            Property(x => x.Goals);
            Property(x => x.OwnGoals);
            Property(x => x.OwnGoalAccrued);
            Property(x => x.AttPenGoal);
            Property(x => x.Touches);
            Property(x => x.UnsuccessfulTouch);
            Property(x => x.GoalAssist);
            Property(x => x.TotalPass);
            Property(x => x.AccuratePass);
            Property(x => x.TotalThroughBall);
            Property(x => x.AccurateThroughBall);
            Property(x => x.TotalFinalThirdPasses);
            Property(x => x.SuccessfulFinalThirdPasses);
            Property(x => x.TotalAttAssist);
            Property(x => x.OfftargetAttAssist);
            Property(x => x.BigChanceCreated);
            Property(x => x.TotalOffside);
            Property(x => x.Dipossessed);
            Property(x => x.TotalScoringAtt);
            Property(x => x.BlockedScoringAtt);
            Property(x => x.OntargetScoringAtt);
            Property(x => x.ShotOffTarget);
            Property(x => x.PostScoringAtt);
            Property(x => x.BigChanceMissed);
            Property(x => x.TotalTackle);
            Property(x => x.LastManTackle);
            Property(x => x.TotalClearance);
            Property(x => x.EffectiveClearance);
            Property(x => x.SixYardBlock);
            Property(x => x.ClearanceOffLine);
            Property(x => x.ErrorLeadToGoal);
            Property(x => x.ErrorLeadToShot);
            Property(x => x.Interception);
            Property(x => x.InterceptionWon);
            Property(x => x.BallRecovery);
            Property(x => x.CornerTaken);
            Property(x => x.TotalThrows);
            Property(x => x.PenaltyConceded);
            Property(x => x.FkFoulLost);
            Property(x => x.FkFoulWon);
            Property(x => x.YellowCard);
            Property(x => x.RedCard);
            Property(x => x.WonContest);
            Property(x => x.TotalContest);
            Property(x => x.AerialLost);
            Property(x => x.AerialWon);
            Property(x => x.DuelLost);
            Property(x => x.DuelWon);
            Property(x => x.PenaltySave);
            // With no cascade and not-nullable set, the team must already be saved before this row
            // is flushed. When the schema is exported, the foreign-key column is created as NOT
            // NULL.
            ManyToOne<Team>(x => x.Team, m =>
                                         {
                                             m.Cascade(Cascade.None);
                                             m.NotNullable(true);
                                         });
            // The same rule applies to the match reference: it is required and is never saved
            // through this row.
            ManyToOne<Match>(
                x => x.Match, m =>
                              {
                                  m.Cascade(Cascade.None);
                                  m.NotNullable(true);
                              });
        }
    }
}
