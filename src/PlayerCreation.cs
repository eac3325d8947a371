/*
 * Runs a multi-panel account-creation flow in one scene: email check (panel 0), name and password
 * (1), fitness data (2), FTP (3), a Strava connection prompt (4), plus a login panel (10) for
 * emails the backend already knows. The `step` field holds the active panel, and LoadStep shows
 * only that panel. Each Continue handler first clears error styling with ResetInputs, then
 * validates its fields, copies good values into the shared `newPlayer`, and advances only when
 * everything passed. Panels 0 and 3 finish through AuthService callbacks, which re-enable the
 * button and either map the returned message to an error or store the player and move on. Login
 * builds a Player from the returned UserData instead, and a /strava-success deep link received on
 * panel 4 jumps to scene 3.
 */
using System;
using System.Text.RegularExpressions;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using EndlessCycle.Authentication;

public class PlayerCreation : MonoBehaviour
{
    /// <summary>
    /// Background tint of an input's Image when it is valid; ResetInputs restores every field to
    /// this before each validation pass.
    /// </summary>
    private Color normalInputColor = Color.white;
    /// <summary>
    /// Pale red tint (full red, 0.8 green and blue) applied to an input's Image when its value
    /// fails validation.
    /// </summary>
    private Color errorInputColor = new Color(1f, 0.8f, 0.8f);
    /// <summary>
    /// Index of the visible panel: 0 to 4 for the creation flow, 10 for the existing-user login
    /// panel; OnDeepLinkActivated reads it so it acts only on panel 4.
    /// </summary>
    private int step = 0;
    /// <summary>
    /// Last URL received by OnDeepLinkActivated, kept together with openedFromDeepLink.
    /// </summary>
    private string deepLinkUrl;
    /// <summary>
    /// Set on every received link; navigation decisions use only the URL and step, not this flag.
    /// </summary>
    private bool openedFromDeepLink;

    /// <summary>
    /// Single player being assembled; each step writes its validated fields here, and it goes to
    /// PlayersDataManager only after API registration succeeds, so going back and forward
    /// overwrites earlier values instead of creating new objects.
    /// </summary>
    private Player newPlayer = new Player();

    /// <summary>
    /// Panel 0: email entry; its Continue button runs the local checks and then the backend lookup.
    /// </summary>
    [Header("Step 00 - Email verification")]
    public GameObject step00;

    public TMP_InputField playerEmailInput;

    public TMP_Text step00ErrorText;
    public Button step00CancelButton;
    public Button step00ContinueButton;

    // Titles
    public TextMeshProUGUI step00Title;
    public TextMeshProUGUI step00Subtitle;
    public TextMeshProUGUI step00Description;
    public TextMeshProUGUI emailInputTitle;

    /// <summary>
    /// Panel 1: name plus password and confirmation; the password text is read again at
    /// registration time, so the field's content must survive until then.
    /// </summary>
    [Header("Step 01 - Account Infos")]
    public GameObject step01;
    public TMP_InputField playerNameInput;
    public TMP_InputField playerPasswordInput;
    public TMP_InputField playerPasswordConfirmationInput;

    public TMP_Text step01ErrorText;
    public Button step01CancelButton;
    public Button step01BackButton;
    public Button step01ContinueButton;

    // Titles
    public TextMeshProUGUI step01Title;
    public TextMeshProUGUI step01Subtitle;
    public TextMeshProUGUI step01Description;
    public TextMeshProUGUI nameInputTitle;
    public TextMeshProUGUI passwordInputTitle;
    public TextMeshProUGUI confirmedPasswordInputTitle;

    /// <summary>
    /// Panel 2: data fed to FTPEstimator; the dropdown option texts are compared literally during
    /// validation.
    /// </summary>
    [Header("Step 02- Fitness Infos")]
    public GameObject step02;
    public TMP_Dropdown playerSexeInput;
    public TMP_InputField playerBirthDateInput;
    public TMP_InputField playerWeightInput;
    public TMP_Dropdown playerLevelInput;

    public TMP_Text step02ErrorText;
    public Button step02CancelButton;
    public Button step02BackButton;
    public Button step02ContinueButton;

    // Titles
    public TextMeshProUGUI step02Title;
    public TextMeshProUGUI step02Subtitle;
    public TextMeshProUGUI step02Description;
    public TextMeshProUGUI sexeInputTitle;
    public TextMeshProUGUI sexeInputPlaceholder;
    public TextMeshProUGUI birthdayInputTitle;
    public TextMeshProUGUI weightInputTitle;
    public TextMeshProUGUI fitnessInputTitle;
    public TextMeshProUGUI fitnessInputPlaceholder;

    /// <summary>
    /// Panel 3: FTP, prefilled with the estimate and editable before the account is created.
    /// </summary>
    [Header("Step 03 - FTP")]
    public GameObject step03;
    public TMP_InputField playerFTPInput;

    public TMP_Text step03ErrorText;
    public Button step03CancelButton;
    public Button step03BackButton;
    public Button step03ContinueButton;

    // Titles
    public TextMeshProUGUI step03Title;
    public TextMeshProUGUI step03Subtitle;
    public TextMeshProUGUI step03Description;
    public TextMeshProUGUI ftpInputTitle;
    public TextMeshProUGUI ftpInputTitleBis;

    /// <summary>
    /// Panel 4: shown after a successful registration; both buttons lead to scene 3.
    /// </summary>
    [Header("Step 04 - Strava")]
    public GameObject step04;
    public Button stravaConnectedButton;
    public Button step04IgnoreButton;

    // Titles
    public TextMeshProUGUI step04Title;
    public TextMeshProUGUI step04Subtitle;
    public TextMeshProUGUI step04Description;

