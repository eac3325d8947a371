/*
 * Runs a screen where the rider picks a training session and enters an FTP value before moving on.
 * Start decides between demo mode and a signed-in player and fills an offline list from
 * DefaultSessions. For a player it also fetches online sessions and sorts them by category into
 * four tabbed lists. Clicking a session card writes its id, name, type and details into the shared
 * Navigation object, and online cards fetch their full details over HTTP. The continue button
 * looks active only once a card is selected and the FTP text parses to at least 10. Pressing it
 * stores the FTP on the player, or as the demo value, and sends it to the backend.
 */
using System;
using System.Collections;
using System.Dynamic;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using TMPro;

/// <summary>
/// Almost every method uses the Inspector references without checks, and Start wires all listeners,
/// so nothing on the screen responds before Start has run.
/// </summary>
public class SessionSelector : MonoBehaviour
{
    /// <summary>
    /// Request body for the FTP update; JsonUtility serializes its single public field, so 250
    /// becomes {"ftp":250}.
    /// </summary>
    [System.Serializable]
    public class FTPUpdateRequest
    {
        public int ftp;
    }

    /// <summary>
    /// Listing endpoint, read only by FetchSessionsFromAPI; the detail and FTP endpoints are built
    /// inline in their own coroutines.
    /// </summary>
    private string apiUrl = "https://endlesscycle.example/sessions";
    /// <summary>
    /// Holds only the online sessions from the last successful fetch; it is cleared before each
    /// refill and never receives the default sessions.
    /// </summary>
    private List<TrainingSessionData> sessions = new List<TrainingSessionData>();
    public GameObject buttonPrefab;

    private Navigation navigationManager;
    private DefaultSessions defaultSessionsInstance;
    public Button nextScene;
    /// <summary>
    /// Kept in step with the FTP field by OnValueChanged; SaveFTPToCurrentPlayer parses the text
    /// only when this is true.
    /// </summary>
    private bool _isFTPvalid;

    public TMP_InputField FTPinput;

    /// <summary>
    /// The card currently highlighted; while it is null, UpdateButtonState keeps the continue
    /// button in its inactive look.
    /// </summary>
    private Button lastSelectedButton;
    /// <summary>
    /// These three colors share one opaque value; unactiveColor has alpha 0, so unfocused tab
    /// backgrounds become see-through.
    /// </summary>
    private Color connectedColor = new Color32(0x40, 0x64, 0xEF, 0xFF);
    private Color actionColor = new Color32(0x40, 0x64, 0xEF, 0xFF);
    private Color activeColor = new Color32(0x40, 0x64, 0xEF, 0xFF);
    private Color unactiveColor = new Color(1f, 1f, 1f, 0f);

    [Header("Display")]
    public Button ftpWorkoutButton;
    public Button summitWorkoutButton;
    public Button freerideWorkoutButton;
    public Button offlineWorkoutButton;

    public GameObject MenuGO;
    public GameObject ftpWorkoutGO;
    public GameObject summitGO;
    public GameObject offlineGO;

    [Header("Summit - Tabs")]
    public Button summitWorkoutBackButton;

    [Header("Offline - Tabs")]
    public Button offlineWorkoutBackButton;

    [Header("ftpWorkout - Tabs")]
    public Button ftpWorkoutBackButton;
    /// <summary>
    /// Index of the visible session tab, written only by UpdateFTPTab.
    /// </summary>
    private int currentTab = 0;
    public Transform offlineContentTransform;
    public Button onlineTabButton;
    public GameObject onlineTabSessions;
    public Transform contentTransform;
    public GameObject onlineTabError;
    public Button onlineTabErrorButton;
    public GameObject demoText;
    public Button powerTabButton;
    public GameObject powerTabSessions;
    public Transform powerContentTransform;
    public Button seuilTabButton;
    public GameObject seuilTabSessions;
    public Transform seuilContentTransform;
    public Button enduranceTabButton;
    public GameObject enduranceTabSessions;
    public Transform enduranceContentTransform;

    [Header("Offline")]
    public Button createAccountButton;
    public Button displayOfflineSessionsButton;

    [Header("Trads")]
    public TextMeshProUGUI SETitle;
    public TextMeshProUGUI myFTPTitle;
    public TextMeshProUGUI myFTPPlaceholder;
    public TextMeshProUGUI onlineTabErrorText;
    public TextMeshProUGUI demoText1;
    public TextMeshProUGUI demoText2;
    public TextMeshProUGUI demoText3;

    /// <summary>
    /// Null in demo mode; both fetch coroutines read its token through ?. so they stop early
    /// instead of throwing.
    /// </summary>
    private Player currentPlayer;
    /// <summary>
    /// True when there is no current player; mirrored into navigationManager.isDemo so
    /// SaveFTPToCurrentPlayer and later scenes see the same mode.
    /// </summary>
    private bool isDemo;


