using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace EndlessCycle.Authentication
{
    /// <summary>
    /// A rider's account as the account service sends and receives it. Field names must match the
    /// JSON keys exactly for JsonUtility.
    /// </summary>
    [Serializable]
    public class UserData
    {
        public string username;
        public string email;
        public string gender;      // "male" or "female"
        public string birthdate;   // yyyy-MM-dd
        public float weight;       // kg
        public int fitness_level;  // 1 to 5
        public int ftp;            // W
    }

    /// <summary>
    /// Client of the account service. Persistent singleton created on first use, like
    /// LocalizationManager, since each request runs as a coroutine that must outlive scene changes.
    /// Every callback (it may be null) is called once, on the main thread. A request that gets no
    /// usable answer reports a message containing "Erreur de connexion" with the HTTP code or
    /// "timeout"; otherwise the service's own message is passed on.
    /// </summary>
    public class AuthService : MonoBehaviour
    {
        private static AuthService instance;
        public static AuthService Instance
        {
            get
            {
                if (instance == null)
                {
                    GameObject serviceObject = new GameObject("AuthService");
                    instance = serviceObject.AddComponent<AuthService>();
                    DontDestroyOnLoad(serviceObject);
                }
                return instance;
            }
        }

        private const string baseUrl = "https://endlesscycle.example";
        private const int requestTimeout = 10; // secondes

        [Serializable] private class EmailRequest { public string email; }
        [Serializable] private class LoginRequest { public string email; public string password; }
        [Serializable]
        private class RegisterRequest
        {
            public string username, email, password, gender, birthdate;
            public float weight;
            public int fitness_level, ftp;
        }
        [Serializable]
        private class AuthResponse
        {
            public bool success;
            public string message;
            public bool exists;
            public UserData user;
            public string token;
        }

        void Awake()
        {
            if (instance == null)
            {
                instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else if (instance != this)
            {
                Destroy(gameObject);
            }
        }

        public void CheckUserExists(string email, Action<bool, string> callback)
        {
            string body = JsonUtility.ToJson(new EmailRequest { email = email });
            StartCoroutine(Send("POST", "/auth/check-email", body, null,
                (ok, message, response) => callback?.Invoke(ok && response.exists, message)));
        }

        /// <summary>The password travels beside the user data, never inside it.</summary>
        public void Register(UserData userData, string password, Action<bool, string, UserData, string> callback)
        {
            string body = JsonUtility.ToJson(new RegisterRequest
            {
                username = userData.username, email = userData.email, password = password, gender = userData.gender,
                birthdate = userData.birthdate, weight = userData.weight, fitness_level = userData.fitness_level, ftp = userData.ftp
            });
            StartCoroutine(Send("POST", "/auth/register", body, null,
                (ok, message, response) => callback?.Invoke(ok, message, response?.user, response?.token)));
        }

        public void Login(string email, string password, Action<bool, string, UserData, string> callback)
        {
            string body = JsonUtility.ToJson(new LoginRequest { email = email, password = password });
            StartCoroutine(Send("POST", "/auth/login", body, null,
                (ok, message, response) => callback?.Invoke(ok, message, response?.user, response?.token)));
        }

        /// <summary>The service forgets the old token and answers a new one.</summary>
        public void RefreshToken(string token, Action<bool, string, string> callback)
        {
            StartCoroutine(Send("POST", "/auth/refresh", null, token,
                (ok, message, response) => callback?.Invoke(ok, message, response?.token)));
        }

        public void GetUserProfile(string token, Action<bool, string, UserData> callback)
        {
            StartCoroutine(Send("GET", "/auth/profile", null, token,
                (ok, message, response) => callback?.Invoke(ok, message, response?.user)));
        }

        /// <summary>Deletes the account on the service; the local player is the caller's business.</summary>
        public void DeletePlayer(string token, Action<bool, string> callback)
        {
            StartCoroutine(Send("DELETE", "/auth/account", null, token,
                (ok, message, response) => callback?.Invoke(ok, message)));
        }

        private IEnumerator Send(string method, string path, string json, string token, Action<bool, string, AuthResponse> done)
        {
            using (UnityWebRequest request = new UnityWebRequest(baseUrl + path, method))
            {
                if (json != null)
                {
                    request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(json));
                    request.SetRequestHeader("Content-Type", "application/json");
                }
                request.downloadHandler = new DownloadHandlerBuffer();
                if (!string.IsNullOrEmpty(token))
                    request.SetRequestHeader("Authorization", "Bearer " + token);
                request.timeout = requestTimeout;

                yield return request.SendWebRequest();

                AuthResponse response = null;
                try { response = JsonUtility.FromJson<AuthResponse>(request.downloadHandler.text); }
                catch (Exception) { response = null; }

                bool ok;
                string message;
                if (request.result == UnityWebRequest.Result.ConnectionError)
                {
                    // Unity reports a timeout as "Request timeout"; the callers look for "timeout".
                    bool timedOut = request.error != null && request.error.IndexOf("timeout", StringComparison.OrdinalIgnoreCase) >= 0;
                    ok = false;
                    message = "Erreur de connexion (" + (timedOut ? "timeout" : request.error) + ")";
                    response = null;
                }
                else if (response == null || string.IsNullOrEmpty(response.message))
                {
                    // Not an answer of the account service (another server, a proxy page...).
                    ok = false;
                    message = "Erreur de connexion (HTTP " + request.responseCode + ")";
                    response = null;
                }
                else
                {
                    ok = request.result == UnityWebRequest.Result.Success && response.success;
                    message = response.message;
                }

                Debug.Log($"AuS - {method} {path} : {request.responseCode} {(ok ? "ok" : "échec")} - {message}");
                done(ok, message, response);
            }
        }
    }
}