    /// <summary>
    /// Found in Start after the listeners are added; the button lambdas read this field when
    /// clicked, not when wired.
    /// </summary>
    Navigation navigationManager;

    /// <summary>
    /// Shows panel 0, clears error styling, wires each assigned button, localizes all labels and
    /// hooks deep links.
    /// </summary>
    void Start()
    {
        step = 0;
        LoadStep(step);
        // Clears tints and error texts left in the inspector, so the labels start empty.
        ResetInputs();

        // Ajouter les listeners aux boutons
        if (step00CancelButton != null)
        {
            step00CancelButton.onClick.AddListener(ExitPlayerCreation);
        }

        if (step00ContinueButton != null)
        {
            // Continue on panel 0 does not advance directly; GoToStep01 moves on only through the
            // asynchronous database check.
            step00ContinueButton.onClick.AddListener(GoToStep01);
        }

        if (step01CancelButton != null)
        {
            step01CancelButton.onClick.AddListener(ExitPlayerCreation);
        }

        if (step01BackButton != null)
        {
            step01BackButton.onClick.AddListener(BackToStep00);
        }

        if (step01ContinueButton != null)
        {
            step01ContinueButton.onClick.AddListener(GoToStep02);
        }

        if (step02CancelButton != null)
        {
            step02CancelButton.onClick.AddListener(ExitPlayerCreation);
        }

        if (step02BackButton != null)
        {
            step02BackButton.onClick.AddListener(BackToStep01);
        }

        if (step02ContinueButton != null)
        {
            step02ContinueButton.onClick.AddListener(GoToStep03);
        }

        if (step03CancelButton != null)
        {
            step03CancelButton.onClick.AddListener(ExitPlayerCreation);
        }

        if (step03BackButton != null)
        {
            step03BackButton.onClick.AddListener(BackToStep02);
        }

        if (step03ContinueButton != null)
        {
            // Continue on panel 3 registers the account; the switch to panel 4 happens in the
            // registration callback.
            step03ContinueButton.onClick.AddListener(CreatePlayer);
        }

        // These two buttons are wired without null checks, so both must be assigned; either one
        // leads to scene 3, like a successful Strava return link.
        stravaConnectedButton.onClick.AddListener(() =>
        {
            navigationManager.GoToScene(3); // Go to the Home Page
        });

        step04IgnoreButton.onClick.AddListener(() =>
        {
            navigationManager.GoToScene(3); // Go to the Home Page
        });

        // Login-panel buttons: Back returns to panel 0 (the email screen), not to a creation step.
        if (step00ExistingUserCancelButton != null)
        {
            step00ExistingUserCancelButton.onClick.AddListener(ExitPlayerCreation);
        }

        if (step00ExistingUserLogInButton != null)
        {
            step00ExistingUserLogInButton.onClick.AddListener(LoginExistingUser);
        }

        if (step00ExistingUserBackButton != null)
        {
            step00ExistingUserBackButton.onClick.AddListener(BackToStep00);
        }

        // Find navigation manager
        navigationManager = FindObjectOfType<Navigation>();
        // Only logged here; ExitPlayerCreation and LoginExistingUser fall back to loading scenes
        // by name when this stays null.
        if (navigationManager == null)
        {
            Debug.LogError("Navigation component not found in scene!");
        }

        // Runs after the listeners and overwrites the inspector label text, including the cancel
        // label that depends on how many players exist.
        UpdateTextWithLocalized();

        // Links received while the app runs arrive through this event; a link that launched the
        // app is exposed instead as Application.absoluteURL, so it is replayed through the same
        // handler right after.
        Application.deepLinkActivated += OnDeepLinkActivated;
        if (!string.IsNullOrEmpty(Application.absoluteURL))
        {
            OnDeepLinkActivated(Application.absoluteURL);
        }
    }

    /// <summary>
    /// Removes the handler added in Start so a disabled or destroyed component is no longer called
    /// by the static event.
    /// </summary>
    private void OnDisable()
    {
        Application.deepLinkActivated -= OnDeepLinkActivated;
    }

    /// <summary>
    /// Records every incoming URL but acts only when it contains /strava-success while panel 4 is
    /// shown. On any other panel the link is logged and stored without navigation; for example, a
    /// launch URL replayed in Start finds step 0 and does nothing further.
    /// </summary>
    private void OnDeepLinkActivated(string url)
    {
        openedFromDeepLink = true;
        deepLinkUrl = url;
        Debug.Log("PCr - Deep link detected: " + url);

        if (url.Contains("/strava-success") && step == 4)
        {
            navigationManager.GoToScene(3); // Go to the Home Page
        }
    }

