using System.Collections.Generic;

using UnityEngine; 
using System.Linq;


[System.Serializable] // Pour permettre la sérialisation de la classe
public class IntervalStats
{
    public float Score; // Score de la séance
    public int HighestEstimatedFTP; // FTP le plus élevé
    public int AverageEstimatedFTP; // FTP moyen    

    public IntervalStats(List<IntervalComputedData> intervals, float currentFTP){
        Debug.Log($"SSt - Création de SessionStats. Nbr d'intervals : {intervals?.Count}");
        if (intervals != null && intervals.Count > 0){
            // CALCULS DES SCORES 
            ComputeScoresFromIntervals(intervals);
            // CALCUL DES FTP ESTIMES PAR INTERVALS
            EstimateFTPFromIntervals(currentFTP, intervals);
            
        } else {
            // No interval list, or an empty one, yields a full score of 1 with both threshold fields left at 0.
            Score = 1f;
        }
    }

    void ComputeScoresFromIntervals(List<IntervalComputedData> intervals){        
        Debug.Log("SSt - Compute from intervals : Start");
        float scoreCumulDividende = 0f;
        float scoreCumulDiviseur = 0f;

        // Itération sur les intervals
        foreach (IntervalComputedData interval in intervals){
            Debug.Log($"SSt - Parcours l'interval : {interval}");
            // Initialiser le coefficient de pondération de l'interval
            float zoneFactorPonderation = 1f;

            // coefficient de pondération selon zone de l'interval : + (durab) = + (zone)
            switch (interval.TargetPowerZone)
            {
                case 0: case 1:
                    zoneFactorPonderation = 0.5f;
                    break;
                case 2:
                    zoneFactorPonderation = 1f;
                    break;
                case 3:
                    zoneFactorPonderation = 1.5f;
                    break;
                case 4 : case 5: // Zone 4 et 5
                    zoneFactorPonderation = 2f;
                    break;
                case 6:
                    zoneFactorPonderation = 1.3f;
                    break;
                default:
                    zoneFactorPonderation = 1f;
                    break;
            }
            
            Debug.Log($"SSt - Pondération de l'interval : zoneFactorPonderation = {zoneFactorPonderation}");
            // Application du facteur de zone an score de l'interval
            float intFactorDividende = zoneFactorPonderation * (interval.Score * interval.Duration); 
            float intFactorDiviseur = zoneFactorPonderation * interval.Duration;
                
            // calcul du score pondéré pour ce pwr
            scoreCumulDividende += intFactorDividende; 
            scoreCumulDiviseur += intFactorDiviseur;
            Debug.Log($"SSt - Score interval = {interval.Score}. Dividende = (int: {intFactorDividende}, cumul: {scoreCumulDividende}). Diviseur = (int: {intFactorDiviseur}, cumul: {scoreCumulDiviseur})");

        }

        // A list whose durations sum to 0 scores 1, as no list does.
        float weightedScore = scoreCumulDiviseur > 0 ? scoreCumulDividende / scoreCumulDiviseur : 1f;
        // Assigner le score final de la session
        Score = weightedScore;

        Debug.Log($"SSt - Score = {Score}, & en % : {Score*100}. Dont : scoreCumulDividende = {scoreCumulDividende} & scoreCumulDiviseur = {scoreCumulDiviseur}");
    }

    void EstimateFTPFromIntervals(float currentFTP, List<IntervalComputedData> intervals){
        Debug.Log($"SSt - FTP en calcul : Start. Avec currentFTP = {currentFTP}.");
        float cumulEstimatedFTP = 0f;
        int cumulIntervals = 0;
        float highestEstimatedFTP = 0f;
        foreach (var interval in intervals) {
            // On vérifie que l'intervalle a bien un FTP estimée
            if (interval.EstimatedFTP.HasValue && interval.Duration >= 180f) {
                // On écarte les intervalles dont la puissance moyenne est sous 75% de la FTP actuelle du rider
                if ( !(interval.AvgPower < (0.75f * currentFTP)) ){
                    cumulEstimatedFTP += interval.EstimatedFTP.Value;
                    cumulIntervals++;

                    if ( interval.EstimatedFTP > highestEstimatedFTP ){
                        highestEstimatedFTP = interval.EstimatedFTP.Value;
                    }
                }
            }
        }
        // When no interval qualifies, both threshold fields keep their default 0.
        if (cumulEstimatedFTP > 0f && cumulIntervals > 0 && highestEstimatedFTP > 0){
            // The cast applies to the sum before dividing, so integer division truncates: 625.7
            // over 2 gives 312.
            AverageEstimatedFTP = (int)cumulEstimatedFTP/cumulIntervals;
            HighestEstimatedFTP = (int)highestEstimatedFTP;
            Debug.Log($"SSt - FTP en calcul : Max = {HighestEstimatedFTP} & moyenne : {cumulEstimatedFTP / cumulIntervals}");
        }
    }
    
}
