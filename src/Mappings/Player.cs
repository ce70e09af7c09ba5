/*
 * NHibernate entity for a player, holding only an id and a name.
 */
namespace FootballPredictions.Mappings
{
    public class Player
    {
        #region Properties
        public virtual int PlayerId { get; set; }
        public virtual string Name { get; set; }
        #endregion
    }
}
