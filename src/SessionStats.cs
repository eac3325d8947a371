/*
 * Builds an end-of-session summary from the raw logs and the finished intervals. It produces
 * averages and maxima recomputed from every log, a duration- and zone-weighted execution score,
 * and average and highest FTP estimates from intervals that qualify. All the work runs in the
 * constructor in that order, and the fields are plain public values afterwards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SessionStats
{
    public float AveragePower;
    public float MaxPower;

    public float AverageBPM;
    public float MaxBPM;

    public float AverageSpeed;
    public float MaxSpeed;

    /// <summary>
    /// Seconds from the given start time to the moment of construction, not taken from the logs.
    /// </summary>
    public float ElapsedTime;

    public float Score;

    /// <summary>
    /// Both FTP fields stay 0 unless at least one interval qualifies in EstimateFTPFromIntervals.
    /// </summary>
    public int HighestEstimatedFTP;
    public int AverageEstimatedFTP;

    public int TotalSessionDuration;
    public float TotalDistance;

    /// <summary>
    /// Rebuilds the summary from raw logs, then scores and estimates FTP from intervals; with no
    /// interval list, or an empty one, Score is 1 and the FTP fields stay 0.
    /// </summary>
    public SessionStats(DateTime startTime, List<SessionDataLog> logs, int totalSessionDuration, float totalDistance, List<IntervalComputedData> intervals, float currentFTP)
    {
        Debug.Log($"SSt - Création de SessionStats. Nbr d'intervals : {(intervals != null ? intervals.Count : 0)}");
        TotalSessionDuration = totalSessionDuration;
        TotalDistance = totalDistance;

        // logs must not be null, since the foreach in ComputeFromLogs would throw on it.
        ComputeFromLogs(startTime, logs);

        if (intervals != null)
        {
            ComputeScoresFromIntervals(intervals);
            EstimateFTPFromIntervals(currentFTP, intervals);
        }
        else
        {
            Score = 1;
        }
    }

    /// <summary>
    /// Each metric is averaged only over the logs that carry it: power in 3 of 5 logs at 200, 220
    /// and 240 W gives 220. Maxima start at 0, so with no values both average and max are 0.
    /// </summary>
    private void ComputeFromLogs(DateTime startTime, List<SessionDataLog> logs)
    {
        float totalP = 0f;
        float maxP = 0f;
        int countP = 0;

        float totalBPM = 0f;
        float maxBPM = 0f;
        int countHRM = 0;

        float totalSpeed = 0f;
        float maxSpeed = 0f;
        int countSpeed = 0;

        foreach (var l in logs)
        {
            if (l.Power != null)
            {
                Debug.Log($"SSt - ComputeFromLogs : Power has value");
                totalP += l.Power.Value;
                if (l.Power.Value > maxP)
                {
                    maxP = l.Power.Value;
                }
                countP++;
            }
            if (l.BPM != null)
            {
                Debug.Log($"SSt - ComputeFromLogs : BPM has value");
                totalBPM += l.BPM.Value;
                if (l.BPM.Value > maxBPM)
                {
                    maxBPM = l.BPM.Value;
                }
                countHRM++;
            }
            if (l.SpeedKMH != null)
            {
                Debug.Log($"SSt - ComputeFromLogs : Speed has value");
                totalSpeed += l.SpeedKMH.Value;
                if (l.SpeedKMH.Value > maxSpeed)
                {
                    maxSpeed = l.SpeedKMH.Value;
                }
                countSpeed++;
            }
        }
        AveragePower = countP > 0 ? totalP / countP : 0;
        AverageBPM = countHRM > 0 ? totalBPM / countHRM : 0;
        AverageSpeed = countSpeed > 0 ? totalSpeed / countSpeed : 0;

        Debug.Log($"SSt - ComputeFromLogs : avgP = {AveragePower}, avgBPM = {AverageBPM} & avgSpeed = {AverageSpeed}");

        // Uses the current UTC time, so constructing this later than the ride's end makes the
        // value larger than the session's duration.
        ElapsedTime = (float)(DateTime.UtcNow - startTime).TotalSeconds;
        MaxPower = maxP;
        MaxBPM = maxBPM;
        MaxSpeed = maxSpeed;

        Debug.Log($"SSt - ComputeFromLogs : maxP = {MaxPower}, maxBPM = {MaxBPM} & maxSpeed = {MaxSpeed}");
    }

    /// <summary>
    /// Calcule un score normalisé entre 0 et 1 sur la session.
    /// Chaque interval a un score ∈ [0,1].
    /// Pondération par zone cible (plus l'intensité est haute, plus elle pèse lourd).
    /// Les intervals plus longs pèsent aussi plus lourd.
    /// </summary>
    private void ComputeScoresFromIntervals(List<IntervalComputedData> intervals)
    {
        Debug.Log("SSt - Compute from intervals : Start");
        float scoreCumulDividende = 0f;
        float scoreCumulDiviseur = 0f;

        foreach (var interval in intervals)
        {
            Debug.Log($"SSt - Parcours l'interval : {interval}");

            float zoneFactorPonderation = 1f;
            switch (interval.TargetPowerZone)
            {
                case 0:
                case 1:
                    zoneFactorPonderation = 0.5f;
                    break;
                case 2:
                    zoneFactorPonderation = 1f;          // FTP weight
                    break;
                case 3:
                    zoneFactorPonderation = 1.5f;
                    break;
                case 4:
                case 5:
                    zoneFactorPonderation = 2f;          // heavy, rare -> higher weight
                    break;
                case 6:
                    zoneFactorPonderation = 1.3f;        // sprint bonus
                    break;
                default:
                    zoneFactorPonderation = 1f;
                    break;
            }
            Debug.Log($"SSt - Pondération de l'interval : zoneFactorPonderation = {zoneFactorPonderation}");

            // The weight multiplies both numerator and denominator, so it only changes each
            // interval's share. The result stays within [0,1] whenever every interval score does.
            float dividende = zoneFactorPonderation * (interval.Score * interval.Duration);
            float diviseur = zoneFactorPonderation * (interval.Duration);

            scoreCumulDividende += dividende;
            scoreCumulDiviseur += diviseur;
            Debug.Log($"SSt - Score interval = {interval.Score}. Dividende = (int: {dividende}, cumul: {scoreCumulDividende}). Diviseur = (int: {diviseur}, cumul: {scoreCumulDiviseur})");
        }

        // Example: score 0.8 over 300 s at zone 3 (450) and score 1 over 600 s at zone 1 (300)
        // give (360 + 300) / 750 = 0.88. Durations that sum to 0 score 1, as no list does.
        Score = scoreCumulDiviseur > 0 ? scoreCumulDividende / scoreCumulDiviseur : 1f;
        Debug.Log($"SSt - Score = {Score}, & en % : {(Score * 100)}. Dont : scoreCumulDividende = {scoreCumulDividende} & scoreCumulDiviseur = {scoreCumulDiviseur}");
    }

    private void EstimateFTPFromIntervals(float currentFTP, List<IntervalComputedData> intervals)
    {
        Debug.Log($"SSt - FTP en calcul : Start. Avec currentFTP = {currentFTP}.");
        float totalEstimatedFTP = 0;
        int countEstimatedFTP = 0;
        float maxEstimatedFTP = 0;

        foreach (var interval in intervals)
        {
            // An estimate counts only if it is present, comes from an interval of at least 180 s,
            // and has average power not below 75% of currentFTP. With an FTP of 250 the bar is
            // 187.5 W, so an interval averaging 180 W is skipped.
            if (interval.EstimatedFTP != null
                && interval.Duration >= 180f
                && !(interval.AvgPower < 0.75f * currentFTP))
            {
                totalEstimatedFTP += interval.EstimatedFTP.Value;
                countEstimatedFTP++;

                if (interval.EstimatedFTP > maxEstimatedFTP)
                {
                    maxEstimatedFTP = interval.EstimatedFTP.Value;
                }
            }
        }

        // If nothing qualified, the FTP fields keep their default of 0.
        if (totalEstimatedFTP > 0 && countEstimatedFTP > 0 && maxEstimatedFTP > 0)
        {
            // The cast binds to the total before dividing, so this is integer division: estimates
            // of 250.7 and 260.4 give (int)511.1 = 511, and 511 / 2 = 255.
            AverageEstimatedFTP = (int)totalEstimatedFTP / countEstimatedFTP;
            HighestEstimatedFTP = (int)maxEstimatedFTP;

            Debug.Log($"SSt - FTP en calcul : Max = {HighestEstimatedFTP} & moyenne : {totalEstimatedFTP / countEstimatedFTP}");
        }
    }
}