    private void Start()
    {
        InitDisplay();
        // Starts disabled; OnButtonClicked and OnValueChanged later call UpdateButtonState to
        // restyle it.
        nextScene.interactable = false;
        nextScene.onClick.AddListener(SaveFTPToCurrentPlayer);
        navigationManager = FindObjectOfType<Navigation>();
        defaultSessionsInstance = new DefaultSessions();
        // The presence of a current player is the only test for demo mode.
        if (PlayersDataManager.Instance.GetCurrentPlayer() != null)
        {
            Debug.Log("SSe - Start, isDemo = False");
            isDemo = false;
            navigationManager.isDemo = false;
            currentPlayer = PlayersDataManager.Instance.GetCurrentPlayer();
        }
        else
        {
            Debug.Log("SSe - Start, isDemo = True");
            isDemo = true;
            navigationManager.isDemo=true;
        }
        // The listener is added before the player's FTP is written below, so that assignment
        // already runs OnValueChanged; a stored FTP of 220, for example, is marked valid before
        // any typing.
        FTPinput.onValueChanged.AddListener((a) => { OnValueChanged(FTPinput); });
        // Only a player gets the online fetch and the error button listener. The demo gets the
        // create-account and offline-list buttons instead, so its online tabs stay empty.
        if (!isDemo)
        {
            FTPinput.text = currentPlayer.FTP.ToString();
            StartCoroutine(FetchSessionsFromAPI());
            UpdateErrorAPI(false);
            // The error panel's button opens the offline list (view 3) instead of retrying the
            // request.
            onlineTabErrorButton.onClick.AddListener(() => UpdateDisplay(3));
            demoText.SetActive(false);
        }
        else
        {
            demoText.SetActive(true);
            createAccountButton.onClick.AddListener(() => navigationManager.GoToScene(1));
            displayOfflineSessionsButton.onClick.AddListener(() => UpdateDisplay(3));
        }
        // Shows the first tab and styles its button before the tab buttons get their listeners.
        UpdateFTPTab(0);
        onlineTabButton.onClick.AddListener(() => UpdateFTPTab(0));
        powerTabButton.onClick.AddListener(() => UpdateFTPTab(1));
        seuilTabButton.onClick.AddListener(() => UpdateFTPTab(2));
        enduranceTabButton.onClick.AddListener(() => UpdateFTPTab(3));
        // Default sessions are added in both modes, so the offline list is filled even when the
        // online fetch fails.
        AddDefaultSessionsToOfflineTab();
        UpdateTextWithLocalized();
    }
    /// <summary>
    /// Starts on the menu (view 0) and wires each menu entry button, and each section's back
    /// button, to the matching UpdateDisplay view.
    /// </summary>
    private void InitDisplay()
    {
        UpdateDisplay(0);
        ftpWorkoutButton.onClick.AddListener(() => UpdateDisplay(1));
        ftpWorkoutBackButton.onClick.AddListener(() => UpdateDisplay(0));
        summitWorkoutButton.onClick.AddListener(() => UpdateDisplay(2));
        summitWorkoutBackButton.onClick.AddListener(() => UpdateDisplay(0));
        freerideWorkoutButton.onClick.AddListener(StartFreeride);
        offlineWorkoutButton.onClick.AddListener(() => UpdateDisplay(3));
        offlineWorkoutBackButton.onClick.AddListener(() => UpdateDisplay(0));
    }
    /// <summary>
    /// Skips the session cards: it sets freeride mode with no session details and loads scene 5
    /// directly, without saving the FTP value.
    /// </summary>
    private void StartFreeride()
    {
        navigationManager.isOffline = true;
        navigationManager.sessionName = "Freeride";
        navigationManager.sessionDetails = null;
        navigationManager.sessionType = Navigation.SessionType.FREERIDE;
        navigationManager.GoToScene(5);
    }

    /// <summary>
    /// Views 0 to 3 are menu, FTP workouts, summit and offline, and a known view leaves exactly one
    /// of the four roots active. An unknown value only logs a warning and leaves the current view
    /// as it is.
    /// </summary>
    private void UpdateDisplay(int view)
    {
        switch (view)
        {
            case 0:
                MenuGO.SetActive(true);
                ftpWorkoutGO.SetActive(false);
                summitGO.SetActive(false);
                offlineGO.SetActive(false);
                break;
            case 1:
                MenuGO.SetActive(false);
                ftpWorkoutGO.SetActive(true);
                summitGO.SetActive(false);
                offlineGO.SetActive(false);
                break;
            case 2:
                MenuGO.SetActive(false);
                ftpWorkoutGO.SetActive(false);
                summitGO.SetActive(true);
                offlineGO.SetActive(false);
                break;
            case 3:
                MenuGO.SetActive(false);
                ftpWorkoutGO.SetActive(false);
                summitGO.SetActive(false);
                offlineGO.SetActive(true);
                break;
            default:
                Debug.LogWarning($"SessionSelector - Vue inconnue: {view}");
                break;
        }
    }


