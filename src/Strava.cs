/*
 * Links the current player's account to Strava through a backend, using the player's auth token as
 * a bearer token. A click asks the backend for an authorization URL, opens it in the browser, and
 * checks the link status five seconds later. The same status check also runs at start when a token
 * exists. The status result sets the button label and whether it can be clicked, reports through
 * an optional callback, and leaves the player-creation scene once linked.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using TMPro;

public class Strava : MonoBehaviour
{
    [Header("UI References")]
    public Button authButton;
    public TextMeshProUGUI authButtonText;

    private Player currentPlayer;
    private string authToken;
	Navigation navigationManager;

    private string backendUrl = "https://endlesscycle.example";

    void Start()
    {
        currentPlayer = PlayersDataManager.Instance.GetCurrentPlayer();
        authToken = currentPlayer?.AuthToken;
		navigationManager = FindObjectOfType<Navigation>();

        Debug.Log($"Str - authToken null ? : {string.IsNullOrEmpty(authToken)}");

        // Without a token no status check runs here, so nothing re-enables the button disabled
        // below.
        if (!string.IsNullOrEmpty(authToken))
        {
            StartCoroutine(CheckStravaStatus());
        }

        if (authButton != null)
        {
            // The button stays disabled until a status check fails, which is the only path that
            // makes it clickable again.
            authButton.interactable = false;
            authButton.onClick.AddListener(OnStravaButtonClic);
        }
    }

    void OnStravaButtonClic()
    {
        // The player and token are read again so that a token obtained since Start is used.
        currentPlayer = PlayersDataManager.Instance.GetCurrentPlayer();
        authToken = currentPlayer?.AuthToken;
        authButton.interactable = false;
        StartCoroutine(RequestStravaAuthUrl());
        // Both coroutines start together, so the status check runs five seconds after the click
        // whether or not the URL request or the browser sign-in has finished; only this one check
        // follows.
        StartCoroutine(CheckConnectionAfterDelay());
    }

    IEnumerator RequestStravaAuthUrl()
    {
        using UnityWebRequest www = UnityWebRequest.Get($"{backendUrl}/api/strava");
        www.SetRequestHeader("Authorization", "Bearer " + authToken);

        yield return www.SendWebRequest();

        if (www.result == UnityWebRequest.Result.Success)
        {
            // JsonUtility fills authUrl from the JSON key of the same name in the response body.
            StravaAuthResponse response = JsonUtility.FromJson<StravaAuthResponse>(www.downloadHandler.text);
            Application.OpenURL(response.authUrl);
        }
        else
        {
            Debug.LogError("Erreur auth Strava: " + www.error);
        }
    }

    IEnumerator CheckConnectionAfterDelay()
    {
        yield return new WaitForSeconds(5f);
        StartCoroutine(CheckStravaStatus());
    }

    /// <summary>
    /// The outcome follows the request result alone: any successful request is treated as connected
    /// and onResult receives true, and any failure gives false.
    /// </summary>
    public IEnumerator CheckStravaStatus(System.Action<bool> onResult = null)
    {
		using UnityWebRequest www = UnityWebRequest.Get($"{backendUrl}/api/strava/status");
        www.SetRequestHeader("Authorization", "Bearer " + authToken);

        yield return www.SendWebRequest();

        if (www.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("Str - Strava connecté");
            StravaStatusResponse response = JsonUtility.FromJson<StravaStatusResponse>(www.downloadHandler.text);

            if (authButtonText != null)
            {
				authButtonText.text = LocalizationManager.Instance.GetLocalizedValue("strava_button_connected");
            }

            if (authButton != null)
            {
                authButton.interactable = false;
            }

			// The callback runs before any scene change, so a caller gets the result even when the
			// player-creation scene is left.
			onResult?.Invoke(true);
			if (navigationManager.currentScene == "Player Creation 2"){
				navigationManager.GoToScene(3);
			}
        }
        else
        {
            Debug.Log("Str - Strava non connecté");
            if (authButtonText != null)
            {
                authButtonText.text = LocalizationManager.Instance.GetLocalizedValue("strava_button_not_connected");
            }

            if (authButton != null)
            {
                authButton.interactable = true;
            }

            Debug.LogWarning("Impossible de vérifier le statut Strava : " + www.error);
			onResult?.Invoke(false);
        }
    }

    /// <summary>
    /// JsonUtility needs these classes marked serializable, with public field names matching the
    /// JSON keys.
    /// </summary>
    [System.Serializable]
    public class StravaStatusResponse
    {
        public bool connected;
        public long expires_at;
        public AthleteInfo athlete;
    }

    [System.Serializable]
    public class AthleteInfo
    {
        public string username;
        public string firstname;
        public string lastname;
    }

    [System.Serializable] public class StravaAuthResponse { public string authUrl; }
}
