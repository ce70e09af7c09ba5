/*
 * Holds one player's statistics: running totals, most with names ending in SoFar, and per-match
 * tables of 380 rows by two ints each. The class has no methods, so other code fills and reads
 * every field.
 */
using FootballPredictions.Mappings;
namespace FootballPredictions.JAGS
{
    public class PlayerIndividual
    {
        public int Id { get; set; }
        /// <summary>
        /// Each table is allocated at this fixed size when the object is created.
        /// </summary>
        public int[,] Matches = new int[380,2];

        public int GoalsScoredSoFar;
        public int MinutesPlayedSoFar;
        public int[,] Goals = new int[380,2];

        public int ScoringAttSoFar;
        public int[,] TotalScoringAtt = new int[380,2];

        public int PassesSoFar;
        public int[,] TotalPass = new int[380,2];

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

    }
}
