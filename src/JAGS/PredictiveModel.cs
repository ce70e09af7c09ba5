/*
 * Base for the data side of a JAGS model: a subclass fills the shared team, match and matrix state
 * in AssignVariables, and SeasonSimulator asks it for per-match data, whole-season data and priors
 * to hand to each JAGS run.
 */
using System.Collections.Generic;
using MathNet.Numerics.Statistics;
using FootballPredictions.Mappings;
using NHibernate;
using NHibernate.Linq;
using SharpJags.Jags;
using SharpJags.Math;

namespace FootballPredictions.JAGS
{
    public abstract class PredictiveModel
    {
        public List<Team> Teams  = new List<Team>();
        public int NoTeams { get; set; }
        public List<Match> Matches = new List<Match>();
        public int NoMatches { get; set; }   
        public int NoRounds { get; set; }
        protected Matrix<double> TeamMx { get; set; }
        protected Matrix<double> GoalMx { get; set; }
        protected Matrix<double> RoundMx { get; set; }
        protected Matrix<double> DayMx { get; set; }

        protected long StartTime { get; set; }
        /// <summary>
        /// Subclasses fill the state above here before any Get method is used.
        /// </summary>
        public abstract void AssignVariables();
        public abstract JagsData GetSeasonSpecificData();
        public abstract JagsData GetMatchSpecificJagsData(int matchNumber);
        public abstract JagsData GetModelPriors();
    }
}
