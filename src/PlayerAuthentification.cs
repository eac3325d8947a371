using UnityEngine;
using TMPro;
using UnityEngine.UI;
using EndlessCycle.Authentication;

/// <summary>
/// Sign-in form for an existing local player: the e-mail is pre-filled from the current player, and
/// on success the local profile is replaced with the account service's data.
/// </summary>
public class PlayerAuthentification : MonoBehaviour
{
    public TMP_InputField playerEmailInput;
    public TMP_InputField playerPasswordInput;
    public TMP_Text errorText;
    public Button cancelButton;
    public Button LoginButton;
    public TextMeshProUGUI LoginButtonText;

    private Navigation navigationManager;

    private Color normalInputColor = Color.white;
    private Color errorInputColor = new Color(1f, 0.8f, 0.8f);

    // Start is called before the first frame update
    void Start()
    {
        // Réinitialiser les inputs
        ResetInputs();

        // Ajouter le listener de navigation au bouton back
        if (cancelButton != null)
        {
            cancelButton.onClick.AddListener(ExitPlayerLogin);
        }

        // Ajouter le listener de navigation au bouton de connexion
        if (LoginButton != null)
            LoginButton.onClick.AddListener(LogIn);

        // Changer le texte du bouton
        if (LoginButtonText != null)
            LoginButtonText.text = "Log In";

        // Looked up after the listeners are added; the handlers only read it on click, so the
        // order works.
        navigationManager = FindObjectOfType<Navigation>();

        // Vérifications de sécurité
        if (navigationManager == null)
        {
            Debug.LogError("Navigation component not found in scene!");
        }

        // Runs last because it may need navigationManager to leave the scene when there is no
        // current player.
        LoadCurrentPlayerEmail();
    }

    private void LoadCurrentPlayerEmail()
    {
        //Récupérer l'email du joueur actuel
        Player currentPlayer = PlayersDataManager.Instance.GetCurrentPlayer();

        if (currentPlayer != null)
        {
            playerEmailInput.text = currentPlayer.Email;
            Debug.Log("PlayerAuthentification - Email du joueur actuel chargé: " + currentPlayer.Email);
        }
        else
        {
            Debug.Log("PlayerAuthentification - Pas de joueur actuel");
            // Retourner à la scène d'authentification si pas de joueur
            navigationManager.GoToScene(0);
        }
    }

    /// <summary>
    /// Only the first missing field's message is shown, since each message is written only while
    /// errorText is empty.
    /// </summary>
    private void LogIn()
    {
        // An empty e-mail or password clears this flag, so Login runs only with both filled in.
        bool allFieldsValid = true;

        // Réinitialiser les erreurs
        ResetInputs();

        // Vérification des champs
        if (string.IsNullOrEmpty(playerEmailInput.text))
        {
            playerEmailInput.GetComponent<Image>().color = errorInputColor;
            if (errorText.text == "")
            {
                errorText.text = "L'email du joueur est requis";
            }
            allFieldsValid = false;
        }

        if (string.IsNullOrEmpty(playerPasswordInput.text))
        {
            playerPasswordInput.GetComponent<Image>().color = errorInputColor;
            if (errorText.text == "")
            {
                errorText.text = "Le mot de passe est requis";
            }
            allFieldsValid = false;
        }

        // ResetInputs hid the error text; it is shown again when a field is missing.
        errorText.gameObject.SetActive(!allFieldsValid);

        // Si tout est valide
        if (allFieldsValid)
        {
            // Appel API pour se connecter
            AuthService.Instance.Login(
                playerEmailInput.text,
                playerPasswordInput.text,
                (success, message, user, token) =>
                {
                    if (success)
                    {
                        Debug.Log("Utilisateur connecté avec succès via l'API");

                        // Créer un nouveau joueur avec les données de l'API
                        Player updatedPlayer = CreatePlayerFromAPIUser(user);
                        // The token is kept on the player so the account can later be deleted on
                        // the server.
                        updatedPlayer.AuthToken = token;

                        // Mettre à jour le joueur dans PlayersDataManager
                        PlayersDataManager.Instance.UpdatePlayer(updatedPlayer);
                        PlayersDataManager.Instance.SetCurrentPlayer(updatedPlayer);

                        // Naviguer vers l'écran de résumé
                        navigationManager.GoToScene(3);
                    }
                    else
                    {
                        Debug.Log("Erreur lors de la connexion via l'API : " + message);
                        // Re-shown here because ResetInputs hid the error text before the request.
                        errorText.gameObject.SetActive(true);
                        errorText.text = message;
                    }
                }
            );
        }
    }

    private void ExitPlayerLogin()
    {
        navigationManager.GoToScene(0);
    }

    private void ResetInputs()
    {
        //Réinitialisation visuelle des inputs
        if (playerEmailInput != null)
        {
            playerEmailInput.GetComponent<Image>().color = normalInputColor;
        }

        if (playerPasswordInput != null)
        {
            playerPasswordInput.GetComponent<Image>().color = normalInputColor;
        }

        if (errorText != null)
        {
            errorText.text = "";
            errorText.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Maps the service user onto the local Player. Any gender other than "male" becomes "Femme",
    /// and the weight is cast to int.
    /// </summary>
    private Player CreatePlayerFromAPIUser(UserData user)
    {
        // Créer un nouveau joueur avec les données de l'API
        Player playerFromAPI = new Player
        {
            Name = user.username,
            Email = user.email,
            Sex = user.gender == "male" ? "Homme" : "Femme",
            Weight = (int)user.weight,
            FitnessLevel = GetFitnessLevelString(user.fitness_level),
            FTP = user.ftp,
        };

        // Gérer la date de naissance
        if (!string.IsNullOrEmpty(user.birthdate))
        {
            // A missing or unparseable birth date falls back to 25 years before now, so the FTP
            // age bands still get a value.
            try
            {
                playerFromAPI.BirthDate = System.DateTime.Parse(user.birthdate);
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("Impossible de parser la date de naissance: " + user.birthdate + ", erreur: " + e.Message);
                // Valeur par défaut si la date ne peut pas être parsée
                playerFromAPI.BirthDate = System.DateTime.Now.AddYears(-25); // 25 ans par défaut
            }
        }
        else
        {
            // Pas de date de naissance, valeur par défaut
            playerFromAPI.BirthDate = System.DateTime.Now.AddYears(-25); // 25 ans par défaut
        }

        Debug.Log($"Player créé depuis l'API - Nom: {playerFromAPI.Name}, FTP: {playerFromAPI.FTP}, Poids: {playerFromAPI.Weight}, Niveau: {playerFromAPI.FitnessLevel}");

        return playerFromAPI;
    }

    /// <summary>
    /// Convertit fitness_level numérique en string
    /// </summary>
    private string GetFitnessLevelString(int fitnessLevel)
    {
        // Levels 1–5 map to the strings FTPEstimator matches; any other number becomes
        // "Intermédiaire".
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
}
