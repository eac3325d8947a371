using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class GraphDrawer : MonoBehaviour
{
    [SerializeField] private RectTransform graphContainer;
    [SerializeField] private GameObject rectanglePrefab;
    [SerializeField] private float graphWidth = 600f;
    [SerializeField] private float graphHeight = 200f;

    /// <summary>
    /// Met à jour les composants si besoin
    /// </summary>
    private void InitializeComponents()
    {
        if (graphContainer == null)
        {
            graphContainer = GetComponent<RectTransform>();
            if (graphContainer == null)
            {
                Debug.LogWarning("GraphDrawer - ⚠️ Aucun RectTransform trouvé, création d'un conteneur par défaut");
                // The fallback container is a child of this object, with a zero-size default rect
                // until it is laid out.
                GameObject container = new GameObject("GraphContainer", typeof(RectTransform));
                container.transform.SetParent(transform, false);
                graphContainer = container.GetComponent<RectTransform>();
            }
        }

        if (rectanglePrefab == null)
        {
            Debug.LogWarning("GraphDrawer - ⚠️ Aucun rectanglePrefab assigné, création d'un prefab par défaut");
            rectanglePrefab = CreateDefaultRectanglePrefab();
        }
    }

    /// <summary>
    /// Crée un prefab simple de rectangle si rien n'est assigné
    /// </summary>
    private GameObject CreateDefaultRectanglePrefab()
    {
        // CanvasRenderer and Image are needed for the bar to render and be tinted.
        GameObject prefab = new GameObject("RectanglePrefab", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
        prefab.GetComponent<Image>().color = Color.white;
        return prefab;
    }

    /// <summary>
    /// Génère le graphique en fonction de l'API et du conteneur UI.
    /// </summary>
    /// <param name="intervals">Liste des intervalles provenant de l'API.</param>
    /// <param name="container">Container Unity pour l'affichage du graphique.</param>
    public void DrawFromAPI(List<SessionIntervalData> intervals, RectTransform container)
    {
        // On met à jour le graphContainer pour qu'il soit le container passé en argument
        graphContainer = container;

        // Vérification/Initialisation des composants (si rectanglePrefab est null par exemple)
        if (rectanglePrefab == null)
        {
            InitializeComponents();
        }

        // Clearing runs before the empty-input check, so a null or empty list leaves the container
        // blank rather than showing the previous chart.
        ClearGraph();

        if (intervals == null || intervals.Count == 0)
        {
            Debug.LogWarning("GraphDrawer - ⚠️ Aucun interval fourni");
            return;
        }

        float totalDuration = 0f;
        foreach (var interval in intervals)
        {
            totalDuration += interval.duration;
        }

        float currentX = 0f;
        foreach (var interval in intervals)
        {
            float xMin = currentX;
            // Each bar's horizontal anchors are its share of the total duration, so bars sit side
            // by side across the full container width. For example, durations 60 and 180 give
            // spans 0–0.25 and 0.25–1.
            float xMax = currentX + (interval.duration / totalDuration);
            float yMin = 0f;  // Commence toujours à 0
            // On prend la résistance moins 0.2 puis on divise par 2
            float yMax = (interval.resistance - 0.2f) / 2f;

            // Colour is chosen from the raw resistance, not from the scaled height.
            Color customColor = GetColorFromPercentage(interval.resistance);

            var rectObject = Instantiate(rectanglePrefab, graphContainer);
            var rectTransform = rectObject.GetComponent<RectTransform>();

            rectTransform.anchorMin = new Vector2(xMin, yMin);
            rectTransform.anchorMax = new Vector2(xMax, yMax);
            // Zero offsets make the bar follow its anchors exactly, so its size comes only from
            // the fractions above.
            rectTransform.offsetMin = Vector2.zero;
            rectTransform.offsetMax = Vector2.zero;
            rectObject.GetComponent<Image>().color = customColor;

            currentX = xMax;
        }
    }

    /// <summary>
    /// Supprime tous les enfants du conteneur pour éviter les doublons
    /// lorsque l'on régénère le graphique.
    /// </summary>
    private void ClearGraph()
    {
        // Iterating backwards keeps the remaining indices valid as children are removed.
        for (int i = graphContainer.childCount - 1; i >= 0; i--)
        {
            // Destroy would defer removal to the end of the frame, so old bars would still count
            // as children while the new ones are added.
            DestroyImmediate(graphContainer.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Détermine la couleur de la case en fonction de la résistance.
    /// </summary>
    public Color GetColorFromPercentage(float percentage)
    {
        // Negative resistance and Z1
        if (percentage < 0.55f)
            return new Color32(168, 230, 163, 255);

        // Z2
        if (percentage < 0.75f)
            return new Color32(76, 175, 80, 255);

        // Z3
        if (percentage < 0.9f)
            return new Color32(255, 235, 59, 255);

        // Z4
        if (percentage < 1.05f)
            return new Color32(255, 167, 38, 255);

        // Z5
        if (percentage < 1.2f)
            return new Color32(251, 140, 0, 255);

        // Z6
        if (percentage < 1.5f)
            return new Color32(244, 67, 54, 255);

        // Z7
        return new Color32(183, 28, 28, 255);
    }

}
