/*
 * Drives an admin screen for a trainer session. At Start it builds an ERG power manager from the
 * current player's FTP and a grade manager, then wires the panel's buttons to them. It also
 * subscribes to the Bluetooth data singleton, so every data update rewrites the target power,
 * measured power and grade labels. It reuses or adds GpxLoader and RoadSplineGenerator components
 * on the same GameObject, lists the available GPX tracks and immediately builds a road from the
 * first one. A separate button starts a coroutine that uploads a fixed synthetic session through
 * SessionData, and OnDestroy removes the Bluetooth subscription made during initialization.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;
using System.Collections;

/// <summary>
/// Panneau d'administration principal pour contrôler les trainers et afficher les données
/// </summary>
public class Admin : MonoBehaviour
{
    /// <summary>
    /// Target power label and the two buttons that shift the ERG target by 10 W per click.
    /// </summary>
    [Header("Mode ERG")]
    public TextMeshProUGUI ergConsigne;
    public Button increasePower;
    public Button decreasePower;

    /// <summary>
    /// Grade label and fixed grade presets; each button sends an absolute grade value, not a step
    /// from the current one.
    /// </summary>
    [Header("Mode Slope")]
    public TextMeshProUGUI slopeConsigne;
    public Button Slope0;
    public Button Slope2;
    public Button Slope5;
    public Button Slope10;
    public Button SlopeNeg5;

    [Header("Data")]
    public TextMeshProUGUI instantPowerDisplay;

    /// <summary>
    /// Receives the numbered list built by LoadAndDisplayGpxTracks; if it is unassigned, both the
    /// listing and the automatic road generation are skipped.
    /// </summary>
    [Header("GPX Tracks")]
    public TextMeshProUGUI gpxTracksList;

    [Header("Fit Test")]
    public Button fitTestButton;

    // Références vers les managers
    private ERGManager ergManager;
    /// <summary>
    /// Created at grade 0 and changed in this class only by the slope preset buttons.
    /// </summary>
    private GradeManager gradeManager;
    /// <summary>
    /// Cached singleton reference, kept so OnDestroy unsubscribes the same handler from the same
    /// object it subscribed to.
    /// </summary>
    private BluetoothDataManager bluetoothDataManager;
    private GpxLoader gpxLoader;
    private RoadSplineGenerator roadSplineGenerator;

    void Start()
    {
        // Initialization reads the current player, so a current player must exist before this
        // panel starts; its FTP sets the initial ERG target.
        InitializeAdmin();
        SetupButtonListeners();
    }

    /// <summary>
    /// Initialise le panneau d'administration
    /// </summary>
    private void InitializeAdmin()
    {
        // Récupérer les informations du joueur actuel
        Player currentPlayer = PlayersDataManager.Instance.GetCurrentPlayer();
        
        // Initialiser les managers
        ergManager = new ERGManager(0.5f, currentPlayer.FTP);
        gradeManager = new GradeManager(0);

        // Initialiser les affichages
        ergConsigne.text = ergManager.GetTargetPower().ToString() + " W";
        // Both labels show the managers' starting values until the first Bluetooth update replaces
        // them; e.g. FTP 250 with resistance 0.5 shows 125 W.
        slopeConsigne.text = gradeManager.GetGrade().ToString() + " %";

        // Récupérer le BluetoothDataManager
        bluetoothDataManager = BluetoothDataManager.Instance;
        // Without the singleton the labels keep their starting values and instantPowerDisplay is
        // never written.
        if (bluetoothDataManager != null)
        {
            // S'abonner aux événements de mise à jour des données
            bluetoothDataManager.OnDataUpdated += UpdateDataDisplay;
        }
        else
        {
            Debug.LogWarning("Admin: BluetoothDataManager.Instance est null");
        }

        // Initialiser le chargeur GPX
        gpxLoader = GetComponent<GpxLoader>();
        // Reuses a loader already on this GameObject, otherwise adds one at runtime so the GPX
        // steps below have a component to call.
        if (gpxLoader == null)
        {
            gpxLoader = gameObject.AddComponent<GpxLoader>();
        }

        // Initialiser le générateur de route
        roadSplineGenerator = GetComponent<RoadSplineGenerator>();
        // Same reuse-or-add rule for the road generator that LoadFirstGpxTrack needs.
        if (roadSplineGenerator == null)
        {
            roadSplineGenerator = gameObject.AddComponent<RoadSplineGenerator>();
        }

        // Charger et afficher les pistes GPX
        LoadAndDisplayGpxTracks();
    }

    /// <summary>
    /// Configure les listeners pour les boutons
    /// </summary>
    private void SetupButtonListeners()
    {
        // Each click moves the stored target by 10 W with no bound; ERGManager then raises its
        // event and forwards the value to the Bluetooth manager when that exists.
        increasePower.onClick.AddListener(() => ergManager.IncreaseTargetPower(10));
        decreasePower.onClick.AddListener(() => ergManager.LowerTargetPower(10));

        // Grades are passed in tenths of a percent, which is why UpdateDataDisplay divides the
        // Bluetooth grade by 10 before showing it.
        Slope0.onClick.AddListener(() => gradeManager.SetGrade(0));
        Slope2.onClick.AddListener(() => gradeManager.SetGrade(20)); // 2% = 20 dans BikeRoutine
        Slope5.onClick.AddListener(() => gradeManager.SetGrade(50)); // 5% = 50 dans BikeRoutine
        Slope10.onClick.AddListener(() => gradeManager.SetGrade(100)); // 10% = 100 dans BikeRoutine
        SlopeNeg5.onClick.AddListener(() => gradeManager.SetGrade(-50)); // -5% = -50 dans BikeRoutine

        // Each click starts a new, independent coroutine, so several quick clicks send several
        // test sessions.
        fitTestButton.onClick.AddListener(() => StartCoroutine(FitTest()));
    }

    /// <summary>
    /// Met à jour l'affichage des données en temps réel
    /// </summary>
    private void UpdateDataDisplay()
    {
        // Runs on every OnDataUpdated event; all three labels are read back from the Bluetooth
        // manager rather than from the local managers, so they show the values that manager
        // currently holds.
        if (bluetoothDataManager != null)
        {
            // Mise à jour de l'affichage de l'ERG
            float newTargetPower = bluetoothDataManager.instantTargetPower;
            ergConsigne.text = newTargetPower.ToString("F0") + " W";
            
            // Mise à jour de l'affichage de la puissance
            float newPower = bluetoothDataManager.instantPower;
            instantPowerDisplay.text = newPower.ToString("F0") + " W";
            
            // Mise à jour de l'affichage de la pente
            int newGrade = bluetoothDataManager.targetGrade / 10; // Convertir en pourcentage
            // targetGrade is an int, so the division truncates toward zero: 25 shows 2 % and -55
            // shows -5 %.
            slopeConsigne.text = newGrade.ToString("F0") + " %";
        }
    }

    /// <summary>
    /// Charge et affiche les pistes GPX disponibles
    /// </summary>
    private void LoadAndDisplayGpxTracks()
    {
        // Either check ends the method before any track is listed, so no road is generated either.
        if (gpxLoader == null)
        {
            Debug.LogError("Admin: GpxLoader est null");
            return;
        }

        if (gpxTracksList == null)
        {
            Debug.LogError("Admin: gpxTracksList n'est pas assigné dans l'Inspector");
            return;
        }

        // Tracks are numbered from 1 in the order GetAvailableTracks returns them, each on its own
        // line after the heading.
        List<string> availableTracks = gpxLoader.GetAvailableTracks();
        
        if (availableTracks.Count > 0)
        {
            string tracksText = "Pistes GPX disponibles:\n";
            for (int i = 0; i < availableTracks.Count; i++)
            {
                tracksText += $"{i + 1}. {availableTracks[i]}\n";
            }
            gpxTracksList.text = tracksText;
            
            // Only index 0 is loaded; the other listed tracks are for display only in this class.
            Debug.Log($"Admin: {availableTracks.Count} pistes GPX trouvées");
            
            // Charger et générer automatiquement la première piste GPX
            LoadFirstGpxTrack(availableTracks[0]);
        }
        else
        {
            gpxTracksList.text = "Aucune piste GPX trouvée";
            Debug.LogWarning("Admin: Aucune piste GPX trouvée dans le dossier StreamingAssets/gpx");
        }
    }

    /// <summary>
    /// Charge et génère la première piste GPX disponible
    /// </summary>
    /// <param name="fileName">Nom du fichier GPX à charger</param>
    private void LoadFirstGpxTrack(string fileName)
    {
        // Either missing component stops the method before any file is read.
        if (gpxLoader == null || roadSplineGenerator == null)
        {
            Debug.LogError("Admin: GpxLoader ou RoadSplineGenerator est null");
            return;
        }

        Debug.Log($"Admin: Chargement du fichier GPX: {fileName}");

        // Charger les points GPX
        List<GpxPoint> gpxPoints = gpxLoader.LoadGpx(fileName);
        
        // An empty point list skips both road generation and the camera move, leaving only an
        // error log.
        if (gpxPoints.Count > 0)
        {
            Debug.Log($"Admin: {gpxPoints.Count} points GPX chargés depuis {fileName}");
            
            // Générer la route
            roadSplineGenerator.GenerateRoad(gpxPoints);
            
            Debug.Log($"Admin: Route générée avec {roadSplineGenerator.GetSplinePointCount()} points de spline");
            
            // (Optionnel) Positionner la caméra pour voir la route
            Camera mainCamera = Camera.main;
            // The camera is placed 50 units above the world origin looking straight down at it,
            // wherever the generated road actually lies.
            if (mainCamera != null)
            {
                mainCamera.transform.position = new Vector3(0, 50, 0);
                mainCamera.transform.LookAt(Vector3.zero);
                Debug.Log("Admin: Caméra positionnée pour voir la route");
            }
        }
        else
        {
            Debug.LogError($"Admin: Aucun point GPX chargé depuis {fileName}");
        }
    }

    // Méthode pour envoyer une session de test FIT
    private IEnumerator FitTest()
    {
        Debug.Log("Admin - FitTest: Création du session data");
        // The session starts at the current UTC time; thirty-two logs with first arguments 0 to 31
        // follow, plus one at 60, for 33 in total.
        SessionData sessionData = new SessionData(DateTime.UtcNow);
        Debug.Log("Admin - FitTest: Ajout de 8 données à la session");

        // Speeds are written in km/h and divided by 3.6 to get m/s, e.g. 20 km/h becomes about
        // 5.56.
        sessionData.AddData(new SessionDataLog(0,  100,  95, 20f / 3.6f, null, 100));
        sessionData.AddData(new SessionDataLog(1,  101,  94, 20.4f / 3.6f, null, 110));
        sessionData.AddData(new SessionDataLog(2,  110,  93, 20.8f / 3.6f, null, 111));
        sessionData.AddData(new SessionDataLog(3,  99,  92, 21.2f / 3.6f, null, 117));
        sessionData.AddData(new SessionDataLog(4,  95,  91, 21.6f / 3.6f, null, 118));
        sessionData.AddData(new SessionDataLog(5,  104,  90, 22f / 3.6f, null, 119));
        sessionData.AddData(new SessionDataLog(6,  103,  89, 22.4f / 3.6f, null, 120));
        sessionData.AddData(new SessionDataLog(7,  102,  88, 22.8f / 3.6f, null, 121));
        sessionData.AddData(new SessionDataLog(8,  100,  95, 20.0f / 3.6f, null, 100));
        sessionData.AddData(new SessionDataLog(9,  100,  94, 20.4f / 3.6f, null, 110));
        sessionData.AddData(new SessionDataLog(10, 101,  93, 20.8f / 3.6f, null, 111));
        sessionData.AddData(new SessionDataLog(11,  99,  92, 21.2f / 3.6f, null, 117));
        sessionData.AddData(new SessionDataLog(12,  95,  91, 21.6f / 3.6f, null, 118));
        sessionData.AddData(new SessionDataLog(13, 104,  90, 22.0f / 3.6f, null, 119));
        sessionData.AddData(new SessionDataLog(14, 103,  89, 22.4f / 3.6f, null, 120));
        sessionData.AddData(new SessionDataLog(15, 102,  88, 22.8f / 3.6f, null, 121));
        sessionData.AddData(new SessionDataLog(16, 100,  95, 20.0f / 3.6f, null, 100));
        sessionData.AddData(new SessionDataLog(17, 100,  94, 20.4f / 3.6f, null, 110));
        sessionData.AddData(new SessionDataLog(18, 101,  93, 20.8f / 3.6f, null, 111));
        sessionData.AddData(new SessionDataLog(19, 99,  92, 21.2f / 3.6f, null, 117));
        sessionData.AddData(new SessionDataLog(20, 95,  91, 21.6f / 3.6f, null, 118));
        sessionData.AddData(new SessionDataLog(21, 104,  90, 22.0f / 3.6f, null, 119));
        sessionData.AddData(new SessionDataLog(22, 103,  89, 22.4f / 3.6f, null, 120));
        sessionData.AddData(new SessionDataLog(23, 102,  88, 22.8f / 3.6f, null, 121));
        sessionData.AddData(new SessionDataLog(24, 100,  95, 20.0f / 3.6f, null, 100));
        // The last argument is nullable; these three logs pass null for it, so the session holds
        // entries where that value is absent.
        sessionData.AddData(new SessionDataLog(25, 100,  94, 20.4f / 3.6f, null, null));
        sessionData.AddData(new SessionDataLog(26, 101,  93, 20.8f / 3.6f, null, null));
        sessionData.AddData(new SessionDataLog(27, 99,  92, 21.2f / 3.6f, null, null));
        sessionData.AddData(new SessionDataLog(28, 95,  91, 21.6f / 3.6f, null, 118));
        sessionData.AddData(new SessionDataLog(29, 104,  90, 22.0f / 3.6f, null, 119));
        sessionData.AddData(new SessionDataLog(30, 103,  89, 22.4f / 3.6f, null, 120));
        sessionData.AddData(new SessionDataLog(31, 102,  88, 22.8f / 3.6f, null, 121));

        // 1seconde * 60 = 1min      
        sessionData.AddData(new SessionDataLog(60, 80, 70, 18.8f / 3.6f, null, 121));
        Debug.Log("Admin - FitTest: Envoi des données de la session");

        // The upload uses the current player's AuthToken, so a current player must exist when the
        // button is clicked.
        string authToken = PlayersDataManager.Instance.GetCurrentPlayer().AuthToken;
        string sessionFileType = "offlineSession";
        string sessionDetails = "Test FIT";
        // Fixed test values for the summit fields; only summitRef and summitDistance are non-zero.
        int summitRef = 10;
        float summitDistance = 100;
        float summitAscent = 0;
        float distanceToSummit = 0;
        float ascentToSummit = 0;
        float completionRate = 0;

        // Yielding makes the coroutine wait on what SendStatsV2 returns, so the closing log comes
        // after the send instead of right after it starts.
        yield return sessionData.SendStatsV2(authToken, sessionFileType, sessionDetails, summitRef, summitDistance, summitAscent, distanceToSummit, ascentToSummit, completionRate, 0f);
        Debug.Log("Admin - FitTest: Fin du test FIT");
    }

    void OnDestroy()
    {
        // Se désabonner des événements pour éviter les fuites de mémoire
        if (bluetoothDataManager != null)
        {
            // The Bluetooth manager is a separate singleton; if the handler stayed attached, it
            // would keep calling UpdateDataDisplay on this destroyed panel's labels.
            bluetoothDataManager.OnDataUpdated -= UpdateDataDisplay;
        }
    }
}
