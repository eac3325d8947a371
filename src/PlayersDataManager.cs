/*
 * Keeps the player list in memory and mirrors it to players.json under the persistent data path.
 * It also holds a current player, which lives only in memory. Awake claims the singleton and sets
 * the path. Start creates an empty file if none exists and then loads it. Every change to the list
 * rewrites the whole file, and players are matched by exact Email.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;
using EndlessCycle.Authentication;

public class PlayersDataManager : MonoBehaviour
{
    public static PlayersDataManager Instance { get; private set; }

    private string filePath;
    public List<Player> players;
    public Player currentPlayer { get; private set; }

    void Awake()
    {
        // Singleton pattern simple
        if (Instance != null && Instance != this)
        {
            // A second copy destroys itself and returns, so it cannot replace Instance or reset
            // the list.
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);

        filePath = Path.Combine(Application.persistentDataPath, "players.json");
        players = new List<Player>();
        currentPlayer = null;
    }

    // Start is called before the first frame update
    void Start()
    {
        // Ensure filePath is initialized (in case Awake wasn't called on this instance)
        if (string.IsNullOrEmpty(filePath))
        {
            filePath = Path.Combine(Application.persistentDataPath, "players.json");
            Debug.Log("Initialized filePath: " + filePath);
        }

        if (!File.Exists(filePath))
        {
            try
            {
                // Writes an empty container so that LoadPlayers finds valid JSON on first run.
                PlayersContainer container = new PlayersContainer { Players = new List<Player>() };
                string json = JsonUtility.ToJson(container, true);
                File.WriteAllText(filePath, json);
                Debug.Log("Created players file at: " + filePath);
            }
            catch (Exception ex)
            {
                Debug.LogError("Error creating file: " + ex.Message);
            }
        }

        LoadPlayers();

    }


    public void CreatePlayer(Player player)
    {
        // The email is not checked, so duplicates can be added; UpdatePlayer then replaces only
        // the first match.
        players.Add(player);

        PlayersContainer container = new PlayersContainer { Players = players };
        string json = JsonUtility.ToJson(container, true);
        File.WriteAllText(filePath, json);
    }

    public void LoadPlayers()
    {
        // Re-initialize filePath if null (handles timing issues with Awake/Start)
        if (string.IsNullOrEmpty(filePath))
        {
            filePath = Path.Combine(Application.persistentDataPath, "players.json");
            Debug.LogWarning("LoadPlayers - filePath was null, re-initialized: " + filePath);
        }

        players.Clear();
        try
        {
            string json = File.ReadAllText(filePath);
            PlayersContainer container = JsonUtility.FromJson<PlayersContainer>(json);
            // The list object is replaced rather than refilled, so references to the old list held
            // elsewhere no longer see changes. On any read or parse failure the list becomes
            // empty.
            players = container.Players;
        }
        catch (System.Exception ex)
        {
            Debug.LogError("Error reading file: " + ex.Message);
            players = new List<Player>();
        }
    }
    /// <summary>
    /// The API call gets no callback, and the local entry is removed straight away without waiting
    /// for a result.
    /// </summary>
    public void DeletePlayer(string email, string authToken)
    {
        // Supprimer de l'API
        AuthService.Instance.DeletePlayer(authToken, null);

        RemovePlayer(email);
    }

    public void RemovePlayer(string email)
    {
        // The match is exact and case-sensitive; a null email removes entries whose Email is null.
        players.RemoveAll(player => player.Email == email);

        PlayersContainer container = new PlayersContainer { Players = players };
        string json = JsonUtility.ToJson(container, true);
        File.WriteAllText(filePath, json);
    }

    public bool PlayerExists(string email)
    {
        // Reloads from disk before each query, so the answer reflects the saved file.
        LoadPlayers();
        return players.Exists(player => player.Email == email);
    }

    public int GetPlayersCount()
    {
        LoadPlayers();
        return players.Count;
    }

    public void UpdatePlayer(Player updatedPlayer)
    {
        int index = players.FindIndex(p => p.Email == updatedPlayer.Email);
        // An unknown email changes and writes nothing; this method never adds a player.
        if (index != -1)
        {
            players[index] = updatedPlayer;

            PlayersContainer container = new PlayersContainer { Players = players };
            string json = JsonUtility.ToJson(container, true);
            File.WriteAllText(filePath, json);
        }
    }

    public Player GetCurrentPlayer()
    {
        return currentPlayer;
    }

    /// <summary>
    /// Kept across scene loads by DontDestroyOnLoad but never written to disk.
    /// </summary>
    public void SetCurrentPlayer(Player player)
    {
        currentPlayer = player;
    }

    public void ClearCurrentPlayer()
    {
        currentPlayer = null;
    }
}
