/*
 * NHibernate entity for one bookmaker's home, draw and away odds on one match.
 */
namespace FootballPredictions.Mappings
{
    public class Odds
    {
        #region Properties
        public virtual int OddsId { get; set; }
        public virtual double HomeOdds { get; set; }
        public virtual double DrawOdds { get; set; }
        public virtual double AwayOdds{ get; set; }

        public virtual Match Match { get; set; }
        public virtual Bookmaker Bookmaker { get; set; }
        #endregion
    }
}
