/*
 * Builds a LaTeX table that compares betting statistics for the matches up to StartDate with those
 * after it, and writes it to a .tex file. Plot builds a header and footer, calls
 * CalculateStatistics for the rows and writes all three into one file whose name is made from
 * Stage, SimulationName and BettingStrategy. CalculateStatistics walks the inherited Bets
 * collection once, adding sums and counts into two-element field arrays (index 0 for before, index
 * 1 for after). It then turns most of the sums into averages in place and formats every row as
 * LaTeX text.
 */
using System;
using System.Linq;
using System.IO;

namespace FootballPredictions.Evaluation.Betting.Plots
{
    /// <summary>
    /// Stage, SimulationName, BettingStrategy and Bets are inherited from BettingPlot; StartDate
    /// must be set before Plot is called, or it stays at DateTime's default value.
    /// </summary>
    public class StatisticsTable : BettingPlot
    {
        /// <summary>
        /// Writes a single table file per call. The statistic fields are never cleared, so a second
        /// call on the same instance adds to the values left by the first, including averages that
        /// were already divided.
        /// </summary>
        public override void Plot() 
        {
            // The caption and column headings are built from the base-class values and StartDate.
            // Both columns print the same day.month.year with no zero padding, and the empty
            // \label{} is written exactly as it appears. The tabular has three centred columns:
            // the variable name, the value before and the value after.
            string statisticsHeader = "\\begin{table}% \n\\centering \n" +
                "\\caption{Table of statistics for stage "+ Stage +
                ", prediction model " + SimulationName + ", betting strategy " + BettingStrategy +
                "} \n\\label{} \n" +
                "\\begin{tabular}{ | c || c || c |} \n\\hline \n" +
                "Variable & Before " + StartDate.Day + "." + StartDate.Month + "." +
                StartDate.Year + " & After " + StartDate.Day + "." + StartDate.Month
                + "." + StartDate.Year + " \\\\ \n";
            // Closes the tabular and table environments opened by the header, so header, body and
            // footer must be joined in this order.
            string statisticsFooter = "\\hline \n\\end{tabular} \n\\end{table} \n";
            // CalculateStatistics fills and then overwrites the field arrays, so this call must
            // come before anything reads them.
            string statisticsBody = CalculateStatistics();
            // The path is Constants.TEXT_FILES followed by
            // JAGS/Betting/statistics_<Stage>_<SimulationName>_<BettingStrategy>.tex. This
            // StreamWriter constructor overwrites any existing file with that name, and the using
            // block flushes and closes it.
            using (StreamWriter wr = new StreamWriter(Constants.TEXT_FILES + "JAGS/Betting/statistics_" + Stage
                + "_" + SimulationName + "_" + BettingStrategy + ".tex"))
            {
                // The whole document is concatenated and written in one Write call.
                wr.Write(statisticsHeader + statisticsBody + statisticsFooter);
            }
        }

        /// <summary>
        /// Split point for the two columns: a match is counted in column 1 once its DateAndTime is
        /// later than this value.
        /// </summary>
        public DateTime StartDate {get; set;}

        /// <summary>
        /// Every statistic array has two slots, index 0 for the before column and index 1 for the
        /// after column. The Avg arrays first hold running sums over the matches, and
        /// CalculateStatistics later divides them in place.
        /// </summary>
        private double[] AvgFavoriteOdds = new double[2];
        private double[] AvgFavoriteProbability = new double[2];
        private double[] AvgHomeOdds = new double[2];
        private double[] AvgDrawOdds = new double[2];
        private double[] AvgAwayOdds = new double[2];
        private double[] AvgBookieHomeProbability = new double[2];
        private double[] AvgBookieDrawProbability = new double[2];
        private double[] AvgBookieAwayProbability = new double[2];
        private double[] AvgHomeProbability = new double[2];
        private double[] AvgDrawProbability = new double[2];
        private double[] AvgAwayProbability = new double[2];
       
        /// <summary>
        /// Sums of |1/odds − predicted probability| per outcome. AvgDistanceFromOdds is not summed;
        /// it is computed from the three per-outcome averages after the loop.
        /// </summary>
        private double[] AvgDistanceFromOdds = new double[2];
        private double[] AvgDistanceFromHomeOdds = new double[2];
        private double[] AvgDistanceFromDrawOdds = new double[2];
        private double[] AvgDistanceFromAwayOdds = new double[2];
        
