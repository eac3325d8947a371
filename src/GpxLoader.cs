using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System.Xml;
using System;
using System.Globalization;

[System.Serializable]
public class GpxPoint
{
    public double latitude;
    public double longitude;
    public double elevation;

    public GpxPoint(double lat, double lon, double ele)
    {
        latitude = lat;
        longitude = lon;
        elevation = ele;
    }
}

/// <summary>
/// Reads GPX 1.1 track points from StreamingAssets/gpx and caches the parsed, de-duplicated lists
/// by file name.
/// </summary>
public class GpxLoader : MonoBehaviour
{
    private string gpxFolderPath;

    private void Awake()
    {
        // Define the path to the GPX folder in StreamingAssets
        gpxFolderPath = Path.Combine(Application.streamingAssetsPath, "gpx");

        // Check if the folder exists and create it if not
        if (!Directory.Exists(gpxFolderPath))
        {
            Debug.LogWarning("Dossier GPX introuvable : " + gpxFolderPath);
            try
            {
                // Failure to create the folder is only logged; later calls then return empty
                // lists.
                Directory.CreateDirectory(gpxFolderPath);
                Debug.Log("Dossier GPX créé : " + gpxFolderPath);
            }
            catch (Exception ex)
            {
                Debug.LogError("Impossible de créer le dossier GPX : " + ex.Message);
            }
        }
    }

    /// <summary>
    /// Retourne la liste des fichiers GPX disponibles
    /// </summary>
    public List<string> GetAvailableTracks()
    {
        List<string> tracks = new List<string>();
        try
        {
            if (!Directory.Exists(gpxFolderPath))
            {
                Debug.LogError("Dossier GPX introuvable : " + gpxFolderPath);
                return tracks;
            }

            string[] files = Directory.GetFiles(gpxFolderPath, "*.gpx");
            foreach (string file in files)
            {
                // Only file names are returned; LoadGpx expects these names relative to the gpx
                // folder.
                tracks.Add(Path.GetFileName(file));
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Erreur lors de la lecture du dossier GPX : " + ex.Message);
        }

        return tracks;
    }

    // Cache for loaded GPX data to improve load times
    private Dictionary<string, List<GpxPoint>> gpxCache = new Dictionary<string, List<GpxPoint>>();

    /// <summary>
    /// Charge un fichier GPX et extrait les coordonnées (avec cache)
    /// </summary>
    public List<GpxPoint> LoadGpx(string fileName)
    {
        // Check if we already loaded this GPX file
        if (fileName != null && gpxCache.ContainsKey(fileName))
        {
            // Callers get a copy so they can modify the list without altering the cached data.
            return new List<GpxPoint>(gpxCache[fileName]);
        }

        List<GpxPoint> points = new List<GpxPoint>();

        if (string.IsNullOrEmpty(fileName))
        {
            Debug.LogError("GPXLoader - Nom de fichier vide");
            return points;
        }

        string path = Path.Combine(gpxFolderPath, fileName);

        if (!File.Exists(path))
        {
            Debug.LogError("GPXLoader - Fichier GPX introuvable : " + path);
            return points;
        }

        try
        {
            XmlDocument doc = new XmlDocument();
            // No resolver, so external entities and DTDs referenced by the file are not fetched.
            doc.XmlResolver = null;
            doc.Load(path);

            // Gérer les namespaces du format GPX
            XmlNamespaceManager nsManager = new XmlNamespaceManager(doc.NameTable);
            // Only the GPX 1.1 namespace is matched; files in another namespace yield no points.
            nsManager.AddNamespace("gpx", "http://www.topografix.com/GPX/1/1");

            // Chercher les points de trace (trkpt)
            XmlNodeList trackPoints = doc.SelectNodes("//gpx:trkpt", nsManager);

            if (trackPoints == null || trackPoints.Count == 0)
            {
                Debug.LogWarning("GPXLoader - Aucun point de track trouvé dans " + fileName);
                return points;
            }

            foreach (XmlNode pointNode in trackPoints)
            {
                try
                {
                    // Invariant culture so decimal points parse the same whatever the machine's
                    // locale.
                    double lat = double.Parse(pointNode.Attributes["lat"].Value, CultureInfo.InvariantCulture);
                    double lon = double.Parse(pointNode.Attributes["lon"].Value, CultureInfo.InvariantCulture);
                    // Points without an ele element get elevation 0, which can create steep false
                    // slopes next to points that have one.
                    double ele = 0;

                    XmlNode eleNode = pointNode.SelectSingleNode("gpx:ele", nsManager);
                    if (eleNode != null)
                    {
                        ele = double.Parse(eleNode.InnerText, CultureInfo.InvariantCulture);
                    }

                    points.Add(new GpxPoint(lat, lon, ele));
                }
                catch (Exception parseEx)
                {
                    // A bad point is skipped and the rest of the track is still loaded.
                    Debug.LogWarning("GPXLoader - Erreur lors du parsing d'un point GPX : " + parseEx.Message);
                }
            }

            // Clean up consecutive identical points to avoid zero-length segments in spline
            var cleanPoints = RemoveConsecutiveDuplicatePoints(points);
            if (cleanPoints.Count < points.Count)
            {
                Debug.Log($"GPXLoader - {points.Count - cleanPoints.Count} points GPX consécutifs identiques supprimés (nettoyage)");
            }

            // Store in cache for future loads
            gpxCache[fileName] = new List<GpxPoint>(cleanPoints); // Store a copy
            points = cleanPoints;
        }
        catch (Exception ex)
        {
            Debug.LogError("GPXLoader - Erreur lors du chargement du fichier GPX " + fileName + " : " + ex.Message);
        }

        return points;
    }

    // Removes any consecutive identical points (within tiny epsilon)
    private List<GpxPoint> RemoveConsecutiveDuplicatePoints(List<GpxPoint> input)
    {
        var result = new List<GpxPoint>();
        if (input == null || input.Count == 0) return result;

        result.Add(input[0]);
        for (int i = 1; i < input.Count; i++)
        {
            GpxPoint last = result[result.Count - 1];
            GpxPoint cur = input[i];
            // Approximate distance in meters using equirectangular approx (thresholds are small)
            double approxMeters = ApproxDistanceMeters(last, cur);
            // Compared against the last kept point, so a slow drift of sub-centimetre steps is
            // dropped until it adds up to more than 1 cm.
            if (approxMeters > 0.01) // keep if more than 1 cm
            {
                result.Add(cur);
            }
        }
        return result;
    }

    private double ApproxDistanceMeters(GpxPoint a, GpxPoint b)
    {
        // Simple inline equirectangular approx for filtering only
        float dLat = Mathf.Deg2Rad * (float)(b.latitude - a.latitude);
        float dLon = Mathf.Deg2Rad * (float)(b.longitude - a.longitude);
        float meanLat = Mathf.Deg2Rad * (float)((a.latitude + b.latitude) * 0.5);
        // Float precision limits this to a rough filter; it is only used for the 1 cm threshold.
        float x = 6371000f * dLon * Mathf.Cos(meanLat);
        float z = 6371000f * dLat;
        return Math.Sqrt(x * x + z * z);
    }

    /// <summary>
    /// Clears the GPX cache. Useful when switching between game modes or clearing memory.
    /// </summary>
    public void ClearCache()
    {
        gpxCache.Clear();
    }

    /// <summary>
    /// Returns the number of GPX files currently cached.
    /// </summary>
    public int GetCacheSize()
    {
        return gpxCache.Count;
    }
}
