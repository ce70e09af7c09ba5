/*
 * Sets up a season simulator with a JAGS model. In it, each team's attack and defence follow a
 * random walk from round to round. Each value is then shifted by a per-round log scale before it
 * sets the Poisson goal rates. The constructor sets the model name and text, adds three thinned
 * monitors, and then calls Initialize with a predictive model, so the name, text and monitors are
 * all set when Initialize runs.
 */
namespace FootballPredictions.JAGS.RueSalvesen
{
    /// <summary>
    /// Unlike DataIntensiveScaledAttackSimulation, defence also gets a log(dscale) shift. Both
    /// walks step from the unscaled values, so a round's attack or defence shift affects only that
    /// round and does not carry into the next.
    /// </summary>
    public class DataIntensiveScaledAttackAndDefenceSimulation : SeasonSimulator
    {
        public DataIntensiveScaledAttackAndDefenceSimulation()
        {
            // Worked goal rates: say the home attack is 0.3 and defence 0.2, the away attack is
            // 0.1 and defence 0.0, and gamma is 0.05. Then delta is (0.5 - 0.1) / 2 = 0.2. The
            // home log rate is 0.395 + 0.3 - 0.0 - 0.01 = 0.685, a rate of about 1.98 goals. The
            // away log rate is 0.098 + 0.1 - 0.2 + 0.01 = 0.008, about 1.01 goals. A higher
            // defence lowers the opponent's rate, and gamma moves a little rate from the stronger
            // side to the weaker one.
            ModelDefinitionName = "DataIntensiveRueSalvesenAttDefScale";
            // In the model, the precision of each step from one round to the next is precision /
            // (1 + abs(days gap) / tau). So a long gap gives a small precision and lets strength
            // drift more. Example: a 7 day gap with tau 10 and precision 100 gives precision 58.8.
            // Two rounds on the same day keep precision itself. A scale value
            // of zero or less makes log undefined, so ascale and dscale must be positive.
            ModelDefinitionDefinition = @"### DataIntensiveRueSalvesenAttDefScale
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
                		unscaledattack[t, 1] 	~ dnorm(0, precision)
                		unscaleddefence[t, 1] 	~ dnorm(0, precision)
                        attack[t, 1] <- unscaledattack[t, 1]
                        defence[t, 1] <- unscaleddefence[t, 1]
                		
                		# Evolve the attack/defense strength over time with Brownian motion (Wiener process).
                		## The parameters are normally distributed with mean equal to the parameter value of
                		## the previous round. Loss-of-memory effect provided by variance parameter.
                		for(s in 2:noRounds) {
                			
                			unscaledattack[t, s] 	~ dnorm(
                						unscaledattack[t, (s-1)], 
                						(
                							precision / (1 + (abs( days[s,t] - days[s-1,t] )) / tau)
                						)
                					)
                			
                			unscaleddefence[t, s] 	~ dnorm(
                						unscaleddefence[t, (s-1)], 
                						(
                							precision / (1 + (abs( days[s,t] - days[s-1,t] )) / tau)
                						)
                					)
                            attack[t, s] <- unscaledattack[t, s] + log( ascale[s, t] )
                            defence[t, s] <- unscaleddefence[t, s] + log( dscale[s, t] )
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
                		delta[i]		<-	(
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

            // JAGS samples any goalsScored entry passed in as missing, so monitoring this node
            // gives draws of predicted scores for those matches. Observed entries just repeat the
            // data.
            this.JagsMonitors.Add(new SharpJags.Jags.JagsMonitor() { ParameterName = "goalsScored", Thin = Constants.THINNING });
            // This monitors attack after the log(ascale) shift, not unscaledattack.
            this.JagsMonitors.Add(new SharpJags.Jags.JagsMonitor() { ParameterName = "attack", Thin = Constants.THINNING });
            // This monitors defence after the log(dscale) shift, not unscaleddefence.
            this.JagsMonitors.Add(new SharpJags.Jags.JagsMonitor() { ParameterName = "defence", Thin = Constants.THINNING });

            // Each new simulator is given its own new DataIntensiveRueSalvesenPredictiveModel
            // instance.
            Initialize(new DataIntensiveRueSalvesenPredictiveModel());
        }
    }
}