        /// <summary>
        /// Sums of the odds on the outcomes that actually received a stake, overall and per
        /// outcome. They are divided by bet counts, not by match counts.
        /// </summary>
        private double[] AvgOddsOnBets = new double[2];
        private double[] AvgOddsOnHomeBets = new double[2];
        private double[] AvgOddsOnDrawBets = new double[2];
        private double[] AvgOddsOnAwayBets = new double[2];

        /// <summary>
        /// Counters. A match counts toward a bet count once for each outcome with a positive stake,
        /// so one Bet can add to several of these.
        /// </summary>
        private int[] NumberOfMatches = new int[2];
        private int[] NumberOfHomeVictories = new int[2];
        private int[] NumberOfDrawMatches = new int[2];
        private int[] NumberOfAwayVictories = new int[2];
        private int[] NumberOfHomeBets = new int[2];
        private int[] NumberOfDrawBets = new int[2];
        private int[] NumberOfAwayBets = new int[2];
        /// <summary>
        /// Counts of staked outcomes where odds × predicted probability is below 1. For example,
        /// odds 2.0 with probability 0.45 give 0.9, so that bet is counted here.
        /// </summary>
        private int[] NumberOfBetsNegExpReturn = new int[2];
        /// <summary>
        /// Counts of staked outcomes whose odds are strictly above 5; odds of exactly 5 are not
        /// counted.
        /// </summary>
        private int[] NumberOfBetsOddsGTFive = new int[2];
        private int[] NumberOfWonHomeBets = new int[2];
        private int[] NumberOfWonDrawBets = new int[2];
        private int[] NumberOfWonAwayBets = new int[2];
        private int[] NumberOfWonBetsNegExpReturn = new int[2];
        private int[] NumberOfWonBetsOddsGTFive = new int[2];

        /// <summary>
        /// Total stake per outcome, taken from BetsPlaced[0], [1] and [2]. The AvgAmountBet arrays
        /// are divided in the final loop but never added to inside the bet loop.
        /// </summary>
        private double[] AmountBetHome = new double[2];
        private double[] AmountBetDraw = new double[2];
        private double[] AmountBetAway = new double[2];
        private double[] AvgAmountBetHome = new double[2];
        private double[] AvgAmountBetDraw = new double[2];
        private double[] AvgAmountBetAway = new double[2];

        /// <summary>
        /// AvgReturn arrays are filled only by the final division of the ReturnFrom sums. The
        /// ReturnWon arrays add up bet.Return only for staked outcomes that matched the result.
        /// </summary>
        private double[] AvgReturnHomeBets = new double[2];
        private double[] AvgReturnDrawBets = new double[2];
        private double[] AvgReturnAwayBets = new double[2];
        private double[] ReturnWonHomeBets = new double[2];
        private double[] ReturnWonDrawBets = new double[2];
        private double[] ReturnWonAwayBets = new double[2];
        private double[] ReturnFromHomeBets = new double[2];
        private double[] ReturnFromDrawBets = new double[2];
        private double[] ReturnFromAwayBets = new double[2];

        /// <summary>
        /// Sums of bet.Return for the two subsets counted by NumberOfBetsNegExpReturn and
        /// NumberOfBetsOddsGTFive.
        /// </summary>
        private double[] ReturnFromBetsNegExpRet = new double[2];
        private double[] ReturnFromBetsOddsGTFive = new double[2];

