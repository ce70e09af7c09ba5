/*
 * Sets up a season simulator for a dynamic Dixon–Coles goal model written in the JAGS language, in
 * which each team's attack and defence drift from game to game and each attack value is multiplied
 * by an outside scale. The constructor stores the model name and text and registers three
 * monitored nodes. Only then does it call Initialize with a new predictive model, which supplies
 * the data the text reads.
 */
using SharpJags.Jags;

namespace FootballPredictions.JAGS.DixonColesDynamic
{
    /// <summary>
    /// The model text reads noGames, schedule, sortedGame and a scale indexed [round, team]. The
    /// predictive model passed to Initialize must supply data under those names, and scale
    /// multiplies each team's attack before the normalisation, so it must hold no zeros.
    /// </summary>
    public class IndividualDixonColesDynamicSimulation : SeasonSimulator
    {
        #region Public Methods
        public IndividualDixonColesDynamicSimulation() : base()
        {
            // In the text assigned next, home goals are Poisson with mean goalLambda times the
            // home attack times the away defence, and away goals add the awayDisadvantage factor
            // in (0, 1). The Dixon–Coles tau enters as a Bernoulli on the constant ones with
            // probability tau/C, so tau must stay below C = 100. rho is drawn between the largest
            // per-game lower bound and the smallest upper bound, which keeps every tau factor at
            // or above zero.
            ModelDefinitionName = "DixonColesDynamic";
            // Each team's defence and unscaled attack start uniform on (0, 1) in its first game.
            // After that they follow a random walk, each later game normal around the previous one
            // with precision 1, since JAGS dnorm takes a precision and not a variance. Each
            // round's values are summed through the running totals in tempAttack and tempDefence,
            // and every ability is multiplied by noTeams over that total, so a round's abilities
            // average 1. With three teams at 0.2, 0.3 and 0.5, the sum is 1.0 and the results are
            // 0.6, 0.9 and 1.5.
            ModelDefinitionDefinition =
@"# This is an implementation of  Dixon & Coles (1997)'s  model. 
# Note several tricks:
# 1. To make sure that the sum of alphas (here called 'attack') equal the sum of betas (here called 'defence'), 
#       I have forced both of these vectors to sum to a predefined value (== noTeams). This is OK because I have also introduced  a
#       new goalLambda parameter, which takes care of the offset. It also means that the average of all abilities of a type is 1.
# 2. The awayDisadvantage is a scaler used for the goals scored by the away-team. 
#       It is simply a multiplication constant which scales the no. goals expected by a team when they play away.
#       Even though there have been many examples of analyses where it is shown that the 
#       home/away  (dis-)advantage changes with the team, this is not used by M\{a}her, and thus not by me -- here.
# 3. Dixon&Coles introduce a tau-parameter to make draws more likely in low-scoring games (see paper).
#       This is coded using the ones-trick. The ones-trick requires an upper-bound on the value of this
#       Tau-parameter. It is called C and is declared in the data-section of this file.
# 4. This model only incorporates the STATIC part of the model described in the paper, so is a direct extension of 
#       the M\{a}her model.
#
# XY, 2012-11-24
# Extended with attack scaling by Jane Doe and John Roe 2014-02-24.
#

data {
   for (game in 1:noGames) {
        ones[game] <- 1
  }
  C <- 100
}


model {
    goalLambda ~ dgamma(1, 1)
    awayDisadvantage ~ dunif(0, 1)

    # Define temporal model
    ############################################
    for (i in 1:noTeams){  
       # First timestep
       unscaledDefence[i, sortedGame[1,i]] ~ dunif(0, 1)
       firstUnscaledAttack[i, sortedGame[1,i]] ~ dunif(0, 1)
       unscaledAttack[i,sortedGame[1,i]] <- firstUnscaledAttack[i, sortedGame[1,i]] * scale[1, i]

       # ... and the looping
       for (t in 2:noRounds) {
            unscaledDefence[i,sortedGame[t,i]] ~ dnorm(unscaledDefence[i,sortedGame[t-1,i]], 1)
            firstUnscaledAttack[i,sortedGame[t,i]] ~ dnorm(firstUnscaledAttack[i,sortedGame[t-1,i]], 1)
            unscaledAttack[i,sortedGame[t,i]] <- firstUnscaledAttack[i,sortedGame[t,i]] * scale[t, i]
       }
    }
    #Cannot take the sum of a row or column (at least could not find anything on how to do that,
    #Instead, we make a temp variable which at each point is the sum of all teams' unscaled abilities up to that point
    for(t in 1:noRounds){
        tempDefence[1, t] <- unscaledDefence[1, sortedGame[t, 1]]
        tempAttack[1, t] <- unscaledAttack[1, sortedGame[t, 1]]
        for(i in 2:noTeams){
            tempDefence[i, t] <- unscaledDefence[i, sortedGame[t, i]] + tempDefence[i-1, t]
            tempAttack[i, t] <- unscaledAttack[i, sortedGame[t, i]] + tempAttack[i-1, t]
        }
    }
    for ( i in 1:noTeams){
        for(t in 1:noRounds){
            defence[i, sortedGame[t,i]] <- noTeams * unscaledDefence[i, sortedGame[t, i]] / tempDefence[noTeams, t]
            attack[i, sortedGame[t,i]] <- noTeams * unscaledAttack[i, sortedGame[t,i]] / tempAttack[noTeams, t]
        }
    }


    # And then, the goal-model
    # Starting to loop over all games
    for (game in 1:noGames){   

        # Home team
	   	lambda[game] <- goalLambda * attack[schedule[2, game], schedule[1, game]] * defence[ schedule[4, game], schedule[3, game]] 
        #goalsScored[1, game] ~ dpois( lambda[game] * scale[schedule[1, game], schedule[2, game]] )
        goalsScored[1, game] ~ dpois( lambda[game] )
	   	
        # Away team
        mu[game]   <- awayDisadvantage * goalLambda * attack[schedule[4, game], schedule[3, game]] * defence[ schedule[2, game], schedule[1, game]] 
        #goalsScored[2, game] ~ dpois( mu[game] * scale[schedule[3, game], schedule[4, game]] )
        goalsScored[2, game] ~ dpois( mu[game] )
	
		# The stuff to define the rho
	   	lowerBound[game] <- max(     -1 /  lambda[game], -1 / mu[game] )
	   	upperBound[game] <- min(  1,  1 / (lambda[game]  * mu[game]) )
        #rho[game] ~ dunif( lowerBound[game], upperBound[game] )


	   	# Declare some variables to find the tau-scaler
	   	is0X[game] <- ifelse(goalsScored[1, game]==0,1,0)
	   	isX0[game] <- ifelse(goalsScored[2, game]==0,1,0)
	   	is1X[game] <- ifelse(goalsScored[1, game]==1,1,0)
	   	isX1[game] <- ifelse(goalsScored[2, game]==1,1,0)
	   	is00[game] <- is0X[game] * isX0[game]
	   	is01[game] <- is0X[game] * isX1[game]
	   	is10[game] <- is1X[game] * isX0[game]
	   	is11[game] <- is1X[game] * isX1[game]

        ones[game] ~ dbern( (is00[game] * ( 1 - lambda[game]*mu[game]*rho ) + 
                            is01[game] * ( 1 + lambda[game]*rho          ) + 
                            is10[game] * ( 1 + mu[game]*rho              ) + 
                            is11[game] * ( 1 - rho                       ) + 
                            1-(is00[game]+is01[game]+is10[game]+is11[game]))/C )
        
    }
    rho ~ dunif( max(lowerBound[]), min(upperBound[]) )

}";
            // goalsScored is a stochastic node, so JAGS draws values for any scores the data
            // leaves missing, and this monitor returns those draws. attack and defence return the
            // normalised abilities, indexed by team and by that team's game. Thin = 1 keeps every
            // draw.
            JagsMonitors.Add(new JagsMonitor() { ParameterName = "goalsScored", Thin = 1 });
            JagsMonitors.Add(new JagsMonitor() { ParameterName = "attack", Thin = 1 });
            JagsMonitors.Add(new JagsMonitor() { ParameterName = "defence", Thin = 1 });

            // Initialize comes last, once the name, text and monitors are set; the model passed
            // here supplies the data named in the class summary.
            Initialize(new IndividualDixonColesDynamicPredictiveModel());
        }

        #endregion
    }
}
