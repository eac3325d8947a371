/*
 * Serializable data classes whose public field names mirror the API's JSON keys: a list response
 * wraps an array of sessions, each holding its intervals, while a detail response wraps one
 * session split into phases of titled intervals.
 */
using System;

[Serializable]
public class TrainingSessionData
{
    public int id;
    public string cat;
    public string name;
    public int duration;
    public string description;
    public SessionIntervalData[] intervals;
    public string licence;
    public string categorie;
    public string sub_categorie;
}

/// <summary>
/// Représente un intervalle individuel dans l'API.
/// </summary>
[Serializable]
public class SessionIntervalData
{
    /// <summary>
    /// GraphDrawer divides each duration by the sum of all durations to get the bar's share of the
    /// width.
    /// </summary>
    public int duration;
    /// <summary>
    /// GraphDrawer sets bar height to (resistance - 0.2) / 2, so 1.0 fills 0.4 of the height, and
    /// picks its colour zone from this value.
    /// </summary>
    public float resistance;
}

// ----- Réponse de l'API pour la liste -----
[Serializable]
public class ApiResponse
{
    public bool success;       // "success": true
    public TrainingSessionData[] data; // "data": [ ... ]
    public string message;     // "message"
}

// ----- Détail d'une session -----
[Serializable]
public class SessionDetailData
{
    public string name;
    public int duration;
    public PhaseData[] phases;
}

[Serializable]
public class PhaseData
{
    public string title;
    public int duration;
    public IntervalData[] intervals;
}

[Serializable]
public class IntervalData
{
    public string title;
    public int duration;
    public float resistance;
    public bool isAdaptative;
}

[Serializable]
public class SessionDetailResponse
{
    public bool success;
    public SessionDetailData data;
    public string message;
}