        /// <summary>
        /// Two passes. The first goes over Bets and adds to the field arrays; the second divides
        /// sums by counts and formats every row into one LaTeX string. With no bets in a column,
        /// the double divisions give 0/0 = NaN, which is printed as is.
        /// </summary>
        private string CalculateStatistics()
        {
            // dateIndex is not set back to 0 inside the loop, so from the first bet whose match is
            // later than StartDate onward, every remaining bet is counted in column 1.
            int dateIndex = 0;
            foreach (Bet bet in Bets)
            {
                // CompareTo returns 1 only when the match time is later than StartDate, so a match
                // exactly at StartDate stays in the current column.
                if (bet.Match.DateAndTime.CompareTo(StartDate) == 1)
                    dateIndex = 1;
                // NumberOfMatches counts every bet, whether or not any stake was placed. It is the
                // divisor for all of the per-match averages.
                NumberOfMatches[dateIndex]++;
                AvgHomeOdds[dateIndex] += bet.Odds.HomeOdds;
                // The inverse of the odds is treated as the bookmaker's probability. For example,
                // odds of 2.5 add 0.4.
                AvgBookieHomeProbability[dateIndex] += 1.0 / bet.Odds.HomeOdds;
                AvgHomeProbability[dateIndex] += bet.Prediction.HomeProbability;
                AvgDrawOdds[dateIndex] += bet.Odds.DrawOdds;
                AvgBookieDrawProbability[dateIndex] += 1.0 / bet.Odds.DrawOdds;
                AvgDrawProbability[dateIndex] += bet.Prediction.DrawProbability;
                AvgAwayOdds[dateIndex] += bet.Odds.AwayOdds;
                AvgBookieAwayProbability[dateIndex] += 1.0 / bet.Odds.AwayOdds;
                AvgAwayProbability[dateIndex] += bet.Prediction.AwayProbability;

                // The favourite is the outcome with the lowest odds. For odds 1.8, 3.4 and 4.5,
                // the value 1.8 is added.
                AvgFavoriteOdds[dateIndex] += (new double[] {bet.Odds.HomeOdds,bet.Odds.DrawOdds,bet.Odds.AwayOdds}).Min();
                // The model's favourite probability is the highest of the three predicted
                // probabilities. It may belong to a different outcome than the bookmaker's
                // favourite.
                AvgFavoriteProbability[dateIndex] += (new double[] { bet.Prediction.HomeProbability, bet.Prediction.DrawProbability, bet.Prediction.AwayProbability }).Max();

                // For example, home odds 2.5 (0.4) against a predicted 0.45 add 0.05.
                AvgDistanceFromHomeOdds[dateIndex] += Math.Abs(1 / bet.Odds.HomeOdds - bet.Prediction.HomeProbability);
                AvgDistanceFromDrawOdds[dateIndex] += Math.Abs(1 / bet.Odds.DrawOdds - bet.Prediction.DrawProbability); 
                AvgDistanceFromAwayOdds[dateIndex] += Math.Abs(1 / bet.Odds.AwayOdds - bet.Prediction.AwayProbability); 

                // Results other than 'H', 'D' or 'A' add to no outcome count, but they are still
                // counted in NumberOfMatches.
                switch (bet.Match.Result) 
                {
                    case 'H':
                        NumberOfHomeVictories[dateIndex]++;
                        break;
                    case 'D':
                        NumberOfDrawMatches[dateIndex]++;
                        break;
                    case 'A':
                        NumberOfAwayVictories[dateIndex]++;
                        break;

                }

                // A positive stake at index 0 marks a home bet; index 1 is the draw and index 2
                // the away. The same pattern repeats below for the draw and away outcomes.
                if (bet.BetsPlaced[0] > 0)
                {
                    NumberOfHomeBets[dateIndex]++;
                    AvgOddsOnBets[dateIndex] += bet.Odds.HomeOdds; 
                    AvgOddsOnHomeBets[dateIndex] += bet.Odds.HomeOdds;
                    if (bet.Match.Result == 'H')
                    {
                        NumberOfWonHomeBets[dateIndex]++;
                        ReturnWonHomeBets[dateIndex] += bet.Return;
                    }
                    AmountBetHome[dateIndex] += bet.BetsPlaced[0];
                    // The bet's whole Return is added to each outcome it staked on. If one Bet
                    // staked on home and away, its Return appears in both sums and in the total
                    // profit twice.
                    ReturnFromHomeBets[dateIndex] += bet.Return;
                    // Negative expected return: a stake of 1 at these odds returns odds ×
                    // probability on average, which is below 1 here.
                    if (bet.Odds.HomeOdds * bet.Prediction.HomeProbability < 1)
                    {
                        NumberOfBetsNegExpReturn[dateIndex]++;
                        ReturnFromBetsNegExpRet[dateIndex] += bet.Return;
                        if (bet.Match.Result == 'H')
                            NumberOfWonBetsNegExpReturn[dateIndex]++;
                    }
                    // The long-odds subset is checked separately from the expected-return subset,
                    // so one staked outcome can be counted in both.
                    if (bet.Odds.HomeOdds > 5)
                    {
                        NumberOfBetsOddsGTFive[dateIndex]++;
                        ReturnFromBetsOddsGTFive[dateIndex] += bet.Return;
                        if (bet.Match.Result == 'H')
                            NumberOfWonBetsOddsGTFive[dateIndex]++;
                    }
                }

                // Draw branch: the same steps as the home branch, using BetsPlaced[1], DrawOdds
                // and result 'D'.
                if (bet.BetsPlaced[1] > 0)
                {
                    NumberOfDrawBets[dateIndex]++;
                    AvgOddsOnBets[dateIndex] += bet.Odds.DrawOdds;
                    AvgOddsOnDrawBets[dateIndex] += bet.Odds.DrawOdds;
                    if (bet.Match.Result == 'D')
                    {
                        NumberOfWonDrawBets[dateIndex]++;
                        ReturnWonDrawBets[dateIndex] += bet.Return;
                    }
                    AmountBetDraw[dateIndex] += bet.BetsPlaced[1];
                    ReturnFromDrawBets[dateIndex] += bet.Return;
                    if (bet.Odds.DrawOdds * bet.Prediction.DrawProbability < 1)
                    {
                        NumberOfBetsNegExpReturn[dateIndex]++;
                        ReturnFromBetsNegExpRet[dateIndex] += bet.Return;
                        if (bet.Match.Result == 'D')
                            NumberOfWonBetsNegExpReturn[dateIndex]++;
                    }
                    if (bet.Odds.DrawOdds > 5)
                    {
                        NumberOfBetsOddsGTFive[dateIndex]++;
                        ReturnFromBetsOddsGTFive[dateIndex] += bet.Return;
                        if (bet.Match.Result == 'D')
                            NumberOfWonBetsOddsGTFive[dateIndex]++;
                    }
                }

                // Away branch: the same steps as the home branch, using BetsPlaced[2], AwayOdds
                // and result 'A'.
                if (bet.BetsPlaced[2] > 0)
                {
                    NumberOfAwayBets[dateIndex]++;
                    AvgOddsOnBets[dateIndex] += bet.Odds.AwayOdds;
                    AvgOddsOnAwayBets[dateIndex] += bet.Odds.AwayOdds;
                    if (bet.Match.Result == 'A')
                    {
                        NumberOfWonAwayBets[dateIndex]++;
                        ReturnWonAwayBets[dateIndex] += bet.Return;
                    }
                    AmountBetAway[dateIndex] += bet.BetsPlaced[2];
                    ReturnFromAwayBets[dateIndex] += bet.Return;
                    if (bet.Odds.AwayOdds * bet.Prediction.AwayProbability < 1)
                    {
                        NumberOfBetsNegExpReturn[dateIndex]++;
                        ReturnFromBetsNegExpRet[dateIndex] += bet.Return;
                        if (bet.Match.Result == 'A')
                            NumberOfWonBetsNegExpReturn[dateIndex]++;
                    }
                    if (bet.Odds.AwayOdds > 5)
                    {
                        NumberOfBetsOddsGTFive[dateIndex]++;
                        ReturnFromBetsOddsGTFive[dateIndex] += bet.Return;
                        if (bet.Match.Result == 'A')
                            NumberOfWonBetsOddsGTFive[dateIndex]++;
                    }
                }

                    
               
            }
            // Divides the sums in place for both columns. After this loop, the Avg arrays hold
            // averages and no longer hold sums.
            for (int i = 0; i < 2; i++)
            {
                // Per-match averages divide by NumberOfMatches. Per-outcome bet averages divide by
                // that outcome's bet count, so a column with no home bets gets NaN in its home-bet
                // averages.
                AvgFavoriteOdds[i] = AvgFavoriteOdds[i] / NumberOfMatches[i];
                AvgFavoriteProbability[i] = AvgFavoriteProbability[i] / NumberOfMatches[i];
                // These three arrays are still zero at this point, so they stay 0, or become NaN
                // when the bet count is zero.
                AvgAmountBetHome[i] = AvgAmountBetHome[i] / NumberOfHomeBets[i];
                AvgAmountBetDraw[i] = AvgAmountBetDraw[i] / NumberOfDrawBets[i];
                AvgAmountBetAway[i] = AvgAmountBetAway[i] / NumberOfAwayBets[i];
                AvgHomeOdds[i] = AvgHomeOdds[i] / NumberOfMatches[i];
                AvgDrawOdds[i] = AvgDrawOdds[i] / NumberOfMatches[i];
                AvgAwayOdds[i] = AvgAwayOdds[i] / NumberOfMatches[i];
                AvgBookieHomeProbability[i] = AvgBookieHomeProbability[i] / NumberOfMatches[i];
                AvgBookieDrawProbability[i] = AvgBookieDrawProbability[i] / NumberOfMatches[i];
                AvgBookieAwayProbability[i] = AvgBookieAwayProbability[i] / NumberOfMatches[i];
                AvgHomeProbability[i] = AvgHomeProbability[i] / NumberOfMatches[i];
                AvgDrawProbability[i] = AvgDrawProbability[i] / NumberOfMatches[i];
                AvgAwayProbability[i] = AvgAwayProbability[i] / NumberOfMatches[i];
                
                // Average Return per staked outcome. For example, returns summing to 6 over 4 home
                // bets give 1.5.
                AvgReturnHomeBets[i] = ReturnFromHomeBets[i] / NumberOfHomeBets[i];
                AvgReturnDrawBets[i] = ReturnFromDrawBets[i] / NumberOfDrawBets[i];
                AvgReturnAwayBets[i] = ReturnFromAwayBets[i] / NumberOfAwayBets[i];
                AvgDistanceFromHomeOdds[i] = AvgDistanceFromHomeOdds[i] / NumberOfMatches[i];
                AvgDistanceFromDrawOdds[i] = AvgDistanceFromDrawOdds[i] / NumberOfMatches[i];
                AvgDistanceFromAwayOdds[i] = AvgDistanceFromAwayOdds[i] / NumberOfMatches[i];

                // The summed odds are divided by the number of bets. For 4 home, 1 draw and 3 away
                // bets, they are divided by 8.
                AvgOddsOnBets[i] = AvgOddsOnBets[i] / (NumberOfHomeBets[i] + NumberOfDrawBets[i] + NumberOfAwayBets[i]);
                // Per-outcome average odds on staked outcomes. For example, home odds 2.0 and 3.0
                // on two home bets give 2.5.
                AvgOddsOnHomeBets[i] = AvgOddsOnHomeBets[i] / NumberOfHomeBets[i];
                AvgOddsOnDrawBets[i] = AvgOddsOnDrawBets[i] / NumberOfDrawBets[i];
                AvgOddsOnAwayBets[i] = AvgOddsOnAwayBets[i] / NumberOfAwayBets[i];
            }
            // Averages the three per-outcome averages with equal weight. For example, 0.05, 0.02
            // and 0.08 give 0.05. This step must run after the loop above has divided them.
            AvgDistanceFromOdds[0] = (AvgDistanceFromHomeOdds[0] + AvgDistanceFromDrawOdds[0] + AvgDistanceFromAwayOdds[0]) / 3;
            AvgDistanceFromOdds[1] = (AvgDistanceFromHomeOdds[1] + AvgDistanceFromDrawOdds[1] + AvgDistanceFromAwayOdds[1]) / 3;
            // Each row is "label & before & after \\". Averages use three decimals (F3), while the
            // total stake and total profit rows use the default double formatting. The favourite
            // odds probability row is 1 divided by the average favourite odds, not the average of
            // the inverses: odds 1.5 and 2.5 give 1/2.0 = 0.5, not 0.533. Total profit % is 100 ×
            // summed Return / summed stake, so a return of 12 on stakes of 200 prints 6.000. The
            // last six rows format integer counts with F3 as well, so 7 prints as 7.000.
            string statisticsBody = "Number of matches & " + NumberOfMatches[0] + " & " + 
                NumberOfMatches[1] + "\\\\ \n" +
                "Number of home victories & " + NumberOfHomeVictories[0] + " & " +
                NumberOfHomeVictories[1] + "\\\\ \n" +
                "Number of draws & " + NumberOfDrawMatches[0] + " & " +
                NumberOfDrawMatches[1] + "\\\\ \n" +
                "Number of away victories & " + NumberOfAwayVictories[0] + " & " +
                NumberOfAwayVictories[1] + "\\\\ \n" +
                "Avg favorite odds & " + AvgFavoriteOdds[0].ToString("F3") + " & " + AvgFavoriteOdds[1].ToString("F3") + "\\\\ \n" +
                "Avg home odds & " + AvgHomeOdds[0].ToString("F3") + " & " + AvgHomeOdds[1].ToString("F3") + "\\\\ \n" +
                "Avg draw odds & " + AvgDrawOdds[0].ToString("F3") + " & " + AvgDrawOdds[1].ToString("F3") + "\\\\ \n" +
                "Avg away odds & " + AvgAwayOdds[0].ToString("F3") + " & " + AvgAwayOdds[1].ToString("F3") + "\\\\ \n" +
                "Avg favorite odds probability & " + (1/AvgFavoriteOdds[0]).ToString("F3") + " & " + (1/AvgFavoriteOdds[1]).ToString("F3") + "\\\\ \n" +
                "Avg favorite probability & " + AvgFavoriteProbability[0].ToString("F3") + " & " + AvgFavoriteProbability[1].ToString("F3") + "\\\\ \n" +
                "Avg 1 / Home odds & " + AvgBookieHomeProbability[0].ToString("F3") + " & " + AvgBookieHomeProbability[1].ToString("F3") + "\\\\ \n" +
                "Avg home probability & " + AvgHomeProbability[0].ToString("F3") + " & " + AvgHomeProbability[1].ToString("F3") + "\\\\ \n" +
                "Avg 1 / Draw odds & " + AvgBookieDrawProbability[0].ToString("F3") + " & " + AvgBookieDrawProbability[1].ToString("F3") + "\\\\ \n" +
                "Avg draw probability & " + AvgDrawProbability[0].ToString("F3") + " & " + AvgDrawProbability[1].ToString("F3") + "\\\\ \n" +
                "Avg 1 / Away odds & " + AvgBookieAwayProbability[0].ToString("F3") + " & " + AvgBookieAwayProbability[1].ToString("F3") + "\\\\ \n" +
                "Avg away probability & " + AvgAwayProbability[0].ToString("F3") + " & " + AvgAwayProbability[1].ToString("F3") + "\\\\ \n" +
                "Avg distance from odds & " + AvgDistanceFromOdds[0].ToString("F3") + " & " + AvgDistanceFromOdds[1].ToString("F3") + "\\\\ \n" +
                "Avg distance from home odds & " + AvgDistanceFromHomeOdds[0].ToString("F3") + " & " + AvgDistanceFromHomeOdds[1].ToString("F3") + "\\\\ \n" +
                "Avg distance from draw odds & " + AvgDistanceFromDrawOdds[0].ToString("F3") + " & " + AvgDistanceFromDrawOdds[1].ToString("F3") + "\\\\ \n" +
                "Avg distance from away odds & " + AvgDistanceFromAwayOdds[0].ToString("F3") + " & " + AvgDistanceFromAwayOdds[1].ToString("F3") + "\\\\ \n" +
                "Total number of bets & " + (NumberOfHomeBets[0] + NumberOfDrawBets[0] + NumberOfAwayBets[0])
                    + " & " + (NumberOfHomeBets[1]+NumberOfDrawBets[1]+NumberOfAwayBets[1])+ "\\\\ \n" +
                "Total amount bet & " + (AmountBetHome[0] + AmountBetDraw[0] + AmountBetAway[0])
                    + " & " + (AmountBetHome[1]+AmountBetDraw[1]+AmountBetAway[1])+ "\\\\ \n" +
                "Total profit & "+ (ReturnFromHomeBets[0] + ReturnFromDrawBets[0] + ReturnFromAwayBets[0])
                    + " & " + (ReturnFromHomeBets[1]+ReturnFromDrawBets[1]+ReturnFromAwayBets[1])+ "\\\\ \n" +
                "Total profit \\% & " + (100.0 * (ReturnFromHomeBets[0] + ReturnFromDrawBets[0] + ReturnFromAwayBets[0])/
                                            (AmountBetHome[0] + AmountBetDraw[0] + AmountBetAway[0])) .ToString("F3")
                    + "\\% & " + (100.0 * (ReturnFromHomeBets[1] + ReturnFromDrawBets[1] + ReturnFromAwayBets[1])/
                                    (AmountBetHome[1] + AmountBetDraw[1] + AmountBetAway[1])).ToString("F3") + "\\% \\\\ \n" +
                "Number of home bets & " + NumberOfHomeBets[0] + " & " + NumberOfHomeBets[1]+ "\\\\ \n" +
                "Number of draw bets & " + NumberOfDrawBets[0] + " & " + NumberOfDrawBets[1]+ "\\\\ \n" +
                "Number of away bets & " + NumberOfAwayBets[0] + " & " + NumberOfAwayBets[1]+ "\\\\ \n" +
                "Number of won home bets & " + NumberOfWonHomeBets[0] + " & " + NumberOfWonHomeBets[1]+ "\\\\ \n" +
                "Number of won draw bets & " + NumberOfWonDrawBets[0] + " & " + NumberOfWonDrawBets[1]+ "\\\\ \n" +
                "Number of won away bets & " + NumberOfWonAwayBets[0] + " & " + NumberOfWonAwayBets[1]+ "\\\\ \n" +
                "Avg return home bets & " + AvgReturnHomeBets[0].ToString("F3") + " & " + AvgReturnHomeBets[1].ToString("F3")+ "\\\\ \n" +
                "Avg return draw bets & " + AvgReturnDrawBets[0].ToString("F3") + " & " + AvgReturnDrawBets[1].ToString("F3")+ "\\\\ \n" +
                "Avg return away bets & " + AvgReturnAwayBets[0].ToString("F3") + " & " + AvgReturnAwayBets[1].ToString("F3")+ "\\\\ \n" +
                "Money earned home bets & " + ReturnFromHomeBets[0].ToString("F3") + " & " + ReturnFromHomeBets[1].ToString("F3")+ "\\\\ \n" +
                "Money earned draw bets & " + ReturnFromDrawBets[0].ToString("F3") + " & " + ReturnFromDrawBets[1].ToString("F3")+ "\\\\ \n" +
                "Money earned away bets & " + ReturnFromAwayBets[0].ToString("F3") + " & " + ReturnFromAwayBets[1].ToString("F3")+ "\\\\ \n" +
                "Avg odds on bets & " + AvgOddsOnBets[0].ToString("F3") + " & " + AvgOddsOnBets[1].ToString("F3")+ "\\\\ \n" +
                "Avg odds on home bets & " + AvgOddsOnHomeBets[0].ToString("F3") + " & " + AvgOddsOnHomeBets[1].ToString("F3")+ "\\\\ \n" +
                "Avg odds on draw bets & " + AvgOddsOnDrawBets[0].ToString("F3") + " & " + AvgOddsOnDrawBets[1].ToString("F3")+ "\\\\ \n" +
                "Avg odds on away bets & " + AvgOddsOnAwayBets[0].ToString("F3") + " & " + AvgOddsOnAwayBets[1].ToString("F3")+ "\\\\ \n" +
                "Number of bets where  p*o < 1 &" + NumberOfBetsNegExpReturn[0].ToString("F3") + " & " + NumberOfBetsNegExpReturn[1].ToString("F3")+ "\\\\ \n" +
                "Number of won bets where  p*o < 1 &" + NumberOfWonBetsNegExpReturn[0].ToString("F3") + " & " + NumberOfWonBetsNegExpReturn[1].ToString("F3")+ "\\\\ \n" +
                "Profit where p*o < 1 &" + ReturnFromBetsNegExpRet[0].ToString("F3") + " & " + ReturnFromBetsNegExpRet[1].ToString("F3")+ "\\\\ \n" +
                "Number of bets o > 5 & " + NumberOfBetsOddsGTFive[0].ToString("F3") + " & " + NumberOfBetsOddsGTFive[1].ToString("F3")+ "\\\\ \n" +
                "Number of won bets o > 5 & " + NumberOfWonBetsOddsGTFive[0].ToString("F3") + " & " + NumberOfWonBetsOddsGTFive[1].ToString("F3")+ "\\\\ \n" +
                "Profit where o > 5 & " + ReturnFromBetsOddsGTFive[0].ToString("F3") + " & " + ReturnFromBetsOddsGTFive[1].ToString("F3") + "\\\\ \n";
            // Only the row text is returned; Plot adds the header and footer.
            return statisticsBody;
        }

    }
}
