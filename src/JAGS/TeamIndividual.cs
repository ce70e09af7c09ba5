/*
 * Holds one team's running statistics: public counters for goals, minutes, shots, passes,
 * dribbles, tackles and other defensive actions. It also has four integer tables of 380 rows and
 * two columns, allocated when the object is created whatever the number of matches.
 */
namespace FootballPredictions.JAGS
{
    public class TeamIndividual
    {
        #region Properties
        public int Id { get; set; }
        #endregion

        #region Variables        
        public int GoalsScoredSoFar;
        public int MinutesPlayedSoFar;
        public int ScoringAttSoFar;
        public int PassesSoFar;
        public int SuccessfulPassesSoFar;
        public int KeyPassesSoFar;
        public int OnTargetScoringAttSoFar;
        public int TotalThroughBallSoFar;
        public double PassingAccuracySoFar;
        public int DribblesSoFar;
        public int TotalAttAssist;
        public int TotalTackle;
        public int LastManTackle;
        public int TotalClearance;
        public int SixYardBlock;
        public int Interception;
        public int DuelWon;
        public int[,] Matches = new int[380, 2];
        public int[,] Goals = new int[380, 2];
        public int[,] TotalScoringAtt = new int[380, 2];
        public int[,] TotalPass = new int[380, 2];        
        #endregion
    }
}
