using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using TMPro;

public class SummitSelector : MonoBehaviour
{
    [Header("UI References")]
    public Transform contentTransform;
    public Transform offlineContentTransform;
    

    public GameObject gpxCardPrefab;
    
    private List<GameObject> gpxCards = new List<GameObject>();
    private GpxLoader gpxLoader;
    private string selectedGpxFile;
    private int selectedGpxId;
    private Dictionary<string, Sprite> profileSpriteCache = new Dictionary<string, Sprite>();
    Navigation navigationManager;

    void Start()
    {
        InitializeSummitSelector();
        LoadAndDisplayGpxTracks();
    }
    
    private void InitializeSummitSelector()
    {
        // Trouver le GameManager dans la scène
        navigationManager = FindObjectOfType<Navigation>();        
        // Obtenir ou créer le GpxLoader
        gpxLoader = GetComponent<GpxLoader>();
        if (gpxLoader == null)
        {
            gpxLoader = gameObject.AddComponent<GpxLoader>();
        }
    }
    
    private void LoadAndDisplayGpxTracks()
    {
        if (gpxLoader == null)
        {
            Debug.LogError("SummitSelector: GpxLoader est null");
            return;
        }
        
        List<string> gpxFiles = gpxLoader.GetAvailableTracks();
        
        if (gpxFiles.Count > 0)
        {
            Debug.Log($"SummitSelector: {gpxFiles.Count} pistes GPX trouvées");
            CreateGpxCards(gpxFiles);
        }
        else
        {
            Debug.LogWarning("SummitSelector: Aucune piste GPX trouvée");
        }
    }
    
    private void CreateGpxCards(List<string> gpxFiles)
    {
        ClearExistingCards();
        
        for (int i = 0; i < gpxFiles.Count; i++)
        {
            if (gpxCardPrefab != null && contentTransform != null)
            {
                GameObject cardInstance = Instantiate(gpxCardPrefab, contentTransform);
                gpxCards.Add(cardInstance);
                
                // Each card's id is its position in the list returned by GetAvailableTracks, so it
                // only identifies a track while that order stays the same.
                SetupGpxCard(cardInstance, gpxFiles[i], i);
            }
        }
    }
    
    private void SetupGpxCard(GameObject card, string gpxFileName, int gpxId)
    {
        // Trouver les composants UI dans la carte en utilisant les chemins corrects du prefab
        Button cardButton = card.GetComponent<Button>();
        TextMeshProUGUI cardText = card.GetComponentInChildren<TextMeshProUGUI>();
        Transform graph = card.transform.Find("Chart");
        
        // Configurer le texte de la carte avec le nom de la piste
        if (cardText != null)
        {
            string displayName = Path.GetFileNameWithoutExtension(gpxFileName);
            cardText.text = displayName;
        }
        
        // Configurer le bouton
        if (cardButton != null)
        {
            cardButton.onClick.AddListener(() => SelectGpxTrack(gpxFileName, gpxId));
        }

        // Si le prefab a une zone graph dédiée pour le profil, tracer un sprite cache et l'assigner
        if (graph != null)
        {
            TryRenderGpxProfile(graph, gpxFileName);
        }

        // Remplir les statistiques de la carte en fonction du GPX
        PopulateCardStats(card.transform, gpxFileName);
    }