    /// <summary>
    /// Hides all six panels first, then activates the one for stepNumber, so at most one panel is
    /// visible. An unknown number leaves every panel hidden and logs an error; missing panel
    /// references are skipped.
    /// </summary>
    private void LoadStep(int stepNumber)
    {
        Debug.Log($"PCr - LoadStep : {stepNumber}");
        if (step00 != null) step00.SetActive(false);
        if (step01 != null) step01.SetActive(false);
        if (step02 != null) step02.SetActive(false);
        if (step03 != null) step03.SetActive(false);
        if (step04 != null) step04.SetActive(false);
        if (step00ExistingUser != null) step00ExistingUser.SetActive(false);
        switch (stepNumber)
        {
            case 0:
                if (step00 != null) step00.SetActive(true);
                break;
            case 1:
                if (step01 != null) step01.SetActive(true);
                break;
            case 2:
                if (step02 != null) step02.SetActive(true);
                break;
            case 3:
                if (step03 != null) step03.SetActive(true);
                break;
            case 4:
                // Panel 4 also looks up the scene's Strava component and makes its auth button
                // clickable only at this point.
                if (step04 != null)
                {
                    step04.SetActive(true);
                    // Get reference to the StravaManager
                    Strava stravaManager = FindObjectOfType<Strava>();
                    if (stravaManager != null)
                    {
                        // Enable the button after Strava initialization
                        stravaManager.authButton.interactable = true;
                    }
                    else
                    {
                        Debug.LogError("StravaManager not found in scene!");
                    }
                }
                break;
            // 10 is the existing-user login panel, reached from the backend lookup in
            // CheckUserExistsInDatabase.
            case 10:
                if (step00ExistingUser != null) step00ExistingUser.SetActive(true);
                break;
            default:
                Debug.LogError("Step not found");
                break;
        }
    }
    /// <summary>
    /// Validates the email locally in three ordered checks: non-empty, a pattern match via
    /// IsValidEmail, and not already stored on this device. Only when all three pass does it query
    /// the backend, which decides between panel 1 and the login panel.
    /// </summary>
    private void GoToStep01()
    {
        bool isValid = true;

        ResetInputs();

        // Champ Email
        if (string.IsNullOrEmpty(playerEmailInput.text))
        {
            playerEmailInput.GetComponent<Image>().color = errorInputColor;
            // ResetInputs just cleared the label, so this test holds on the first error and that
            // first message is kept.
            if (step00ErrorText.text == "")
                step00ErrorText.text = "L'email du joueur est requis";
            isValid = false;
        }
        else if (!IsValidEmail(playerEmailInput.text))
        {
            playerEmailInput.GetComponent<Image>().color = errorInputColor;
            if (step00ErrorText.text == "")
                step00ErrorText.text = "Veuillez entrer une adresse email valide";
            isValid = false;
        }
        else if (PlayersDataManager.Instance.players.Exists(p =>
            !string.IsNullOrEmpty(p.Email) && p.Email.Trim().ToLowerInvariant() == playerEmailInput.text.Trim().ToLowerInvariant()))
        {
            // The device check compares trimmed, lower-cased emails on both sides, so an entry
            // that differs only in case or surrounding spaces still counts as already registered;
            // stored players without an email are skipped.
            playerEmailInput.GetComponent<Image>().color = errorInputColor;
            step00ErrorText.text = "Vous êtes déjà enregistré sur cet appareil.";
            isValid = false;
        }
        else
        {
            // Stores the text as typed and untrimmed; only the comparison above normalizes it.
            newPlayer.Email = playerEmailInput.text;
        }

        // Si l'email est valide localement, vérifier s'il existe déjà dans la base de données
        if (isValid)
        {
            // Passes the raw input text; the panel change happens later, in the callback.
            CheckUserExistsInDatabase(playerEmailInput.text);
        }
    }

    /// <summary>
    /// Disables Continue and shows a progress label while AuthService checks the email, then
    /// restores the button and routes on the result. A connection-style error keeps the user on
    /// panel 0, an existing account goes to login with the email copied over, and anything else
    /// goes to panel 1.
    /// </summary>
    private void CheckUserExistsInDatabase(string email)
    {
        // Désactiver le bouton pendant la vérification
        if (step00ContinueButton != null)
        {
            step00ContinueButton.interactable = false;
            var buttonText = step00ContinueButton.GetComponentInChildren<TMPro.TMP_Text>();
            if (buttonText != null)
                buttonText.text = "Vérification en cours...";
        }

        // Réinitialiser le message d'erreur
        if (step00ErrorText != null)
            step00ErrorText.text = "";

        AuthService.Instance.CheckUserExists(email, (exists, message) =>
        {
            // Réactiver le bouton
            if (step00ContinueButton != null)
            {
                // Restored before any branch, so the button works again after errors too; its
                // label becomes the literal text Next, not the localized next_button value.
                step00ContinueButton.interactable = true;
                var buttonText = step00ContinueButton.GetComponentInChildren<TMPro.TMP_Text>();
                if (buttonText != null)
                    buttonText.text = "Next";
            }

            // Vérifier d'abord s'il y a une erreur de connexion
            if (message.Contains("Erreur de connexion") || message.Contains("Error"))
            {
                // Erreur de connexion - afficher un message spécifique
                if (step00ErrorText != null)
                {
                    // Vérifier le type d'erreur pour afficher un message approprié
                    if (message.Contains("404"))
                    {
                        // A message counts as a connection failure if it contains the French
                        // connection-error phrase or "Error". Within that, "404" is shown as
                        // service unavailable, "timeout" in either case as a slow connection, and
                        // anything else as generic unavailability.
                        step00ErrorText.text = "Service temporairement indisponible. Réessayez plus tard.";
                    }
                    else if (message.Contains("timeout") || message.Contains("Timeout"))
                    {
                        step00ErrorText.text = "Connexion lente. Vérifiez votre connexion internet.";
                    }
                    else
                    {
                        step00ErrorText.text = "Connexion indisponible. Réessayez plus tard.";
                    }
                }
                // Returns without touching step, so the user stays on panel 0 and can retry.
                return;
            }

            // exists is only read when the message held no connection error, since that case
            // returned above.
            if (exists)
            {
                // L'utilisateur existe déjà -> Rediriger vers la connexion
                Debug.Log("PCr - CheckUserExistsInDatabase : user exists -> login");
                // Pre-fills the login email so the user only has to type a password.
                if (playerEmailExistingUserInput != null)
                {
                    playerEmailExistingUserInput.text = playerEmailInput.text;
                }
                step = 10;
                LoadStep(step);
            }
            else
            {
                // L'utilisateur n'existe pas -> Continuer vers la création
                Debug.Log("PCr - CheckUserExistsInDatabase : user does not exists -> creation");
                step = 1;
                LoadStep(step);
            }
        });
    }

