using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using System.Collections;
using UnityEngine.Networking;
using System;
using System.Globalization;
using System.IO;

/// <summary>
/// Gestionnaire de sessions Summit - Version spécialisée pour les sessions summit uniquement
/// Contrairement à SessionManager, ce manager ne charge pas automatiquement une session
/// et ne lance que des sessions summit
/// </summary>
[DefaultExecutionOrder(-100)] // Force ce script à s'exécuter en premier
public class SummitSessionManager : MonoBehaviour
{
    [Header("References")]
    private SessionLifeCycle sessionLifeCycle;
    private Navigation navigationManager;
    private GpxLoader gpxLoader;
    private RoadSplineGenerator roadSplineGenerator;
    private GradeManager gradeManager;
    
    // Player et bike pour la détection de position
    private Player currentPlayer;
    private BikePlayerControllerSummit bikeController;

    [Header("Ascent Information")]
    public TextMeshProUGUI ascentUserName;
    public TextMeshProUGUI ascentTimerText;
    public GameObject personalBestTimeContainer;
    public TextMeshProUGUI persoBestTime;
    public GameObject allTimeBestContainer;
    
    // Gestion des points GPX non affichés AVANT le spline (départ)
    private int gpxStartSplineIndex = 0;  // Point du spline où commencent les points GPX
    private int gpxEndSplineIndex = 0;    // Point du spline où finissent les points GPX
    private bool finishedTriggered;
    
    // Chrono de montée
    private bool ascentStarted;
    private bool ascentFinished;
    private float ascentElapsedSeconds;
    
                [Header("Portal")]
    public GameObject startPortalPrefab;
    public float portalHeightOffset;                 // Hauteur début portail
    public float portalForwardOffset = 0.0f;        // Décalage dans la direction de progression
    private GameObject startPortalInstance;
    
    [Space(6)]
    public GameObject endPortalPrefab;
    public float endPortalHeightOffset;             // Hauteur fin portail
    public float endPortalForwardOffset = 0.0f;     // Décalage dans la direction de progression  
    private GameObject endPortalInstance;

    [Header("Player")]
    public GameObject player;
    private bool startPortalPassed = false;
    private bool endPortalPassed = false;

    [Header("Summit Displayed Data")]
    public TextMeshProUGUI gradeText;
    public Image gradeImage;
    public TextMeshProUGUI elevationGainText;

    [Header("Summit Data")]
    public int summitRef; 
    public string gpxFileName;
    public List<GpxPoint> gpxPoints;
    // Index de départ du GPX original après une éventuelle simplification / filtrage
    private int originalGpxStartIndex = 0;
    // Origine géographique mise en cache (utilisée pour la conversion des portails)
    private GpxPoint cachedSplineOrigin;
    
    // Position du premier point GPX restant après simplification (point de référence pour l'axe du spline)
    public Vector3 startFlatSegmentWorldPosition;
    
    [Header("Denivelé System")]
    public float elevationGainMeters = 0f;
    // Dénivelé mesuré simplement à partir des Y du spline (pas depuis les points GPX bruts)
    private int lastElevationGainRounded = int.MinValue; // cache pour éviter SetText répétés
    [Tooltip("Longueur du segment plat ajouté avant le début du GPX (m)")]
    public float flatSegmentLengthMeters = 200f;
    [Tooltip("Longueur du segment plat ajouté APRÈS la fin du GPX (m)")]
    public float endFlatSegmentLengthMeters = 500f;
    private float lastElevationY = 0f;
    private int lastElevationSplineIndex = -1;
    private const float elevationNoiseThreshold = 0.1f; // < 10 cm ignoré (simple anti-bruit)

    [Header("Debug")]
    [Tooltip("Active des logs concis lors de l'ajout de D+ et aux transitions d'entrée/sortie du segment GPX.")]
    public bool logElevationGain = true;
    [Tooltip("Active des logs verbeux (petites variations ignorées, retours en arrière, initialisations).")]
    public bool logElevationGainVerbose = false;
    private int currentSplineIndex = -1;

        void Awake()
    {
        // Awake runs the setup, the grade manager and the PB request before Start loads the track.
        // The class runs at order -100, so this happens ahead of scripts with default order.
        InitializeSummitSession();       // spline / portails / parsing
        InitializeGradeSystem();       // grade initial
        InitializeBestTime();
    }

    void Start()
    {
        // Résolution du BikePlayerController si non déjà récupéré (cas Summit où le chargement se fait après l'instancier)
        if (bikeController == null)
        {
            bikeController = FindObjectOfType<BikePlayerControllerSummit>();
        }
        // Diagnostic: vérifier que le Player est bien assigné
        if (player == null)
        {
            Debug.LogWarning("SSM - Start: Player n'est pas assigné dans l'inspecteur. Les triggers de portail ne pourront pas détecter le passage.");
        }
        else
        {
            var rbCheck = player.GetComponent<Rigidbody>();
            var anyCol = player.GetComponentInChildren<Collider>();
            Debug.Log($"SSM - Start: Player='{player.name}', Rigidbody={(rbCheck!=null)}, AnyCollider={(anyCol!=null)}");
        }
        // The track is loaded in Start, after every Awake, so Navigation has its summit fields set
        // by then.
        LoadSummitData();
    }

    void Update()
    {
        UpdateGrade();
        UpdateAscentTimer();
        UpdateElevationGain();
        UpdateElevationGainUI();
        CheckGpxFinish(); // conservé en cas d'absence de Finish trigger (fallback)
    }

