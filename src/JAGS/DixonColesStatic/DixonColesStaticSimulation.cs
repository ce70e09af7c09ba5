/*
 * Sets up a season simulator with a static JAGS model, in which each team has one attack and one
 * defence strength for the whole season. The constructor sets the model name and text and asks
 * JAGS to record goalsScored, attack and defence, thinned by Constants.THINNING. It then calls
 * Initialize with a DixonColesStaticPredictiveModel. HandleOutput passes the Model member on to
 * JAGSOutputHandlerStatic.
 */
using System.Dynamic;
using System.Net.Http;
using System.Web;
using FootballPredictions.DataHandling.JAGSOutputHandlers;
using FootballPredictions.Mappings;
using SharpJags.Jags;
using Newtonsoft.Json;
using System.Dynamic;
using NHibernate;

namespace FootballPredictions.JAGS.DixonColesStatic
{
    public class DixonColesStaticSimulation : SeasonSimulator
    {
        /// <summary>
        /// The model text uses noTeams, noGames and schedule without defining them, so they must be
        /// supplied as data; schedule[1, game] is the home team and schedule[2, game] the away
        /// team. Attack and defence start as U(0,1) draws and are rescaled to sum to noTeams, so
        /// with 20 teams they average 1.
        /// </summary>
        public DixonColesStaticSimulation()
        {
            ModelDefinitionName = "DixonColes";
            // Home goals are Poisson with mean goalLambda × home attack × away defence, for
            // example 1.4 × 1.2 × 0.9 = 1.512, and away goals also multiply by awayDisadvantage in
            // (0,1). A tau factor built on one shared rho changes the likelihood of 0-0, 0-1, 1-0
            // and 1-1 scores and is 1 for every other score. It enters through the observed
            // ones[game] = 1, with success chance tau / C, where C = 100 bounds tau so the chance
            // stays a valid probability. rho is bounded by the tightest of the per-game lowerBound
            // and upperBound values.
            ModelDefinitionDefinition =
                "# This is an implementation of  Dixon & Coles (1997)'s  model. \r\n" +
                "# Note several tricks:\r\n" +
                "# 1. To make sure that the sum of alphas (here called 'attack') equal the sum of betas (here called 'defence'), \r\n" +
                "#       I have forced both of these vectors to sum to a predefined value (== noTeams). This is OK because I have also introduced  a\r\n" +
                "#       new goalLambda parameter, which takes care of the offset. It also means that the average of all abilities of a type is 1.\r\n" +
                "# 2. The awayDisadvantage is a scaler used for the goals scored by the away-team. \r\n" +
                "#       It is simply a multiplication constant which scales the no. goals expected by a team when they play away.\r\n" +
                "#       Even though there have been many examples of analyses where it is shown that the \r\n" +
                "#       home/away  (dis-)advantage changes with the team, this is not used by M\\{a}her, and thus not by me -- here.\r\n" +
                "# 3. Dixon&Coles introduce a tau-parameter to make draws more likely in low-scoring games (see paper).\r\n" +
                "#       This is coded using the ones-trick. The ones-trick requires an upper-bound on the value of this\r\n" +
                "#       Tau-parameter. It is called C and is declared in the data-section of this file.\r\n" +
                "# 4. This model only incorporates the STATIC part of the model described in the paper, so is a direct extension of \r\n" +
                "#       the M\\{a}her model.\r\n" +
                "#\r\n" +
                "# XY, 2012-11-24\r\n" +
                "#\r\n" +
                "\r\n" +
                "data {\r\n" +
                "   for (game in 1:noGames) {\r\n" +
                "        ones[game] <- 1\r\n" +
                "  }\r\n" +
                "  C <- 100\r\n" +
                "}\r\n" +
                "\r\n" +
                "\r\n" +
                "model {\r\n" +
                "    goalLambda ~ dgamma(1, 1)\r\n" +
                "    awayDisadvantage ~ dunif(0, 1)\r\n" +
                "\r\n" +
                "    # UNscaled abilities\r\n" +
                "    for (i in 1:noTeams){\r\n" +
                "       # unscaled abblities\r\n" +
                "       unscaledDefence[i] ~ dunif(0,1)\r\n" +
                "       unscaledAttack[i]  ~ dunif(0,1)\r\n" +
                "    }\r\n" +
                "\r\n" +
                "    # SCALED abilities\r\n" +
                "    for (i in 1:noTeams){       \r\n" +
                "       defence[i] <-  noTeams * unscaledDefence[i] / sum(unscaledDefence)\r\n" +
                "       attack[i]  <-  noTeams * unscaledAttack[i]  / sum(unscaledAttack)\r\n" +
                "    }\r\n" +
                "\r\n" +
                "    # And then, the goal-model\r\n" +
                "    # Starting to loop over all games\r\n" +
                "    for (game in 1:noGames){   \r\n" +
                "\r\n" +
                "        # Home team\r\n" +
                "\t   \tlambda[game] <- goalLambda * attack[schedule[1, game]] * defence[ schedule[2, game] ] \r\n" +
                "        goalsScored[1, game] ~ dpois( lambda[game] )\r\n" +
                "\t   \t\r\n" +
                "        # Away team\r\n" +
                "        mu[game]   <- awayDisadvantage * goalLambda * attack[schedule[2, game]] * defence[ schedule[1, game] ] \r\n" +
                "   \t\tgoalsScored[2, game] ~ dpois( mu[game] )\r\n" +
                "\t\r\n" +
                "\t\t# The stuff to define the rho\r\n" +
                "\t   \tlowerBound[game] <- max(     -1 /  lambda[game], -1 / mu[game] )\r\n" +
                "\t   \tupperBound[game] <- min(  1,  1 / (lambda[game]  * mu[game]) )\r\n" +
                "    \t#rho[game] ~ dunif( lowerBound[game], upperBound[game] )\r\n" +
                "\r\n" +
                "\r\n" +
                "\t   \t# Declare some variables to find the tau-scaler\r\n" +
                "\t   \tis0X[game] <- ifelse(goalsScored[1, game]==0,1,0)\r\n" +
                "\t   \tisX0[game] <- ifelse(goalsScored[2, game]==0,1,0)\r\n" +
                "\t   \tis1X[game] <- ifelse(goalsScored[1, game]==1,1,0)\r\n" +
                "\t   \tisX1[game] <- ifelse(goalsScored[2, game]==1,1,0)\r\n" +
                "\t   \tis00[game] <- is0X[game] * isX0[game]\r\n" +
                "\t   \tis01[game] <- is0X[game] * isX1[game]\r\n" +
                "\t   \tis10[game] <- is1X[game] * isX0[game]\r\n" +
                "\t   \tis11[game] <- is1X[game] * isX1[game]\r\n" +
                "\r\n" +
                "        ones[game] ~ dbern( (is00[game] * ( 1 - lambda[game]*mu[game]*rho ) + \r\n" +
                "                            is01[game] * ( 1 + lambda[game]*rho          ) + \r\n" +
                "                            is10[game] * ( 1 + mu[game]*rho              ) + \r\n" +
                "                            is11[game] * ( 1 - rho                       ) + \r\n" +
                "                            1-(is00[game]+is01[game]+is10[game]+is11[game]))/C )\r\n" +
                "        \r\n" +
                "    }\r\n" +
                "    rho ~ dunif( max(lowerBound[]), min(upperBound[]) )\r\n" +
                "}";

            // These names match nodes in the model text, and each monitor keeps every
            // Constants.THINNING-th sample.
            JagsMonitors.Add(new JagsMonitor { ParameterName = "goalsScored", Thin = Constants.THINNING });
            JagsMonitors.Add(new JagsMonitor { ParameterName = "attack", Thin = Constants.THINNING });
            JagsMonitors.Add(new JagsMonitor { ParameterName = "defence", Thin = Constants.THINNING });

            // Initialize is called last, once the model definition and the monitors above are in
            // place.
            Initialize(new DixonColesStaticPredictiveModel());
        }

        public void HandleOutput()
        {
            new JAGSOutputHandlerStatic(Model);
        }
    }
}
