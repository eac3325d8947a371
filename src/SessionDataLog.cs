using UnityEngine;

[System.Serializable]
public class SessionDataLog
{
    /// <summary>
    /// All readings are optional; null means the sensor gave nothing for this sample.
    /// </summary>
    public float Timestamp;      // Temps écoulé depuis le début de la séance, en secondes
    public float? Power;           // Puissance du pédalage, en Watts
    public float? Cadence;         // Cadence du pédalage, en RPM
    public float? SpeedKMH;        // Vitesse, en KMH
    public float? DistanceKM;      // Distance parcourue, en KM
    public float? BPM;             // Fréquence cardiaque, en BPM

    public SessionDataLog(float timestamp, float? power = null, float? cadence = null, float? speedKmh = null, float? distancekm = null, float? bpm = null)
    {
        Timestamp = timestamp;
        Power = power;
        Cadence = cadence;
        SpeedKMH = speedKmh;
        DistanceKM = distancekm;
        BPM = bpm;
    }
}
