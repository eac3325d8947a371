using UnityEngine;

/// <summary>
/// Attach this script to the "SafeArea" panel inside your Canvas.
/// It adjusts its RectTransform to the device's safe area.
/// </summary>
public class SafeAreaAdjuster : MonoBehaviour
{
    private RectTransform rectTransform;
    private Rect lastSafeArea = Rect.zero;

    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        ApplySafeArea();
    }

    void Update()
    {
        // Checked every frame so rotations or other safe area changes are picked up.
        if (Screen.safeArea != lastSafeArea)
            ApplySafeArea();
    }

    /// <summary>
    /// Sets the RectTransform's anchors/offsets so that it matches the device's safe area.
    /// </summary>
    private void ApplySafeArea()
    {
        lastSafeArea = Screen.safeArea;
        Vector2 anchorMin = lastSafeArea.position;
        Vector2 anchorMax = lastSafeArea.position + lastSafeArea.size;

        // Convert safe area to normalized anchors
        anchorMin.x /= Screen.width;
        anchorMin.y /= Screen.height;
        anchorMax.x /= Screen.width;
        anchorMax.y /= Screen.height;

        // Only anchors change, so the panel matches the safe area only while its offsets stay
        // zero.
        rectTransform.anchorMin = anchorMin;
        rectTransform.anchorMax = anchorMax;
    }
}
