/*
 * Drives one training session's screen through its states. Start wires the buttons, finds the
 * persistent Navigation and DataComputationManager, localizes the texts and sets the panels for
 * the session type. Starting creates a fresh SessionData; while the status is EnCours, Update
 * advances the elapsed time, appends a sample of live metrics at a fixed interval and refreshes
 * the running averages. Stopping, or a recorded ascent time, moves the status to Terminee and runs
 * a coroutine that computes stats on a worker task and then fills the end-screen labels. Going
 * back to the menu checks the Strava connection outside demo mode, posts the stats and loads the
 * menu scene.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Threading.Tasks;
using TMPro;
public class SessionLifeCycle : MonoBehaviour
{
    [Header("Session")]
    public TextMeshProUGUI sessionTitle;
    public GameObject startItem;
    public UnityEngine.UI.Button startButton;
    /// <summary>
    /// Current lifecycle state. Update, UpdatePlayButtonDisplay and UpdateDisplayMenusItems all
    /// branch on it, so every transition here is followed by one or both of the display methods.
    /// </summary>
    public SessionStatus sessionStatus;
    public TextMeshProUGUI sessionTimer;
    public TextMeshProUGUI sessionStatsAveragePower;
    public TextMeshProUGUI sessionStatsAverageSpeed;
    public TextMeshProUGUI sessionStatsAverageHeartRate;
    [Header("Logging")]
    [SerializeField] private float logIntervalSeconds = 1f;

    [Header("Menu")]
    public UnityEngine.UI.Button openMenuButton;
    public GameObject menuObject;
    public UnityEngine.UI.Button closeMenuButton;
    public GameObject ActionsDuringTraining;
    public GameObject ActionsAfterTraining;
    public UnityEngine.UI.Button pauseButton;
    public UnityEngine.UI.Button resumeButton;
    public UnityEngine.UI.Button stopButton;
    public UnityEngine.UI.Button backtomenu;
    public UnityEngine.UI.Button continueToFreeride;

    [Header("End Item")]
    public GameObject endItem;

    [Header("BackToMenuSteps")]
    public GameObject endSteps;
    public GameObject step1Strava;
    public UnityEngine.UI.Button ignoreStrava;
    public GameObject endLoader;

    [Header("Durée de session")]
    private float totalSessionTime = 0f;
    /// <summary>
    /// Set only by CompleteSessionWithAscentTime. It makes the timer and the end screen show
    /// finalAscentSeconds, and makes the end screen show elevation gain instead of the score.
    /// </summary>
    private bool hasFinalAscentTime = false;
    private float finalAscentSeconds = 0f;
    private float finalDplus = 0f;

    [Header("Spécifique FTP Workout")]
    public GameObject leftPanel;
    public GameObject topBar;
    public GameObject topBarEffort;
    public GameObject manualTargetPowerManager;
    public GameObject stepsDisplay;
    public GameObject freeRideDisplay;
    /// <summary>
    /// Once ContinueFreeriding sets it, UpdateDisplayMenusItems takes the free-ride layout whatever
    /// the session type is.
    /// </summary>
    public bool continueFreeriding = false;

    [Header("Trads")]
    public TextMeshProUGUI disclaimerTitle;
    public TextMeshProUGUI disclaimerContent;
    public TextMeshProUGUI disclaimenConsent;
    [Header("Refs")]
    public SessionData sessionData;
    private Navigation navigationManager;
    private DataComputationManager dataComputationManager;

    /// <summary>
    /// States in the order a session normally passes through them: Initialisation, then EnCours,
    /// EnPause and EnCours again as often as needed, then Terminee. The numbers are explicit, so
    /// reordering the members keeps their values.
    /// </summary>
    public enum SessionStatus
    {
        Initialisation = 0,
        Initialisee = 1,
        EnCours = 2,
        EnPause = 3,
        Terminee = 4,
    }
    
    /// <summary>
    /// The order matters: InitScripts must run before the sessionType check below, which
    /// dereferences navigationManager. The localized texts and the menu layout are set before the
    /// start item is shown.
    /// </summary>
    private void Start()
    {
        sessionStatus = SessionStatus.Initialisation;
        InitListeners();
        InitScripts();
        UpdateTextWithLocalized();
        UpdateDisplayMenusItems();
        startItem.SetActive(true);
        // Only FTP sessions offer switching to free ride after the workout ends.
        if (navigationManager.sessionType == Navigation.SessionType.FTP)
        {
            continueToFreeride.gameObject.SetActive(true);
        }
        else
        {
            continueToFreeride.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Time.time of the last logged sample. OnStartSessionButtonClick backdates it by one interval
    /// so that the first running frame already logs.
    /// </summary>
    private float lastLogTime;

    private void Update()
    {
        // Only EnCours and Terminee do work each frame. The other states leave the display as the
        // last transition set it.
        switch (sessionStatus)
        {
            case SessionStatus.Initialisation:
                break;
            case SessionStatus.Initialisee:
                // Optionnel: Logique à l'état initialisé
                break;
            case SessionStatus.EnCours:
                // Incrémenter le timer
                totalSessionTime += Time.deltaTime;
                UpdateSessionTimer();
                // The check compares real game time, not totalSessionTime, and then stores the
                // current time instead of adding the interval. Late frames therefore push later
                // samples back rather than catching up.
                if (Time.time - lastLogTime >= logIntervalSeconds)
                {
                    LogData();
                    lastLogTime = Time.time;
                }

                // The averages are recomputed and written every running frame, not only when a
                // sample is logged.
                UpdateSessionStats();
                break;
            case SessionStatus.EnPause:
                // Optionnel: Logique à l'état en pause
                break;
            // After stop, the timer shows the session time at the stop unless a final ascent time
            // has been recorded; the time spent on the end screen is not counted.
            case SessionStatus.Terminee:
                // Si pour summit le chronométrage associé a un strava segment est enregistré, l'afficher
                if (hasFinalAscentTime)
                {
                    sessionTimer.text = FormatDuration(finalAscentSeconds);
                    break; // Stoppe le timer et garde le dernier affichage de performance
                }
                UpdateSessionTimer();
                break;
            default:
                Debug.Log("Statut inconnu.");
                break;
        }
    }

    /// <summary>
    /// Takes a snapshot of the current live metrics from DataComputationManager and stamps it with
    /// the elapsed running time, not wall-clock time. Pauses therefore leave no gap in the
    /// timestamps. This relies on sessionData having been created by a start click.
    /// </summary>
    public void LogData()
    {
        SessionDataLog log = new SessionDataLog(
            timestamp: totalSessionTime,
            power: dataComputationManager.Power,
            cadence: dataComputationManager.Cadence,
            speedKmh: dataComputationManager.CurrentSpeedKmh,
            distancekm: dataComputationManager.Distancekm,
            bpm: dataComputationManager.HeartRate
        );
        sessionData.AddData(log);
    }

    /// <summary>
    /// Both managers are looked up once here and cached. Every later use of navigationManager or
    /// dataComputationManager depends on this running first.
    /// </summary>
    public void InitScripts()
    {
        // Rapatrier l'instance déjà existante (elle survit entre scènes grâce à DontDestroyOnLoad)
        navigationManager = FindObjectOfType<Navigation>();
        dataComputationManager = FindObjectOfType<DataComputationManager>();
    }

    public void InitListeners()
    {
        // The start button and the resume button share this handler. Its early return on EnPause
        // keeps resume from creating a new SessionData.
        startButton.onClick.AddListener(OnStartSessionButtonClick);

        openMenuButton.onClick.AddListener(() =>
        {
            menuObject.SetActive(true);
        });
        closeMenuButton.onClick.AddListener(() =>
        {
            menuObject.SetActive(false);
        });

        // Pausing only changes the status. Update then stops adding to totalSessionTime and
        // logging samples until the status is EnCours again.
        pauseButton.onClick.AddListener(() => {
            sessionStatus = SessionStatus.EnPause;
            UpdatePlayButtonDisplay();
        });

        resumeButton.onClick.AddListener(OnStartSessionButtonClick);

        // The stop button is visible only while paused, so a session must be paused before it can
        // be stopped.
        stopButton.onClick.AddListener(() => {
            sessionStatus = SessionStatus.Terminee;
            UpdatePlayButtonDisplay();
            EndSession();
        });

        // This is a coroutine because the Strava check inside waits and calls back across several
        // frames.
        backtomenu.onClick.AddListener(() =>
        {
            StartCoroutine(OnBackToMenuClic());
        });
    }

    /// <summary>
    /// The first call moves the session to EnCours and replaces sessionData with a fresh one
    /// stamped with the current UTC time. Later clicks while paused return at once. Resuming is
    /// done by the lambda this method adds to resumeButton, which sets EnCours without touching
    /// sessionData.
    /// </summary>
    public void OnStartSessionButtonClick()
    {
        if (sessionStatus == SessionStatus.EnPause)
        {
            return;
        }
        sessionStatus = SessionStatus.EnCours;
        // Masquer similate post session item
        startItem.SetActive(false);
        
        // Instancier objet sessionData
        sessionData = new SessionData(DateTime.UtcNow);
        Debug.Log($"{sessionData.startTime}");
        // Petit offset pour logger à t=0
        lastLogTime = Time.time - logIntervalSeconds;

        // This listener is what actually resumes from a pause, since the handler above ignores
        // clicks in the EnPause state.
        resumeButton.onClick.AddListener(() => {
            sessionStatus = SessionStatus.EnCours;
            UpdatePlayButtonDisplay();
        });
        
        UpdatePlayButtonDisplay();
    }

    /// <summary>
    /// Loads scene index 4 through the persistent navigation object. If that object was not found,
    /// it only logs an error and stays on this screen.
    /// </summary>
    public void NavToMenu()
    {
        if (navigationManager != null)
        {
            navigationManager.GoToScene(4);
        }
        else
        {
            Debug.LogError("SLC - NavToMenu : Navigation manager not found!");
        }
    }

    private void UpdateSessionTimer()
    {
        sessionTimer.text = FormatDuration(totalSessionTime);
    }

    /// <summary>
    /// Picks the format from the size of the duration. For example, 3725 s gives "01h 02min 05s",
    /// 90 s gives "01min 30s" and 45 s gives "45s". Hours use TotalHours cast to int, so durations
    /// past a day keep counting hours, e.g. 90000 s gives "25h 00min 00s".
    /// </summary>
    public string FormatDuration(float duration)
    {
        TimeSpan timeSpan = TimeSpan.FromSeconds(duration);

        // Conditions pour afficher les heures, minutes et secondes dynamiquement
        if (duration > 3600) // Plus d'une heure
        {
            return $"{(int)timeSpan.TotalHours:D2}h {timeSpan.Minutes:D2}min {timeSpan.Seconds:D2}s";
        }
        else if (duration > 60) // Entre une minute et une heure
        {
            return $"{timeSpan.Minutes:D2}min {timeSpan.Seconds:D2}s";
        }
        else // Moins d'une minute
        {
            return $"{timeSpan.Seconds:D2}s";
        }
    }

    /// <summary>
    /// Shows the pause, resume and stop buttons that match the current state. Running shows only
    /// pause, paused shows resume and stop, and a finished session hides all three.
    /// </summary>
    public void UpdatePlayButtonDisplay()
    {
        switch (sessionStatus)
        {
            case SessionStatus.Initialisation:
                pauseButton.gameObject.SetActive(false);
                resumeButton.gameObject.SetActive(true);
                stopButton.gameObject.SetActive(false);
                break;

            case SessionStatus.Initialisee:
                pauseButton.gameObject.SetActive(true);
                resumeButton.gameObject.SetActive(false);
                stopButton.gameObject.SetActive(false);
                break;

            case SessionStatus.EnCours:
                pauseButton.gameObject.SetActive(true);
                resumeButton.gameObject.SetActive(false);
                stopButton.gameObject.SetActive(false);
                break;

            case SessionStatus.EnPause:
                pauseButton.gameObject.SetActive(false);
                resumeButton.gameObject.SetActive(true);
                stopButton.gameObject.SetActive(true);
                break;

            case SessionStatus.Terminee:
                pauseButton.gameObject.SetActive(false);
                resumeButton.gameObject.SetActive(false);
                stopButton.gameObject.SetActive(false);
                break;
        }
    }

    /// <summary>
    /// Sets which panels are visible for the current session type and state. It hides the end steps
    /// on every call. A free-ride continuation is handled first and returns early. Otherwise
    /// Summit, FTP and Freeride each switch between the in-training actions and the after-training
    /// actions with the open menu. Any other session type changes nothing beyond the end steps.
    /// </summary>
    public void UpdateDisplayMenusItems()
    {
        endSteps.SetActive(false);
        // Cas de reprise de session en freeride pour les sessions FTP (changer des éléments visuels)
        if (continueFreeriding)
        {
            if (sessionStatus == SessionStatus.Terminee)
            {
                leftPanel.SetActive(false);
                topBar.SetActive(false);
                ActionsDuringTraining.SetActive(false);
                ActionsAfterTraining.SetActive(true);
                menuObject.SetActive(true);
                manualTargetPowerManager.SetActive(true);
            }
            else
            {
                leftPanel.SetActive(true);
                stepsDisplay.SetActive(false);
                freeRideDisplay.SetActive(true);
                menuObject.SetActive(false);
                topBar.SetActive(true);
                topBarEffort.SetActive(false);
                ActionsDuringTraining.SetActive(true);
                ActionsAfterTraining.SetActive(false);
                manualTargetPowerManager.SetActive(true);
            }
            return;
        }

        // Cas des sessions Summit, FTP et Freeride
        if (Navigation.Instance.sessionType == Navigation.SessionType.SUMMIT)
        {
            if (sessionStatus == SessionStatus.Terminee)
            {
                ActionsDuringTraining.SetActive(false);
                ActionsAfterTraining.SetActive(true);
                menuObject.SetActive(true);
            }
            else
            {
                ActionsDuringTraining.SetActive(true);
                ActionsAfterTraining.SetActive(false);
            }
        }
        else if (Navigation.Instance.sessionType == Navigation.SessionType.FTP)
        {
            if (sessionStatus == SessionStatus.Terminee)
            {
                leftPanel.SetActive(false);
                topBar.SetActive(false);
                ActionsDuringTraining.SetActive(false);
                ActionsAfterTraining.SetActive(true);
                menuObject.SetActive(true);
                manualTargetPowerManager.SetActive(true);
            }
            else
            {
                // While an FTP workout is running, the effort bar is shown and the manual target
                // power control is hidden. After the workout ends, that control is turned back on.
                leftPanel.SetActive(true);
                topBar.SetActive(true);
                topBarEffort.SetActive(true);
                ActionsDuringTraining.SetActive(true);
                ActionsAfterTraining.SetActive(false);
                manualTargetPowerManager.SetActive(false);
            }
        }
        else if (navigationManager.sessionType == Navigation.SessionType.FREERIDE)
        {
            if (sessionStatus == SessionStatus.Terminee)
            {
                leftPanel.SetActive(false);
                topBar.SetActive(false);
                ActionsDuringTraining.SetActive(false);
                ActionsAfterTraining.SetActive(true);
                menuObject.SetActive(true);
                manualTargetPowerManager.SetActive(true);
            }
            else
            {
                leftPanel.SetActive(true);
                stepsDisplay.SetActive(false);
                freeRideDisplay.SetActive(true);
                topBar.SetActive(true);
                topBarEffort.SetActive(false);
                ActionsDuringTraining.SetActive(true);
                ActionsAfterTraining.SetActive(false);
                manualTargetPowerManager.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Formats the running averages for the live stats. For example, 212.6 W gives "213 W", 27.46
    /// km/h gives "27.5 km/h" and 141.2 bpm gives "141 BPM".
    /// </summary>
    public void UpdateSessionStats()
    {
        sessionStatsAveragePower.text = sessionData.AveragePower.ToString("F0") + " W";
        sessionStatsAverageSpeed.text = sessionData.AverageSpeed.ToString("F1") + " km/h";
        sessionStatsAverageHeartRate.text = sessionData.AverageBPM.ToString("F0") + " BPM";
    }

    /// <summary>
    /// Finishes the session with a measured ascent time and elevation gain, and clamps negative
    /// inputs to zero (-3 s becomes 0). It sets the timer text straight away. Because
    /// hasFinalAscentTime stays true, Update keeps showing this time instead of the session time,
    /// and the end screen shows elevation gain instead of the score.
    /// </summary>
    public void CompleteSessionWithAscentTime(float ascentSeconds, float dplus)
    {
        hasFinalAscentTime = true;
        finalAscentSeconds = Mathf.Max(0f, ascentSeconds);
        finalDplus = Mathf.Max(0f, dplus); 

        sessionTimer.text = FormatDuration(finalAscentSeconds);

        // Mettre à jour l'UI immédiatement, la session étant terminée
        sessionStatus = SessionStatus.Terminee;
        UpdatePlayButtonDisplay();
        UpdateDisplayMenusItems();
        EndSession();
    }

    /// <summary>
    /// Sets Terminee here as well, so the stop button and CompleteSessionWithAscentTime both reach
    /// the stats routine with the status already final.
    /// </summary>
    public void EndSession()
    {
        sessionStatus = SessionStatus.Terminee;
        StartCoroutine(EndSessionRoutine());
    }
 
    /// <summary>
    /// Computes the session stats off the main thread, polling each frame until the task sets its
    /// flag. It then switches the panels to the after-training layout and writes each end-screen
    /// stat into the child label found by its path under endItem. A missing label only logs a
    /// warning and the other stats still fill in. Any zero value is shown as "--".
    /// </summary>
    private IEnumerator EndSessionRoutine()
    {
        // Calculer les stats de la session dans un thread séparé
        bool statsDone = false;
        Task.Run(() =>
        {
            if (sessionData != null)
            {
                // The elapsed time is truncated to whole seconds before being passed, so 125.8 s
                // counts as 125.
                sessionData.ComputeStats((int)totalSessionTime, dataComputationManager.Distancekm, 100f);
            }
            statsDone = true;
        });
        while (!statsDone) yield return null;

        // Affichage direct dans endItem
        UpdateDisplayMenusItems();
        if (sessionData == null)
        {
            Debug.LogWarning("SLC - EndSessionRoutine: sessionData or Stats is null, skipping UI stats display.");
            yield break;
        }
        if (endItem == null)
        {
            Debug.LogWarning("SLC - EndSessionRoutine: endItem is not assigned, skipping UI stats display.");
            yield break;
        }

        // The duration shown uses the ascent time when one was recorded. Its parts are floored:
        // 3725 s gives 1 h, 2 min and 5 s, written "1h 2min 5s" without the zero padding used by
        // FormatDuration.
        float seconds = hasFinalAscentTime ? finalAscentSeconds : totalSessionTime;
        TextMeshProUGUI durationText = endItem.transform.Find("Stats/Duration/Measure")?.GetComponent<TextMeshProUGUI>();
        int hours = Mathf.FloorToInt(seconds / 3600f);
        int minutes = Mathf.FloorToInt((seconds % 3600f) / 60f);
        int restSeconds = Mathf.FloorToInt(seconds % 60f);
        if (durationText != null)
        {
            if (hours > 0)
                durationText.text = $"{hours}h {minutes}min {restSeconds}s";
            else if (minutes > 0)
                durationText.text = $"{minutes}min {restSeconds}s";
            else
                durationText.text = $"{restSeconds}s";
        }
        else
        {
            Debug.LogWarning("SLC - EndSessionRoutine: UI 'Stats/Duration/Measure' not found.");
        }

        TextMeshProUGUI distanceKm = endItem.transform.Find("Stats/Distance/Measure")?.GetComponent<TextMeshProUGUI>();
        // Distance comes from the live manager at this moment, not from the computed session
        // stats.
        float distance = dataComputationManager.Distancekm;
        if (distanceKm != null)
        {
            distanceKm.text = distance == 0 ? "--" : $"{distance:F2} km";
        }
        else
        {
            Debug.LogWarning("SLC - EndSessionRoutine: UI 'Stats/Distance/Measure' not found.");
        }

        TextMeshProUGUI avgSpeedKmh = endItem.transform.Find("Stats/Speed/Avg")?.GetComponent<TextMeshProUGUI>();
        if (avgSpeedKmh != null)
        {
            avgSpeedKmh.text = sessionData.AverageSpeed == 0 ? "--" : $"{sessionData.AverageSpeed:F1} km/h";
        }
        else
        {
            Debug.LogWarning("SLC - EndSessionRoutine: UI 'Stats/Speed/Avg' not found.");
        }

        TextMeshProUGUI maxSpeedKmh = endItem.transform.Find("Stats/Speed/Max")?.GetComponent<TextMeshProUGUI>();
        if (maxSpeedKmh != null)
        {
            maxSpeedKmh.text = sessionData.MaxSpeed == 0 ? "--" : $"{sessionData.MaxSpeed:F1} km/h";
        }
        else
        {
            Debug.LogWarning("SLC - EndSessionRoutine: UI 'Stats/Speed/Max' not found.");
        }

        TextMeshProUGUI avgPowerW = endItem.transform.Find("Stats/Power/Avg")?.GetComponent<TextMeshProUGUI>();
        if (avgPowerW != null)
        {
            avgPowerW.text = sessionData.AveragePower == 0 ? "--" : $"{sessionData.AveragePower:F0} W";
        }
        else
        {
            Debug.LogWarning("SLC - EndSessionRoutine: UI 'Stats/Power/Avg' not found.");
        }

        TextMeshProUGUI maxPowerW = endItem.transform.Find("Stats/Power/Max")?.GetComponent<TextMeshProUGUI>();
        if (maxPowerW != null)
        {
            maxPowerW.text = sessionData.MaxPower == 0 ? "--" : $"{sessionData.MaxPower:F0} W";
        }
        else
        {
            Debug.LogWarning("SLC - EndSessionRoutine: UI 'Stats/Power/Max' not found.");
        }

        TextMeshProUGUI avgBpm = endItem.transform.Find("Stats/BPM/Avg")?.GetComponent<TextMeshProUGUI>();
        if (avgBpm != null)
        {
            avgBpm.text = sessionData.AverageBPM == 0 ? "--" : $"{sessionData.AverageBPM:F0} BPM";
        }
        else
        {
            Debug.LogWarning("SLC - EndSessionRoutine: UI 'Stats/BPM/Avg' not found.");
        }

        TextMeshProUGUI maxBpm = endItem.transform.Find("Stats/BPM/Max")?.GetComponent<TextMeshProUGUI>();
        if (maxBpm != null)
        {
            maxBpm.text = sessionData.MaxBPM == 0 ? "--" : $"{sessionData.MaxBPM:F0} BPM";
        }
        else
        {
            Debug.LogWarning("SLC - EndSessionRoutine: UI 'Stats/BPM/Max' not found.");
        }

        if (hasFinalAscentTime)
        {
            TextMeshProUGUI dPlus = endItem.transform.Find("Stats/Denivelé/Measure")?.GetComponent<TextMeshProUGUI>();
            if (dPlus != null)
            {
                dPlus.text = finalDplus == 0f ? "--" : $"{finalDplus:F2} m+";
            }
            else
            {
                Debug.LogWarning("SLC - EndSessionRoutine: UI 'Stats/Denivelé/Measure' not found.");
            }
        }
        else
        {
            // The stored score is multiplied by 100 for display, so 0.87 shows as "87". A missing
            // Stats object or a zero score shows "--".
            float score = sessionData.Stats != null ? (100f * sessionData.Stats.Score) : 0f;
            TextMeshProUGUI scoreText = endItem.transform.Find("Stats/Score/Measure")?.GetComponent<TextMeshProUGUI>();
            if (scoreText != null)
            {
                scoreText.text = score == 0 ? "--" : $"{score:F0}";
            }
            else
            {
                Debug.LogWarning("SLC - EndSessionRoutine: UI 'Stats/Score/Measure' not found.");
            }
            // The label is only looked up to warn when it is missing. Its text is left as it is.
            TextMeshProUGUI scoreLabel = endItem.transform.Find("Stats/Score/Label")?.GetComponent<TextMeshProUGUI>();
            if (scoreLabel == null)
            {
                Debug.LogWarning("SLC - EndSessionRoutine: UI 'Stats/Score/Label' not found.");
            }
        }
    }

    /// <summary>
    /// Shows the end steps with the Strava step and a loader. In demo mode it goes straight to the
    /// menu without sending stats. Otherwise the user continues through BackToMenuStravaOK, either
    /// at once when the Strava check reports a connection, or when the ignore button is clicked.
    /// </summary>
    public IEnumerator OnBackToMenuClic()
    {
        Debug.Log("SLC - OnBackToMenuClic: Retour au menu");

        endSteps.SetActive(true);
        step1Strava.SetActive(true);
        endLoader.SetActive(true);

        if (navigationManager.isDemo == false)
        {
            Strava stravaButton = FindObjectOfType<Strava>();
            if(stravaButton == null)
            {
                Debug.LogWarning("SLC - OnBackToMenuClic: Strava component not found, skipping Strava check.");
                // With no Strava component, the ignore button becomes the only way forward. If
                // that button is unassigned, the stats are sent at once.
                endLoader?.SetActive(false);
                if(ignoreStrava != null)
                {
                    step1Strava?.SetActive(true);
                    // Removing the listener before adding it keeps exactly one registration if
                    // this path runs more than once.
                    ignoreStrava.onClick.RemoveListener(BackToMenuStravaOK);
                    ignoreStrava.onClick.AddListener(BackToMenuStravaOK);
                }
                else
                {
                    BackToMenuStravaOK();
                }
                yield break;
            }
            // The check starts after a fixed two-second wait while the loader is visible, and its
            // result arrives through the callback, which also hides the loader.
            yield return new WaitForSeconds(2f);
            StartCoroutine(stravaButton.CheckStravaStatus((isConnected) => {
                endLoader.SetActive(false);
                if (isConnected)
                {
                    step1Strava.SetActive(false);
                    BackToMenuStravaOK();
                }
                else
                {
                    step1Strava.SetActive(true);
                    // Registered once, however many checks ran before ignore is clicked.
                    ignoreStrava.onClick.RemoveListener(BackToMenuStravaOK);
                    ignoreStrava.onClick.AddListener(BackToMenuStravaOK);
                }
            }
            ));
        }
        else
        {
            NavToMenu();
        }
    }

    /// <summary>
    /// Builds the identifiers for the backend. When online it uses the navigation session id; when
    /// offline it uses a fixed label chosen by session type. The display name gets a type prefix,
    /// and stays empty for any type not listed. It then starts the upload coroutine with the
    /// player's token (null when no player is selected) and loads the menu right after starting it.
    /// </summary>
    public void BackToMenuStravaOK()
    {
        string sessionId;
        if(!navigationManager.isOffline) {
            sessionId = navigationManager.sessionId.ToString();
        }
        else {
            if(navigationManager.sessionType == Navigation.SessionType.FREERIDE) {
                sessionId = "Free ride";
            } else {
                sessionId = "Offline Session";
            }
        }

        // Préparer le nom d'affichage backend en fonction du type de session
        string backendSessionName = "";

        switch (navigationManager.sessionType)
        {
            case Navigation.SessionType.FTP:
                // Pour les sessions FTP, préfixer avec "FTP Workout: "
                backendSessionName = "FTP Workout: " + navigationManager.sessionName;
                break;

            case Navigation.SessionType.SUMMIT:
                // Pour les sessions Summit, préfixer avec "Summit: "
                backendSessionName = "Summit: " + navigationManager.sessionName;
                break;

            case Navigation.SessionType.FREERIDE:
                // Pour les sessions freeride, simplement "Free ride" (pas de nom spécifique)
                backendSessionName = "Free ride";
                break;
        }

        Player player = PlayersDataManager.Instance.GetCurrentPlayer();
        // The elapsed time is rounded to whole seconds here, while EndSessionRoutine truncated it.
        // The ascent fields are sent as zero unless CompleteSessionWithAscentTime ran. The score
        // is scaled by 100 in the same way as on the end screen.
        StartCoroutine(sessionData.SendStatsV2(
            player != null ? player.AuthToken : null,
            sessionId,
            backendSessionName,
            Mathf.RoundToInt(totalSessionTime),
            dataComputationManager.Distancekm,
            finalDplus,
            finalAscentSeconds,
            100f * sessionData.Stats.Score,
            sessionData.Stats.HighestEstimatedFTP,
            sessionData.Stats.AverageEstimatedFTP
            ));
        NavToMenu();
    }

    /// <summary>
    /// Resumes a finished session as free ride. The same sessionData and totalSessionTime are kept,
    /// so Update goes on counting and logging from where the stop left them, and the free-ride
    /// layout replaces the type-specific one.
    /// </summary>
    public void ContinueFreeriding()
    {
        Debug.Log("SLC - ContinueFreeriding: Reprendre la session en freeride");

        sessionStatus = SessionStatus.EnCours;
        continueFreeriding = true;

        UpdateDisplayMenusItems();
        UpdatePlayButtonDisplay();
    }

    /// <summary>
    /// Each key is looked up through LocalizationManager.Instance, which must already exist when
    /// Start runs. The text is written to the first TextMeshProUGUI on the object or its children.
    /// The open and close menu buttons share one key.
    /// </summary>
    private void UpdateTextWithLocalized()
    {
        disclaimerTitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("disclaimer_title");
        disclaimerContent.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("disclaimer_content");
        disclaimenConsent.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("disclaimer_consent");
        // Boutons
        startButton.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("start_session_button");
        openMenuButton.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("menu_button");
        closeMenuButton.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("menu_button");
        sessionTitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("session_pause_title");
        pauseButton.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("pause_button");
        resumeButton.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("resume_button");
        stopButton.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("stop_button");
        backtomenu.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("session_done_back_to_menu");
    }
}
