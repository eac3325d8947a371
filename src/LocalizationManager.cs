/*
 * Keeps a single persistent localization table in memory, maps each text key to its translations
 * by language code, and answers lookups in the current language. The first instance Awake sees
 * keeps itself across scene loads and loads the table. Any later duplicate destroys its own
 * object. Reading Instance when none exists creates one, and since AddComponent runs Awake before
 * returning, that object loads the table too.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public class LocalizationManager : MonoBehaviour
{
    private static LocalizationManager instance;
    public static LocalizationManager Instance
    {
        get
        {
            // Si aucune instance n'existe (cas de transition de scène improbable mais possible si création dynamique)
            if (instance == null)
            {
                // Créer un nouvel objet de jeu et ajouter le composant
                GameObject managerObject = new GameObject("LocalizationManager");
                instance = managerObject.AddComponent<LocalizationManager>();
                DontDestroyOnLoad(managerObject);
            }
            return instance;
        }
    }

    private Dictionary<string, Dictionary<string, string>> localizedData;
    private string currentLanguage = "fr";
    private string missingTextString = "Localized text not found";

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            LoadLocalizedText("fr"); // Charger la langue par défaut (français)
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// The argument does not filter what is read: every language in the file is stored, and the
    /// argument only becomes the current language.
    /// </summary>
    public void LoadLocalizedText(string language)
    {
        // Replaced before loading, so a missing file leaves an empty table and every lookup falls
        // back to the not-found text.
        localizedData = new Dictionary<string, Dictionary<string, string>>();

        TextAsset jsonFile = Resources.Load<TextAsset>("Languages/traductions");
        if (jsonFile != null)
        {
            JSONNode json = JSON.Parse(jsonFile.text);

            foreach (string key in json.Keys)
            {
                JSONNode entry = json[key];
                Dictionary<string, string> langDict = new Dictionary<string, string>();

                foreach (string lang in entry.Keys)
                {
                    // For example, {"start": {"fr": "Démarrer", "en": "Start"}} gives
                    // localizedData["start"]["en"] = "Start".
                    langDict[lang] = entry[lang];
                }

                localizedData[key] = langDict;
            }

            currentLanguage = language;
            Debug.Log("Langue chargée : " + language);
        }
        else
        {
            Debug.LogError("Fichier de langue 'traductions.json' introuvable dans Resources/Languages/");
        }
    }

    public string GetLocalizedValue(string key)
    {
        if (localizedData.ContainsKey(key))
        {
            var langDict = localizedData[key];
            if (langDict.ContainsKey(currentLanguage))
            {
                return langDict[currentLanguage];
            }
        }

        // Used when the key or its current-language entry is absent. No other language is tried.
        return missingTextString+" ("+key+")";
    }

    /// <summary>
    /// No reload is needed because every language is already in memory. An unknown code makes every
    /// lookup return the not-found text.
    /// </summary>
    public void ChangeLanguage(string language)
    {
        if (currentLanguage != language)
        {
            currentLanguage = language;
            Debug.Log("Langue changée en : " + language);
        }
    }

    public string GetCurrentLanguage()
    {
        return currentLanguage;
    }
}
