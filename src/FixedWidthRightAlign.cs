using UnityEngine;

/// <summary>
/// Script qui aligne le panel à gauche et lui donne la plus grande largeur fixe
/// qui tient dans son parent parmi des tailles pré-définies (ici 820, 1090, 1360 ou 1630).
/// On utilise un LateUpdate pour tenir compte de la taille calculée par le LayoutGroup.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class FixedWidthRightAlign : MonoBehaviour
{
    // Les tailles fixes possibles pour le panel
    private float[] possibleWidths = { 1630f, 1360f, 1090f, 820f };

    private RectTransform rectTransform;

    private void Awake()
    {
        // Awake pins the left edge once, so the width set later grows to the right from x = 0.
        rectTransform = GetComponent<RectTransform>();

        // Ancre à gauche
        rectTransform.anchorMin = new Vector2(0, rectTransform.anchorMin.y);
        rectTransform.anchorMax = new Vector2(0, rectTransform.anchorMax.y);
        // Pivot à gauche
        rectTransform.pivot = new Vector2(0, rectTransform.pivot.y);
        rectTransform.anchoredPosition = new Vector2(0, rectTransform.anchoredPosition.y);
    }

    private void LateUpdate()
    {
        // Récupère la largeur actuelle du parent (après LayoutGroup)
        float parentWidth = ((RectTransform)transform.parent).rect.width;

        // Trouver la plus grande taille fixe inférieure ou égale à parentWidth
        float bestFit = 0f;
        // The list order does not matter, because the largest fitting value wins. For example, a
        // parent of 1200 gives 1090.
        foreach (float size in possibleWidths)
        {
            if (size <= parentWidth && size > bestFit)
                bestFit = size;
        }

        // Appliquer la taille trouvée
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, bestFit);
    }
}