    /// <summary>
    /// Sends the collected player to AuthService.Register and, on success, saves it locally with
    /// the returned token and shows panel 4. Sex "Homme" is sent as male and any other value as
    /// female; the birth date goes out as yyyy-MM-dd and the fitness label as its 1–5 number. The
    /// password comes straight from the panel 1 field, which ResetInputs never clears.
    /// </summary>
    private void RegisterUserWithAPI()
    {
        // Préparer les données utilisateur pour l'API
        var userData = new UserData
        {
            username = newPlayer.Name,
            email = newPlayer.Email,
            gender = newPlayer.Sex == "Homme" ? "male" : "female",
            birthdate = newPlayer.BirthDate.ToString("yyyy-MM-dd"),
            weight = newPlayer.Weight,
            fitness_level = GetFitnessLevelNumber(newPlayer.FitnessLevel),
            ftp = newPlayer.FTP
        };

        // Enregistrer via l'API
        string password = playerPasswordInput.text;

        // Afficher un message de loading
        if (step03ErrorText != null)
        {
            // The error label doubles as a progress message; the callback overwrites it only on
            // failure.
            step03ErrorText.text = "Création du compte en cours...";
        }

        // Désactiver le bouton pendant l'inscription
        if (step03ContinueButton != null)
        {
            // Disabled so a second Register call cannot start while one is pending; it is
            // re-enabled first thing in the callback.
            step03ContinueButton.interactable = false;
        }

        AuthService.Instance.Register(userData, password, (success, message, user, token) =>
        {
            // Réactiver le bouton
            if (step03ContinueButton != null)
            {
                step03ContinueButton.interactable = true;
            }

            // The local copy is created only now, so a failed registration leaves
            // PlayersDataManager untouched.
            if (success)
            {
                // Stocker le token et les données utilisateur dans un Player
                newPlayer.AuthToken = token;

                // Créer le player dans le gestionnaire local
                PlayersDataManager.Instance.CreatePlayer(newPlayer);
                PlayersDataManager.Instance.SetCurrentPlayer(newPlayer);

                Debug.Log("Utilisateur enregistré avec succès via l'API");

                // Redirection vers la demande d'autorisation Strava
                step = 4;
                // step is set before LoadStep so OnDeepLinkActivated sees 4 and can react to the
                // Strava return link.
                LoadStep(4);
            }
            else
            {
                Debug.LogError("Erreur lors de l'enregistrement: " + message);

                // Messages d'erreur plus spécifiques
                if (step03ErrorText != null)
                {
                    // Uses the same connection-error mapping as panel 0; otherwise it matches
                    // substrings of the server message for duplicate-account and password
                    // problems, and falls back to showing the raw message.
                    if (message.Contains("Erreur de connexion") || message.Contains("Error"))
                    {
                        // Vérifier le type d'erreur de connexion
                        if (message.Contains("404"))
                        {
                            step03ErrorText.text = "Service temporairement indisponible. Réessayez plus tard.";
                        }
                        else if (message.Contains("timeout") || message.Contains("Timeout"))
                        {
                            step03ErrorText.text = "Connexion lente. Vérifiez votre connexion internet.";
                        }
                        else
                        {
                            step03ErrorText.text = "Connexion indisponible. Réessayez plus tard.";
                        }
                    }
                    else if (message.Contains("existe déjà"))
                    {
                        step03ErrorText.text = "Un utilisateur avec ce nom ou cet email existe déjà.";
                    }
                    else if (message.Contains("mot de passe"))
                    {
                        step03ErrorText.text = "Le mot de passe doit contenir au moins 6 caractères.";
                    }
                    else
                    {
                        step03ErrorText.text = "Erreur: " + message;
                    }
                }
            }
        });
    }

    /// <summary>
    /// Back buttons only switch panels; entered values stay in the inputs and in newPlayer.
    /// </summary>
    private void BackToStep00()
    {
        step = 0;
        LoadStep(step);
    }

    /// <summary>
    /// Checks the name first (non-empty and not an existing local player via PlayerExists) and the
    /// passwords only after that, so a bad name leaves the password fields unexamined. Passwords
    /// need both fields filled, at least 8 characters and an exact match.
    /// </summary>
    private void GoToStep02()
    {
        bool isValid = true;

        ResetInputs();

        // Champ Nom
        if (string.IsNullOrEmpty(playerNameInput.text))
        {
            playerNameInput.GetComponent<Image>().color = errorInputColor;
            if (step01ErrorText != null)
                step01ErrorText.text = "Le nom du joueur est requis";
            isValid = false;
        }
        else if (PlayersDataManager.Instance.PlayerExists(playerNameInput.text))
        {
            playerNameInput.GetComponent<Image>().color = errorInputColor;
            if (step01ErrorText.text == "")
                step01ErrorText.text = "Un joueur avec ce nom existe déjà";
            isValid = false;
        }
        else
        {
            // The name is stored even if the password checks below fail; the next attempt
            // overwrites it.
            newPlayer.Name = playerNameInput.text;
        }

        // Champs mot de passe
        if (isValid)
        {
            if (string.IsNullOrEmpty(playerPasswordInput.text) || string.IsNullOrEmpty(playerPasswordConfirmationInput.text))
            {
                playerPasswordInput.GetComponent<Image>().color = errorInputColor;
                playerPasswordConfirmationInput.GetComponent<Image>().color = errorInputColor;
                step01ErrorText.text = "Les mots de passe sont requis";
                isValid = false;
            }
            else if (playerPasswordInput.text.Length < 8)
            {
                // Only the first field's length is counted: an 8-character value passes and a
                // 7-character one fails, and the match check after it covers the confirmation.
                playerPasswordInput.GetComponent<Image>().color = errorInputColor;
                playerPasswordConfirmationInput.GetComponent<Image>().color = errorInputColor;
                step01ErrorText.text = "Le mot de passe doit contenir au moins 8 caractères";
                isValid = false;
            }
            else if (playerPasswordInput.text != playerPasswordConfirmationInput.text)
            {
                playerPasswordInput.GetComponent<Image>().color = errorInputColor;
                playerPasswordConfirmationInput.GetComponent<Image>().color = errorInputColor;
                step01ErrorText.text = "Les mots de passe ne correspondent pas";
                isValid = false;
            }
        }

        if (isValid)
        {
            step = 2;
            LoadStep(step);
        }
    }