    private void InitializeSummitSession()
    {
        // This keeps the timer and requests running while the window is out of focus.
        Application.runInBackground = true;

        navigationManager = FindObjectOfType<Navigation>();
        sessionLifeCycle = FindObjectOfType<SessionLifeCycle>();
        gpxLoader = GetComponent<GpxLoader>();
        if (gpxLoader == null)
        {
            // A GpxLoader is added when none is on this object, so LoadGpxPoints always has one.
            gpxLoader = gameObject.AddComponent<GpxLoader>();
        }
        roadSplineGenerator = FindObjectOfType<RoadSplineGenerator>();

        if (ascentTimerText != null)
        {
            ascentTimerText.text = "--";
        }

        // Initialiser le texte du dénivelé
        if (elevationGainText != null)
        {
            elevationGainText.text = "0 m+";
            lastElevationGainRounded = 0;
        }
    }

    private void InitializeBestTime()
    {
        // Afficher le nom de l'utilisateur courant
        if (ascentUserName != null)
        {
            ascentUserName.text = PlayersDataManager.Instance.GetCurrentPlayer().Name;
        }

        // Par défaut on masque le bloc best time tant qu'on n'a pas reçu une réponse serveur
        personalBestTimeContainer.SetActive(false);

        // IMPORTANT: le chargement des données Summit arrive souvent après les scripts de menu.
        // On déclenche donc l'appel depuis le manager Summit pour garantir l'ordre d'exécution.
        StartCoroutine(GetPersonalBestTimeCoroutine());
    }

    /// <summary>
    /// Récupère le temps personnel (PB) pour l'utilisateur courant sur cette sessionId (summit)
    /// et affiche le résultat si et seulement si les données Summit sont prêtes.
    /// </summary>
    private IEnumerator GetPersonalBestTimeCoroutine()
    {
        Debug.Log("SSM - GetPersonalBestTimeCoroutine: Début de la coroutine");
        var player = PlayersDataManager.Instance.GetCurrentPlayer();
        var bearerToken = player != null ? player.AuthToken : null;
        if (string.IsNullOrEmpty(bearerToken))
        {
            Debug.LogWarning("SSM - GetPersonalBestTime: Aucun token d'authentification trouvé.");
            yield break;
        }

        // Le serveur attend l'identifiant de session (pas le summitRef)
        int sessionId = 0;

        // Priorité: la session courante choisie dans Navigation (SummitSelector y met l'id du summit)
        if (navigationManager != null && navigationManager.sessionId > 0)
        {
            sessionId = navigationManager.sessionId;
        }
        else
        {
            // Sinon le summitRef choisi dans Navigation (Start ne l'a pas encore copié dans ce manager)
            // Selon vos conventions: summitRef == identifiant de session côté serveur
            sessionId = navigationManager != null ? navigationManager.summitRef : summitRef;
        }

        // Zero passes this check and is sent to the server; only negative values stop here.
        if (sessionId < 0)
        {
            Debug.LogWarning("SSM - GetPersonalBestTime: Aucun identifiant de session/summit valide.");
            yield break;
        }

        string url = $"https://cycling-api.example/session/summit/{sessionId}";

        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Authorization", "Bearer " + bearerToken);
            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogWarning($"SSM - GetPersonalBestTime: Requête échouée ({request.responseCode}) - {request.error}");
                yield break;
            }

            string response = request.downloadHandler.text;
            Debug.Log($"SSM - GetPersonalBestTime: Réponse brute = {response}");

            float pbSeconds = -1f;
            string pbFormatted = null;

