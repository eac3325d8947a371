using UnityEngine;

[System.Serializable] // Pour permettre la sérialisation de la classe
public class IntervalComputedData
{
    public int TargetPower; // Puissance cible 
    public int TargetPowerZone; // Zone de la puissance cible
    public float lowerBound; // borne inférieure : 90% de la limite basse de la zone cible
    public float upperBound; // borne supérieure : 110% de la limite haute de la zone cible
    public float Duration; // Durée totale de l'intervalle en secondes
    public float Score; // Score résultant du score de puissance et de temps

    // Données calculées par l'appareil FIT
    public float? EnergyProduced = null; // (KJ) / pour Vitesse : DISTANCE PARCOURUE (m)
    public float? AvgPower = null; 
    public float? MaxPower = null;
    public float? MinPower = null;

    // Données calculées par l'application :
    public float PowerScore; // (100%) / Zone réalisé dans cet interval
    public int? RealizedPowerZone; // Zone de puissance réel ( = AvgPower -> zone)
    public float? EstimatedFTP;  

    public IntervalComputedData(int targetPower, float duration, float avgPower, float maxPower, float minPower, UserZones userZones)
    {
        TargetPower = targetPower;
        Duration = duration;
        AvgPower = avgPower;
        MaxPower = maxPower;
        MinPower = minPower;

        // Calculs basés sur la puissance cible :
        TargetPowerZone = userZones.GetZone(TargetPower);

        // Val sécurité 
        int zoneIndex = TargetPowerZone - 1; // Ajustement pour index 
        // Falls back to zone 1 when GetZone returns a zone outside zonesList, so the bound lookups
        // below cannot go out of range.
        if (zoneIndex < 0 || zoneIndex >= userZones.zonesList.Length) {
            Debug.LogError(
                $"ICD - Zone invalide: {TargetPowerZone} (index: {zoneIndex}). " +
                "Utilisation de la zone 1 par défaut."
            );
            zoneIndex = 0;
            TargetPowerZone = 1;
        }

        // Example: zone limits 150–200 W give lowerBound 135 and upperBound 220.
        upperBound = 1.1f * userZones.zonesList[zoneIndex].highPowerLimit;
        lowerBound = 0.9f * userZones.zonesList[zoneIndex].lowPowerLimit;

        // Log pour vérification des calculs
        Debug.Log($"ICD - Interval init : TargetP = {TargetPower}, Duration = {duration} & TargetPowerZone = {TargetPowerZone}");
        // Calculs basés sur la puissance moyenne de l'interval 
        PowerScore = AvgPower / TargetPower ?? default; // Note we use the null coalescing operator to set PowerScore to default if AvgPower is null.
        // AvgPower is always set by this constructor, so .Value does not throw here.
        RealizedPowerZone = userZones.GetZone((int)AvgPower.Value);
        ComputeIntervalScore();
        EstimateIntervalFTP();
    }

    void ComputeIntervalScore(){
        // Log pour vérifier les entrées
        Debug.Log("ICD - Calcul du score");
        
        // Capped at 1 so overshooting the target earns no extra score.
        if (PowerScore > 1){
            PowerScore = 1; // % de puissance sans dépassement possible
        }

        // Si la puissance moyenne obtenue était dans la Zone cible
        if ( TargetPowerZone == RealizedPowerZone ){
            Score = PowerScore; // 100 % du score de l'interval est le powerScore -> OPTIMAL
            Debug.Log($"ICD - TargetP respectée : Score = {Score} = PowerScore = {PowerScore}");
            return;
        }

        // Si la puissance moyenne était dans les +- 5% de la TargetPower
        if ( AvgPower >= TargetPower * 0.95 ){
            Score = 0.90f*PowerScore; // 90% du score de l'interval est le PowerScore
            Debug.Log($"ICD - TargetP dans +- 5% autour de la target P : Score = {Score}");
            return;
        }

        // Si la puissance moyenne était dans les +- 10% des bornes de la Zone cible
        else if ( AvgPower >= lowerBound){
            Score = 0.8f*PowerScore; 
            Debug.Log($"ICD - TargetP dans +- 10% autour de la zone P : Score = {Score}");
            return;
        }

        // Si la puissance moyenne n'était pas proche de la TargetPower
        Score = 0;
        Debug.Log($"ICD - Power hors zone : Score = {Score}");
    }

    void EstimateIntervalFTP(){
        float FTPCoeff;
        if( Duration <= 60 ){ // 1 min, coeff à 0.7
            FTPCoeff = 0.7f;
        } else if ( Duration <= 180 ){ // 2 min (2:30 m), coeff à 0.80
            FTPCoeff = 0.80f;
        } else if ( Duration <= 300 ){ // 5 min
            FTPCoeff = 0.84f;
        } else if ( Duration <= 480 ){ // 8 min
            FTPCoeff = 0.90f;
        } else if ( Duration <= 1200 ){ // 20 min
            FTPCoeff = 0.95f;
        } else if ( Duration <= 2400 ){ // 40 min
            FTPCoeff = 0.98f;          
        } else if ( Duration <= 3600 ){ // 1h
            FTPCoeff = 1;
        } else { 
            FTPCoeff = 1.02f;
        }
        // Example: 5 min (300 s) and 250 W average give 0.84 × 250 = 210.
        if (AvgPower.HasValue) {
            EstimatedFTP = FTPCoeff * AvgPower;
        }
        Debug.Log($"ICD - Estimate FTP = {EstimatedFTP}, en sachant : coeff = {FTPCoeff} & AvgPower = {AvgPower}");
    }
}