    private void BackToStep01()
    {
        step = 1;
        LoadStep(step);
    }

    /// <summary>
    /// Validates all four fitness inputs independently, so several can turn red at once, then
    /// estimates FTP and opens panel 3. The generic "all data required" message wins: the specific
    /// date or weight message is written only if the generic one is not already shown, and a later
    /// empty field or bad dropdown overwrites a specific message.
    /// </summary>
    private void GoToStep03()
    {
        bool isValid = true;

        ResetInputs();

        // Champ Sexe
        string selectedSexe = playerSexeInput.options[playerSexeInput.value].text;
        // The sex dropdown is accepted only when the chosen option's text is exactly "Homme" or
        // "Femme"; any other option, such as a placeholder entry, counts as missing.
        if (selectedSexe != "Homme" && selectedSexe != "Femme")
        {
            playerSexeInput.GetComponent<Image>().color = errorInputColor;
            step02ErrorText.text = "Toutes les données sont requises";
            isValid = false;
        }
        else
        {
            newPlayer.Sex = selectedSexe;
        }

        // Champ Date de naissance
        if (playerBirthDateInput.text == "")
        {
            playerBirthDateInput.GetComponent<Image>().color = errorInputColor;
            step02ErrorText.text = "Toutes les données sont requises";
            isValid = false;
        }
        else if (!IsValidBirthDate(playerBirthDateInput.text))
        {
            playerBirthDateInput.GetComponent<Image>().color = errorInputColor;
            if (step02ErrorText.text != "Toutes les données sont requises")
            {
                step02ErrorText.text = "La date de naissance est invalide, le format attendu est DD/MM/YYYY";
            }
            isValid = false;
        }
        else
        {
            // ParseExact cannot fail here because IsValidBirthDate just accepted the same text
            // with the same format and culture.
            newPlayer.BirthDate = DateTime.ParseExact(playerBirthDateInput.text, "dd/MM/yyyy", CultureInfo.InvariantCulture);
        }

        // Champ Poids
        if (playerWeightInput.text == "")
        {
            playerWeightInput.GetComponent<Image>().color = errorInputColor;
            step02ErrorText.text = "Toutes les données sont requises";
            isValid = false;
        }
        else if (!int.TryParse(playerWeightInput.text, out int playerWeight) || playerWeight <= 10)
        {
            // Weight must be a whole number above 10: "72" passes, while "10" and "72.5" fail, the
            // latter because int.TryParse rejects decimals.
            playerWeightInput.GetComponent<Image>().color = errorInputColor;
            if (step02ErrorText.text != "Toutes les données sont requises")
            {
                step02ErrorText.text = "Le poids est invalide.";
            }
            isValid = false;
        }
        else
        {
            newPlayer.Weight = playerWeight;
        }

        // Champ Niveau
        string selectedLevel = playerLevelInput.options[playerLevelInput.value].text;
        // The selected level must equal one of the five localized labels A–E in the current
        // language; this label text is what gets stored and later converted by
        // GetFitnessLevelNumber.
        if (Array.Exists(new[] {
                    LocalizationManager.Instance.GetLocalizedValue("fitness_level_value_A"),
                    LocalizationManager.Instance.GetLocalizedValue("fitness_level_value_B"),
                    LocalizationManager.Instance.GetLocalizedValue("fitness_level_value_C"),
                    LocalizationManager.Instance.GetLocalizedValue("fitness_level_value_D"),
                    LocalizationManager.Instance.GetLocalizedValue("fitness_level_value_E")
                }, level => level == selectedLevel) == false)
        {
            playerLevelInput.GetComponent<Image>().color = errorInputColor;
            step02ErrorText.text = "Toutes les données sont requises";
            isValid = false;
        }
        else
        {
            newPlayer.FitnessLevel = selectedLevel;
        }

        if (isValid)
        {
            // FTPEstimator derives a value from weight, birth date, sex and level. The estimate
            // only pre-fills panel 3, and CreatePlayer re-parses whatever the user leaves there.
            FTPEstimator estimator = new FTPEstimator();
            newPlayer.FTP = estimator.EstimateFTP(
                newPlayer.Weight,
                newPlayer.BirthDate,
                newPlayer.Sex,
                newPlayer.FitnessLevel
            );
            Debug.Log("FTP estimée: " + newPlayer.FTP);
            playerFTPInput.text = newPlayer.FTP.ToString();
            Debug.Log("FTP input: " + playerFTPInput.text);
            step = 3;
            LoadStep(step);
        }
    }