    private void PopulateCardStats(Transform cardTransform, string gpxFileName)
    {
        if (gpxLoader == null || cardTransform == null || string.IsNullOrEmpty(gpxFileName)) return;

        List<GpxPoint> points = gpxLoader.LoadGpx(gpxFileName);
        if (points == null || points.Count < 2) return;

        double totalLength = 0.0;
        double totalAscent = 0.0;

        for (int i = 1; i < points.Count; i++)
        {
            double segment = GeoUtils.CalculateDistance(points[i - 1], points[i]);
            totalLength += segment;

            double deltaElev = points[i].elevation - points[i - 1].elevation;
            // Only rises above 1 m between consecutive points are summed, so small GPS noise does
            // not inflate the ascent total.
            if (deltaElev > 1.0) totalAscent += deltaElev;
        }

        // A near-zero length would make the gradient division explode, so the stats are left as
        // they are in the prefab.
        if (totalLength <= 0.01) return;

        // The gradient is net: end elevation minus start elevation over the path length. For a 500
        // m gain over 10 km it gives 5 %, which ignores any descents in between.
        float slopePct = (float)((points[points.Count - 1].elevation - points[0].elevation) / totalLength * 100.0);
        // French formatting is fixed regardless of device locale, giving a comma decimal mark,
        // e.g. "5,00 %" and "10,00 km".
        CultureInfo fr = CultureInfo.GetCultureInfo("fr-FR");
        string slopeStr = slopePct.ToString("N2", fr) + " %";
        string distStr = (totalLength / 1000.0).ToString("N2", fr) + " km";
        string ascentStr = Mathf.RoundToInt((float)totalAscent).ToString("N0", fr) + " m";

        // Pente (Unity prefab path: Second/TypeCard/Type)
        Transform typeCard = cardTransform.Find("Second/TypeCard/Type");
        if (typeCard != null)
        {
            TextMeshProUGUI txt = typeCard.GetComponent<TextMeshProUGUI>();
            if (txt != null) txt.text = slopeStr;
        }

        // Colorer la couleur de fond selon la pente
        Transform typeCardBack = cardTransform.Find("Second/TypeCard/back");
        if (typeCardBack != null)
        {
            Image img = typeCardBack.GetComponent<Image>();
            if (img != null) img.color = GetSlopeColor(slopePct);
        }

        // Distance
        Transform distanceT = cardTransform.Find("Second/Distance");
        if (distanceT != null)
        {
            TextMeshProUGUI txt = distanceT.GetComponent<TextMeshProUGUI>();
            if (txt != null) txt.text = distStr;
        }

        // Dénivelé
        Transform deniv = cardTransform.Find("Second/Deniv");
        if (deniv != null)
        {
            TextMeshProUGUI txt = deniv.GetComponent<TextMeshProUGUI>();
            if (txt != null) txt.text = ascentStr;
        }
    }
    
    private void SelectGpxTrack(string gpxFileName, int gpxId)
    {
        selectedGpxFile = gpxFileName;
        selectedGpxId = gpxId;

        Debug.Log($"SummitSelector: Piste GPX sélectionnée: {gpxFileName} (ID: {gpxId})");

        // Aller directement à la scène d'info qui va démarrer une session
        LaunchGameWithGpx(selectedGpxFile, selectedGpxId);
    }
    
    private void LaunchGameWithGpx(string gpxFileName, int gpxId)
    {
        // Définir le fichier GPX à utiliser
        navigationManager.summitRef = gpxId;
        // The climb is the session: its id replaces the one a workout picked before left here
        navigationManager.sessionId = gpxId;
        navigationManager.summitGpxName = gpxFileName;
        navigationManager.sessionName = GetSessionNameWithSpaceInsteadOfUnderscore(gpxFileName);
        navigationManager.sessionType = Navigation.SessionType.SUMMIT;
        Debug.Log($"SummitSelector: Lancement du jeu avec le fichier GPX: {gpxFileName} (ID: {gpxId})");
        
        // Aller à la scène de jeu
        SceneManager.LoadScene("Summit Session");
    }
    
    private void ClearExistingCards()
    {
        foreach (GameObject card in gpxCards)
        {
            if (card != null)
            {
                // Destroy is deferred to the end of the frame, which is why the list is cleared
                // separately afterwards.
                Destroy(card);
            }
        }
        gpxCards.Clear();
    }
    
    void OnDestroy()
    {
        ClearExistingCards();
    }