    /// <summary>
    /// Fetches the online session list. Each failure path shows the online error panel: no token,
    /// the five-second wait running out, a request error, a body without success and data, or a
    /// parse exception.
    /// </summary>
    IEnumerator FetchSessionsFromAPI()
    {
        Debug.Log("SessionSelector - 🔍 Début de FetchSessionsFromAPI");

        // Récupérer le token du joueur actuel
        string token = currentPlayer?.AuthToken;
        if (string.IsNullOrEmpty(token))
        {
            Debug.LogWarning("SessionSelector - ⚠️ Aucun token d'authentification trouvé. Utilisation des sessions par défaut.");
            UpdateErrorAPI(true);
            yield break;
        }

        Debug.Log("SessionSelector - 🔑 Token trouvé");
        Debug.Log($"SessionSelector - 🌐 Appel API: {apiUrl}");

        using (UnityWebRequest request = UnityWebRequest.Get(apiUrl))
        {
            request.SetRequestHeader("Authorization", $"Bearer {token}");

            var operation = request.SendWebRequest();

            // Attendre maximum 5 secondes
            float timeout = 5f;
            float elapsed = 0f;
            // Polls once per frame instead of yielding the request, so the wait can stop after
            // about five seconds of accumulated frame time; at 60 fps that is roughly 300 frames.
            while (!operation.isDone && elapsed < timeout)
            {
                elapsed += Time.deltaTime;
                yield return null;
            }

            // Both conditions are needed, because a request that finishes on the same frame the
            // limit is reached still counts as answered.
            if (elapsed >= timeout && !operation.isDone)
            {
                Debug.LogWarning($"SessionSelector - ⏰ Timeout de {timeout}s atteint. Utilisation des sessions par défaut.");
                // Abort stops the pending transfer before yield break leaves the using block and
                // disposes the request.
                request.Abort();
                UpdateErrorAPI(true);
                yield break;
            }

            Debug.Log($"SessionSelector - 📡 Réponse reçue en {elapsed:F1}s");
            Debug.Log($"SessionSelector - 📊 Résultat: {request.result}");
            Debug.Log($"SessionSelector - 📄 Contenu: {request.downloadHandler.text}");

            if (request.result == UnityWebRequest.Result.Success)
            {
                try
                {
                    ApiResponse response = JsonUtility.FromJson<ApiResponse>(request.downloadHandler.text);

                    // The body must carry success set to true and a non-null data array; an empty
                    // array still passes and simply adds no cards.
                    if (response.success && response.data != null)
                    {
                        Debug.Log($"SessionSelector - ✅ {response.data.Length} sessions récupérées avec succès");
                        // Clearing first keeps a repeated fetch from leaving old entries in the
                        // field; cards are then built from the whole list.
                        sessions.Clear();
                        sessions.AddRange(response.data);
                        CreateButtonsFromSessionsToView(sessions, true);
                    }
                    else
                    {
                        Debug.LogWarning($"SessionSelector - ⚠️ Erreur API: {response.message}. Utilisation des sessions par défaut.");
                        UpdateErrorAPI(true);
                    }
                }
                catch (System.Exception ex)
                {
                    Debug.LogWarning($"SessionSelector - ⚠️ Erreur de désérialisation JSON: {ex.Message}. Utilisation des sessions par défaut.");
                    UpdateErrorAPI(true);
                }
            }
            else
            {
                Debug.LogWarning($"SessionSelector - ⚠️ Erreur de requête API après {elapsed:F1}s: {request.error}. Utilisation des sessions par défaut.");
                UpdateErrorAPI(true);
            }
        }
    }

    /// <summary>
    /// Reads the list held by the DefaultSessions instance, so Start must create that instance
    /// before calling this.
    /// </summary>
    private void AddDefaultSessionsToOfflineTab()
    {
        List<TrainingSessionData> defaultSessions = defaultSessionsInstance.sessions;
        CreateButtonsFromSessionsToView(defaultSessions, false);
    }

