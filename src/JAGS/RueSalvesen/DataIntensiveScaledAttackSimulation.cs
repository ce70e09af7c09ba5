namespace FootballPredictions.JAGS.RueSalvesen
{
    /// <summary>
    /// Simulator whose model shifts only attack by log(ascale); defence drifts unscaled. No dscale
    /// value is read.
    /// </summary>
    public class DataIntensiveScaledAttackSimulation : SeasonSimulator
    {
        public DataIntensiveScaledAttackSimulation()
        {
            // This name must stay distinct from the attack-and-defence model's name.
            ModelDefinitionName = "DataIntensiveRueSalvesenV2";
            // Attack steps from the previous round's unscaledattack, so the scale shift of one
            // round does not carry into the next. Example: with ascale 2, log(2) = 0.69 is added
            // only to that round's attack. The step precision falls as the day gap between a
            // team's rounds grows, and equal days keep precision itself. ascale must be positive
            // for log to be defined. Matches index team, round and goalsScored as [side, i], with
            // row 1 for home and row 2 for away, despite the [i, side] notation in the parameter
            // notes. gamma is limited to [0, 0.1], so the underdog adjustment to the log rate is
            // at most a tenth of delta.
            ModelDefinitionDefinition = @"### DataIntensiveRueSalvesenV2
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
                		defence[t, 1] 	~ dnorm(0, precision)
                        attack[t,1] <- unscaledattack[t, 1]
                		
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
                			
                			defence[t, s] 	~ dnorm(
                						defence[t, (s-1)], 
                						(
                							precision / (1 + (abs( days[s,t] - days[s-1,t] )) / tau)
                						)
                					)
                            attack[t, s] <- unscaledattack[t, s] + log( ascale[s, t] )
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

            // The monitored names must match the node names in the model text above.
            this.JagsMonitors.Add(new SharpJags.Jags.JagsMonitor() { ParameterName = "goalsScored", Thin = Constants.THINNING });
            // The monitored attack includes the log(ascale) shift. The raw unscaledattack is not
            // monitored.
            this.JagsMonitors.Add(new SharpJags.Jags.JagsMonitor() { ParameterName = "attack", Thin = Constants.THINNING });
            // Defence here is a stochastic node, so its monitored values carry no scaling.
            this.JagsMonitors.Add(new SharpJags.Jags.JagsMonitor() { ParameterName = "defence", Thin = Constants.THINNING });

            // This runs after the definition and monitors are set, so Initialize sees them.
            Initialize(new DataIntensiveRueSalvesenPredictiveModel());
        }
    }
}