            // 1) Essayer de parser un nombre direct
            if (float.TryParse(response, NumberStyles.Float, CultureInfo.InvariantCulture, out var pbDirect))
            {
                pbSeconds = pbDirect;
            }
            else
            {
                // 2) Sinon, parser un JSON probable par champs connus
                SummitPBResponse pbObj = null;
                // JsonUtility throws on bodies that are not JSON; the error is swallowed and pbObj
                // stays null.
                try { pbObj = JsonUtility.FromJson<SummitPBResponse>(response); } catch { }

                if (pbObj != null)
                {
                    // Chercher dans le root et dans pbObj.data
                    if (!string.IsNullOrEmpty(pbObj.bestTimeFormatted)) pbFormatted = pbObj.bestTimeFormatted;
                    // The first positive value wins, in this order. JsonUtility leaves missing
                    // fields at 0, which counts as absent.
                    if (pbObj.personalBestSeconds > 0f) pbSeconds = pbObj.personalBestSeconds;
                    else if (pbObj.bestTime > 0f) pbSeconds = pbObj.bestTime;
                    else if (pbObj.ascentTime > 0f) pbSeconds = pbObj.ascentTime;
                    else if (pbObj.personnalBestTime > 0f) pbSeconds = pbObj.personnalBestTime;

                    // Values under data override the root ones, because they are read second.
                    if (pbObj.data != null)
                    {
                        if (!string.IsNullOrEmpty(pbObj.data.bestTimeFormatted)) pbFormatted = pbObj.data.bestTimeFormatted;
                        if (pbObj.data.personalBestSeconds > 0f) pbSeconds = pbObj.data.personalBestSeconds;
                        else if (pbObj.data.bestTime > 0f) pbSeconds = pbObj.data.bestTime;
                        else if (pbObj.data.ascentTime > 0f) pbSeconds = pbObj.data.ascentTime;
                        else if (pbObj.data.personnalBestTime > 0f) pbSeconds = pbObj.data.personnalBestTime;
                    }

                    // Alimenter le tableau des meilleurs temps (top 3 + temps moyen)
                    if (allTimeBestContainer != null)
                    {
                        float best1 = -1f;
                        float best2 = -1f;
                        float best3 = -1f;
                        float avg = -1f;
                        string best1Name = null;
                        string best2Name = null;
                        string best3Name = null;

                        if (pbObj.data != null)
                        {
                            // The top times are taken from data when it is present and from the
                            // root only when it is not, with no mixing between the two.
                            best1 = pbObj.data.allTimeBest1 > 0f ? pbObj.data.allTimeBest1 : best1;
                            best2 = pbObj.data.allTimeBest2 > 0f ? pbObj.data.allTimeBest2 : best2;
                            best3 = pbObj.data.allTimeBest3 > 0f ? pbObj.data.allTimeBest3 : best3;
                            avg = pbObj.data.avgTime > 0f ? pbObj.data.avgTime : avg;
                            best1Name = !string.IsNullOrEmpty(pbObj.data.allTimeBest1Name) ? pbObj.data.allTimeBest1Name : best1Name;
                            best2Name = !string.IsNullOrEmpty(pbObj.data.allTimeBest2Name) ? pbObj.data.allTimeBest2Name : best2Name;
                            best3Name = !string.IsNullOrEmpty(pbObj.data.allTimeBest3Name) ? pbObj.data.allTimeBest3Name : best3Name;
                        }
                        else
                        {
                            best1 = pbObj.allTimeBest1 > 0f ? pbObj.allTimeBest1 : best1;
                            best2 = pbObj.allTimeBest2 > 0f ? pbObj.allTimeBest2 : best2;
                            best3 = pbObj.allTimeBest3 > 0f ? pbObj.allTimeBest3 : best3;
                            avg = pbObj.avgTime > 0f ? pbObj.avgTime : avg;
                            best1Name = !string.IsNullOrEmpty(pbObj.allTimeBest1Name) ? pbObj.allTimeBest1Name : best1Name;
                            best2Name = !string.IsNullOrEmpty(pbObj.allTimeBest2Name) ? pbObj.allTimeBest2Name : best2Name;
                            best3Name = !string.IsNullOrEmpty(pbObj.allTimeBest3Name) ? pbObj.allTimeBest3Name : best3Name;
                        }

                        // The table is hidden when no time is positive, even if names arrived.
                        bool hasAny = best1 > 0f || best2 > 0f || best3 > 0f || avg > 0f;
                        allTimeBestContainer.SetActive(hasAny);

                        if (hasAny)
                        {
                            SetChronoText(allTimeBestContainer, "First/Chrono", best1);
                            SetChronoText(allTimeBestContainer, "Second/Chrono", best2);
                            SetChronoText(allTimeBestContainer, "Third/Chrono", best3);
                            SetChronoText(allTimeBestContainer, "Label/Chrono", avg);

                            SetNameText(allTimeBestContainer, "First/Name", best1Name, 1);
                            SetNameText(allTimeBestContainer, "Second/Name", best2Name, 2);
                            SetNameText(allTimeBestContainer, "Third/Name", best3Name, 3);
                        }
                    }
                }
            }

