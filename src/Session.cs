using System;

/// <summary>
/// Intensité d'une phase ou d'un intervalle. JsonUtility writes it as its number.
/// </summary>
public enum EffortType
{
    Easy,
    Medium,
    Hard
}

/// <summary>
/// A structured workout as SessionManager plays it: phases of intervals, durations in seconds,
/// resistances as fractions of FTP. Public fields only, so JsonUtility round-trips it.
/// </summary>
[Serializable]
public class Session
{
    public string name;
    public int duration;
    public Phase[] phases;
}

[Serializable]
public class Phase
{
    public string title;
    public EffortType effortType;
    public int duration;
    public float resistance;
    public Interval[] intervals;
}

[Serializable]
public class Interval
{
    public string title;
    public EffortType effortType;
    public int duration;
    public float resistance;
    public bool isAdaptative;
}