    /// <summary>
    /// Construit (ou récupère depuis le cache) un sprite représentant le profil d'élévation du GPX.
    /// Assigne le sprite soit à un composant Image, soit à un RawImage dans la zone `graphTransform`.
    /// </summary>
    /// <param name="graphTransform">Transform GameObject représentant la zone du graphique (memo GraphArea).</param>
    /// <param name="gpxFileName">Nom du fichier GPX dans StreamingAssets/Gpx.</param>
    private void TryRenderGpxProfile(Transform graphTransform, string gpxFileName)
    {
        if (gpxLoader == null || graphTransform == null || string.IsNullOrEmpty(gpxFileName)) return;

        var imgComp = graphTransform.GetComponent<UnityEngine.UI.Image>();
        // An Image takes priority; the RawImage is looked up only when there is no Image.
        var rawComp = imgComp == null ? graphTransform.GetComponent<UnityEngine.UI.RawImage>() : null;
        if (imgComp == null && rawComp == null) return;

        // Si on a déjà un rendu sprite en cache, l'assigner immédiatement
        if (profileSpriteCache.TryGetValue(gpxFileName, out Sprite cachedSprite))
        {
            if (imgComp != null)
            {
                imgComp.sprite = cachedSprite;
            }
            else
            {
                // A RawImage takes a texture, not a sprite, so only the sprite's backing texture
                // is given to it.
                rawComp.texture = cachedSprite.texture;
            }
            return;
        }

        // Si aucune info préalable, charger les points GPX
        List<GpxPoint> points = gpxLoader.LoadGpx(gpxFileName);
        if (points == null || points.Count < 2) return;

        // Dimensions logiques du canvas (même ordre de grandeur que les mesh renderers)
        const int CANVAS_WIDTH = 496;  // Exactement la largeur logique demandée
        const int CANVAS_HEIGHT = 144;

        // Calculer distances cumulées et extrémités d'élévation
        int n = points.Count;
        float[] cumulativeDist = new float[n];
        float totalLength = 0f;
        cumulativeDist[0] = 0f;
        double minElev = points[0].elevation;
        double maxElev = points[0].elevation;
        
        for (int i = 1; i < n; i++)
        {
            float seg = GeoUtils.CalculateDistance(points[i - 1], points[i]);
            totalLength += seg;
            cumulativeDist[i] = totalLength;
            if (points[i].elevation < minElev) minElev = points[i].elevation;
            if (points[i].elevation > maxElev) maxElev = points[i].elevation;
        }

        // Below 1 cm of total length there is no horizontal axis to scale, so nothing is drawn.
        if (totalLength <= 0.01f) return;

        // Protection: si minElev == maxElev, ajouter une petite échelle pour éviter division par zéro
        if (Mathf.Approximately((float)(maxElev - minElev), 0f)) maxElev = minElev + 1.0;

        // Préparer valeurs de pente par segment (0..n-2)
        float[] segSlopes = new float[System.Math.Max(1, n - 1)];
        for (int i = 0; i < n - 1; i++)
        {
            segSlopes[i] = GeoUtils.CalculateSlope(points[i], points[i + 1]);
        }

        // Créer la texture dynamique (même format que TextureDrawer : 512x160)
        Texture2D tex = new Texture2D(512, 160, TextureFormat.RGBA32, false);
        Color[] pixels = new Color[512 * 160];
        Color clear = new Color(0f, 0f, 0f, 0f);
        for (int i = 0; i < pixels.Length; i++) pixels[i] = clear;

        // Déterminer combien de colonnes vont être remplies (de x = 8 à x = 8 + 495 = 503)
        int xStart = 8; // TextureDrawer placed bars with offset 8
        // Columns run from x = 8 to x = 503 inclusive, so totalCols equals CANVAS_WIDTH (496) and
        // the bars stay inside the 512-pixel texture width.
        int xEnd = xStart + CANVAS_WIDTH - 1; // 503
        int totalCols = xEnd - xStart + 1;

        // Échantillonner l'élévation et la pente sur l'axe horizontal du canvas
        float[] colElevations = new float[totalCols];
        float[] colSlopes = new float[totalCols];

        int segIdx = 0;
        for (int ci = 0; ci < totalCols; ci++)
        {
            // The last column maps to 495/496 of the track length, so the final point is never
            // sampled exactly and the profile ends just short of it.
            float xPos = (float)ci / CANVAS_WIDTH * totalLength; // position le long du GPX en coordonnées logiques
            // avancer l'index de segment pour couvrir xPos
            while (segIdx < n - 2 && cumulativeDist[segIdx + 1] < xPos) segIdx++;

            int iNext = Mathf.Min(segIdx + 1, n - 1);
            float dPrev = cumulativeDist[segIdx];
            float dNext = cumulativeDist[iNext];
            // The floor of 1e-4 guards against a zero-length segment between two identical points,
            // which would otherwise divide by zero.
            float denom = Mathf.Max(1e-4f, dNext - dPrev);
            float t = Mathf.Clamp01((xPos - dPrev) / denom);

            float elevSample = Mathf.Lerp((float)points[segIdx].elevation, (float)points[iNext].elevation, t);
            colElevations[ci] = elevSample;
            // A column takes the slope of the segment it falls in; there is no interpolation
            // between segments.
            colSlopes[ci] = segSlopes[Mathf.Clamp(segIdx, 0, segSlopes.Length - 1)];
        }

        // Lissage (Gaussien doux) en fonction de la longueur du parcours
        // Paramètres d'ajustement (changer ici pour calibrer le rendu)
        const float SMOOTH_SCALE = 0.03f;        // fraction de la longueur pour calculer rayon (0.03 = 3%)
        const float MIN_SMOOTH_METERS = 100f;    // fenêtre de lissage minimale en mètres (petits parcours)

        // Calculer la longueur logique du parcours
        float lengthM = (n > 0) ? (cumulativeDist[n - 1] - cumulativeDist[0]) : 0f;

        // Déterminer un rayon adapté en mètres, puis convertir en pixels logiquement
        float desiredMeters = Mathf.Max(MIN_SMOOTH_METERS, lengthM * SMOOTH_SCALE);
        // For a 2 km track, desiredMeters is max(100, 60) = 100, giving 100 / 2000 * 496 ≈ 25
        // pixels; for a 20 km track, 600 / 20000 * 496 ≈ 15 pixels.
        int radiusPixels = Mathf.RoundToInt(desiredMeters / totalLength * CANVAS_WIDTH);
        // The radius is held between 2 and 82 pixels (496 / 6), so a very short track cannot blur
        // the whole profile.
        radiusPixels = Mathf.Clamp(radiusPixels, 2, Mathf.Max(2, CANVAS_WIDTH / 6));

        // Appliquer le lissage aux valeurs calculées en colonnes logiques
        float[] smoothedElevations = SmoothArray(colElevations, radiusPixels);
        // Slopes are smoothed with the same radius as elevations, so the colour bands follow the
        // smoothed shape rather than jumping at each GPS point.
        float[] smoothedSlopes = SmoothArray(colSlopes, radiusPixels);

        // Normaliser hauteur : elevation min mapped to y=8 (baseline), elevation max => grande barre
        double minLog = smoothedElevations[0];
        double maxLog = smoothedElevations[0];
        for (int i = 1; i < smoothedElevations.Length; i++)
        {
            if (smoothedElevations[i] < minLog) minLog = smoothedElevations[i];
            if (smoothedElevations[i] > maxLog) maxLog = smoothedElevations[i];
        }
        // A flat track would make the range zero; forcing it to 1 m draws every bar at the
        // baseline height of 8.
        if (Mathf.Approximately((float)(maxLog - minLog), 0f)) maxLog = minLog + 1.0;

        // Remplir colonnes dans la texture : première barre à x = 8 (même logique que TextureDrawer)
        for (int ci = 0; ci < totalCols; ci++)
        {
            int xCoord = xStart + ci; // coordonnée dans la texture (0..511)

            // Mapper l'élévation en hauteur de barre (8..152) comme dans TextureDrawer Draw params
            float normElev = Mathf.Clamp01((float)((smoothedElevations[ci] - minLog) / (maxLog - minLog)));
            // Bars span 8 to 152 pixels; the upper bound is guarded with y < 160 so rows are never
            // written past the texture.
            int barHeight = 8 + Mathf.RoundToInt(normElev * CANVAS_HEIGHT);
            
            // Couleur par segment selon pente échantillonnée
            Color barColor = GetSlopeColor(smoothedSlopes[ci]);

            // Remplir de y = 0 jusqu'à barHeight
            for (int y = 0; y <= barHeight && y < 160; y++)
            {
                pixels[y * 512 + xCoord] = barColor;
            }
        }
        
        // Ajouter une ligne horizontale grise à y = 7 (même logique que TextureDrawer)
        for (int x = 0; x < 512; x++)
        {
            // Row 7 sits just below the lowest possible bar top and is drawn after the bars, so it
            // overwrites them in that row as a translucent baseline.
            int yPos = 7;  // Comme dans TextureDrawer
            if (yPos >= 0 && yPos < 160)
            {
                pixels[yPos * 512 + x] = new Color(0f, 0f, 0f, 0.25f);
            }
        }

        // Apply uploads the pixel array to the GPU; without it the texture would display
        // unchanged.
        tex.SetPixels(pixels);
        tex.Apply();

        // Créer le sprite avec le même PPU que TextureDrawer (100)
        var sprite = Sprite.Create(tex, new Rect(0, 0, 512, 160), new Vector2(0.5f, 0.5f), 100f);
        // The cache is keyed by file name and lives as long as this component, so a file that is
        // shown again reuses its sprite instead of being reloaded and redrawn.
        profileSpriteCache[gpxFileName] = sprite;

        if (imgComp != null)
        {
            imgComp.sprite = sprite;
        }
        else
        {
            rawComp.texture = sprite.texture;
        }
    }

