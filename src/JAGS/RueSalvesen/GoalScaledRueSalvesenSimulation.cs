/*
 * Configures a season simulator with a JAGS model in which each team's attack and defence drift
 * from round to round and match goals are Poisson counts. The constructor sets the model name and
 * text and registers thinned monitors for goalsScored, attack and defence. It then calls
 * Initialize with a goal-scaled predictive model. The monitored names are the prefixes the CODA
 * output handlers recognise.
 */
using FootballPredictions.Mappings;
using NHibernate.Util;
using SharpJags.Jags;

namespace FootballPredictions.JAGS.RueSalvesen
{
    public class GoalScaledRueSalvesenSimulation : SeasonSimulator
    {
        public GoalScaledRueSalvesenSimulation()
        {
            ModelDefinitionName = "IndividualRueSalvesen";
            // The data block fixes the home and away goal-level constants. Attack and defence
            // start from normal priors, and each later round is normal around the previous one
            // with precision divided by 1 + |day gap| / tau; e.g. tau 10 and a 14-day gap cut
            // precision by 2.4. Attack also adds log(scale[s, t]). Per match, delta is half the
            // home-minus-away combined strength; gamma in [0, 0.1] times delta is subtracted from
            // the home log-rate and added to the away one, e.g. 0.05 × 0.4 shifts each by 0.02.
            ModelDefinitionDefinition = @"### IndividualRueSalvesen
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
                            attack[t, s] <- unscaledattack[t, s] + log( scale[s, t] )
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

            // Each monitor is thinned by Constants.THINNING; attack is monitored as the scaled
            // value, not unscaledattack, and goalsScored is recorded for every match.
            this.JagsMonitors.Add(new JagsMonitor { ParameterName = "goalsScored", Thin = Constants.THINNING });
            this.JagsMonitors.Add(new JagsMonitor { ParameterName = "attack", Thin = Constants.THINNING });
            this.JagsMonitors.Add(new JagsMonitor { ParameterName = "defence", Thin = Constants.THINNING });

            // Initialize receives a new GoalScaledRueSalvesenPredictiveModel only after the
            // definition and monitors are in place.
            this.Initialize(new GoalScaledRueSalvesenPredictiveModel());
        }
    }
}
