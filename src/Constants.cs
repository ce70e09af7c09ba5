using System;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace FootballPredictions
{
    /// <summary>
    /// Settings read by every part of the program; the start and the tests set them before running.
    /// </summary>
    public static class Constants
    {
        // Database
        public static string DATABASE = "data/FootballPredictions.db";
        public static bool ADD_NEW_TABLE = true;
        public static bool UPDATE_DATABASE = true;

        // Stage and input files; TEXT_FILES must end in '/'
        public static string TEXT_FILES = "data/";
        public static int STAGE_ID = 1;
        public static string COUNTRY = "Norway";
        public static string LEAGUE = "Sample League";
        public static string YEAR = "2013";

        // Simulation
        public static SimulationModel SIMULATION_MODEL = SimulationModel.NoSimulation;
        public static bool SEASON_SIMULATION = true;
        public static int SIZE_OF_TRAINING_SET = 60;
        public static int SIMULATION_START_MATCH = 61;
        public static int SIMULATION_END_MATCH = 63;
        public static string BIN_PATH = "/usr/bin/";
        public static int BURN_IN = 1000;
        public static int SAMPLE_COUNT = 1000;
        public static int CHAINS = 2;
        // The output handlers only agree at 1
        public static int THINNING = 1;
        public static int SAMPLES_AFTER_THINNING = 1000;

        // Evaluation
        public static bool SIMULATE_BETS = false;
        public static BettingModel BETTING_MODEL = BettingModel.FixedBet;
        public static string BOOKMAKER_ID = "NT";
        public static double SAFETY_MARGIN = 0.0;
        public static double UNIT = 1.0;
        public static int SIMULATION_ID_TO_PLOT = 1;
        public static DateTime START_DATE_FOR_PLOTS = new DateTime(2013, 11, 1);
        public static bool GENERATE_RPS = false;

        /// <summary>
        /// Every setting as a LaTeX comment line, "% NAME = value".
        /// </summary>
        public static string StringOfConstants()
        {
            var builder = new StringBuilder();
            foreach (FieldInfo field in typeof(Constants).GetFields(BindingFlags.Public | BindingFlags.Static))
                builder.AppendLine("% " + field.Name + " = " + Convert.ToString(field.GetValue(null), CultureInfo.InvariantCulture));
            return builder.ToString();
        }
    }
}
