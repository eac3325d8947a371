/*
 * Drives the player selection screen. It loads saved players from PlayersDataManager, builds one
 * button per player and routes each click. A player with a stored token gets the token refreshed
 * and the profile fetched before moving to scene index 3. A player with no token goes to scene
 * index 2. A click with no player clears the current player and enters demo mode in scene 3. The
 * same component also switches between French and English and updates every label through
 * LocalizationManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using EndlessCycle.Authentication;

public class PlayersManager : MonoBehaviour
{

    [Header("Interface")]
    public GameObject playerButtonPrefab;
    public GameObject newPlayerButtonPrefab;
    public Transform content;
    public TextMeshProUGUI errorText;


    [Header("Trad")]
    public Button languageButton;
    public GameObject languagesPopup;
    public Button frenchButton;
    public Button englishButton;
    public Button closeLanguagePopupButton;
    public TextMeshProUGUI gameName;
    public TextMeshProUGUI editor;
    public TextMeshProUGUI version;
    public TextMeshProUGUI psTitle;
    public TextMeshProUGUI exitGameButtonText;
    public TextMeshProUGUI backButtonText;

    [Header("Add Player")]
    public Button addPlayerButton;

    [Header("Skip Player Popup")]
    public Button skipPlayerButton;
    public TextMeshProUGUI skipPlayerButtonText;
    public GameObject skipPlayerPopup;
    public TextMeshProUGUI skipPlayerTitle;
    public TextMeshProUGUI skipPlayerDescription;
    public Button skipPlayerPopUpCloseButton;
    public Button skipPlayerConfirmation;
    public Button skipPlayerCancellation;
    
    private Navigation navigationManager;
    private PlayersDataManager playersDataManager;
    private LocalizationManager localizationManager;
    private string selectedPlayerEmail;
    private int selectedPlayerIndex = -1;

    /// <summary>
    /// OnEnable runs before Start, so it looks up PlayersDataManager itself rather than waiting for
    /// Start.
    /// </summary>
    private void OnEnable()
    {
        if (playersDataManager == null)
        {
            playersDataManager = FindObjectOfType<PlayersDataManager>();
        }
        playersDataManager.LoadPlayers();
        DisplayPlayers();
    }
    
    void Start()
    {
        navigationManager = FindObjectOfType<Navigation>();
        localizationManager = FindObjectOfType<LocalizationManager>();
        addPlayerButton.onClick.AddListener(AddPlayer);
        
        // The skip button only opens a confirmation popup. Confirming it calls OnPlayerButtonClick
        // with no argument, which starts demo mode.
        skipPlayerButton.gameObject.SetActive(true);
        skipPlayerButton.onClick.AddListener(() =>
        {
            skipPlayerPopup.SetActive(true);
        });

        DisplayPlayers();
        UpdateLanguageButton();
        UpdateTextWithLocalized();
        languageButton.onClick.AddListener(OnLanguageButtonClic);
        
        languagesPopup.SetActive(false);
        
        languageButton.onClick.AddListener(OnLanguageButtonClic);
        frenchButton.onClick.AddListener(() => OnSelectedLanguageButtonClic("fr"));
        englishButton.onClick.AddListener(() => OnSelectedLanguageButtonClic("en"));
        closeLanguagePopupButton.onClick.AddListener(CloseLanguagePopup);
        
        // The popups are hidden after their labels are localized, so their text is ready when they
        // are first opened.
        skipPlayerPopup.SetActive(false);
        skipPlayerConfirmation.onClick.AddListener(() => OnPlayerButtonClick());
        skipPlayerCancellation.onClick.AddListener(CloseSkipPlayerPopup);
        skipPlayerPopUpCloseButton.onClick.AddListener(CloseSkipPlayerPopup);
    }
    
    /// <summary>
    /// Reloads players, destroys every existing child of content, then creates one button per
    /// player. The prefab must contain at least two TextMeshPro labels: the first gets the name and
    /// the second the FTP, for example "FTP: 250 W".
    /// </summary>
    void DisplayPlayers()
    {
        playersDataManager.LoadPlayers();

        foreach (Transform child in content)
        {
            Destroy(child.gameObject);
        }

        for (int i = 0; i < playersDataManager.players.Count; i++)
        {
            GameObject playerButton = Instantiate(playerButtonPrefab, content);
           
            TextMeshProUGUI[] textFields = playerButton.GetComponentsInChildren<TextMeshProUGUI>();
            textFields[0].text = playersDataManager.players[i].Name;
            textFields[1].text = "FTP: " + playersDataManager.players[i].FTP.ToString() + " W";

            Button btn = playerButton.GetComponent<Button>();
            if (btn != null)
            {
                // The player is copied into a local variable inside the loop. Each closure then
                // keeps its own player, not the shared index i, which would equal Count by the
                // time a button is clicked.
                Player player = playersDataManager.players[i];
                btn.onClick.AddListener(() => OnPlayerButtonClick(player));
            }
        }
    }

    public void AddPlayer()
    {
        // The internet check reports back through a callback. Scene 1 loads only when it reports a
        // connection; otherwise the message is shown in errorText.
        navigationManager.CheckInternetConnection((isConnected) =>
        {
            if (isConnected)
            {
                navigationManager.GoToScene(1);
            }
            else
            {
                errorText.text = "Internet connection required for adding a player";
                errorText.gameObject.SetActive(true);
            }
        });
    }


    // mode demo = joueur par défaut sans compte
    public void OnPlayerButtonClick(Player player = null)
    {
        // A non-null player is made current first, so the scene loaded next reads that player. A
        // non-empty AuthToken starts the refresh chain, and an empty token sends the player to
        // scene 2.
        if (player != null)
        {
            Debug.Log("PlayerManager - OnPlayerButtonClick: " + player.Name + " " + player.FTP.ToString() + " ");
            playersDataManager.SetCurrentPlayer(player);
            
            // Vérifier si le joueur est déjà connecté (a un token)
            if (!string.IsNullOrEmpty(player.AuthToken))
            {
                Debug.Log("PlayerManager - Token trouvé");
                // Rafraîchir le token et passer à la session
                StartCoroutine(RefreshTokenCoroutine(player));
            }
            else
            {
                Debug.LogWarning("PlayerManager - Pas de token, il doit se loguer");
                navigationManager.GoToScene(2);
            }
        }
        else
        {
            Debug.Log("PlayerManager - OnPlayerButtonClick: player is null -> DEMO MODE");
            playersDataManager.ClearCurrentPlayer();
            navigationManager.GoToScene(3);
        }
    }

    // Coroutine pour rafraîchir le token
    System.Collections.IEnumerator RefreshTokenCoroutine(Player player)
    {
        // Navigation is driven by this callback. The coroutine only waits one second after
        // starting the request and does not wait for the reply.
        AuthService.Instance.RefreshToken(player.AuthToken, (success, message, newToken) => {
            if (success && !string.IsNullOrEmpty(newToken))
            {
                Debug.Log("PlayerManager - Token rafraîchi avec succès");
                
                // Sauvegarder le nouveau token
                player.AuthToken = newToken;
                // The new token is saved and set as current before the profile is requested,
                // because CallGetUserProfileCoroutine reads player.AuthToken.
                playersDataManager.UpdatePlayer(player);
                playersDataManager.SetCurrentPlayer(player);
                
                // Appeler get_user_profile pour récupérer les informations complètes
                StartCoroutine(CallGetUserProfileCoroutine(player));
            }
            else
            {
                Debug.LogWarning("PlayerManager - Impossible de rafraîchir le token : " + message);
                navigationManager.GoToScene(2);
            }
        });
        
        yield return new WaitForSeconds(1f);
    }

    System.Collections.IEnumerator CallGetUserProfileCoroutine(Player player)
    {
        // On success every profile field overwrites the stored player before saving. On failure
        // the stored data stays unchanged, and both paths end in scene 3.
        AuthService.Instance.GetUserProfile(player.AuthToken, (profileSuccess, profileMessage, userData) => {
            if (profileSuccess && userData != null)
            {
                Debug.Log("PlayerManager - Données du joueur mises à jour");
                
                player.Name = userData.username;
                player.Email = userData.email;
                // Any gender value other than exactly "male", including null, becomes "Femme".
                player.Sex = userData.gender == "male" ? "Homme" : "Femme";
                // The cast to int drops the fraction, so a weight of 72.9 is stored as 72.
                player.Weight = (int)userData.weight;
                player.FitnessLevel = GetFitnessLevelString(userData.fitness_level);
                player.FTP = userData.ftp;
                
                // Date de naissance si disponible
                if (!string.IsNullOrEmpty(userData.birthdate))
                {
                    try
                    {
                        player.BirthDate = DateTime.Parse(userData.birthdate);
                    }
                    catch
                    {
                        player.BirthDate = DateTime.Now.AddYears(-25);
                    }
                }
                
                playersDataManager.UpdatePlayer(player);
                playersDataManager.SetCurrentPlayer(player);
                navigationManager.GoToScene(3);
            }
            else
            {
                Debug.LogWarning("PlayerManager - Impossible de mettre à jour le profil joueur : " + profileMessage);
                // Aller à la sélection de session mais garder les données d'entraînement
                navigationManager.GoToScene(3);
            }
        });
        
        yield return new WaitForSeconds(1f);
    }

    public void CloseSkipPlayerPopup()
    {
        skipPlayerPopup.SetActive(false);
    }

    /// <summary>
    /// Maps levels 1 to 5 to labels. Any other number, such as 0 or 7, falls back to
    /// "Intermédiaire".
    /// </summary>
    private string GetFitnessLevelString(int fitnessLevel)
    {
        switch (fitnessLevel)
        {
            case 1: return "Novice";
            case 2: return "Debutant";
            case 3: return "Intermédiaire";
            case 4: return "Avancé";
            case 5: return "Pro";
            default: return "Intermédiaire";
        }
    }
    
    private void OnLanguageButtonClic()
    {
        languagesPopup.SetActive(true);
    }
    
    private void CloseLanguagePopup()
    {
        languagesPopup.SetActive(false);
    }
    
    /// <summary>
    /// Needs a child object named "Flag" with an Image on the language button. A current language
    /// other than "fr" or "en" leaves the label and flag as they are.
    /// </summary>
    private void UpdateLanguageButton()
    {
        Image flagImage = languageButton.transform.Find("Flag").GetComponent<Image>();
        TextMeshProUGUI languageButtonText = languageButton.GetComponentInChildren<TextMeshProUGUI>();
        string currentLanguage = LocalizationManager.Instance.GetCurrentLanguage();
        
        switch (currentLanguage)
        {
            case "fr":
                languageButtonText.text = LocalizationManager.Instance.GetLocalizedValue("language_fr");
                flagImage.sprite = Resources.Load<Sprite>("Languages/FR_Flag");
                break;
            case "en":
                languageButtonText.text = LocalizationManager.Instance.GetLocalizedValue("language_en");
                flagImage.sprite = Resources.Load<Sprite>("Languages/EN_Flag");
                break;
        }
    }

    /// <summary>
    /// The language is changed before the texts are refreshed, so GetLocalizedValue returns strings
    /// in the new language.
    /// </summary>
    private void OnSelectedLanguageButtonClic(string language)
    {
        LocalizationManager.Instance.ChangeLanguage(language);
        CloseLanguagePopup();
        UpdateTextWithLocalized();
        UpdateLanguageButton();
    }

    private void UpdateTextWithLocalized()
    {
        gameName.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("game_name");
        editor.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("editor");
        // The version label is not translated: it is "v " followed by Application.version.
        version.GetComponentInChildren<TextMeshProUGUI>().text = "v " + Application.version;
        exitGameButtonText.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("exit_game_button");
        psTitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("ps_title");
        skipPlayerTitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("skip_player_popup_title");
        skipPlayerDescription.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("skip_player_popup_description");
        skipPlayerConfirmation.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("skip_player_popup_confirm_button");
        skipPlayerCancellation.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("cancel_button");
    }
}