    private Color GetSlopeColor(float slopePercent)
    {
        // Thresholds are in percent and lower bounds are inclusive: 4 % is yellow, 10 % and above
        // is black; any descent is light green.
        if (slopePercent < 0f) return new Color(0.6f, 1f, 0.6f);
        else if (slopePercent < 4f) return Color.green;
        else if (slopePercent < 6f) return Color.yellow;
        else if (slopePercent < 8f) return new Color(1f, 0.65f, 0f); // Orange
        else if (slopePercent < 10f) return Color.red;
        else return Color.black;
    }

    // Simple 1D Gaussian smoothing on float array. Returns a new array with smoothed values.
    private float[] SmoothArray(float[] data, int radius)
    {
        // An empty array or a non-positive radius returns the input array itself rather than a
        // copy.
        if (data == null || data.Length == 0 || radius <= 0) return data;
        int n = data.Length;
        float[] outArr = new float[n];

        // Construire kernel gaussien
        int kernelSize = radius * 2 + 1;
        float sigma = Mathf.Max(0.5f, radius * 0.5f);
        float twoSigmaSq = 2f * sigma * sigma;
        float[] kernel = new float[kernelSize];
        float sum = 0f;
        for (int k = -radius; k <= radius; k++)
        {
            // The weights follow exp(-k² / 2σ²) with σ = radius / 2 (never below 0.5); for radius
            // 2 that gives σ = 1 and weights 0.14, 0.61, 1, 0.61, 0.14 before normalising.
            float w = Mathf.Exp(-(k * k) / twoSigmaSq);
            kernel[k + radius] = w;
            sum += w;
        }

        // Normaliser le kernel
        for (int k = 0; k < kernelSize; k++) kernel[k] /= sum;

        // Appliquer convolution
        for (int i = 0; i < n; i++)
        {
            float acc = 0f;
            float wsum = 0f;
            for (int k = -radius; k <= radius; k++)
            {
                // Indices past either end are clamped to the edge value, so the first and last
                // columns are not pulled towards zero.
                int idx = Mathf.Clamp(i + k, 0, n - 1);
                float w = kernel[k + radius];
                acc += data[idx] * w;
                wsum += w;
            }
            outArr[i] = (wsum > 0f) ? (acc / wsum) : data[i];
        }

        return outArr;
    }

    public string GetSessionNameWithSpaceInsteadOfUnderscore(string gpxFileName){
        return gpxFileName.Replace("_", " ");
    }
}
