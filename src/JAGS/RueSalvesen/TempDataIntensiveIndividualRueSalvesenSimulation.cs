/*
 * Configures a season simulator with a JAGS model text, the parameters to monitor, and the
 * predictive model that supplies the data. The model evolves each team's attack and defence per
 * round as a random walk whose step variance grows with the day gap between rounds. It shifts
 * attack by the log of the lineup scale and draws each side's goals from a Poisson distribution.
 * The data names in the text must match the keys the predictive model adds to its JagsData, or the
 * data will not bind to the model's nodes.
 */
using System.Web;
using SharpJags.Jags;

namespace FootballPredictions.JAGS.RueSalvesen {
    /// <summary>
    /// All setup happens in the constructor. Initialize is given a new predictive model, and that
    /// model's own constructor runs the database load and matrix build.
    /// </summary>
    public class TempDataIntensiveIndividualRueSalvesenSimulation : SeasonSimulator {
        public TempDataIntensiveIndividualRueSalvesenSimulation() {
            // Worked step: with a 7-day gap and tau 10, the random-walk precision is precision /
            // (1 + 7/10) = precision / 1.7, so a longer gap gives a wider step. homeGoalAvg and
            // awayGoalAvg are fixed in the data block and are not estimated.
            ModelDefinitionName = "IndividualRueSalvesen";
            // JAGS reads the C# matrices transposed, so indices appear as days[s,t], scale[s,t],
            // team[1,i] in the model text. Each round's attack and defence follow a random walk
            // whose precision falls as the day gap over tau grows, and attack is shifted by
            // log(scale) for the expected eleven. A team's first round uses plain attack with no
            // scale term. Goals are Poisson with log-rate from the home or away constant plus
            // attack minus opposing defence, adjusted by gamma times delta.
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
                		attack[t, 1] 	~ dnorm(0, precision)
                		defence[t, 1] 	~ dnorm(0, precision)
                        startElevenAttack[t,1] <- attack[t, 1]
                		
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
                            startElevenAttack[t, s] <- attack[t, s] + log( scale[s, t] )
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
                									startElevenAttack[team[1, i], round[1, i]] + defence[team[1, i], round[1, i]] -
                									startElevenAttack[team[2, i], round[2, i]] - defence[team[2, i], round[2, i]]
                							) / 2
                							
                		log(homeLambda[i]) 	<- 	(
                									homeGoalAvg + 
                									(
                										startElevenAttack[team[1, i], round[1, i]] - 
                										defence[team[2, i], round[2, i]] -
                										gamma * delta[i]
                									)
                								)
                		
                		log(awayLambda[i]) 	<- 	(
                									awayGoalAvg + 
                									(
                										startElevenAttack[team[2, i], round[2, i]] - 
                										defence[team[1, i], round[1, i]] +
                										gamma * delta[i]
                									)
                								)
                		
                        goalsScored[1, i] ~ dpois( homeLambda[i] )
                		goalsScored[2, i] ~ dpois( awayLambda[i] )
                		
                	}	
                }";
            // Monitored names must match node names in the model text. All three use the same
            // thinning constant.
            JagsMonitors.Add(new JagsMonitor { ParameterName = "goalsScored", Thin = Constants.THINNING });
            JagsMonitors.Add(new JagsMonitor { ParameterName = "attack", Thin = Constants.THINNING });
            JagsMonitors.Add(new JagsMonitor { ParameterName = "defence", Thin = Constants.THINNING });
            // Initialize receives the data-building model last, after the model text and monitors
            // are set.
            Initialize(new TempDataIntensiveIndividualRueSalvesenPredictiveModel());
        }
    }
}