    /// <summary>
    /// Maps a localized level label back to 1–5 by comparing it with the current localized values
    /// A–E; for example, the C label gives 3. A label that matches none of them, including one
    /// saved in another language, also yields 3.
    /// </summary>
    private int GetFitnessLevelNumber(string fitnessLevel)
    {
        string levelA = LocalizationManager.Instance.GetLocalizedValue("fitness_level_value_A");
        string levelB = LocalizationManager.Instance.GetLocalizedValue("fitness_level_value_B");
        string levelC = LocalizationManager.Instance.GetLocalizedValue("fitness_level_value_C");
        string levelD = LocalizationManager.Instance.GetLocalizedValue("fitness_level_value_D");
        string levelE = LocalizationManager.Instance.GetLocalizedValue("fitness_level_value_E");

        switch (fitnessLevel)
        {
            case var _level when _level == levelA: return 1;
            case var _level when _level == levelB: return 2;
            case var _level when _level == levelC: return 3;
            case var _level when _level == levelD: return 4;
            case var _level when _level == levelE: return 5;
            default: return 3; // Intermediate par défaut
        }
    }

    private void BackToStep02()
    {
        step = 2;
        LoadStep(step);
    }

    /// <summary>
    /// Validates the FTP field as an integer above 10 and then starts registration; nothing is
    /// saved locally here. "250" passes, while "10" and an empty field fail with their own
    /// messages.
    /// </summary>
    private void CreatePlayer()
    {
        bool isValid = true;

        // Champ FTP
        if (playerFTPInput.text == "")
        {
            playerFTPInput.GetComponent<Image>().color = errorInputColor;
            step03ErrorText.text = "La FTP est requise.";
            isValid = false;
        }
        else if (!int.TryParse(playerFTPInput.text, out int playerFTP) || playerFTP <= 10)
        {
            playerFTPInput.GetComponent<Image>().color = errorInputColor;
            step03ErrorText.text = "La FTP est invalide, elle doit être supérieure à 10.";
            isValid = false;
        }
        else
        {
            // Replaces the FTPEstimator value from GoToStep03 with what the user confirmed.
            newPlayer.FTP = playerFTP;
            Debug.Log("dabord" + playerFTP + "FTP input: " + newPlayer.FTP);
        }

        if (isValid)
        {
            // Register user with the API
            RegisterUserWithAPI();
        }
    }

