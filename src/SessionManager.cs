/*
 * Runs a cycling session screen. It gets an FTP from the current player or from a demo value,
 * builds an ERGManager and a UserZones from that FTP, then sets up either a structured workout
 * read from JSON or a free ride with seven power-zone buttons. During a workout, Update advances
 * the phase and interval timers only while SessionLifeCycle reports EnCours. Phase and interval
 * changes push each interval's resistance into the ERGManager, record finished intervals in
 * sessionLifeCycle.sessionData, and restyle the step list built by DisplaySessionSteps. The
 * ERGManager's change events call back into DisplayTargetPower and DisplayFTP, which refresh the
 * texts, the zone colours, the road and the light. An FTP typed into the input field is saved to
 * the local player and then sent to a backend by a coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Networking;
using static SessionLifeCycle;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Linq;

/// <summary>
/// The inspector references below are used directly by the methods, so each one must be assigned in
/// the scene for the session screen to initialise.
/// </summary>
public class SessionManager : MonoBehaviour
{
    [Header("User FTP")]
    public TextMeshProUGUI ftpDisplay;
    /// <summary>
    /// Both FTP buttons change the FTP in 5 W steps through the ERGManager; they are wired in
    /// InitializeListeners.
    /// </summary>
    public Button increaseFTPbutton;
    public Button lowerFTPbutton;


    [Header("Session Steps")]
    public GameObject leftPanel;
    public TextMeshProUGUI sessionName;
    public GameObject phasePrefab;
    public GameObject intervalPrefab;
    public Transform content;
    /// <summary>
    /// Set in DisplaySessionSteps from the width of the object two levels above content. The step
    /// widths are then 95% of it when built, 100% when current and 88% when completed.
    /// </summary>
    float parentWidth;
    [Header("Menu")]
    public Button continueToFreeride;

    [Header("Manual Target Power")]
    public GameObject manualTargetPowerManager;
    public TextMeshProUGUI manualTargetPowerDisplay;
    public Button increaseTargetPowerButton;
    public Button lowerTargetPowerButton;
    public Image manualTargetPowerManagerBack;
    public TextMeshProUGUI manualTargetPowerTimer;

    [Header("Adaptative Target Power")]
    public GameObject adaptativeGameObject;
    public TextMeshProUGUI adaptativeText;
    public Button adaptativeIncreaseTargetPowerButton;
    public TextMeshProUGUI adaptativeIncreaseTargetPowerButtonText;
    public Button adaptativeLowerTargetPowerButton;
    public TextMeshProUGUI adaptativeLowerTargetPowerButtonText;

    [Header("Environment References")]
    public RoadGenerator roadGenerator;
    public GameObject roadPrefab;

    /// <summary>
    /// The three light colours are picked by zone group in UpdateEnvironment: zones 1–2 easy, 3–5
    /// medium, 6–7 hard.
    /// </summary>
    public Light directionalLight;
    public Material roadEasy;
    public Color lightEasy;
    public Material roadMedium;
    public Color lightMedium;
    public Material roadHard;
    public Color lightHard;

    public List<Material> roadMaterials = new List<Material>();
    public List<Color> lightColors;    // Couleur de la lumière pour chaque W

    [Header("Interval Timer")]
    public GameObject intervalTimerObject;
    /// <summary>
    /// UpdateIntervalTimer refreshes the bar and the countdown every workout frame; targetText and
    /// intervalText change only when a new interval starts.
    /// </summary>
    public Slider intervalProgressBar;
    public TextMeshProUGUI targetText;
    public TextMeshProUGUI intervalText;
    public TextMeshProUGUI intervalTimerText;

    [Header("Power Targer")]
    public TextMeshProUGUI targetPowerText;


    [Header("Free Ride")]
    bool isFreeride = false;
    public GameObject stepsDisplay;
    public GameObject freeRideDisplay;
    public Transform freerideZonesContent;
    public Button zoneButtonPrefab;

    [Header("BackToMenuSteps")]
    public TMP_InputField FTPinput;
    public Button ignoreFTP, changeFTP;

    [Header("Trads")]
    public TextMeshProUGUI sessionTitle;
    public TextMeshProUGUI ftpTitle;

    public TextMeshProUGUI sessionDoneKudos;
    public TextMeshProUGUI sessionDoneDurationTitle;
    public TextMeshProUGUI sessionDoneDistanceTitle;
    public TextMeshProUGUI sessionDoneExecutionTitle;
    public TextMeshProUGUI sessionDoneSpeedTitle;
    public TextMeshProUGUI sessionDonePowerTitle;
    public TextMeshProUGUI sessionDoneHeartRateTitle;
    public TextMeshProUGUI sessionDoneMaxTitle;
    public TextMeshProUGUI sessionDoneAvgTitle;
    public TextMeshProUGUI sessionDoneFTPAvglabel;
    public TextMeshProUGUI sessionDoneFTPMaxlabel;

    float totalSessionTime = 0f;

    /// <summary>
    /// Built from the session JSON duration, which is read as seconds.
    /// </summary>
    TimeSpan sessionDuration;

    #region sessionPersistantValues

    /// <summary>
    /// Workout read from navigationManager.sessionDetails; it is left unset when the screen goes
    /// straight to free ride.
    /// </summary>
    private Session currentSession;

    /// <summary>
    /// Cached phase count; ChangeToNextPhase compares the index against phasesCount - 1 to detect
    /// the last phase.
    /// </summary>
    private int phasesCount;

    /// <summary>
    /// Seconds spent in the current phase. It is reset to zero whenever ChangeToNextPhase enters a
    /// phase, including the first one.
    /// </summary>
    private float currentPhaseTime = 0f;
    private int currentPhaseIndex = 0;
    private Phase currentPhase;
    /// <summary>
    /// Recomputed for each new phase. Update, ComputeFinishedInterval and the phase change all use
    /// it to decide whether interval logic applies.
    /// </summary>
    private bool currentPhaseHasIntervals = false;

    /// <summary>
    /// Interval state of the current phase. currentInterval keeps its last value across phases
    /// without intervals, so those phases reuse its resistance.
    /// </summary>
    private int intervalsCount;
    private float currentIntervalTime = 0f;
    private int currentIntervalIndex = 0;
    private Interval currentInterval;

    /// <summary>
    /// Reset to zero in DisplayTargetPower on every target power change; UpdateManualTimer formats
    /// it for display.
    /// </summary>
    private float currentManualTimer = 0f;

    /// <summary>
    /// Created in InitializeERGManager. Every target power and FTP change, whether it comes from
    /// buttons, zones or intervals, goes through this instance.
    /// </summary>
    private ERGManager ERGManager;

    // ref
    private Player currentPlayer;
    /// <summary>
    /// Built once from the starting FTP. It supplies the free-ride zone list, the back colours and
    /// the road colours, and maps a power to a zone number.
    /// </summary>
    private UserZones userZones;

    #endregion

    #region SpeedSimulatorValues
    public float currentSpeed = 0f;
    public float instantComputedSpeedKMH = 0f;
    public float distancekmh = 0f;
    bool challengeFtp;
    #endregion

    // ref
    Navigation navigationManager;
    CyclingPhysics speedSimulator;
    SessionLifeCycle sessionLifeCycle;





    // ✅ Start : Initialisation du WorkoutSimulationManager
    void Start()
    {
        InitializeFTPWorkout();
        InitializeERGManager();
        InitializeListeners();

        Debug.Log($"SessionManager - ✅ Session type: {navigationManager.sessionType}");
        if(navigationManager.sessionType == Navigation.SessionType.FTP)
        {
            SessionInit();
        }
        else if(navigationManager.sessionType == Navigation.SessionType.FREERIDE)
        {
            Debug.Log($"SessionManager - ✅ Session type: FREERIDE");
            InitFreeride();

            
        }

        // Localised labels are applied last, after either kind of session has been set up.
        UpdateTextWithLocalized();
    }

    void InitializeFTPWorkout()
    {
        Application.runInBackground = true; // Empêche Unity de mettre en pause quand l'app passe en arrière-plan
        // FindObjectOfType returns null when no such component exists in the scene, and the init
        // methods that follow would then fail on first use.
        navigationManager = FindObjectOfType<Navigation>();
        sessionLifeCycle = FindObjectOfType<SessionLifeCycle>();

    }

    void InitializeERGManager()
    {
        // Demo mode uses navigationManager.demoFTP and leaves currentPlayer unset, so
        // SaveFTPToCurrentPlayer only logs a warning in demo.
        if (!navigationManager.isDemo)
        {
            // ✅ Maintenant que les joueurs sont bien chargés, on récupère le joueur actuel
            currentPlayer = PlayersDataManager.Instance.GetCurrentPlayer();

            // ✅ On met à jour la puissance cible dès l’initialisation
            userZones = new UserZones(currentPlayer.FTP);

            this.ERGManager = new ERGManager(0.5f, currentPlayer.FTP);
        }
        else
        {
            Debug.Log($"SMa - Start : demo, demoFTP = {navigationManager.demoFTP}");
            userZones = new UserZones(navigationManager.demoFTP);

            this.ERGManager = new ERGManager(0.5f, navigationManager.demoFTP);
        }

        // From here on, any FTP or target power change made through ERGManager refreshes the UI
        // through these handlers.
        ERGManager.OnTargetPowerChanged += DisplayTargetPower; // ✅ On connecte l'affichage
        ERGManager.OnUserFTPChanged += DisplayFTP; // ✅ On connecte l'affichage

        Debug.Log($"SMa - ERG Mana : TargetPower = {ERGManager.GetTargetPower()} / FTP = {ERGManager.GetFTP()}");

        // The handlers are also called once directly, so the display shows the starting values
        // without waiting for a change.
        DisplayTargetPower(ERGManager.GetTargetPower());
        DisplayFTP(ERGManager.GetFTP());

    }

    void InitializeListeners()
    {
        //FTP
        increaseFTPbutton.onClick.AddListener(() => ERGManager.IncreaseFTP(5));
        // These lambdas read the ERGManager field when clicked, so all six buttons act on
        // whichever instance is current at that moment.
        lowerFTPbutton.onClick.AddListener(() => ERGManager.LowerFTP(5));

        increaseTargetPowerButton.onClick.AddListener(() => ERGManager.IncreaseTargetPower(5));
        lowerTargetPowerButton.onClick.AddListener(() => ERGManager.LowerTargetPower(5));
        adaptativeIncreaseTargetPowerButton.onClick.AddListener(() => ERGManager.IncreaseTargetPower(5));
        adaptativeLowerTargetPowerButton.onClick.AddListener(() => ERGManager.LowerTargetPower(5));

        continueToFreeride.onClick.AddListener(ContinueFreeriding);
    }

    void SessionInit()
    {
        // A null or empty string means there is no workout, and the screen falls back to free
        // ride.
        string sessionJson = navigationManager.sessionDetails;


        if (!string.IsNullOrEmpty(sessionJson)) // Le détail de la session est envoyé en JSON
        {
            // Everything inside this try block, the UI building and the first phase included,
            // falls back to free ride if it throws, not just the JSON parsing.
            try
            {
                // Charger la session depuis l’API
                // ✅ Deserialize JSON safely
                currentSession = JsonUtility.FromJson<Session>(sessionJson);

                Debug.Log("SessionManager - ✅ Session récupérée depuis l'API: " + currentSession.name);

                // ✅ Update UI with Session Details
                sessionName.text = currentSession.name;

                // phases must be non-null here; Length is read before any check.
                phasesCount = currentSession.phases.Length;

                sessionDuration = TimeSpan.FromSeconds(currentSession.duration);

                // The step list must be built before ChangeToNextPhase(true). MarkPhaseAsCurrent
                // looks up sessionUIReferences and silently returns if the entry does not exist
                // yet.
                DisplaySessionSteps(currentSession);

                // isInit = true enters phase 0 without marking or recording anything as finished.
                ChangeToNextPhase(true);

                // Both the workout path and the free-ride path end in Initialisee; Update only
                // starts timing once the lifecycle moves the status to EnCours.
                sessionLifeCycle.sessionStatus = SessionStatus.Initialisee;
            }
            catch (Exception e)
            {
                // A failed workout load still yields a usable screen: the zone buttons are built
                // and the target is set to zone 0.
                InitFreeride();
                Debug.LogError("SessionManager - ❌ Erreur de désérialisation de la session API: " + e.Message);
            }
        }
        else
        {
            Debug.Log("SessionManager - On est en Freeride !");
            InitFreeride();
        }


    }

    void InitFreeride()
    {
        Debug.Log("FSM - ✅ Init Freeride");

        // Seven zone buttons are built from userZones.zonesList entries 0 to 6, so the list must
        // hold at least seven zones.
        sessionName.text = "Freeride";

        isFreeride = true;

        // ✅ Remplir la liste de zones FreeRide

        for (int i = 0; i < 7; i++)
        {
            // A per-iteration copy of the index: a C# for-loop variable is shared across
            // iterations, so capturing i directly would make every button read zonesList[7] when
            // clicked.
            int index = i;
            Button zxbutton= Instantiate(zoneButtonPrefab, freerideZonesContent);
            TextMeshProUGUI[] zoneButtonText = zxbutton.GetComponentsInChildren<TextMeshProUGUI>();

            // The prefab's first TextMeshProUGUI child takes the zone title and the second takes
            // the power, in hierarchy order.
            zoneButtonText[0].text = userZones.zonesList[i].title;
            zoneButtonText[1].text = userZones.zonesList[i].powerTarget.ToString() + " W";
            zxbutton.GetComponent<Image>().color = userZones.zonesList[i].backColor;

            zxbutton.onClick.AddListener(() => { UpdateResistanceFromZone(userZones.zonesList[index].powerTarget, zxbutton); });
        }

        // The ride then starts at zone 0's target power. OverrideTargetPower fires
        // OnTargetPowerChanged, which recolours the UI and the environment.
        Debug.Log("FSM - ✅ Freeride zones chargées");

        // ✅ Définir la puissance initiale en fonction de la première zone
        ERGManager.OverrideTargetPower(userZones.zonesList[0].powerTarget);

        Debug.Log("FSM - ✅ ERG Manager init avec la zone 0");

        // ✅ Set the session life cycle to Initialized
        sessionLifeCycle.sessionStatus = SessionStatus.Initialisee;
        Debug.Log("FSM - ✅ Session life cycle init");

    }

    /// <summary>
    /// Wired to the continue button on the end-of-session screen. It reuses the full free-ride
    /// setup, so zone buttons and the zone 0 target are applied again.
    /// </summary>
    void ContinueFreeriding()
    {
        InitFreeride();

        // This must run after InitFreeride, which sets the status back to Initialisee.
        sessionLifeCycle.ContinueFreeriding();

    }

    /// <summary>
    /// Sets the ERG target to the zone's power, then shows the selection by making the clicked
    /// button taller than the others.
    /// </summary>
    public void UpdateResistanceFromZone(int targetPower, Button zxbutton)
    {
        ERGManager.OverrideTargetPower(targetPower);

        // ✅ Reset des tailles de tous les boutons
        Button[] allButtons = freerideZonesContent?.GetComponentsInChildren<Button>();
        // The null-conditional operator leaves allButtons null when there is no zone container,
        // and the reset is then skipped.
        if (allButtons != null)
        {
            foreach (var btn in allButtons)
            {
                RectTransform btnRect = btn.GetComponent<RectTransform>();
                if (btnRect != null)
                {
                    // Every button goes back to a height of 75 with its right offset at 0, so only
                    // the button picked last stays enlarged.
                    btnRect.sizeDelta = new Vector2(btnRect.sizeDelta.x, 75f);  // Remet à 75px
                    btnRect.offsetMax = new Vector2(0f, btnRect.offsetMax.y);            // Enlève l'extension droite
                }
            }
        }

        // ✅ Agrandit le bon bouton
        if(zxbutton != null)
        {
            RectTransform zxbtnRect = zxbutton.GetComponent<RectTransform>();
            if (zxbtnRect != null)
            {
                // The selected button grows from 75 to 100 in height; its width is left as it is.
                zxbtnRect.sizeDelta = new Vector2(zxbtnRect.sizeDelta.x, 100f);              // Augmente la hauteur
            }
        }
        
    }

    /// <summary>
    /// Only the EnCours status does any work each frame; every other known status leaves the timers
    /// frozen.
    /// </summary>
    void Update()
    {
        switch (sessionLifeCycle.sessionStatus)
        {
            case SessionStatus.EnCours:

                // Free ride and non-FTP sessions have no phases, so nothing is timed here for
                // them.
                if(navigationManager.sessionType != Navigation.SessionType.FTP || isFreeride)
                {
                    break;
                }

                // The phase timer only advances while the status is EnCours and the type is
                // FTP, outside free ride, so pausing or free-riding freezes the workout timers.
                currentPhaseTime += Time.deltaTime;

                // The phase check runs before the interval timer is advanced. On a phase change
                // this frame, the interval timer is first reset to 0 and then receives this
                // frame's deltaTime inside the new phase.
                UpdateCurrentPhase();

                if (currentPhaseHasIntervals)
                {
                    currentIntervalTime += Time.deltaTime;
                    UpdateIntervalTimer();
                    UpdateCurrentInterval();
                }
                break;

            case SessionStatus.Initialisation:

                break;

            case SessionStatus.Initialisee:

                break;

            case SessionStatus.EnPause:

                break;

            case SessionStatus.Terminee:
                break;

            default:
                Debug.Log("Statut inconnu.");
                break;
        }


    }

    /// <summary>
    /// Enables changeFTP for integers of 10 or more, for example 9 → disabled and 10 → enabled;
    /// text that is not an integer leaves the button as it was.
    /// </summary>
    public void OnValueChanged(TMP_InputField FTPInput)
    {
        if (int.TryParse(FTPInput.text, out int value))
        {
            // Activer le bouton si la valeur est supérieure ou égale à 10 
            if (value >= 10)
            {
                changeFTP.interactable = true;
            }
            else
            {
                changeFTP.interactable = false;
            }
        }
    }

    // ✅ Sauvegarde la valeur du FTP dans le joueur actuel
    public void SaveFTPToCurrentPlayer()
    {
        // Relies on the field holding an integer, as OnValueChanged requires before changeFTP
        // becomes clickable.
        int ftpValue = int.Parse(FTPinput.text);

        // The local player is updated and stored first. The backend call follows as a coroutine,
        // and if it fails the error is only logged, so the local value stays.
        if (currentPlayer != null)
        {
            currentPlayer.FTP = ftpValue;
            PlayersDataManager.Instance.UpdatePlayer(currentPlayer);
            PlayersDataManager.Instance.SetCurrentPlayer(currentPlayer);

            Debug.Log($"SessionSelector - ✅ FTP sauvegardé dans le joueur actuel: {ftpValue}");

            // Mettre à jour côté backend
            StartCoroutine(UpdateFTPOnBackend(ftpValue, currentPlayer.AuthToken));
        }
        else
        {
            Debug.LogWarning("SessionSelector - ⚠️ Impossible de sauvegarder le FTP: aucun joueur actuel trouvé.");
        }
    }

    /// <summary>
    /// Sends a PUT with a JSON body of the form {"ftp": value} and a bearer token header, then logs
    /// the outcome. There is no retry.
    /// </summary>
    IEnumerator UpdateFTPOnBackend(int ftpValue, string authToken)
    {
        string url = "https://api.cycling-backend.example/ftp";

        var requestData = new SessionSelector.FTPUpdateRequest { ftp = ftpValue };
        string jsonData = JsonUtility.ToJson(requestData);

        // The using block disposes the request after the response, or the error, has been handled.
        using (UnityWebRequest request = new UnityWebRequest(url, "PUT"))
        {
            byte[] body = Encoding.UTF8.GetBytes(jsonData);
            request.uploadHandler = new UploadHandlerRaw(body);
            request.downloadHandler = new DownloadHandlerBuffer();

            request.SetRequestHeader("Content-Type", "application/json");
            request.SetRequestHeader("Authorization", "Bearer " + authToken);

            // Suspends the coroutine until the request finishes, so the result check below sees a
            // completed request.
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                Debug.Log("SessionSelector - ✅ FTP mis à jour côté backend: " + request.downloadHandler.text);
            }
            else
            {
                Debug.LogWarning("SessionSelector - ⚠️ Erreur lors de la mise à jour du FTP côté backend: " + request.error);
            }
        }
    }

    /// <summary>
    /// Picks a format by size, for example 3725 → "01h 02min 05s", 90 → "01min 30s", 45 → "45s".
    /// Hours use TotalHours, so values over a day still show every hour.
    /// </summary>
    public string FormatDuration(float duration)
    {
        TimeSpan timeSpan = TimeSpan.FromSeconds(duration);
        if (duration > 3600)
            return string.Format("{0:D2}h {1:D2}min {2:D2}s", (int)timeSpan.TotalHours, timeSpan.Minutes, timeSpan.Seconds);
        else if(duration > 60)
            return string.Format("{0:D2}min {1:D2}s", timeSpan.Minutes, timeSpan.Seconds);
        else
            return string.Format("{0:D2}s", timeSpan.Seconds);
    }

    /// <summary>
    /// Runs each workout frame and ends the phase once its planned duration in seconds has elapsed.
    /// </summary>
    void UpdateCurrentPhase()
    {
        // Vérifier si la phase est terminée
        if (currentPhaseTime >= currentSession.phases[currentPhaseIndex].duration)
        {
            Debug.Log($"Phase {(currentPhaseIndex + 1)} - {currentSession.phases[currentPhaseIndex].title} terminée");

            ChangeToNextPhase(false); // Passer à la phase suivante
        }
    }

    /// <summary>
    /// With isInit the current index is entered as it is. Otherwise the current phase is closed and
    /// the next one entered, or, after the last phase, the session is ended.
    /// </summary>
    void ChangeToNextPhase(bool isInit)
    {
        // Example with 3 phases: leaving index 0 or 1 passes (index < 2), but when phase 2 ends
        // the check fails and the else branch ends the session.
        if ((currentPhaseIndex < phasesCount - 1 || isInit ))
        {
            if(isInit == false)
            {
                // The finished phase and its current interval are marked completed; a phase
                // without intervals has no interval rows, so the interval call returns early.
                MarkPhaseAsCompleted(currentPhaseIndex);

                MarkIntervalAsCompleted(currentPhaseIndex, currentIntervalIndex);

                currentPhaseIndex++;
                // Called after the index increment but before currentPhaseHasIntervals is
                // recomputed, so it still records the finished phase's last interval.
                // UpdateCurrentInterval never closes the last interval, so it is recorded only
                // here.
                ComputeFinishedInterval();
            }


            MarkPhaseAsCurrent(currentPhaseIndex);

            currentPhase = currentSession.phases[currentPhaseIndex];
            currentPhaseTime = 0f;// Réinitialiser le timer de la phase

            // A null or empty intervals array both count as a phase without intervals.
            if(currentSession.phases[currentPhaseIndex].intervals != null && currentSession.phases[currentPhaseIndex].intervals.Length > 0)
            {
                currentPhaseHasIntervals = true;
            }
            else
            {
                currentPhaseHasIntervals = false;
            }

            currentIntervalTime = 0f; // Reset l'intervalle

            // ✅ Gérer les intervalles de la nouvelle phase
            if (currentPhaseHasIntervals) // Vérifier s'il y a des intervalles
            {
                currentIntervalIndex = 0;
                intervalsCount = currentPhase.intervals.Length;

                currentInterval = currentPhase.intervals[currentIntervalIndex];

                MarkIntervalAsCurrent(currentPhaseIndex, currentIntervalIndex);

                currentIntervalTime = 0f;
                intervalText.text = currentInterval.title;
                targetText.text = $"{currentIntervalIndex + 1}/{intervalsCount}";

                // The adaptive controls show or hide per interval, following its isAdaptative
                // flag.
                adaptativeGameObject.SetActive(currentInterval.isAdaptative);

                // The resistance is passed to ERGManager as-is; DisplaySessionSteps treats it as a
                // fraction of FTP, for example 0.75 × 200 = 150 W.
                ERGManager.UpdateResistance(currentInterval.resistance);

            }
            else
            {
                // A phase without intervals keeps the resistance of the last interval seen, since
                // currentInterval is not reassigned here. If the very first phase has no
                // intervals, currentInterval has not been set yet and the resistance stays as is.
                if (currentInterval != null)
                {
                    ERGManager.UpdateResistance(currentInterval.resistance);
                }
            }
        }
        else
        {
            // Records the final interval of the last phase before the session ends, because the
            // normal interval switch never closes a phase's last interval.
            ComputeFinishedInterval();
            Debug.Log("Session terminée");

            sessionLifeCycle.EndSession();

            // At the end, the road goes back to the shared material of roadPrefab, replacing the
            // zone colour applied during the workout.
            if (roadGenerator != null)
            {
                // ✅ Retrouver la bonne couleur à la fin
                Material roadMaterial = roadPrefab.GetComponent<MeshRenderer>().sharedMaterial;
                roadGenerator.UpdateRoadMaterial(roadMaterial);
            }
        }
    }

    /// <summary>
    /// Shows the time left as mm:ss, for example 120 s planned − 35 s elapsed = 85 s → "01:25", and
    /// fills the bar with the elapsed fraction.
    /// </summary>
    void UpdateIntervalTimer()
    {

        if (intervalTimerText != null)
        {
            TimeSpan timeSpan = TimeSpan.FromSeconds(currentInterval.duration - currentIntervalTime);

            intervalTimerText.text = string.Format("{0:D2}:{1:D2}", (int)timeSpan.TotalMinutes, timeSpan.Seconds);
        }

        if (intervalProgressBar != null && currentPhase.duration > 0)
        {
            // The fraction elapsed of the interval, for example 30 / 120 = 0.25; Clamp01 keeps the
            // bar at 1 once the interval runs past its planned time.
            float progress = currentIntervalTime / currentInterval.duration;

            intervalProgressBar.value = Mathf.Clamp01(progress);
        }


    }

    /// <summary>
    /// Only intervals before the last one switch here. With 3 intervals, switches happen when
    /// intervals 0 and 1 end, and the third runs until the phase itself ends.
    /// </summary>
    void UpdateCurrentInterval()
    {
        // Vérifier si on n'est pas déjà au dernier intervalle et si son temps est écoulé
        if (currentIntervalIndex < intervalsCount - 1 && currentIntervalTime >= currentPhase.intervals[currentIntervalIndex].duration)
        {
            Debug.Log($"Interval {(currentIntervalIndex + 1)} - {currentPhase.intervals[currentIntervalIndex].title} terminée");

            // Ajouter l'intervalle terminé dans le tracker
            ComputeFinishedInterval();

            // Passer à l'intervalle suivant
            ChangeToNextInterval();
        }
    }

    /// <summary>
    /// Records the interval's planned duration, not the time actually spent, along with the target
    /// power at the moment of the call, which the rider may have moved with the buttons.
    /// </summary>
    void ComputeFinishedInterval()
    {
        // A phase without intervals has no interval of its own to record.
        if (!currentPhaseHasIntervals)
        {
            return;
        }
        // ✅ Utilisez le sessionDataComput pour ajouter l'intervalle terminé
        sessionLifeCycle.sessionData.AddFinishedInterval(currentInterval.duration, ERGManager.GetTargetPower(), userZones);
    }

    /// <summary>
    /// Callers must ensure a next interval exists; UpdateCurrentInterval guarantees this by
    /// checking currentIntervalIndex &lt; intervalsCount - 1.
    /// </summary>
    void ChangeToNextInterval()
    {
        MarkIntervalAsCompleted(currentPhaseIndex, currentIntervalIndex);

        currentIntervalIndex++;
        currentInterval = currentPhase.intervals[currentIntervalIndex];

        MarkIntervalAsCurrent(currentPhaseIndex, currentIntervalIndex);

        currentIntervalTime = 0f;
        intervalText.text = currentInterval.title;
        targetText.text = $"{currentIntervalIndex + 1}/{intervalsCount}";

        adaptativeGameObject.SetActive(currentInterval.isAdaptative);

        ERGManager.UpdateResistance(currentInterval.resistance);

    }

    /// <summary>
    /// Colours both the bar background, found as the child named "Background", and the fill with
    /// the back colour of the current target power's zone.
    /// </summary>
    public void UpdateIntervalTimerColor()
    {
        // ✅ Change la couleur de la barre de progression selon la Power
        Image intervalBarFillImage = intervalProgressBar.fillRect?.GetComponent<Image>();
        Image intervalBarBackImage = intervalProgressBar.transform.Find("Background")?.GetComponent<Image>();
        Color newColor = userZones.GetBackColor(ERGManager.GetTargetPower()); // Récupère la couleur associée

        intervalBarBackImage.color = newColor;

        intervalBarFillImage.color = newColor; // Change la couleur de la barre
    }

    void UpdateManualTimer()
    {
        manualTargetPowerTimer.text = FormatDuration(currentManualTimer);
    }

    

    /// <summary>
    /// Recolours the road and the light from the zone of the current target power; a zone outside
    /// 1–7 logs an error and keeps the previous light.
    /// </summary>
    void UpdateEnvironment()
    {
        int currentTargetPower = ERGManager.GetTargetPower();
        

        // Determine zone based on power
        roadGenerator.UpdateRoadColor(userZones.GetRoadColor(currentTargetPower));

        switch (userZones.GetZone(currentTargetPower))
        {
            case 1:
            case 2:
                directionalLight.color = lightEasy;
                break;

            case 3:
            case 4:
            case 5:
                directionalLight.color = lightMedium;
                break;

            case 6:
            case 7:
                directionalLight.color = lightHard;
                break;

            default:
                Debug.LogError("Unknown zone");
                break;
        }
    }

    /// <summary>
    /// Subscribed to OnUserFTPChanged; shows the FTP with a " W" suffix.
    /// </summary>
    public void DisplayFTP(int ftp)
    {
        ftpDisplay.text = ftp.ToString() + " W";
    }

    /// <summary>
    /// Subscribed to OnTargetPowerChanged, so every target change, from buttons, zones or
    /// intervals, updates the texts, the colours and the environment, and restarts the manual
    /// timer.
    /// </summary>
    public void DisplayTargetPower(int targetPower)
    {
        targetPowerText.text = targetPower.ToString();
        manualTargetPowerDisplay.text = targetPower.ToString();
        manualTargetPowerManagerBack.color = userZones.GetBackColor(targetPower);

        UpdateIntervalTimerColor();
        UpdateEnvironment();

        currentManualTimer = 0f; // ✅ Reset du timer manuel

    }

    #region SessionStepsUpdates
    /// <summary>
    /// One entry per phase, in the same order as currentSession.phases, so a phase index is also
    /// its index here.
    /// </summary>
    private List<PhaseUIReferences> sessionUIReferences = new List<PhaseUIReferences>();

    /// <summary>
    /// Builds the workout list: each phase row is followed by its interval rows. All rows are
    /// siblings under content, and their GameObjects are kept for later highlighting.
    /// </summary>
    void DisplaySessionSteps(Session currentSession)
    {
        sessionUIReferences.Clear();

        // The layout is rebuilt first so the width read just below reflects the current layout.
        LayoutRebuilder.ForceRebuildLayoutImmediate(content.GetComponent<RectTransform>());

        RectTransform rect = content.parent.parent.GetComponent<RectTransform>();
        parentWidth = rect.rect.width;

        Debug.Log($"SM - DisplaySessionSteps : ParentWidth = {parentWidth}");

        for (int i = 0; i < currentSession.phases.Length; i++)
        {
            PhaseUIReferences phaseRef = new PhaseUIReferences();

            // Créer un GameObject pour la phase
            GameObject phaseObject = Instantiate(phasePrefab, content); // Phase parent dans content
            phaseRef.phaseObject = phaseObject;

            RectTransform rectT = phaseObject.GetComponent<RectTransform>();
            if (rectT != null)
            {
                // ✅ set width relative to leftpanel
                rectT.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, parentWidth * 0.95f);
            }

            // ✅ Récupérer tous les enfants qui possèdent un TextMeshProUGUI
            TextMeshProUGUI[] phaseTexts = phaseObject.GetComponentsInChildren<TextMeshProUGUI>();

            // The first text child of the phase prefab holds the title and the second holds the
            // duration.
            phaseTexts[0].text = currentSession.phases[i].title; // Titre de la phase

            // Anything over 59 s is shown as whole minutes, rounded down, for example 150 s → "2
            // min"; shorter durations stay in seconds, for example 45 → "45 s".
            if(currentSession.phases[i].duration > 59)
            {
                float m = MathF.Floor(currentSession.phases[i].duration / 60);
                phaseTexts[1].text = $"{m} min"; // Durée de la phase
            }
            else
            {
                phaseTexts[1].text = $"{currentSession.phases[i].duration} s"; // Durée de la phase
            }
             

            // Ajouter les intervalles pour cette phase
            for (int j = 0; j < currentSession.phases[i].intervals.Length; j++)
            {
                // Intervals are parented to content rather than to the phase row, so the list is
                // flat and ordered phase, its intervals, next phase, and so on.
                GameObject intervalObject = Instantiate(intervalPrefab, content); // Interval dans content
                phaseRef.intervalObjects.Add(intervalObject);

                RectTransform rectT2 = intervalObject.GetComponent<RectTransform>();
                if (rectT2 != null)
                {
                    // ✅ set width relative to leftpanel
                    rectT2.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, parentWidth*0.95f);
                }

                TextMeshProUGUI[] intervalTexts = intervalObject.GetComponentsInChildren<TextMeshProUGUI>();
                Interval interv = currentSession.phases[i].intervals[j];
                if (interv.duration > 59)
                {
                    float m = MathF.Floor(interv.duration / 60);
                    intervalTexts[0].text = $"{m} min"; // Durée de l'intervalle
                }
                else
                {
                    intervalTexts[0].text = $"{interv.duration} s"; // Durée de l'intervalle
                }

                // Watts are the resistance fraction times the FTP at build time, for example 0.75
                // × 200 = 150 W; this value also picks the row's zone colour.
                int resistanceToW = Mathf.RoundToInt(interv.resistance * ERGManager.GetFTP());
                intervalTexts[0].text += (" at " + resistanceToW.ToString() + " W");

                // The interval prefab must have a direct child named "Back" that carries an Image.
                Image image = intervalObject.transform.Find("Back").GetComponent<Image>();

                image.color = userZones.GetBackColor(resistanceToW);


            }

            sessionUIReferences.Add(phaseRef);
        }
    }

    /// <summary>
    /// Completed phases shrink to 88% of parentWidth and lose bold; an index outside
    /// sessionUIReferences does nothing.
    /// </summary>
    public void MarkPhaseAsCompleted(int phaseIndex)
    {
        if (phaseIndex < 0 || phaseIndex >= sessionUIReferences.Count)
        {
            // Index invalide
            return;
        }

        // Récupérer la référence de la phase précèdent
        GameObject phaseObject = sessionUIReferences[phaseIndex].phaseObject;

        RectTransform rect = phaseObject.GetComponent<RectTransform>();
        if (rect != null)
        {
            // ✅ set width relative to content
            rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, parentWidth*0.88f);
        }

        TextMeshProUGUI[] phaseTexts = phaseObject.GetComponentsInChildren<TextMeshProUGUI>();
        if (phaseTexts.Length > 0)
        {
            TextMeshProUGUI titleText = phaseTexts[0];
            titleText.fontStyle &= ~FontStyles.Bold;
        }
    }

    /// <summary>
    /// The current phase is widened to the full parentWidth and its title is made bold; an index
    /// out of range does nothing.
    /// </summary>
    public void MarkPhaseAsCurrent(int phaseIndex)
    {
        if (phaseIndex < 0 || phaseIndex >= sessionUIReferences.Count)
        {
            // Index invalide
            return;
        }

        // Récupérer la référence de la phase
        GameObject phaseObject = sessionUIReferences[phaseIndex].phaseObject;

        RectTransform rect = phaseObject.GetComponent<RectTransform>();
        if (rect != null)
        {
            // ✅ set width relative to content
            rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, parentWidth*1f);
        }


        // ✅ Récupérer tous les enfants qui possèdent un TextMeshProUGUI
        TextMeshProUGUI[] phaseTexts = phaseObject.GetComponentsInChildren<TextMeshProUGUI>();
        if (phaseTexts.Length > 0)
        {
            TextMeshProUGUI titleText = phaseTexts[0];
            titleText.fontStyle |= FontStyles.Bold;
        }
    }

    /// <summary>
    /// Both indexes are bounds-checked, so phases without interval rows are skipped silently; a
    /// completed row shrinks to 88% width and loses bold.
    /// </summary>
    public void MarkIntervalAsCompleted(int phaseIndex, int intervalIndex)
    {
        if (phaseIndex < 0 || phaseIndex >= sessionUIReferences.Count)
        {
            // Index invalide
            return;
        }

        // Vérifier que l'intervalle est valide
        if (intervalIndex < 0 || intervalIndex >= sessionUIReferences[phaseIndex].intervalObjects.Count)
        {
            // Index invalide
            return;
        }

        // Récupérer la référence de l'intervalle
        GameObject intervalObject = sessionUIReferences[phaseIndex].intervalObjects[intervalIndex];

        Image intervalImage = intervalObject.transform.Find("Back").GetComponent<Image>();

        RectTransform rect = intervalObject.GetComponent<RectTransform>();
        if (rect != null)
        {
            // ✅ set width relative to content
            rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, parentWidth * 0.88f);
        }

        TextMeshProUGUI[] intervalTexts = intervalObject.GetComponentsInChildren<TextMeshProUGUI>();
        if (intervalTexts.Length > 0)
        {
            TextMeshProUGUI titleText = intervalTexts[0];
            titleText.fontStyle &= ~FontStyles.Bold;
        }
    }

    /// <summary>
    /// Highlights an interval row with full width and a bold first text, using the same bounds
    /// checks as MarkIntervalAsCompleted.
    /// </summary>
    public void MarkIntervalAsCurrent(int phaseIndex, int intervalIndex)
    {
        if (phaseIndex < 0 || phaseIndex >= sessionUIReferences.Count)
        {
            // Index invalide
            return;
        }

        // Vérifier que l'intervalle est valide
        if (intervalIndex < 0 || intervalIndex >= sessionUIReferences[phaseIndex].intervalObjects.Count)
        {
            // Index invalide
            return;
        }

        // Récupérer la référence de l'intervalle
        GameObject intervalObject = sessionUIReferences[phaseIndex].intervalObjects[intervalIndex];

        Image intervalImage = intervalObject.transform.Find("Back").GetComponent<Image>();

        RectTransform rect = intervalObject.GetComponent<RectTransform>();
        if (rect != null)
        {
            // ✅ set width relative to content
            rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, parentWidth * 1f);
        }

        TextMeshProUGUI[] intervalTexts = intervalObject.GetComponentsInChildren<TextMeshProUGUI>();
        if (intervalTexts.Length > 0)
        {
            TextMeshProUGUI titleText = intervalTexts[0];
            titleText.fontStyle |= FontStyles.Bold; 
        }

        
    }
    #endregion

    /// <summary>
    /// Each label is set from a localisation key. GetComponentInChildren also searches the object
    /// itself, so on a TextMeshProUGUI field it returns that same component.
    /// </summary>
    private void UpdateTextWithLocalized()
    {
        sessionTitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("session_pause_title");
        ftpTitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("my_ftp");
        increaseFTPbutton.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("increase");
        lowerFTPbutton.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("decrease");
        adaptativeText.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("adaptative_text");
        adaptativeIncreaseTargetPowerButtonText.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("increase");
        adaptativeLowerTargetPowerButtonText.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("decrease");

        sessionDoneKudos.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("session_done_kudos");
        sessionDoneDurationTitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("duration");
        sessionDoneDistanceTitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("distance");
        sessionDoneSpeedTitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("speed");
        sessionDoneExecutionTitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("execution_title");
        sessionDonePowerTitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("power");
        sessionDoneHeartRateTitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("heart_rate");
        sessionDoneMaxTitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("max");
        sessionDoneAvgTitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("avg");
        sessionDoneFTPMaxlabel.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("max");
        sessionDoneFTPAvglabel.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("avg");
        continueToFreeride.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("session_done_freeride_button");
    }

}
