/*
 * Stores one player's statistics for one team match as a persistable entity and tells NHibernate
 * how to map it. PlayerMatch holds a key, two references and a flat set of counters, plus a
 * rating, flags and a position. PlayerMatchMap, once added to NHibernate's mapping configuration,
 * declares a database-generated key, maps each statistic as a simple column and links the row to a
 * Player and a TeamMatch. Those two references must point at rows that are already persisted,
 * because saving a PlayerMatch does not cascade to them.
 */
using System;
using NHibernate.Mapping.ByCode.Conformist;

namespace FootballPredictions.Mappings
{
    /// <summary>
    /// Every member is virtual so that NHibernate can build lazy-loading proxy subclasses. A
    /// non-virtual public member would make proxy validation fail when the session factory is
    /// built.
    /// </summary>
    public class PlayerMatch
    {
        /// <summary>
        /// NHibernate needs a parameterless constructor to materialize rows, so keep it even if
        /// other constructors are added.
        /// </summary>
        public PlayerMatch()
        {
        }

        /// <summary>
        /// Stays 0, the int default, until the entity is inserted, because the database assigns the
        /// value under the identity generator in PlayerMatchMap.
        /// </summary>
        public virtual int PlayerMatchId { get; set; }

        /// <summary>
        /// This reference is required because it is mapped as a non-nullable many-to-one. It must
        /// be set before the session flushes.
        /// </summary>
        public virtual Player Player { get; set; }
        public virtual TeamMatch TeamMatch { get; set; }

        public virtual bool GameStarted { get; set; }
        public virtual int MinsPlayed { get; set; }

        public virtual bool ManOfTheMatch { get; set; }
        /// <summary>
        /// Held as a double, unlike the integer counters around it, so the mapped column stores
        /// fractional values.
        /// </summary>
        public virtual double Rating { get; set; }
        public virtual String Position { get; set; }
        public virtual int FormationPlace { get; set; }
        public virtual int Saves { get; set; }
        public virtual int GoodHighClaim { get; set; }
        public virtual int PenaltySave { get; set; }
        public virtual int Goals { get; set; }
        public virtual int OwnGoals { get; set; }
        public virtual int OwnGoalAccrued { get; set; }
        public virtual int AttPenGoal { get; set; }
        public virtual int Touches { get; set; }
        public virtual int UnsuccessfulTouch { get; set; }
        public virtual int GoalAssist { get; set; }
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
        public virtual int Dispossessed { get; set; }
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
        public virtual int WonCorners { get; set; }
        public virtual int TotalThrows { get; set; }
        public virtual int PenaltyConceded { get; set; }
        public virtual int Fouls { get; set; }
        public virtual int YellowCard { get; set; }
        public virtual int RedCard { get; set; }
        public virtual int AerialWon { get; set; }
        public virtual int AerialLost { get; set; }
        public virtual int DuelWon { get; set; }
        public virtual int DuelLost { get; set; }
        public virtual int WonContest { get; set; }
        public virtual int TotalContest { get; set; }
    }

    public class PlayerMatchMap : ClassMapping<PlayerMatch>
    {
        public PlayerMatchMap()
        {
            // With identity generation the database produces the key at insert time. NHibernate
            // therefore runs the INSERT as soon as the entity is saved, to learn the id, instead
            // of deferring it until flush.
            Id(x => x.PlayerMatchId, x => x.Generator(NHibernate.Mapping.ByCode.Generators.Identity));
            // Each Property call maps one member to a column named after it by default. A
            // statistic added to PlayerMatch but not listed here is neither loaded nor saved.
            Property(x => x.GameStarted);
            Property(x => x.MinsPlayed);
            Property(x => x.ManOfTheMatch);
            Property(x => x.Rating);
            Property(x => x.Position);
            Property(x => x.FormationPlace);
            Property(x => x.Saves);
            Property(x => x.GoodHighClaim);
            Property(x => x.PenaltySave);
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
            Property(x => x.Dispossessed);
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
            Property(x => x.WonCorners);
            Property(x => x.TotalThrows);
            Property(x => x.PenaltyConceded);
            Property(x => x.Fouls);
            Property(x => x.YellowCard);
            Property(x => x.RedCard);
            Property(x => x.AerialWon);
            Property(x => x.AerialLost);
            Property(x => x.DuelWon);
            Property(x => x.DuelLost);
            Property(x => x.WonContest);
            Property(x => x.TotalContest);
            // With Cascade.None, saving or deleting a PlayerMatch leaves the Player untouched. The
            // Player must already be persistent, or the flush fails because it references a
            // transient object.
            ManyToOne(x => x.Player, m =>
            {
                m.Cascade(NHibernate.Mapping.ByCode.Cascade.None);
                // Marks the foreign key as NOT NULL, both in generated schema and in NHibernate's
                // own nullability check. As a result, a PlayerMatch without a Player cannot be
                // saved.
                m.NotNullable(true);
            });
            // The same rules apply as for Player: the TeamMatch must already exist and cannot be
            // null.
            ManyToOne(x => x.TeamMatch, m =>
            {
                m.Cascade(NHibernate.Mapping.ByCode.Cascade.None);
                m.NotNullable(true);
            });
        }
    }
}