            // Affichage du PERSO BEST TIME uniquement si données disponibles
            if (!string.IsNullOrEmpty(pbFormatted) || pbSeconds >= 0f)
            {
                personalBestTimeContainer.SetActive(true);
                if (!string.IsNullOrEmpty(pbFormatted))
                {
                    persoBestTime.text = pbFormatted;
                }
                else
                {
                    persoBestTime.text = FormatDuration(Mathf.Max(0f, pbSeconds));
                }
            }
        }
    }

    // Formatage identique à SessionLifeCycle
    private string FormatDuration(float totalSeconds)
    {
        TimeSpan ts = TimeSpan.FromSeconds(totalSeconds);
        // FormatDuration and FormatDurationLocal differ: this one uses "sec" and switches unit at
        // exactly 60 s, while the local one uses "s" and switches only above 60 s.
        if (ts.TotalHours >= 1)
            return $"{(int)ts.TotalHours:D2}h {ts.Minutes:D2}min {ts.Seconds:D2}sec";
        if (ts.TotalMinutes >= 1)
            return $"{ts.Minutes:D2}min {ts.Seconds:D2}sec";
        return $"{ts.Seconds:D2} sec";
    }

    private void SetChronoText(GameObject container, string childPath, float seconds)
    {
        if (container == null) return;
        Transform t = container.transform.Find(childPath);
        if (t == null) return;
        TextMeshProUGUI txt = t.GetComponent<TextMeshProUGUI>();
        if (txt == null) return;
        if (seconds > 0f)
        {
            txt.text = FormatDuration(seconds);
        }
        else
        {
            txt.text = "--";
        }
    }

    private void SetNameText(GameObject container, string childPath, string name, int rank)
    {
        if (container == null) return;
        Transform t = container.transform.Find(childPath);
        if (t == null) return;
        TextMeshProUGUI txt = t.GetComponent<TextMeshProUGUI>();
        if (txt == null) return;
        if (!string.IsNullOrEmpty(name))
        {
            txt.text = $"{rank}. {name}";
        }
        else
        {
            txt.text = $"{rank}. --";
        }
    }

    /// <summary>
    /// Charge les données nécessaires pour une session summit (utilise les chemins fixes)
    /// </summary>
    private void LoadSummitData()
    {
        summitRef = navigationManager.summitRef;
        gpxFileName = navigationManager.summitGpxName;
        // Charger directement les points GPX
        LoadGpxPoints();
    }

    /// <summary>
    /// Charge les points GPX depuis un fichier
    /// </summary>
    private void LoadGpxPoints()
    {
        if (string.IsNullOrEmpty(gpxFileName))
        {
            Debug.LogError("SSM - LoadGpxPoints: Nom de fichier GPX vide!");
            return;
        }

        // Utiliser le chargement brut (sans filtrage) pour s'assurer de récupérer tous les points originaux
        gpxPoints = gpxLoader.LoadGpx(gpxFileName);
        // A null or empty track ends loading here. No road, portals or OnRouteReady call follow.
        if (gpxPoints == null || gpxPoints.Count == 0)
        {
            Debug.LogError($"SSM - LoadGpxPoints: Impossible de charger les points GPX du fichier {gpxFileName}");
            return;
        }

        originalGpxStartIndex = 0;

        LoadGpxTrack();
    }

    /// <summary>
    /// Charge et configure le tracé GPX
    /// </summary>
    private void LoadGpxTrack()
    {
        if (gpxLoader == null || roadSplineGenerator == null)
        {
            Debug.LogError("SSM - LoadGpxTrack: GpxLoader ou RoadSplineGenerator est null");
            return;
        }

        if (gpxPoints.Count > 0)
        {
            var splinePoints = CreateSplinePointsList();
            if (splinePoints == null || splinePoints.Count == 0)
            {
                Debug.LogError("SSM - LoadGpxTrack: Aucun point généré pour le spline");
                return;
            }

            // Générer la route avec un origin fixe (le premier point du spline, début du segment plat)
            GpxPoint fixedOrigin = splinePoints[0];
            // Associer l'origine au cache alors utilisé pour les portails à venir
            cachedSplineOrigin = fixedOrigin;

            // Configurer le segment plat forcé au début du RoadSplineGenerator (utilisé comme repère du spline)
            roadSplineGenerator.forceFlatLengthAtStartMeters = Mathf.Max(0f, flatSegmentLengthMeters);

            roadSplineGenerator.GenerateRoadWithOrigin(splinePoints, fixedOrigin);

            Debug.Log($"SSM - LoadGpxTrack: Route générée avec {roadSplineGenerator.GetSplinePointCount()} points");
            Debug.Log($"SSM - LoadGpxTrack: Premier point de route: {roadSplineGenerator.GetSplinePoint(0)}");
            Debug.Log($"SSM - LoadGpxTrack: Indices portion GPX originale = [{gpxStartSplineIndex}..{gpxEndSplineIndex}] (count ~ {gpxEndSplineIndex - gpxStartSplineIndex + 1})");

            // Portails
            PlaceStartPortal();
            PlaceEndPortal();

            // Notifier le BikePlayerControllerSummit que RoadSplineGenerator est prêt
            Debug.Log($"SSM - LoadGpxTrack: Player GameObject = {player}");
            if (player != null)
            {
                Debug.Log("SSM - LoadGpxTrack: Notification OnRouteReady envoyée au BikePlayerControllerSummit");
                // Without a BikePlayerControllerSummit found in Start there is no one to notify.
                if (bikeController != null) bikeController.OnRouteReady();
            }
            else
            {
                Debug.LogError("SSM - LoadGpxTrack: Player GameObject est null");
            }
        }
        else
        {
            Debug.LogError($"SSM - LoadGpxTrack: Aucun point GPX chargé depuis {gpxFileName}");
        }
    }
    
    /// <summary>
    /// Crée une liste de points GPX pour le spline en utilisant les points GPX originaux complets,
    /// précédés d'un segment plat virtuel et suivis d'un prolongement plat.
    /// </summary>
    private List<GpxPoint> CreateSplinePointsList()
    {
        var newGpxPoints = new List<GpxPoint>();
        
        // Utiliser TOUS les points GPX depuis l'index de départ original dans le fichier
        var originalGpxPoints = gpxPoints.GetRange(originalGpxStartIndex, gpxPoints.Count - originalGpxStartIndex);
        if (originalGpxPoints.Count < 2)
        {
            Debug.LogError("SSM - CreateSplinePointsList: Pas assez de points GPX originaux");
            return newGpxPoints;
        }
        
        // Étape 1 : Calculer la direction du premier segment GPX
        GpxPoint firstPoint = originalGpxPoints[0];
        
        // Trouver le premier point distinct du premier point GPX original pour calculer la direction
        float dirX = 0f;
        float dirZ = 0f;
        bool foundDirection = false;
        
        for (int i = 1; i < originalGpxPoints.Count; i++)
        {
            GpxPoint point = originalGpxPoints[i];
            
            // Calcul simple de distance pour trouver un point approprié
            float deltaLat = Mathf.Deg2Rad * (float)(point.latitude - firstPoint.latitude);
            float deltaLon = Mathf.Deg2Rad * (float)(point.longitude - firstPoint.longitude);
            float cosLat = Mathf.Cos(Mathf.Deg2Rad * (float)firstPoint.latitude);
            float R = 6371000f;
            
            float distX = R * deltaLon * cosLat;
            float distZ = R * deltaLat;
            float dist = Mathf.Sqrt(distX * distX + distZ * distZ);
            
            // Leading points that repeat the first position are skipped until one gives a non-zero
            // distance. This avoids dividing by zero when the recording starts stationary.
            if (dist > 0f)
            {
                dirX = distX / dist;
                dirZ = distZ / dist;
                foundDirection = true;
                break;
            }
        }
        
        if (!foundDirection)
        {
            Debug.LogError("SSM - CreateSplinePointsList: Impossible de calculer la direction (points initiaux identiques)");
            return newGpxPoints;
        }
        
        Debug.Log($"SSM - CreateSplinePointsList: Direction calculée: ux={dirX:F6}, uz={dirZ:F6}");
        
        // Étape 2 : Ajouter une longueur constante (configurable) de points virtuels AVANT premier point GPX, SANS toucher aux autres directions.
        // Le segment plat a la longueur `flatSegmentLengthMeters`.
        float prefix = Mathf.Max(0f, flatSegmentLengthMeters);
        // The step count is fixed, so a longer lead-in gives sparser points, not more of them.
        // gpxStartSplineIndex depends on this count.
        int flatSegments = 20;                 // densité fixe
        double stepM = prefix / flatSegments;   // step constant en mètres
        for (int k = flatSegments; k >= 1; k--)
        {
            double deplacement = stepM * k;

            // The lead-in is laid out backwards along the first segment direction: k runs from 20
            // down to 1, so the farthest point comes first and the list stays in riding order
            // ending next to the first track point. With 200 m and 20 steps, the points sit 200,
            // 190 … 10 m behind the start.
            float deltaXMeters = -dirX * (float)deplacement;
            // Here the Z offset is already divided by the earth radius, so it is an angle in
            // radians, while the X offset stays in metres until the next line divides it. The two
            // axes are converted at different steps but reach the same kind of unit.
            float deltaLatRad = -dirZ * (float)(deplacement) / (6371000f);

            // Longitude degrees shrink with cos(latitude), so an east offset in metres is divided
            // by R·cos(lat). At 45° latitude, 10 m east is about 10 / (6371000 × 0.707) rad.
            float deltaLon = deltaXMeters / (6371000f * Mathf.Cos(Mathf.Deg2Rad * (float)firstPoint.latitude));
            double newLat = firstPoint.latitude + deltaLatRad * Mathf.Rad2Deg;
            double newLon = firstPoint.longitude + deltaLon * Mathf.Rad2Deg;

            // Every lead-in point keeps the first track elevation, so the lead-in is level and
            // adds no climbing or slope before the start gate.
            double continuedElevation = firstPoint.elevation; // altitude plate
            newGpxPoints.Add(new GpxPoint(newLat, newLon, continuedElevation));
        }

        // Étape 3 : Ajouter TOUS les points GPX originaux (depuis originalGpxStartIndex)
        newGpxPoints.AddRange(originalGpxPoints);

        // Indices du spline correspondant à la portion GPX originale (hors segment plat)
        gpxStartSplineIndex = flatSegments; // premier point GPX réel après les points virtuels
        // This is an inclusive end index. With 20 lead-in points and 150 track points, the track
        // covers indices 20..169.
        gpxEndSplineIndex = gpxStartSplineIndex + originalGpxPoints.Count - 1;

        // Étape 4 : Ajouter un segment plat APRÈS le dernier point GPX, dans la direction du dernier segment GPX
        float endSuffix = Mathf.Max(0f, endFlatSegmentLengthMeters);
        // The run-out is skipped when its length is zero or below, and also when the last two
        // points are identical. In both cases the spline ends on the last track point.
        if (endSuffix > 0f)
        {
            // Direction du dernier segment GPX
            GpxPoint lastPoint = originalGpxPoints[originalGpxPoints.Count - 1];
            // This needs at least two track points, which the Count < 2 check above guarantees.
            GpxPoint beforeLastPoint = originalGpxPoints[originalGpxPoints.Count - 2];
            
            float R = 6371000f;
            float deltaLatLast = Mathf.Deg2Rad * (float)(lastPoint.latitude - beforeLastPoint.latitude);
            float deltaLonLast = Mathf.Deg2Rad * (float)(lastPoint.longitude - beforeLastPoint.longitude);
            float cosLatLast = Mathf.Cos(Mathf.Deg2Rad * (float)beforeLastPoint.latitude);
            
            float distXLast = R * deltaLonLast * cosLatLast;
            float distZLast = R * deltaLatLast;
            float distLast = Mathf.Sqrt(distXLast * distXLast + distZLast * distZLast);
            
            if (distLast > 0f)
            {
                float dirLastX = distXLast / distLast;
                float dirLastZ = distZLast / distLast;
                
                // The run-out uses 25 points against 20 for the lead-in. With the default 500 m
                // that gives one point every 20 m.
                int endFlatSegments = 25; // densité fixe
                double endStepM = endSuffix / endFlatSegments;
                
                // 5) Construire le prolongement plat dans le MÊME sens que l'avancement.
                for (int k = 1; k <= endFlatSegments; k++)
                {
                    double deplacement = endStepM * k;
                    
                    float deltaXMeters = dirLastX * (float)deplacement;
                    // As in the lead-in, Z is converted to radians here and X only on the next
                    // line.
                    float deltaLatRad = dirLastZ * (float)deplacement / R;
                    
                    float deltaLon = deltaXMeters / (R * Mathf.Cos(Mathf.Deg2Rad * (float)beforeLastPoint.latitude));
                    double newLat = lastPoint.latitude + deltaLatRad * Mathf.Rad2Deg;
                    double newLon = lastPoint.longitude + deltaLon * Mathf.Rad2Deg;
                    
                    double continuedElevation = lastPoint.elevation; // altitude plate
                    newGpxPoints.Add(new GpxPoint(newLat, newLon, continuedElevation));
                }
            }
        }

        Debug.Log($"SSM - CreateSplinePointsList: {newGpxPoints.Count} points créés pour le spline");
        // On retourne directement la liste (points virtuels + tous les points GPX originaux + prolongement plat arrière)
        return newGpxPoints;
    }

    /// <summary>
    /// Convertit un point GPX en position Unity à partir de l'origine donnée.
    /// </summary>
    private Vector3 LatLonToUnity(GpxPoint point, GpxPoint origin)
    {
        // Utiliser la conversion centralisée
        return GeoUtils.LatLonToUnity(point, origin);
    }
        
    /// <summary>
    /// Place le portail de début à l'entrée du tracé rouge (premier segment).
    /// </summary>
    private void PlaceStartPortal()
    {
        if (gpxPoints == null || gpxPoints.Count < 2) return;
        if (roadSplineGenerator == null) return;

        // Utiliser l'origine déjà mise en cache par GenerateRoadWithOrigin pour la conversion géographique
    var originGpx = cachedSplineOrigin;

        // Convertir premier et second point GPX seulement pour déterminer la direction
        GpxPoint p0 = gpxPoints[originalGpxStartIndex];
        // gpxPoints.Count < 2 was checked above, so index + 1 exists while originalGpxStartIndex
        // stays at 0.
        GpxPoint p1 = gpxPoints[originalGpxStartIndex + 1];
    Vector3 startPos = LatLonToUnity(p0, originGpx);
    Vector3 direction = (LatLonToUnity(p1, originGpx) - startPos).normalized;
        // Two coincident first points give a zero vector after normalizing; this falls back to
        // world forward.
        if (direction == Vector3.zero) direction = Vector3.forward; // fallback

        // Calcul de la rotation pour étendre le portail sur l'axe perpendiculaire au chemin
        Vector3 directionXZ = new Vector3(direction.x, 0, direction.z).normalized;
        if (directionXZ == Vector3.zero) directionXZ = Vector3.forward;

        // Position du portail
        Vector3 pos = startPos + Vector3.up * portalHeightOffset + direction * portalForwardOffset;

        // Rotation yaw (plane) pour que le portail soit perpendiculaire à la direction
        Quaternion rot = Quaternion.LookRotation(directionXZ, Vector3.up);

        // Destruction d'un ancien portail
        if (startPortalInstance != null)
        {
            Destroy(startPortalInstance);
        }

        if (startPortalPrefab != null)
        {
            startPortalInstance = Instantiate(startPortalPrefab, pos, rot);
        }
        else
        {
            // Fallback simple porte procédurale blanche
            startPortalInstance = SimplePortalFactory.Create(innerRadius: 2.5f, outerRadius: 3.2f);
            startPortalInstance.transform.SetPositionAndRotation(pos, rot);
        }
        // worldPositionStays is true, so the portal keeps the world pose it was given while
        // becoming a child of the road.
        startPortalInstance.transform.SetParent(roadSplineGenerator.transform, true);
    SetPortalText(startPortalInstance, "Summit\nStart");

    // Ajout d'un PortalTrigger pour déclencher le chrono
    PortalTrigger trigger = startPortalInstance.GetComponent<PortalTrigger>();
    if (trigger == null)
    {
        trigger = startPortalInstance.AddComponent<PortalTrigger>();
    }
    // The trigger is handed this manager and player. It reports back through OnPortalEntered.
    trigger.Initialize(this, PortalTrigger.PortalType.Start, player);
    Debug.Log($"SSM - PlaceStartPortal: Start portal placé à {pos}, rot={rot.eulerAngles}. Trigger configuré. Player={(player!=null? player.name : "null")}");
    }

    /// <summary>
    /// Place le portail de fin à la sortie du tracé rouge (dernier segment).
    /// </summary>
    private void PlaceEndPortal()
    {
        if (roadSplineGenerator == null) return;

        // Utiliser les mêmes points GPX originaux que pour la route
        var originalGpxPoints = gpxPoints.GetRange(originalGpxStartIndex, gpxPoints.Count - originalGpxStartIndex);
        if (originalGpxPoints.Count < 2) return;

        // Dernier point du tracé GPX original
        GpxPoint lastPoint = originalGpxPoints[originalGpxPoints.Count - 1];
        GpxPoint beforeLastPoint = originalGpxPoints[originalGpxPoints.Count - 2];

        Vector3 endPos = LatLonToUnity(lastPoint, cachedSplineOrigin);
        Vector3 direction = (endPos - LatLonToUnity(beforeLastPoint, cachedSplineOrigin)).normalized;

        // Calcul de la rotation pour étendre le portail latéralement
        Vector3 directionXZ = new Vector3(direction.x, 0, direction.z).normalized;
        if (directionXZ == Vector3.zero) directionXZ = Vector3.forward;

        // Position du portail
        Vector3 pos = endPos + new Vector3(0, endPortalHeightOffset, 0) + directionXZ * endPortalForwardOffset;

        // Rotation: LookRotation sur la direction horizontale, le portail est perpendiculaire à la direction de progression.
        Quaternion rot = Quaternion.LookRotation(directionXZ, Vector3.up);

        // Destruction d'un ancien portail éventuel
        if (endPortalInstance != null)
        {
            Destroy(endPortalInstance);
        }

        // On réutilise le prefab si présent sinon fallback identique
        GameObject prefab = endPortalPrefab != null ? endPortalPrefab : startPortalPrefab;
        if (prefab != null)
        {
            endPortalInstance = Instantiate(prefab, pos, rot);
        }
        else
        {
            endPortalInstance = SimplePortalFactory.Create(innerRadius: 2.5f, outerRadius: 3.2f);
            endPortalInstance.transform.SetPositionAndRotation(pos, rot);
        }
        endPortalInstance.transform.SetParent(roadSplineGenerator.transform, true);
    SetPortalText(endPortalInstance, "Summit\nFinish");

            // Ajout d'un PortalTrigger pour déclencher la fin du chrono / GPX completion flag
            PortalTrigger trigger = endPortalInstance.GetComponent<PortalTrigger>();
            if (trigger == null)
            {
                trigger = endPortalInstance.AddComponent<PortalTrigger>();
            }
            trigger.Initialize(this, PortalTrigger.PortalType.Finish, player);
            Debug.Log($"SSM - PlaceEndPortal: End portal placé à {pos}, rot={rot.eulerAngles}. Trigger configuré. Player={(player!=null? player.name : "null")}");
    }

    private void SetPortalText(GameObject portal, string content)
    {
        if (portal == null) return;
        // Chercher d'abord un TextMeshPro dans un enfant nommé "Text"
        var textChild = portal.transform.Find("Text");
        if (textChild != null)
        {
            var tmp = textChild.GetComponent<TextMeshPro>();
            if (tmp != null) { tmp.text = content; return; }
            var tmpUI = textChild.GetComponent<TextMeshProUGUI>();
            if (tmpUI != null) { tmpUI.text = content; return; }
        }
        // Sinon chercher dans ses descendants un TextMeshPro quelconque
        var anyTMP = portal.GetComponentInChildren<TextMeshPro>(true);
        if (anyTMP != null) { anyTMP.text = content; return; }
        var anyTMPUI = portal.GetComponentInChildren<TextMeshProUGUI>(true);
        if (anyTMPUI != null) { anyTMPUI.text = content; }
    }

    /// <summary>
    /// Termine la session une fois le portail de fin franchi.
    /// </summary>
    private void CheckGpxFinish()
    {
        // finishedTriggered makes the session completion run only once, even though Update calls
        // this every frame.
        if (finishedTriggered) return;
        if (!endPortalPassed) return;

        // On se base uniquement sur le portail de fin
        finishedTriggered = true;
        Debug.Log($"SSM - CheckGpxFinish: Fin détectée via portail. ascentElapsedSeconds={ascentElapsedSeconds:F2}s, elevationGain={elevationGainMeters:F1}m");
        // A session already marked Terminee is not completed a second time.
        if (sessionLifeCycle != null && sessionLifeCycle.sessionStatus != SessionLifeCycle.SessionStatus.Terminee)
        {
            sessionLifeCycle.CompleteSessionWithAscentTime(ascentElapsedSeconds, elevationGainMeters);
        }
    }

    /// <summary>
    /// Démarre / stoppe le chrono en fonction du franchissement des portails.
    /// Démarrage: dès le passage au niveau du Start marker.
    /// Arrêt: dès le passage au niveau du Finish marker.
    /// Pas d'attente sur la progression du joueur le long du spline.
    /// </summary>
    private void UpdateAscentTimer()
    {
        if (bikeController == null || roadSplineGenerator == null) return;

        // Before the start, the display is reset to "--" every frame, and only when it differs, so
        // text written elsewhere before the start does not stay on screen.
        if (!ascentStarted && ascentTimerText != null && ascentTimerText.text != "--")
        {
            ascentTimerText.text = "--";
        }

        // Démarrage dès que startPortalPassed est vrai.
        if (!ascentStarted && startPortalPassed)
        {
            ascentStarted = true;
            ascentFinished = false;
            ascentElapsedSeconds = 0f;
            Debug.Log($"SSM - UpdateAscentTimer: Démarrage du chrono (startPortalPassed).");
            if (ascentTimerText != null)
            {
                ascentTimerText.text = sessionLifeCycle != null ? sessionLifeCycle.FormatDuration(0f) : FormatDurationLocal(0f);
            }
        }

        if (ascentStarted && !ascentFinished)
        {
            // Time.deltaTime is added before the end check, so the frame where the finish is seen
            // still counts.
            ascentElapsedSeconds += Time.deltaTime;
            if (ascentTimerText != null)
            {
                ascentTimerText.text = sessionLifeCycle != null ? sessionLifeCycle.FormatDuration(ascentElapsedSeconds) : FormatDurationLocal(ascentElapsedSeconds);
            }

            // Arrêt dès que endPortalPassed devient vrai.
            if (endPortalPassed)
            {
                ascentFinished = true;
                Debug.Log($"SSM - UpdateAscentTimer: Arrêt du chrono (endPortalPassed). Temps={ascentElapsedSeconds:F2}s");
                if (ascentTimerText != null)
                {
                    ascentTimerText.text = sessionLifeCycle != null ? sessionLifeCycle.FormatDuration(ascentElapsedSeconds) : FormatDurationLocal(ascentElapsedSeconds);
                }
            }
        }
    }

    public float GetAscentElapsedSeconds()
    {
        return ascentElapsedSeconds;
    }

    /// <summary>
    /// Formate une durée en secondes en string (copié de SessionLifeCycle pour éviter dépendance).
    /// </summary>
    private string FormatDurationLocal(float duration)
    {
        TimeSpan timeSpan = TimeSpan.FromSeconds(duration);
        // At exactly 60 s this shows "00s", because TimeSpan.Seconds is 0 and the minutes branch
        // needs more than 60.
        if (duration > 3600)
            return $"{(int)timeSpan.TotalHours:D2}h {timeSpan.Minutes:D2}min {timeSpan.Seconds:D2}s";
        else if (duration > 60)
            return $"{timeSpan.Minutes:D2}min {timeSpan.Seconds:D2}s";
        else
            return $"{timeSpan.Seconds:D2}s";
    }

    /// <summary>
    /// Callback appelé par PortalTrigger quand le joueur entre dans un portail.
    /// </summary>
    public void OnPortalEntered(PortalTrigger.PortalType portalType)
    {
        if (portalType == PortalTrigger.PortalType.Start)
        {
            startPortalPassed = true;
            Debug.Log("SSM - OnPortalEntered: START détecté (startPortalPassed=true).");
            // The guard keeps a second pass through the start gate from resetting a timer that is
            // already running or stopped.
            if (!ascentStarted)
            {
                ascentStarted = true;
                ascentFinished = false;
                ascentElapsedSeconds = 0f;
                Debug.Log("SSM - OnPortalEntered: Démarrage immédiat du chrono suite au portail START.");
                if (ascentTimerText != null)
                {
                    ascentTimerText.text = sessionLifeCycle != null ? sessionLifeCycle.FormatDuration(0f) : FormatDurationLocal(0f);
                }
            }
        }
        else if (portalType == PortalTrigger.PortalType.Finish)
        {
            endPortalPassed = true;
            Debug.Log($"SSM - OnPortalEntered: FINISH détecté (endPortalPassed=true). elapsed={ascentElapsedSeconds:F2}s");
            if (ascentStarted && !ascentFinished)
            {
                ascentFinished = true;
                Debug.Log("SSM - OnPortalEntered: Arrêt immédiat du chrono suite au portail FINISH.");
                if (ascentTimerText != null)
                {
                    ascentTimerText.text = sessionLifeCycle != null ? sessionLifeCycle.FormatDuration(ascentElapsedSeconds) : FormatDurationLocal(ascentElapsedSeconds);
                }
            }
        }
    }

    private void UpdateElevationGain()
    {
        if (bikeController == null || roadSplineGenerator == null) return;

        int splineIndex = bikeController.GetCurrentSplineIndex();
        if (splineIndex < 0) return; // utilisateur hors de la zone spline

        float yNow = roadSplineGenerator.GetSplinePoint(splineIndex).y;

        // Gestion du premier passage
        if (lastElevationSplineIndex >= 0)
        {
            // Only forward or equal progress adds climbing. Going back only moves the baseline, so
            // riding the same rise twice counts it once per forward pass.
            if (splineIndex >= lastElevationSplineIndex)
            {
                float dy = yNow - lastElevationY;
                // Rises of 0.1 m or less are not added yet: the baseline stays, so a slope rising
                // 0.05 m per spline step adds up until it passes the threshold.
                if (dy > elevationNoiseThreshold)
                {
                    elevationGainMeters += dy;
                    if (logElevationGain)
                        Debug.Log($"SSM - ElevGain: +{dy:F3} m (Y {lastElevationY:F3}->{yNow:F3}) à idx {splineIndex} (total={elevationGainMeters:F1} m)");
                }
                else
                {
                    if (logElevationGainVerbose)
                        Debug.Log($"SSM - ElevGain: variation ignorée dy={dy:F3} m (<= seuil {elevationNoiseThreshold}) à idx {splineIndex}");
                    if (dy > 0f) yNow = lastElevationY; // petite montée : baseline conservée
                }
            }
            else
            {
                if (logElevationGainVerbose)
                    Debug.Log($"SSM - ElevGain: retour arrière idx {lastElevationSplineIndex}->{splineIndex}, aucune addition");
            }
        }
        else
        {
            if (logElevationGainVerbose)
                Debug.Log($"SSM - ElevGain: initialisation baseline à idx={splineIndex}, Y={yNow:F3}");
        }

        // The baseline is updated on every path, including going back and descents, except a small
        // rise, which keeps the old baseline.
        lastElevationSplineIndex = splineIndex;
        lastElevationY = yNow;
    
    }

    // API publique pour récupérer facilement
    public float GetElevationGainMeters() => elevationGainMeters;
    public int GetElevationGainMetersRounded() => Mathf.RoundToInt(elevationGainMeters);
    public string GetElevationGainDisplay() => GetElevationGainMetersRounded() + " m+";

    private void UpdateElevationGainUI()
    {
        if (elevationGainText == null) return;
        int rounded = GetElevationGainMetersRounded();
        // The text is only rewritten when the rounded metre value changes, to avoid a SetText
        // every frame. The cache starts at int.MinValue, so the first call always writes unless
        // Initialize already set 0.
        if (rounded != lastElevationGainRounded)
        {
            elevationGainText.text = rounded + " m+";
            lastElevationGainRounded = rounded;
        }
    }

    /// <summary>
    /// Initialise le système de grade
    /// </summary>
    private void InitializeGradeSystem()
    {
        gradeManager = new GradeManager(0);
    }

    /// <summary>
    /// Met à jour le grade en fonction de la position actuelle du joueur
    /// </summary>
    private void UpdateGrade()
    {
        if (bikeController == null || roadSplineGenerator == null) return;

        // Obtenir l'index actuel du spline depuis le contrôleur
        var currentSplineIndex = bikeController.GetCurrentSplineIndex();
        
        // Ne mettre à jour le grade que si l'index a changé
        if (this.currentSplineIndex != currentSplineIndex)
        {
            this.currentSplineIndex = currentSplineIndex;
            
            // Obtenir la pente en pourcentage depuis le RoadSplineGenerator
            float slopePercent = roadSplineGenerator.GetSlopeAtIndex(this.currentSplineIndex);
            
            // Convertir la pente en dixièmes de pourcent
            int grade = Mathf.RoundToInt(slopePercent * 10f);
            Debug.Log($"SSM - UpdateGrade: Pente à l'index {this.currentSplineIndex}: {slopePercent}% -> {grade} tenths of percent");
            UpdateGradeValue(grade);
        }
    }

    /// <summary>
    /// Met à jour la valeur du grade et l'affichage UI
    /// </summary>
    private void UpdateGradeValue(int grade)
    {
        // Utiliser la logique de grade existante
        gradeManager.SetGrade(grade);
        
        // Mettre à jour l'affichage UI directement
        var displayGradeValue = grade / 10f;
        // ToString uses the current culture, so the decimal separator depends on the device
        // locale.
        gradeText.text = displayGradeValue.ToString();
        gradeImage.color = roadSplineGenerator.GetColorForSlope(displayGradeValue);
    }

    /// <summary>
    /// Classe pour parser la réponse JSON du backend pour le PERSO BEST TIME
    /// </summary>
    [Serializable]
    private class SummitPBResponse
    {
        public bool success;
        public string message;
        public SummitPBData data;
        public float bestTime;
        public float ascentTime;
        public float personalBestSeconds;
        public string bestTimeFormatted;
        public float personnalBestTime;
        public float allTimeBest1;
        public float allTimeBest2;
        public float allTimeBest3;
        public float avgTime;
        public string allTimeBest1Name;
        public string allTimeBest2Name;
        public string allTimeBest3Name;
    }

    [Serializable]
    private class SummitPBData
    {
        public float bestTime;
        public float ascentTime;
        public float personalBestSeconds;
        public string bestTimeFormatted;
        public float personnalBestTime;
        public float allTimeBest1;
        public float allTimeBest2;
        public float allTimeBest3;
        public float avgTime;
        public string allTimeBest1Name;
        public string allTimeBest2Name;
        public string allTimeBest3Name;
    }
}