    private void CreateButtonsFromSessionsToView(List<TrainingSessionData> sessionsToAdd, bool isOnline)
    {
        for (int i = 0; i < sessionsToAdd.Count; i++)
        {
            TrainingSessionData s = sessionsToAdd[i];
            // The order is name, sub-category, formatted duration, description, which is the order
            // AddButtonToTransform writes into the card's texts.
            List<string> buttonTexts = new List<string> { s.name, s.sub_categorie, GetDurationString(s.duration), s.description };
            SessionIntervalData[] intervals = s.intervals;
            Debug.Log("SSe - Categorie = " + s.categorie);
            // The offline container is the fallback. Offline sessions always go there, and so does
            // an online session whose categorie matches none of the four exact strings; "Seuil",
            // for example, goes to seuilContentTransform instead.
            Transform transformToEdit = offlineContentTransform;
            if(isOnline)
                switch (s.categorie)
                {
                    case "Anaerobie":
                        transformToEdit = contentTransform;
                        break;
                    case "Puissance":
                        transformToEdit = powerContentTransform;
                        break;
                    case "Seuil":
                        transformToEdit = seuilContentTransform;
                        break;
                    case "Endurance":
                        transformToEdit = enduranceContentTransform;
                        break;
                    default:
                        break;
                }
            // A card is premium only when licence equals "premium" exactly; cat and id become the
            // category and value reported on click.
            AddButtonToTransform(buttonTexts, s.cat, s.id, intervals, transformToEdit, s.licence=="premium");
        }
    }
    /// <summary>
    /// Instantiates one session card under the given parent. The prefab must have at least four
    /// TextMeshProUGUI children (title, sub-category, duration, description) and children reached
    /// by Top/Premium, Second/TypeCard/back and Chart.
    /// </summary>
    public void AddButtonToTransform(List<string> buttonText, string sessionCat, int sessionValue, SessionIntervalData[] sessionIntervals, Transform tranformToEdit, bool isPremium = false)
    {
        // 🔥 Création et configuration du bouton
        GameObject newButton = Instantiate(buttonPrefab, tranformToEdit);
        // GetComponentsInChildren returns the texts in hierarchy order, so indexes 0 to 3 depend
        // on the prefab layout, and fewer than four texts throws below.
        TextMeshProUGUI[] newButtonText = newButton.GetComponentsInChildren<TextMeshProUGUI>();

        newButtonText[0].text = buttonText[0];
        newButtonText[1].text = buttonText[1];
        newButtonText[2].text = buttonText[2];
        newButtonText[3].text = buttonText[3];

        // Badge premium : activer ou désactiver et ajuster le padding du titre
        var premiumBadge = newButton.transform.Find("Top").transform.Find("Premium");
        // A missing badge is tolerated, but Find("Top") must succeed because its result is used
        // directly.
        if (premiumBadge != null)
        {
            premiumBadge.gameObject.SetActive(isPremium);

            if (isPremium)
            {
                // Réduire la marge droite du titre pour éviter le chevauchement
                var titleRect = newButtonText[0].GetComponent<RectTransform>();
                if (titleRect != null)
                {
                    var offsetMax = titleRect.offsetMax;
                    // Puts the title's right edge 60 units inside its right anchor, leaving room
                    // for the badge; non-premium cards keep the prefab's offset.
                    offsetMax.x = -60f; // espace pour le badge
                    titleRect.offsetMax = offsetMax;
                }
            }
        }
        // Track
        Image trackTypeImage = newButton.transform.Find("Second/TypeCard/back")?.GetComponent<Image>();
        // The track background color comes from the sub-category text just written: "Tempo" gives
        // purple, "Test" orange, and any unlisted value white.
        switch (newButtonText[1].text)
        {
            case "Lactique":
            case "Force":
            case "Tempo":
            case "Aerobie":
                trackTypeImage.color = Color.purple;
                break;
            case "Alactique":
            case "Puissance":
            case "FTP":
            case "Recup":
                trackTypeImage.color = Color.blue;
                break;
            case "Cardio":
            case "Test":
                trackTypeImage.color = Color.orange;
                break;
            default:
                trackTypeImage.color = Color.white;
                break;
        }
        Debug.Log("SSe - AddButton : width = " + newButtonText[1].preferredWidth);
        // The track background is sized to the sub-category text plus 10 units, so a preferred
        // width of 42 gives 52. An empty label measures 0, and the background collapses to zero
        // width.
        if (newButtonText[1].preferredWidth != 0)
        {
            float desiredWidth = newButtonText[1].preferredWidth + 10;
            RectTransform trackTypeRectTransform = trackTypeImage.GetComponent<RectTransform>();
            trackTypeRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, desiredWidth);
        }
        else
        {
            RectTransform trackTypeRectTransform = trackTypeImage.GetComponent<RectTransform>();
            trackTypeRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 0f);
        }
      
        GameObject graph = newButton.transform.Find("Chart").gameObject;
        // A graph is drawn only when the session has at least one interval; otherwise the Chart
        // object gets no GraphDrawer.
        if (sessionIntervals != null && sessionIntervals.Length > 0)
        {
            GraphDrawer graphDrawer = graph.AddComponent<GraphDrawer>();
            List<SessionIntervalData> intervalsList = new List<SessionIntervalData>(sessionIntervals);
            graphDrawer.DrawFromAPI(intervalsList, graph.GetComponent<RectTransform>());
        }
        Button buttonComponent = newButton.GetComponent<Button>();

        // The title text is the name passed to Navigation; the id string is used only when the
        // text list is null or empty.
        string sessionNameForNav = buttonText != null && buttonText.Count > 0 ? buttonText[0] : sessionValue.ToString();
        // The lambda captures this card's own button, category, id and name, so each card reports
        // its own values when clicked.
        buttonComponent.onClick.AddListener(() => OnButtonClicked(buttonComponent, sessionCat, sessionValue, sessionNameForNav));
    }
    /// <summary>
    /// Records the choice in navigationManager, moves the highlight to the clicked card and
    /// refreshes the continue button. Any category other than exactly "offline" is treated as
    /// online, and its details arrive later from FetchSessionDetail.
    /// </summary>
    private void OnButtonClicked(Button clickedButton, string cat, int value, string sessionNameForNav)
    {
        navigationManager.sessionId = value;
        navigationManager.sessionName = sessionNameForNav;
        if (cat != "offline")
        {
            navigationManager.isOffline = false;
            navigationManager.sessionType = Navigation.SessionType.FTP;
            // The details of an earlier choice are dropped until this session's own arrive.
            navigationManager.sessionDetails = null;
            // Récupérer le détail de la session depuis l'API
            StartCoroutine(FetchSessionDetail(value));
        }
        else
        {
            // For offline cards the id is passed to GetSessionByIndex, except 99, which selects
            // freeride with no details.
            if (value != 99)
            {
                navigationManager.isOffline = true;
                navigationManager.sessionType = Navigation.SessionType.FTP;
                navigationManager.sessionDetails = defaultSessionsInstance.GetSessionByIndex(value);
            }
            else
            {
                navigationManager.isOffline = true;
                navigationManager.sessionType = Navigation.SessionType.FREERIDE;
                navigationManager.sessionDetails = null;
            }
        }
        // Restores the previous card's colors. Text 1, the sub-category on its colored track, is
        // not recolored on either card.
        if (lastSelectedButton != null && lastSelectedButton != clickedButton)
        {
            Image buttonImage = lastSelectedButton.GetComponentInChildren<Image>();
            if (buttonImage != null)
            {
                buttonImage.color = Color.white;
            }
            TextMeshProUGUI[] texts = lastSelectedButton.GetComponentsInChildren<TextMeshProUGUI>();
            texts[0].color = Color.black;
            texts[2].color = Color.black;
            texts[3].color = Color.black;
        }
        // GetComponentInChildren also searches the button's own object, so this is the first Image
        // found from the button downward.
        Image clickedButtonImage = clickedButton.GetComponentInChildren<Image>();
        if (clickedButtonImage != null)
        {
            clickedButtonImage.color = activeColor;
        }
        TextMeshProUGUI[] textsClicked = clickedButton.GetComponentsInChildren<TextMeshProUGUI>();
        textsClicked[0].color = Color.white;
        textsClicked[2].color = Color.white;
        textsClicked[3].color = Color.white;
        lastSelectedButton = clickedButton;
        // Selecting a card enables the continue look if the FTP is already valid.
        UpdateButtonState();
    }
    /// <summary>
    /// Formats whole seconds for the card: 3725 gives "01h02", 90 gives "01min " with a trailing
    /// space, and 45 gives "45s". Leftover seconds are dropped once a minute is reached, so 119
    /// also shows "01min ".
    /// </summary>
    public string GetDurationString(int seconds)
    {
        TimeSpan time = TimeSpan.FromSeconds(seconds);

        if (time.TotalHours >= 1)
        {
            return $"{time.Hours:D2}h{time.Minutes:D2}"; // X heures Y minutes
        }
        else if (time.TotalMinutes >= 1)
        {
            return $"{time.Minutes:D2}min "; // X minutes
        }
        else
        {
            return $"{time.Seconds:D2}s"; // X secondes
        }
    }
    /// <summary>
    /// The text is valid only when it parses as an int of at least 10. "250" is valid; "9", "",
    /// "abc" and numbers too large for an int are not. Every change restyles the continue button.
    /// </summary>
    public void OnValueChanged(TMP_InputField FTPInput)
    {

        if (int.TryParse(FTPInput.text, out int result))
        {
            if (result >= 10)
            {
                _isFTPvalid = true;
            }
            else
            {
                _isFTPvalid = false;
            }
        }
        else
        {
            _isFTPvalid = false;
        }
        UpdateButtonState();
    }

    /// <summary>
    /// Both branches set all four state colors, so the button shows actionColor with white text
    /// only when the FTP is valid and a card is selected, and white with gray text otherwise.
    /// </summary>
    public void UpdateButtonState()
    {
        if (_isFTPvalid && lastSelectedButton != null)
        {
            nextScene.interactable = true;
            // Rend le bouton interactif;
            var buttonColors = nextScene.colors;
            buttonColors.normalColor = actionColor;
            buttonColors.highlightedColor = actionColor;
            buttonColors.pressedColor = actionColor;
            buttonColors.selectedColor = actionColor;
            nextScene.colors = buttonColors;
            nextScene.GetComponentInChildren<TextMeshProUGUI>().color = Color.white;
            nextScene.interactable = true;
        }
        else
        {
            nextScene.interactable = false;
            var buttonColors = nextScene.colors;
            buttonColors.normalColor = Color.white;
            buttonColors.highlightedColor = Color.white;
            buttonColors.pressedColor = Color.white;
            buttonColors.selectedColor = Color.white; 
            nextScene.colors = buttonColors;
            nextScene.GetComponentInChildren<TextMeshProUGUI>().color = Color.gray;
            nextScene.interactable = true;
        }
    }

    /// <summary>
    /// Récupère le détail d'une session depuis l'API
    /// </summary>
    private IEnumerator FetchSessionDetail(int sessionId)
    {
        // The URL is built from the clicked id. A successful reply is converted to a Session and
        // stored as JSON in navigationManager.sessionDetails.
        string sessionDetailUrl = $"https://endlesscycle.example/session/{sessionId}";

        // Récupérer le token du joueur actuel
        string token = currentPlayer?.AuthToken;
        // Without a token nothing is fetched, and sessionDetails stays null as OnButtonClicked
        // left it.
        if (string.IsNullOrEmpty(token))
        {
            Debug.LogWarning("SessionSelector - ⚠️ Aucun token d'authentification trouvé pour le détail de session.");
            yield break;
        }

        using (UnityWebRequest request = UnityWebRequest.Get(sessionDetailUrl))
        {
            request.SetRequestHeader("Authorization", $"Bearer {token}");
            // Unlike the list fetch, this waits for the request with no time limit.
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                Debug.Log($"SessionSelector - ✅ Détail de session reçu: {request.downloadHandler.text}");

                try
                {
                    Debug.Log($"SessionSelector - 🔍 Tentative de désérialisation de: {request.downloadHandler.text}");

                    SessionDetailResponse sessionResponse = null;
                    // A parse error ends the coroutine with only a log; the outer catch covers
                    // failures later in the conversion.
                    try
                    {
                        sessionResponse = JsonUtility.FromJson<SessionDetailResponse>(request.downloadHandler.text);
                    }
                    catch (Exception jsonEx)
                    {
                        Debug.LogError($"SessionSelector - ❌ Exception lors de la désérialisation: {jsonEx.Message}");
                        yield break;
                    }

                    // A reply for a session that is no longer the chosen one is dropped.
                    if (sessionResponse.success && sessionResponse.data != null && !navigationManager.isOffline && navigationManager.sessionId == sessionId)
                    {
                        // Convertir les données API en format de session utilisable
                        Session session = ConvertApiSessionToGameSession(sessionResponse.data);
                        SaveSessionToNavigationManager(session);
                    }
                    else
                    {
                        // Stale replies for an earlier choice also end up here, so this warning
                        // can name a session that is no longer selected.
                        Debug.LogWarning($"SessionSelector - ⚠️ Erreur API pour le détail de session {sessionId}: {sessionResponse.message}");
                    }
                }
                catch (System.Exception ex)
                {
                    Debug.LogError($"SessionSelector - ❌ Erreur de désérialisation du détail de session: {ex.Message}");
                    Debug.LogError($"SessionSelector - ❌ Stack trace: {ex.StackTrace}");
                }
            }
            else
            {
                Debug.LogWarning($"SessionSelector - ⚠️ Erreur de requête pour le détail de session {sessionId}: {request.error}");
            }
        }
    }

    /// <summary>
    /// Convertit les données de session API en format de session utilisable
    /// </summary>
    private Session ConvertApiSessionToGameSession(SessionDetailData apiSession)
    {
        // Missing or non-positive values get defaults: interval duration 60 and resistance 50,
        // phase duration 300, session duration 1800. A null input returns CreateDefaultSession
        // instead.
        if (apiSession == null)
        {
            Debug.LogError("SessionSelector - ❌ apiSession est null");
            return CreateDefaultSession();
        }

        // A null phases array gives an empty array, and so a session with no phases rather than a
        // default phase; a null intervals array likewise gives an empty one.
        var phases = new Phase[apiSession.phases?.Length ?? 0];
        for (int i = 0; i < phases.Length; i++)
        {
            PhaseData apiPhase = apiSession.phases[i];
            if (apiPhase == null)
            {
                Debug.LogWarning($"SessionSelector - ⚠️ Phase {i} est null, création d'une phase par défaut");
                phases[i] = CreateDefaultPhase();
                continue;
            }

            // Convertir les intervals de la phase
            var intervals = new Interval[apiPhase.intervals?.Length ?? 0];
            for (int j = 0; j < intervals.Length; j++)
            {
                IntervalData apiInterval = apiPhase.intervals[j];
                Debug.Log($"SS - interval adaptative :  {apiInterval.isAdaptative}");

                if (apiInterval == null)
                {
                    Debug.LogWarning($"SessionSelector - ⚠️ Interval {j} de la phase {i} est null, création d'un interval par défaut");
                    intervals[j] = CreateDefaultInterval();
                    continue;
                }

                // Worked case: duration 0 and resistance 120 become 60 and 120, an empty title
                // becomes the default title, and isAdaptative is copied unchanged.
                intervals[j] = new Interval
                {
                    title = string.IsNullOrEmpty(apiInterval.title) ? "Interval par défaut" : apiInterval.title,
                    duration = apiInterval.duration > 0 ? apiInterval.duration : 60,
                    resistance = apiInterval.resistance > 0 ? apiInterval.resistance : 50,
                    isAdaptative = apiInterval.isAdaptative,
                };
                Debug.Log($"SS - interval adaptative stocké :  {intervals[j].isAdaptative}");

            }

            phases[i] = new Phase
            {
                title = string.IsNullOrEmpty(apiPhase.title) ? "Phase par défaut" : apiPhase.title,
                duration = apiPhase.duration > 0 ? apiPhase.duration : 300,
                intervals = intervals
            };
        }

        // The name is copied without a default, so a null name stays null.
        return new Session
        {
            name = apiSession.name,
            duration = apiSession.duration > 0 ? apiSession.duration : 1800,
            phases = phases
        };
    }

    /// <summary>
    /// Crée une session par défaut en cas d'erreur
    /// </summary>
    private Session CreateDefaultSession()
    {
        // The fallback is an 1800-second session with one 300-second phase holding one 60-second
        // interval at resistance 50.
        Debug.Log("SessionSelector - 🔄 Création d'une session par défaut");
        return new Session
        {
            name = "Session par défaut",
            duration = 1800,
            phases = new Phase[] { CreateDefaultPhase() }
        };
    }

    /// <summary>
    /// Crée une phase par défaut
    /// </summary>
    private Phase CreateDefaultPhase()
    {
        // Unlike converted phases, this default phase sets a resistance of 50.
        return new Phase
        {
            title = "Phase par défaut",
            duration = 300,
            resistance = 50f,
            intervals = new Interval[] { CreateDefaultInterval() }
        };
    }

    /// <summary>
    /// Crée un interval par défaut
    /// </summary>
    private Interval CreateDefaultInterval()
    {
        // isAdaptative keeps its default value here.
        return new Interval
        {
            title = "Interval par défaut",
            duration = 60,
            resistance = 50
        };
    }
    /// <summary>
    /// Navigation receives the session as a JSON string from JsonUtility, which writes only fields
    /// Unity can serialize.
    /// </summary>
    private void SaveSessionToNavigationManager(Session session)
    {
        string sessionJson = JsonUtility.ToJson(session);
        navigationManager.sessionDetails = sessionJson;
    }
    /// <summary>
    /// Runs from the continue button's click listener and does nothing unless _isFTPvalid is true,
    /// so int.Parse only sees text that OnValueChanged has already accepted.
    /// </summary>
    public void SaveFTPToCurrentPlayer()
    {
        if (_isFTPvalid)
        {
            int ftpValue = int.Parse(FTPinput.text);
            // Demo mode stores the value only in navigationManager.demoFTP and sends nothing over
            // the network.
            if (!navigationManager.isDemo)
            {
                if (currentPlayer != null)
                {
                    currentPlayer.FTP = ftpValue;
                    // The edited player is written back and set as current again before the
                    // backend call starts.
                    PlayersDataManager.Instance.UpdatePlayer(currentPlayer);
                    PlayersDataManager.Instance.SetCurrentPlayer(currentPlayer);
                    Debug.Log($"SessionSelector - ✅ FTP sauvegardé dans le joueur actuel: {ftpValue}");
                    
                    // Mettre à jour le FTP côté backend
                    StartCoroutine(UpdateFTPOnBackend(ftpValue, currentPlayer.AuthToken));
                }
                else
                {
                    Debug.LogWarning("SessionSelector - ⚠️ Impossible de sauvegarder le FTP: aucun joueur actuel trouvé.");
                }
            }
            else
            {
                navigationManager.demoFTP = ftpValue;
                Debug.Log($"SSe - SaveFTPToCurrentPlayer : demoFTP = {navigationManager.demoFTP}");
            }
        }
    }

    // Coroutine pour mettre a jour le FTP côte backend
    private IEnumerator UpdateFTPOnBackend(int ftpValue, string authToken)
    {
        // Sends a PUT with a JSON body. The outcome is only logged, and the local FTP is already
        // saved by then, so a failure is not retried.
        string updateFTPUrl = "https://endlesscycle.example/ftp";

        // Créer l'objet FTP
        var ftpUpdateRequest = new FTPUpdateRequest
        {
            ftp = ftpValue
        };

        string jsonData = JsonUtility.ToJson(ftpUpdateRequest);

        // The request is built by hand so the upload handler can carry the raw UTF-8 JSON bytes;
        // the Content-Type header marks them as JSON and the bearer token authorizes the call.
        using (UnityWebRequest request = new UnityWebRequest(updateFTPUrl, "PUT"))
        {
            byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(jsonData);
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");
            request.SetRequestHeader("Authorization", $"Bearer {authToken}");

            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                Debug.Log($"SessionSelector - ✅ FTP mis à jour côté backend: {request.downloadHandler.text}");
            }
            else
            {
                Debug.LogWarning($"SessionSelector - ⚠️ Erreur lors de la mise à jour du FTP côté backend: {request.error}");
            }
        }
    }
    private void UpdateErrorAPI(bool isError)
    {
        // Shows or hides the online error panel.
        onlineTabError.SetActive(isError);
    }
    private void UpdateFTPTab(int tab)
    {
        // An index outside 0 to 3 is still stored in currentTab but is displayed like tab 0.
        currentTab = tab;
        switch (currentTab)
        {
            case 0:
                onlineTabSessions.SetActive(true);
                powerTabSessions.SetActive(false);
                seuilTabSessions.SetActive(false);
                enduranceTabSessions.SetActive(false);
                turnTabButtonFocused(onlineTabButton);
                break;
            case 1:
                onlineTabSessions.SetActive(false);
                powerTabSessions.SetActive(true);
                seuilTabSessions.SetActive(false);
                enduranceTabSessions.SetActive(false);
                turnTabButtonFocused(powerTabButton);
                break;
            case 2:
                onlineTabSessions.SetActive(false);
                powerTabSessions.SetActive(false);
                seuilTabSessions.SetActive(true);
                enduranceTabSessions.SetActive(false);
                turnTabButtonFocused(seuilTabButton);
                break;
            case 3:
                onlineTabSessions.SetActive(false);
                powerTabSessions.SetActive(false);
                seuilTabSessions.SetActive(false);
                enduranceTabSessions.SetActive(true);
                turnTabButtonFocused(enduranceTabButton);
                break;
            default:
                onlineTabSessions.SetActive(true);
                powerTabSessions.SetActive(false);
                seuilTabSessions.SetActive(false);
                enduranceTabSessions.SetActive(false);
                turnTabButtonFocused(onlineTabButton);
                break;

        }
    }
    private void turnTabButtonFocused(Button button)
    {
        // All four tab buttons are reset before one is highlighted, so exactly one looks focused.
        // Each button needs an Image on its own object and a text at or below it.
        turnTabButtonUnfocused(onlineTabButton);
        turnTabButtonUnfocused(powerTabButton);
        turnTabButtonUnfocused(seuilTabButton);
        turnTabButtonUnfocused(enduranceTabButton);
        Image buttonImage = button.GetComponent<Image>();
        TextMeshProUGUI text = button.GetComponentInChildren<TextMeshProUGUI>();
        buttonImage.color = activeColor;
        text.fontStyle = FontStyles.Bold;
        text.color = Color.white;
    }
    private void turnTabButtonUnfocused(Button button)
    {
        Image buttonImage = button.GetComponent<Image>();
        TextMeshProUGUI text = button.GetComponentInChildren<TextMeshProUGUI>();
        // Alpha 0 makes the background of an unfocused tab invisible.
        buttonImage.color = unactiveColor;
        text.fontStyle = FontStyles.Normal;
        text.color = Color.black;
    }

    private void UpdateTextWithLocalized()
    {
        // Each label is filled from a LocalizationManager key. GetComponentInChildren checks the
        // object itself first, so for the TextMeshProUGUI fields it returns the field's own
        // component.
        SETitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("se_title");
        myFTPTitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("my_ftp");
        myFTPPlaceholder.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("my_ftp_placeholder");
        nextScene.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("se_cycle_button");
        onlineTabErrorText.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("error_api");
        onlineTabErrorButton.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("error_button");
        demoText1.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("se_demo_1");
        demoText2.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("se_demo_2");
        createAccountButton.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("se_demo_button_2");
        demoText3.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("se_demo_3");
        displayOfflineSessionsButton.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("se_demo_button_3");
    }

}
