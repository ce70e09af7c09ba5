/*
 * NHibernate entity for one simulation's forecast of a match. It holds the team strengths used,
 * home, draw and away probabilities, and a betting record of stake, odds and profit.
 */
namespace FootballPredictions.Mappings
{
    public class Prediction
    {
        #region Properties
        public virtual int PredictionId { get; set; }
        public virtual Mappings.Simulation Simulation { get; set; }
        public virtual Mappings.Match Match { get; set; }
        public virtual Mappings.TeamStrength HomeStrength { get; set; }
        public virtual Mappings.TeamStrength AwayStrength { get; set; }
        public virtual Mappings.Result Result { get; set; }
        /// <summary>
        /// The three probabilities are stored as separate values; nothing here makes them sum to 1.
        /// </summary>
        public virtual double HomeProbability { get; set; }
        public virtual double DrawProbability { get; set; }
        public virtual double AwayProbability { get; set; }
        public virtual double AmountBetted { get; set; }
        public virtual Mappings.Odds OddsUsed { get; set; }
        public virtual double ProfitWithOdds { get; set; }
        #endregion
    }
}
