/*
 * Common inputs for betting plots, which the caller sets before calling Plot; each subclass writes
 * its own figure from them.
 */
using System;
using System.Collections.Generic;

namespace FootballPredictions.Evaluation.Betting.Plots
{
    public abstract class BettingPlot
    {
        public List<Bet> Bets { get; set; }

        public String SimulationName { get; set; }

        public String BettingStrategy { get; set; }

        public int Stage { get; set; }


        public abstract void Plot();
    }
}
