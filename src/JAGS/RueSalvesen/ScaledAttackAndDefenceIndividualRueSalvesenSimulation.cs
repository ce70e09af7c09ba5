/*
 * Defines a Bayesian goal model for football in the JAGS language, chooses which sampled nodes to
 * record, and passes a predictive model to the inherited setup. Each team's attack and defence
 * strength drifts as a random walk from round to round, spreading more the more days separate
 * consecutive games. Attack is shifted by the log of a per-round scale before it enters Poisson
 * goal rates for the home and away side. The constructor assigns the name, the model text and the
 * monitors before it calls Initialize.
 */
using SharpJags.Jags;

namespace FootballPredictions.JAGS.RueSalvesen {
    public class ScaledAttackAndDefenceIndividualRueSalvesenSimulation : SeasonSimulator {
        public ScaledAttackAndDefenceIndividualRueSalvesenSimulation() {
            #region Definition

            ModelDefinitionName = "IndividualRueSalvesen";
            // The data arrays are indexed in different orders: days and aScale are round by team,
            // while team, round and goalsScored are side by match, with row 1 home and row 2 away.
            // The random-walk precision is divided by 1 plus the day gap over tau, so a 7-day gap
            // with tau 10 gives precision/1.7. Round 1 uses attack unscaled, and later rounds add
            // log(aScale), so aScale must be positive; a value of 0.9 lowers attack by about
            // 0.105. Example: home attack 0.2 and defence 0.1, away attack 0 and defence 0.1,
            // gamma 0.05 give delta 0.1, a home log rate of 0.49 (about 1.63 goals) and an away
            // log rate of 0.003.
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
                            startElevenAttack[t, s] <- attack[t, s] + log( aScale[s, t] )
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

            // Each monitor records the samples of one named node, thinned by the shared constant.
            // The data nodes aScale and goalsScored are recorded alongside the fitted strengths.
            JagsMonitors.Add(new JagsMonitor { ParameterName = "goalsScored", Thin = Constants.THINNING });
            JagsMonitors.Add(new JagsMonitor { ParameterName = "attack", Thin = Constants.THINNING });
            JagsMonitors.Add(new JagsMonitor { ParameterName = "defence", Thin = Constants.THINNING });
            JagsMonitors.Add(new JagsMonitor { ParameterName = "startElevenAttack", Thin = Constants.THINNING });
            JagsMonitors.Add(new JagsMonitor { ParameterName = "aScale", Thin = Constants.THINNING });

            #endregion

            // This call comes only after this constructor has assigned the name, the model text
            // and all five monitors.
            Initialize(new ScaledAttackAndDefenceIndividualRueSalvesenPredictiveModel());
        }
    }
}