    /// <summary>
    /// Leaves player creation for scene 0. When no Navigation was found, or GoToScene throws, it
    /// loads the scene named Player Selector directly instead.
    /// </summary>
    private void ExitPlayerCreation()
    {
        try
        {
            if (navigationManager != null)
            {
                // Redirection vers la page de sélection des joueurs
                navigationManager.GoToScene(0);
            }
            else
            {
                Debug.LogError("PlayerCreation - navigationManager is null in ExitPlayerCreation!");
                // Direct scene load as fallback
                SceneManager.LoadScene("Player Selector");
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("PlayerCreation - Error in ExitPlayerCreation: " + e.Message);
            // Direct scene load as fallback
            SceneManager.LoadScene("Player Selector");
        }
    }

    /// <summary>
    /// A pattern match only: one or more allowed characters, an @, a domain of letters, digits,
    /// dots or hyphens, then a dot and at least two letters at the end. A single-letter ending
    /// fails, and no lookup is done.
    /// </summary>
    private bool IsValidEmail(string email)
    {
        string pattern = @"^[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}$";
        return Regex.IsMatch(email, pattern);
    }

    /// <summary>
    /// Accepts only text that parses exactly as dd/MM/yyyy with the invariant culture, is not in
    /// the future, and gives an age from 10 to 120 inclusive via CalculateAge; each rejection is
    /// logged with its reason.
    /// </summary>
    private bool IsValidBirthDate(string birthDate)
    {

        DateTime birthDateFinal;

        if (!DateTime.TryParseExact(birthDate, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out birthDateFinal))
        {
            Debug.LogError($"Date format is incorrect: {birthDate}");
            return false;
        }

        // DateTime.Now includes the time of day while the parsed date is at midnight, so a birth
        // date of today passes this check and is then rejected by the age range with age 0.
        if (birthDateFinal > DateTime.Now)
        {
            Debug.LogError($"Birthdate is in the future: {birthDate}");
            return false;
        }

        int age = CalculateAge(birthDateFinal);
        if (age < 10 || age > 120)
        {
            Debug.LogError($"Unrealistic age: {age} (must be between 10 and 120)");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Counts whole years between birthDate and today: the year difference is reduced by one when
    /// this year's birthday is still ahead. Someone born 30 calendar years ago in a later month
    /// than the current one gets 29.
    /// </summary>
    private int CalculateAge(DateTime birthDate)
    {
        DateTime today = DateTime.Today;
        int age = today.Year - birthDate.Year;

        // today.AddYears(-age) is the date exactly age years back; a birth date after it means the
        // birthday has not come yet this year.
        if (birthDate.Date > today.AddYears(-age))
        {
            age--;
        }

        return age;
    }

    /// <summary>
    /// Restores the normal tint on every input and empties each panel's error label, including the
    /// login panel's; input texts stay as typed, which later steps rely on. The null checks let it
    /// run even when some panels are unassigned.
    /// </summary>
    private void ResetInputs()
    {
        // Reset couleurs
        if (playerEmailInput != null)
            playerEmailInput.GetComponent<Image>().color = normalInputColor;
        if (step00ErrorText != null)
            step00ErrorText.text = "";

        if (playerNameInput != null)
            playerNameInput.GetComponent<Image>().color = normalInputColor;
        if (playerPasswordInput != null)
            playerPasswordInput.GetComponent<Image>().color = normalInputColor;
        if (playerPasswordConfirmationInput != null)
            playerPasswordConfirmationInput.GetComponent<Image>().color = normalInputColor;
        if (step01ErrorText != null)
            step01ErrorText.text = "";

        if (playerSexeInput != null)
            playerSexeInput.GetComponent<Image>().color = normalInputColor;
        if (playerBirthDateInput != null)
            playerBirthDateInput.GetComponent<Image>().color = normalInputColor;
        if (playerWeightInput != null)
            playerWeightInput.GetComponent<Image>().color = normalInputColor;
        if (playerLevelInput != null)
            playerLevelInput.GetComponent<Image>().color = normalInputColor;
        if (step02ErrorText != null)
            step02ErrorText.text = "";

        if (playerFTPInput != null)
            playerFTPInput.GetComponent<Image>().color = normalInputColor;
        if (step03ErrorText != null)
            step03ErrorText.text = "";

        // Reset login step errors
        if (step00ExistingUserErrorText != null)
            step00ExistingUserErrorText.text = "";
    }

    /// <summary>
    /// Login panel (step 10), reached when the backend reports the email as already registered.
    /// </summary>
    [Header("Step 00 - Existing user")]
    public GameObject step00ExistingUser;

    public TMP_InputField playerEmailExistingUserInput;
    public TMP_InputField playerPasswordExistingUserInput;

    public TMP_Text step00ExistingUserErrorText;
    public Button step00ExistingUserCancelButton;
    public Button step00ExistingUserBackButton;
    public Button step00ExistingUserLogInButton;

    // Titles
    public TextMeshProUGUI step00ExistingUserTitle;
    public TextMeshProUGUI step00ExistingUserSubtitle;
    public TextMeshProUGUI step00ExistingUserDescription;
    public TextMeshProUGUI step00ExistingUserEmailInputTitle;
    public TextMeshProUGUI step00ExistingUserPasswordInputTitle;

    /// <summary>
    /// Requires both email and password, shows a progress message, disables the login button and
    /// calls AuthService.Login. On success it builds a local Player from the returned user, stores
    /// it as current and goes to scene 3; on failure it shows a mapped error.
    /// </summary>
    private void LoginExistingUser()
    {
        // Validation des champs
        if (string.IsNullOrEmpty(playerEmailExistingUserInput.text) || string.IsNullOrEmpty(playerPasswordExistingUserInput.text))
        {
            if (step00ExistingUserErrorText != null)
            {
                step00ExistingUserErrorText.text = "Email et mot de passe requis";
            }
            return;
        }

        // Afficher un message de loading
        if (step00ExistingUserErrorText != null)
        {
            step00ExistingUserErrorText.text = "Connexion en cours...";
        }

        // Désactiver le bouton pendant la connexion
        if (step00ExistingUserLogInButton != null)
        {
            step00ExistingUserLogInButton.interactable = false;
        }

        // Connexion via l'API AuthService
        string email = playerEmailExistingUserInput.text;
        string password = playerPasswordExistingUserInput.text;

        Debug.Log($"Tentative de connexion avec email: {email}");

        // Utiliser l'AuthService
        AuthService.Instance.Login(email, password, (success, message, user, token) =>
        {
            // Réactiver le bouton
            if (step00ExistingUserLogInButton != null)
            {
                step00ExistingUserLogInButton.interactable = true;
            }

            // Effacer le message d'erreur
            if (step00ExistingUserErrorText != null)
            {
                // The error label is hidden on every response and shown again only on failure, so
                // a success leaves no progress text behind.
                step00ExistingUserErrorText.gameObject.SetActive(false);
            }

            if (success)
            {
                // Connexion réussie - créer ou mettre à jour le player local
                Player apiPlayer = CreatePlayerFromAPIUser(user);
                // The token is set separately because CreatePlayerFromAPIUser maps only the
                // profile fields.
                apiPlayer.AuthToken = token;

                // Sauvegarder et définir comme player actuel
                PlayersDataManager.Instance.CreatePlayer(apiPlayer);
                PlayersDataManager.Instance.SetCurrentPlayer(apiPlayer);

                Debug.Log($"Utilisateur connecté avec succès via l'API - FTP: {apiPlayer.FTP}");

                // Redirection vers la page d'accueil (BLE Management)
                if (navigationManager != null)
                {
                    navigationManager.GoToScene(3); // Home scene (BLE Management)
                }
                else
                {
                    // Without Navigation, the fallback loads the scene named BLE Management, which
                    // this code treats as the home scene.
                    Debug.LogError("PlayerCreation - navigationManager is null in LoginExistingUser!");
                    // Direct scene load as fallback
                    SceneManager.LoadScene("BLE Management");
                }
            }
            else
            {
                // Échec de la connexion
                Debug.LogError("Erreur lors de la connexion: " + message);

                // Afficher le message d'erreur
                if (step00ExistingUserErrorText != null)
                {
                    step00ExistingUserErrorText.gameObject.SetActive(true);

                    // Messages d'erreur plus spécifiques
                    if (message.Contains("Erreur de connexion") || message.Contains("Error"))
                    {
                        // Vérifier le type d'erreur de connexion
                        if (message.Contains("404"))
                        {
                            // Same connection mapping as the other panels; a message containing
                            // "incorrect" is shown as wrong credentials, and anything else is
                            // shown raw.
                            step00ExistingUserErrorText.text = "Service temporairement indisponible. Réessayez plus tard.";
                        }
                        else if (message.Contains("timeout") || message.Contains("Timeout"))
                        {
                            step00ExistingUserErrorText.text = "Connexion lente. Vérifiez votre connexion internet.";
                        }
                        else
                        {
                            step00ExistingUserErrorText.text = "Connexion indisponible. Réessayez plus tard.";
                        }
                    }
                    else if (message.Contains("incorrect"))
                    {
                        step00ExistingUserErrorText.text = "Email ou mot de passe incorrect.";
                    }
                    else
                    {
                        step00ExistingUserErrorText.text = "Erreur: " + message;
                    }
                }
            }
        });
    }

    /// <summary>
    /// Converts the API user back into the local model: gender "male" becomes "Homme" and anything
    /// else "Femme", the fitness number becomes its localized label, and FTP is copied as given.
    /// The int cast on weight drops any fractional part, so 72.9 would become 72.
    /// </summary>
    private Player CreatePlayerFromAPIUser(UserData user)
    {
        Player player = new Player
        {
            Name = user.username,
            Email = user.email,
            Sex = user.gender == "male" ? "Homme" : "Femme",
            Weight = (int)user.weight,
            FitnessLevel = GetFitnessLevelString(user.fitness_level),
            FTP = user.ftp  // FTP vient directement de l'API
        };

        // Parser la date de naissance
        if (!string.IsNullOrEmpty(user.birthdate))
        {
            try
            {
                // DateTime.Parse uses the current culture; an unparsable value falls back to 25
                // years before now, as a missing one does.
                player.BirthDate = DateTime.Parse(user.birthdate);
            }
            catch (Exception e)
            {
                Debug.LogWarning($"Impossible de parser la date de naissance: {user.birthdate}, erreur: {e.Message}");
                player.BirthDate = DateTime.Now.AddYears(-25); // Valeur par défaut
            }
        }
        else
        {
            player.BirthDate = DateTime.Now.AddYears(-25); // Valeur par défaut
        }

        Debug.Log($"Player créé depuis l'API - Nom: {player.Name}, FTP: {player.FTP}, Poids: {player.Weight}, Niveau: {player.FitnessLevel}");
        return player;
    }

    /// <summary>
    /// Reverse of GetFitnessLevelNumber for 1–5; any other number, including 0, gets the C label,
    /// matching the forward mapping's default of 3.
    /// </summary>
    private string GetFitnessLevelString(int fitnessLevel)
    {
        switch (fitnessLevel)
        {
            case 1: return LocalizationManager.Instance.GetLocalizedValue("fitness_level_value_A");
            case 2: return LocalizationManager.Instance.GetLocalizedValue("fitness_level_value_B");
            case 3: return LocalizationManager.Instance.GetLocalizedValue("fitness_level_value_C");
            case 4: return LocalizationManager.Instance.GetLocalizedValue("fitness_level_value_D");
            case 5: return LocalizationManager.Instance.GetLocalizedValue("fitness_level_value_E");
            default: return LocalizationManager.Instance.GetLocalizedValue("fitness_level_value_C");
        }
    }
    /// <summary>
    /// Fills every title and button label from LocalizationManager. Each field is itself a
    /// TextMeshProUGUI, and GetComponentInChildren checks the object itself first, so the call
    /// resolves to that same component. Nothing here is null-checked, so every referenced field
    /// must be assigned.
    /// </summary>
    private void UpdateTextWithLocalized()
    {
        // Step 00
        step00Title.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("pc_title");
        step00Subtitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("pc_0_subtitle");
        step00Description.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("pc_0_description");
        emailInputTitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("email");
        step00CancelButton.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("cancel_button");
        step00ContinueButton.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("next_button");
        // With no stored players, panel 0's cancel label takes a separate key; this line must
        // follow the generic cancel_button assignment above for its value to stay. The count comes
        // from a scene search for PlayersDataManager, not from its Instance.
        if (FindObjectOfType<PlayersDataManager>().GetPlayersCount() == 0) step00CancelButton.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("pc_0_cancel_button");
        // Step 01
        step01Title.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("pc_title");
        step01Subtitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("pc_1_subtitle");
        step01Description.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("pc_1_description");
        nameInputTitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("name");
        passwordInputTitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("password");
        confirmedPasswordInputTitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("confirmed_password");
        step01CancelButton.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("cancel_button");
        step01BackButton.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("back_button");
        step01ContinueButton.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("next_button");
        // Step 02
        step02Title.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("pc_title");
        step02Subtitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("pc_2_subtitle");
        step02Description.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("pc_2_description");
        sexeInputTitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("sexe");
        sexeInputPlaceholder.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("sexe_placeholder");
        birthdayInputTitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("birthday");
        weightInputTitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("weight");
        fitnessInputTitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("fitness_level");
        fitnessInputPlaceholder.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("fitness_level_placeholder");
        step02CancelButton.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("cancel_button");
        step02BackButton.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("back_button");
        step02ContinueButton.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("next_button");
        // Step 03
        step03Title.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("pc_title");
        step03Subtitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("pc_3_subtitle");
        step03Description.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("pc_3_description");
        ftpInputTitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("ftp");
        ftpInputTitleBis.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("ftp_bis");
        step03CancelButton.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("cancel_button");
        step03BackButton.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("back_button");
        // Panel 3's continue button gets the create-player key because it starts registration.
        step03ContinueButton.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("create_player_button");
        // Step 04
        step04Title.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("pc_strava_title");
        step04Subtitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("pc_strava_subtitle");
        step04Description.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("pc_strava_desciption");
        step04IgnoreButton.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("pc_strava_ignore");
        stravaConnectedButton.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("pc_strava_connected");
        // Step Existing User
        step00ExistingUserTitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("pl_title");
        step00ExistingUserSubtitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("pl_subtitle");
        step00ExistingUserDescription.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("pl_description");
        step00ExistingUserEmailInputTitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("email");
        step00ExistingUserPasswordInputTitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("password");
        step00ExistingUserCancelButton.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("cancel_button");
        step00ExistingUserBackButton.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("back_button");
        step00ExistingUserLogInButton.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("login_button");
    }

}
