/*
 * Sets up the RueSalvesen dynamic goal model for the season simulator. It is a JAGS program in
 * which each team's attack and defence strengths drift from round to round and two Poisson rates
 * give the home and away goals. The constructor names the model, stores its text and registers the
 * parameters to monitor. It then calls Initialize with a new RueSalvesenPredictiveModel, whose
 * construction loads the match data from the database.
 */
using SharpJags.Jags;

namespace FootballPredictions.JAGS.RueSalvesen
{
    /// <summary>
    /// In JAGS, dgamma takes a shape and a rate, so the priors give tau a mean of 10 and precision
    /// a mean of 100. dnorm takes a precision, not a variance, so a higher precision keeps a
    /// strength closer to its previous round.
    /// </summary>
    public class RueSalvesenSimulation : SeasonSimulator
    {
        /// <summary>
        /// Initialize comes last, after the name, text and monitors are set. The predictive model
        /// is created in that call, so its database load runs once for each simulator built.
        /// </summary>
        public RueSalvesenSimulation()
        {
            // Worked through the goal model: take home attack 0.2 and defence 0.1, and away attack
            // 0 and defence -0.1, so delta is (0.3 - (-0.1)) / 2 = 0.2. With gamma 0.05, the home
            // log rate is 0.395 + 0.2 + 0.1 - 0.01 = 0.685, about 1.98 goals. The away log rate is
            // 0.098 + 0 - 0.1 + 0.01 = 0.008, about 1.01 goals.
            this.ModelDefinitionName = "RueSalvesen";
            // JAGS model text. Its data names must match the keys added by the predictive model.
            // homeGoalAvg and awayGoalAvg are added on the log scale of the goal rates. Each
            // step's precision is precision divided by 1 plus the day gap over tau: a 7-day gap
            // with tau 10 and precision 100 gives 100 / 1.7 = 58.8, so longer gaps give lower
            // precision and let strengths drift more. A positive delta means the home side is
            // stronger. Because gamma is at least 0, a positive delta lowers the home rate and
            // raises the away rate.
            this.ModelDefinitionDefinition = @"### RueSalvesen
                #############################################################################################################
                
                data {
                	# Set C^(x) and C^(y) as constants
                	# Values reported by Rue & Salvesen
                    homeGoalAvg <- 0.395
                    awayGoalAvg <- 0.098
                }
                
                model {
                	### Time model
                	#########################################################################################################
                	
                	tau ~ dgamma(10, 1)
                	precision ~ dgamma(10, 0.1)
                	
                	# Loop through all teams and all rounds
                	for(t in 1:noTeams) {
                		# Initial distribution of attack/defence strength
                		attack[t, 1] 	~ dnorm(0, precision)
                		defence[t, 1] 	~ dnorm(0, precision)
                		
                		# Evolve the attack/defense strength over time with Brownian motion (Wiener process).
                		## The parameters are normally distributed with mean equal to the parameter value of
                		## the previous round. Loss-of-memory effect provided by variance parameter.
                		for(s in 2:noRounds) {
                			
                			attack[t, s] 	~ dnorm(
                										attack[t, (s-1)], 
                										(
                											precision / (1 + (abs( days[s,t] - days[s-1,t] )) / tau)
                										)
                									)
                			
                			defence[t, s] 	~ dnorm(
                										defence[t, (s-1)], 
                										(
                											precision / (1 + (abs( days[s,t] - days[s-1,t] )) / tau)
                										)
                									)
                		}
                	}
                	
                	### Goal model
                	#########################################################################################################
                	
                	# Params:
                	## attack[t, s] / defence[t, s] = attack/defence strength for team t at given round s
                	## team[i, 1] = home team in game i 
                	## team[i, 2] = away team in game i
                	## round[i, 1] = round(round/games played so far) of home team in game i
                	## round[i, 2] = round(round/games played so far) of away team in game i
                	## goalsScored[i, 1] = goals scored by home team in game i
                	## goalsScored[i, 2] = goals scored by away team in game i
                	
                	# Give the delta-parameter some room to move
                	gamma ~ dunif(0, 0.1)
                	
                	# Loop through all games in correct order
                	for(i in 1:noMatches) {
                		
                		# delta param for psychological effect of underestimating
                		delta[i]			<-	(
                										attack[team[1, i], round[1, i]] + defence[team[1, i], round[1, i]] -
                										attack[team[2, i], round[2, i]] - defence[team[2, i], round[2, i]]
                							) / 2
                							
                		log(homeLambda[i]) 	<- 	(
                										homeGoalAvg + 
                										(
                											attack[team[1, i], round[1, i]] - 
                											defence[team[2, i], round[2, i]] -
                											gamma * delta[i]
                										)
                									)
                		
                		log(awayLambda[i]) 	<- 	(
                										awayGoalAvg + 
                										(
                											attack[team[2, i], round[2, i]] - 
                											defence[team[1, i], round[1, i]] +
                											gamma * delta[i]
                										)
                									)
                		
                        goalsScored[1, i] ~ dpois( homeLambda[i] )
                		goalsScored[2, i] ~ dpois( awayLambda[i] )
                		
                	}	
                }";

            // goalsScored is monitored so the values sampled for scores left unknown in the data
            // are recorded. attack and defence give each team's strength per round. Thin keeps one
            // sample in every THINNING, for example 1 in 10 when it is 10.
            this.JagsMonitors.Add(new JagsMonitor { ParameterName = "goalsScored", Thin = Constants.THINNING });
            this.JagsMonitors.Add(new JagsMonitor { ParameterName = "attack", Thin = Constants.THINNING });
            this.JagsMonitors.Add(new JagsMonitor { ParameterName = "defence", Thin = Constants.THINNING });

            this.Initialize(new RueSalvesenPredictiveModel());
        }
    }
}
