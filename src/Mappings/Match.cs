/*
 * NHibernate entity for one match: stage, both teams, kick-off time, goals and a one-character
 * result. Its properties are virtual so NHibernate can proxy them.
 */
using System;

namespace FootballPredictions.Mappings
{
    public class Match
    {
        #region Properties
        public virtual int MatchId { get; set; }
        public virtual Stage Stage { get; set; }
        public virtual Team HomeTeam { get; set; }
        public virtual Team AwayTeam { get; set; }
        public virtual DateTime DateAndTime { get; set; }
        public virtual int HomeGoals { get; set; }
        public virtual int AwayGoals { get; set; }
        public virtual char Result { get; set; }
        #endregion
    }
}
