/*
 * Holds the built-in workouts in two forms. On each call, GetSessionByIndex builds a Session made
 * of phases that hold intervals and returns it as JSON through JsonUtility. The constructor fills
 * sessions with TrainingSessionData entries whose intervals form one flat list. The two forms
 * share ids 0, 1, 2 and 98, and for those the flat interval durations add up to the same totals as
 * the phases, while id 99 exists only in the list. All durations are in seconds, and the
 * description texts pair a resistance such as 0.85 with 85% FTP.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Plain class with no Unity base, created with new; constructing it builds the offline list right
/// away.
/// </summary>
public class DefaultSessions
{
    /// <summary>
    /// Filled by the constructor with five entries in the order 99, 98, 0, 1, 2, so an entry's
    /// position in the list does not match its id.
    /// </summary>
    public List<TrainingSessionData> sessions;

    /// <summary>
    /// Returns the JSON of the workout whose id equals index. Only 0, 1, 2 and 98 have a case; any
    /// other value, 99 included, logs an error and returns null, so callers must handle null.
    /// </summary>
    public string GetSessionByIndex(int index)
    {
        // Each case builds a new object, so every call produces a fresh JSON string and nothing is
        // cached.
        switch (index)
        {
            // FTP Workout: a 600 s warm-up, then four 480 s hard blocks at 0.85 separated by three
            // 240 s medium blocks at 0.55 (4 × 480 + 3 × 240 = 2640), then 300 s at 0.50; 600 +
            // 2640 + 300 = 3540, the session duration.
            case 0:
                var session0 = new Session
                {
                    name = "FTP Workout",
                    duration = 3540, // En secondes
                    phases = new Phase[]
                        {
                            new Phase
                            {
                                // Each phase here repeats its duration and its own effortType and
                                // resistance; of all the intervals in this session, only this
                                // warm-up one is marked isAdaptative.
                                title = "Echauffement",
                                effortType = EffortType.Easy,
                                duration = 600,
                                resistance = 0.55f,
                                intervals = new Interval[]
                                {
                                    new Interval { title = "Echauffement", effortType = EffortType.Easy, duration = 600, resistance = 0.55f, isAdaptative = true }
                                }
                            },
                            new Phase
                            {
                                title = "Travail de la FTP",
                                effortType = EffortType.Easy,
                                duration = 2640,
                                resistance = 0.55f,
                                intervals = new Interval[]
                                {
                                    new Interval { title = "hard", effortType = EffortType.Hard, duration = 480, resistance = 0.85f },
                                    new Interval { title = "medium", effortType = EffortType.Medium, duration = 240, resistance = 0.55f },
                                    new Interval { title = "hard", effortType = EffortType.Hard, duration = 480, resistance = 0.85f },
                                    new Interval { title = "medium", effortType = EffortType.Medium, duration = 240, resistance = 0.55f },
                                    new Interval { title = "hard", effortType = EffortType.Hard, duration = 480, resistance = 0.85f },
                                    new Interval { title = "medium", effortType = EffortType.Medium, duration = 240, resistance = 0.55f },
                                    new Interval { title = "hard", effortType = EffortType.Hard, duration = 480, resistance = 0.85f }
                                }
                            },
                            new Phase
                            {
                                title = "Retour au calme",
                                effortType = EffortType.Easy,
                                duration = 300,
                                resistance = 0.50f,
                                intervals = new Interval[]
                                {
                                    new Interval { title = "Retour au calme", effortType = EffortType.Easy, duration = 300, resistance = 0.50f }
                                }
                            }
                        }
                };
                // JsonUtility writes public fields, and the nested Phase and Interval objects
                // appear in the output only if their types are Unity-serializable; EffortType
                // values are written as integers.
                return JsonUtility.ToJson(session0);
            case 1:
                // Intervals: a 720 s warm-up (480 + 120 + 120), then four rounds of 60 s at 1.1,
                // 60 s at 1.3 and 120 s at 0.65 (4 × 240 = 960), then 120 s at 0.55; 720 + 960 +
                // 120 = 1800. The middle phase sets no effortType or resistance of its own, so
                // those phase fields keep their type defaults.
                var session1 = new Session
                {
                    name = "Intervals",
                    duration = 1800, // En secondes
                    phases = new Phase[]
                        {
                            new Phase
                            {
                                title = "Echauffement",
                                effortType = EffortType.Easy,
                                duration = 720,
                                resistance = 0.55f,
                                intervals = new Interval[]
                                {
                                    new Interval { title = "easy", effortType = EffortType.Easy, duration = 480, resistance = 0.55f },
                                    new Interval { title = "medium", effortType = EffortType.Medium, duration = 120, resistance = 1.0f },
                                    new Interval { title = "easy", effortType = EffortType.Easy, duration = 120, resistance = 0.65f }
                                }
                            },
                            new Phase
                            {
                                title = "Intervals",
                                duration = 960,
                                intervals = new Interval[]
                                {
                                    new Interval { title = "hard", effortType = EffortType.Hard, duration = 60, resistance = 1.1f },
                                    new Interval { title = "hard", effortType = EffortType.Hard, duration = 60, resistance = 1.3f },
                                    new Interval { title = "medium", effortType = EffortType.Medium, duration = 120, resistance = 0.65f },
                                    new Interval { title = "hard", effortType = EffortType.Hard, duration = 60, resistance = 1.1f },
                                    new Interval { title = "hard", effortType = EffortType.Hard, duration = 60, resistance = 1.3f },
                                    new Interval { title = "medium", effortType = EffortType.Medium, duration = 120, resistance = 0.65f },
                                    new Interval { title = "hard", effortType = EffortType.Hard, duration = 60, resistance = 1.1f },
                                    new Interval { title = "hard", effortType = EffortType.Hard, duration = 60, resistance = 1.3f },
                                    new Interval { title = "medium", effortType = EffortType.Medium, duration = 120, resistance = 0.65f },
                                    new Interval { title = "hard", effortType = EffortType.Hard, duration = 60, resistance = 1.1f },
                                    new Interval { title = "hard", effortType = EffortType.Hard, duration = 60, resistance = 1.3f },
                                    new Interval { title = "medium", effortType = EffortType.Medium, duration = 120, resistance = 0.65f }
                                }
                            },
                            new Phase
                            {
                                title = "Retour au calme",
                                effortType = EffortType.Easy,
                                duration = 120,
                                resistance = 0.55f,
                                intervals = new Interval[]
                                {
                                    new Interval { title = "Retour au calme", effortType = EffortType.Easy, duration = 120, resistance = 0.55f }
                                }
                            }
                        }
                };
                return JsonUtility.ToJson(session1);
            case 2:
                // Recup' Active: one phase with one interval of 2400 s at 0.5, matching the 40*60
                // entry with id 2 in the offline list.
                var session2 = new Session
                {
                    name = "Recup' Active",
                    duration = 2400, // En secondes
                    phases = new Phase[]
                        {
                            new Phase
                            {
                                title = "Recup' Active",
                                effortType = EffortType.Easy,
                                duration = 2400,
                                resistance = 0.5f,
                                intervals = new Interval[]
                                {
                                    new Interval { title = "Recup' Active", effortType = EffortType.Easy, duration = 2400, resistance = 0.5f }
                                }
                            }
                        }
                };
                return JsonUtility.ToJson(session2);
            case 98:
                // Test FTP: 900 s of warm-up, 360 s of three 60 s pairs at 0.97 and 0.55, the 1200
                // s block at 1.052 marked isAdaptative, and a 600 s cool-down (300 + 300); 900 +
                // 360 + 1200 + 600 = 3060. No phase or interval here sets effortType, so all of
                // them keep the enum's default value.
                var session98 = new Session
                {
                    name = "Test FTP",
                    duration = 3060, // En secondes
                    phases = new Phase[]
                    {
                        new Phase
                        {
                            // The phase duration is written as 300 * 3 = 900, which equals its two
                            // intervals, 300 + 600.
                            title = "Echauffement",
                            duration = 300 * 3,
                            intervals = new Interval[]
                            {
                                new Interval { title = "Really easy", duration = 300, resistance = 0.55f },
                                new Interval { title = "Easy ", duration = 600, resistance = 0.50f }
                            }
                        },
                        new Phase
                        {
                            title = "Montée en tension",
                            duration = 360,
                            intervals = new Interval[]
                            {
                                new Interval { title = "Chauffe ", duration = 60, resistance = 0.97f },
                                new Interval { title = "Récup ", duration = 60, resistance = 0.55f },
                                new Interval { title = "Chauffe ", duration = 60, resistance = 0.97f },
                                new Interval { title = "Récup ", duration = 60, resistance = 0.55f },
                                new Interval { title = "Chauffe ", duration = 60, resistance = 0.97f },
                                new Interval { title = "Récup ", duration = 60, resistance = 0.55f }
                            }
                        },
                        new Phase
                        {
                            title = "Test Cogan",
                            duration = 1200,
                            intervals = new Interval[]
                            {
                                new Interval { title = "Allez on tient. ", duration = 1200, resistance = 1.052f, isAdaptative = true }
                            }
                        },
                        new Phase
                        {
                            title = "Retour au calme",
                            duration = 600,
                            intervals = new Interval[]
                            {
                                new Interval { title = "Easy ", duration = 300, resistance = 0.55f },
                                new Interval { title = "Really easy ", duration = 300, resistance = 0.5f }
                            }
                        },
                    }
                };
                return JsonUtility.ToJson(session98);
            default:
                Debug.LogError("Aucune session définie pour l'index " + index + " !");
                return null;
        }
    }

    // ### MODE OFFLINE ###
    public DefaultSessions()
    {
        // ### MODE OFFLINE ###
        List<TrainingSessionData> localSessions = new List<TrainingSessionData>();
        // Mode Free Ride
        localSessions.Add(new TrainingSessionData
        {
            id = 99,
            cat = "offline",
            name = "Free Ride",
            duration = 0,
            description = "Pas d'entrainement programmé pour cette session. A vous changer la résistance manuellement durant toute la session.",
            intervals = new SessionIntervalData[]
            {
                new SessionIntervalData { duration = 6, resistance = 0.5f },
                new SessionIntervalData { duration = 6, resistance = 0.75f },
                new SessionIntervalData { duration = 6, resistance = 1f },
                new SessionIntervalData { duration = 6, resistance = 1.25f },
                new SessionIntervalData { duration = 6, resistance = 1.5f }
            }
        });
        // Mode Test FTP
        localSessions.Add(new TrainingSessionData
        {
            id = 98,
            cat = "offline",
            name = "Test FTP",
            duration = 0,
            description = "Testez votre FTP avec le test Coggan.",
            intervals = new SessionIntervalData[]
            {
                new SessionIntervalData { duration = 300, resistance = 0.55f },
                new SessionIntervalData { duration = 600, resistance = 0.50f },
                new SessionIntervalData { duration = 60, resistance = 0.97f },
                new SessionIntervalData { duration = 60, resistance = 0.55f },
                new SessionIntervalData { duration = 60, resistance = 0.97f },
                new SessionIntervalData { duration = 60, resistance = 0.55f },
                new SessionIntervalData { duration = 60, resistance = 0.97f },
                new SessionIntervalData { duration = 60, resistance = 0.55f },
                new SessionIntervalData { duration = 20*60, resistance = 1.052f },
                new SessionIntervalData { duration = 5*60, resistance = 0.55f },
                new SessionIntervalData { duration = 5*60, resistance = 0.50f }
            }
        });
        // Mode Travail de la FTP
        localSessions.Add(new TrainingSessionData
        {
            id = 0,
            cat = "offline",
            name = "FTP Workout",
            duration = 3540, // En secondes
            description = "Plan axé sur FTP : 4x 8min à 85% FTP puis 4min à 55% FTP",
            intervals = new SessionIntervalData[]
            {
                new SessionIntervalData { duration = 10*60, resistance = 0.55f },
                new SessionIntervalData { duration = 8*60, resistance = 0.85f },
                new SessionIntervalData { duration = 4*60, resistance = 0.55f },
                new SessionIntervalData { duration = 8*60, resistance = 0.85f },
                new SessionIntervalData { duration = 4*60, resistance = 0.55f },
                new SessionIntervalData { duration = 8*60, resistance = 0.85f },
                new SessionIntervalData { duration = 4*60, resistance = 0.55f },
                new SessionIntervalData { duration = 8*60, resistance = 0.85f },
                new SessionIntervalData { duration = 5*60, resistance = 0.50f }
            }
        });
        // Mode Intervals 1
        localSessions.Add(new TrainingSessionData
        {
            id = 1,
            cat = "offline",
            name = "Intervals 1",
            duration = 1800, // En secondes
            description = "Entraînement fractionné : 4x 1min à 110% FTP puis 1min à 130% FTP pour 2 min de repos à 65%",
            intervals = new SessionIntervalData[]
            {
                new SessionIntervalData { duration = 8*60, resistance = 0.55f },
                new SessionIntervalData { duration = 2*60, resistance = 1.0f },
                new SessionIntervalData { duration = 2*60, resistance = 0.65f },
                new SessionIntervalData { duration = 1*60, resistance = 1.1f },
                new SessionIntervalData { duration = 1*60, resistance = 1.3f },
                new SessionIntervalData { duration = 2*60, resistance = 0.65f },
                new SessionIntervalData { duration = 1*60, resistance = 1.1f },
                new SessionIntervalData { duration = 1*60, resistance = 1.3f },
                new SessionIntervalData { duration = 2*60, resistance = 0.65f },
                new SessionIntervalData { duration = 1*60, resistance = 1.1f },
                new SessionIntervalData { duration = 1*60, resistance = 1.3f },
                new SessionIntervalData { duration = 2*60, resistance = 0.65f },
                new SessionIntervalData { duration = 1*60, resistance = 1.1f },
                new SessionIntervalData { duration = 1*60, resistance = 1.3f },
                new SessionIntervalData { duration = 2*60, resistance = 0.65f },
                new SessionIntervalData { duration = 2*60, resistance = 0.55f }
            }
        });
        // Mode Recup' Active offline
        localSessions.Add(new TrainingSessionData
        {
            id = 2,
            cat = "offline",
            name = "Recup Active",
            duration = 2400, // En secondes
            description = "40 min à 50%.",
            intervals = new SessionIntervalData[]
            {
                new SessionIntervalData { duration = 40*60, resistance = 0.5f }
            }
        });

        // The list is built in a local and assigned here once complete, and every entry uses cat
        // "offline". Entries 99 and 98 store duration 0, so any total must come from their
        // intervals: five 6 s steps from 0.5 to 1.5 in steps of 0.25 for 99, and 300 + 600 + 6 ×
        // 60 + 1200 + 300 + 300 = 3060 s for 98. For ids 0, 1 and 2 the stored duration equals the
        // interval sum (3540, 1800, 2400). Some names differ from the JSON forms (Intervals 1,
        // Recup Active), so match the two forms by id, not by name.
        sessions = localSessions;
    }
}
