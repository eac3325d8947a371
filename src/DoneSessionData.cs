/*
 * Serializable record of a finished session's summary: identifiers, start time, duration,
 * distance, power, heart-rate and speed figures, execution score and FTP estimates.
 */
using System;

[Serializable]
public class DoneSessionData
{
    public string sessionId;
    public string sessionName;
    public string start_time;
    public int duration;
    public float distance;

    public float avgPower;
    public float maxPower;
    public float avgBPM;
    public float maxBPM;
    public float avgSpeed;
    public float maxSpeed;

    public float executionScore;
    public float maxEstimatedFTP;
    public float avgEstimatedFTP;

    public DoneSessionData() { }
}
