/*
 * Persistent singleton that loads scenes by index from a fixed name list and records the active
 * scene and the one before it. It holds public session fields such as session type, summit
 * reference and demo FTP that outlive scene changes. At Start it sends the app to scene index 1
 * when no player exists and keeps the screen awake. It also pauses time and audio while the app
 * lacks focus and can probe network access with a HEAD request.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using System.Collections;

//This script handles navigation, should be imported in every scene

public class Navigation : MonoBehaviour
{
    public enum SessionType
    {
        FTP,
        SUMMIT,
        FREERIDE
    }

    /// <summary>
    /// Set by the first instance to wake; later copies destroy themselves in Awake.
    /// </summary>
    public static Navigation Instance { get; private set; }

    // Variables
    public string previousScene;
    public string currentScene;
    public bool isInternetConnected;
    public SessionType sessionType;
    public string sessionName;
    public int sessionId;
    public string sessionDetails;

    public bool isOffline = false;
    public int summitRef = 0;
    public string summitGpxName = null;

    public bool isDemo;
    public int demoFTP;

    // Player manger related variables
    private PlayersDataManager playersDataManager;

    // Scenes
    private string[] scenes = { "Player Selector", "Player Creation 2", "Player Login", "BLE Management", "Session Selector", "Endless Session Purple", "User Account", "Admin" };

    private void Awake()
    {
        // Singleton instance setup
        if (Instance == null)
        {
            Instance = this;
            // Kept across scene loads, so previousScene and the session fields survive navigation.
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            // A duplicate arriving with a newly loaded scene is removed, leaving the original
            // instance and its state.
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        previousScene = null;
        currentScene = SceneManager.GetActiveScene().name;

        playersDataManager = FindObjectOfType<PlayersDataManager>();

        // Assumes a PlayersDataManager exists in the scene; with zero players the app goes
        // straight to index 1, "Player Creation 2".
        if (playersDataManager.GetPlayersCount() == 0)
        {
            GoToScene(1);
        }
        
        // Empêcher l'extinction automatique de l'écran
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }
    
    // Détecter quand l'application reprend le focus - réapparaît depuis le background
    void OnApplicationPause(bool pauseStatus)
    {
        if (!pauseStatus) // Reprise du jeu
        {
            // Réinitialiser le gérant d'économie d'énergie
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }
    }

    // Détecter quand la fenêtre de l'app devient active/inactive (multitâche, notifications, etc.)
    void OnApplicationFocus(bool hasFocus)
    {
        // A timeScale of 0 freezes scaled time, so time-based updates stop until focus returns and
        // the scale is set back to 1.
        if (hasFocus)
        {
            // L'application a récupéré le focus, on réinitialise
            Time.timeScale = 1.0f;
            AudioListener.pause = false;
        }
        else
        {
            // L'app a perdu le focus (notif, multitâche, etc.)
            Time.timeScale = 0.0f;
            AudioListener.pause = true;
        }
    }

    public void GoToScene(int scene)
    {
        try
        {
            Debug.Log($"Navigation - GoToScene({scene}) called from {SceneManager.GetActiveScene().name}");
            
            // Valid indices are 0 to 7 for the eight scene names; e.g. 1 is "Player Creation 2"
            // and 7 is "Admin".
            if (scene < 0 || scene >= scenes.Length) {
                Debug.LogError($"Navigation - Invalid scene index: {scene}. Valid range: 0-{scenes.Length-1}");
                return;
            }
            
            // Only one level of history is kept; each successful call overwrites the previous
            // scene.
            previousScene = SceneManager.GetActiveScene().name;
            currentScene = scenes[scene];
            
            Debug.Log($"Navigation - Loading scene: {scenes[scene]}");

            // Vérifier que la scène existe
            if (!UnityEngine.Application.CanStreamedLevelBeLoaded(scenes[scene])) {
                Debug.LogError($"Navigation - Scene '{scenes[scene]}' cannot be loaded. Check if it's included in build settings.");
                return;
            }

            // Index 0 is "Player Selector"; going there clears the current player first.
            if (scene == 0) PlayersDataManager.Instance.SetCurrentPlayer(null);

            SceneManager.LoadScene(scenes[scene]);
        }
        catch (Exception ex)
        {
            Debug.LogError($"Navigation - Error loading scene {scene}: {ex.Message}");
            Debug.LogError($"Navigation - Stack trace: {ex.StackTrace}");
        }
    }

    public void GoToPreviousScene()
    {
        // Swaps back to the stored scene and clears it, so history never goes deeper than one
        // step.
        currentScene = previousScene;
        previousScene = null;
        SceneManager.LoadScene(currentScene);
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    // Checks if there's an active network connection
    public void CheckInternetConnection(System.Action<bool> callback)
    {
        StartCoroutine(CheckInternetConnectionCoroutine(callback));
    }

    private IEnumerator CheckInternetConnectionCoroutine(System.Action<bool> callback)
    {
        using UnityWebRequest request = new UnityWebRequest("https://www.google.com");
        // HEAD fetches headers only, and the 5 second timeout bounds how long the caller waits for
        // the callback.
        request.method = "HEAD";
        request.timeout = 5;

        yield return request.SendWebRequest();

        // Any result other than Success, including a timeout or an HTTP error status, counts as
        // offline; the field is updated before the callback runs.
        bool isConnected = request.result == UnityWebRequest.Result.Success;
        isInternetConnected = isConnected;
        callback?.Invoke(isConnected);
    }
}
