/*
 * Declares two enums, one naming the betting models and one naming the simulation models that the
 * program can choose between.
 */
namespace FootballPredictions
{
    public enum BettingModel
    {
        FixedBet,
        FixedBetNew,
        FixedReturn,
        ProbabilityBet,
        Wallpapering,
        Wallpapering2,
        Kelly
    }

    public enum SimulationModel
    {
        DixonColes,
        DixonColesIndividual,
        RueSalvesen,
        GoalScaledRueSalvesen,
        DataIntensiveScaledAttack,
        DataIntensiveScaledAttackAndDefence,
        NoSimulation
    }
}
