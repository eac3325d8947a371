/*
 * Shows one panel at a time from a list and lets buttons switch between them, giving the active
 * button its own colors and font style. Awake binds each button to its index once. Each time the
 * component is enabled, the default tab is selected again, so a tab chosen earlier is not kept
 * across a disable and enable. Buttons and panels pair by index, and when the lists differ in
 * length the shorter count bounds the selectable index.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Generic component that toggles between a list of panels (tabs) using a list of buttons.
/// Intended to be reusable for any GameObject hierarchy that needs simple tab navigation.
/// </summary>
public class TabSelector : MonoBehaviour
{
    #region Inspector
    [Header("Configuration")]
    public List<Button> tabButtons = new List<Button>();
    public List<GameObject> tabPanels = new List<GameObject>();

    /// <summary>
    /// When on, listeners already added by code to these buttons are removed before the tab
    /// listener is added.
    /// </summary>
    [Tooltip("Remove any existing listeners on provided buttons when wiring up")]
    public bool clearExistingButtonListeners = true;

    /// <summary>
    /// Clamped into the valid range when applied, so an out-of-range value selects the first or
    /// last tab.
    /// </summary>
    [Tooltip("Index selected when the component becomes enabled")]
    public int defaultTabIndex = 0;

    [Header("Styling")]
    public bool applyButtonStyling = true;
    public Color activeButtonColor = new Color32(64, 100, 239, 255); // #4064EF
    public Color inactiveButtonColor = new Color(1f, 1f, 1f, 0f);     // White @ 0% alpha
    public Color activeTextColor = Color.white;
    public Color inactiveTextColor = Color.black;
    public FontStyles activeFontStyle = FontStyles.Bold;
    public FontStyles inactiveFontStyle;
    #endregion

    #region State
    /// <summary>
    /// Stays -1 until a selection succeeds, including when the configuration is invalid.
    /// </summary>
    int currentTabIndex = -1;
    #endregion

    #region Lifecycle
    void Awake()
    {
        WireButtonListeners();
    }

    void OnEnable()
    {
        Initialize(defaultTabIndex);
    }
    #endregion

    #region Public API
    /// <summary>
    /// Select the tab located at the provided index.
    /// </summary>
    public void Initialize(int initialIndex)
    {
        if (!HasValidConfiguration()) return;

        int safeCount = Mathf.Min(tabButtons.Count, tabPanels.Count);
        // Example: 3 buttons and 2 panels give a count of 2, so an index of 5 becomes 1 and -1
        // becomes 0; the configuration check ensures the count is at least 1 here.
        int safeIndex = Mathf.Clamp(initialIndex, 0, safeCount - 1);
        SelectTab(safeIndex);
    }
    #endregion

    #region Private
    void WireButtonListeners()
    {
        if (tabButtons == null) return;

        for (int i = 0; i < tabButtons.Count; i++)
        {
            Button button = tabButtons[i];
            if (button == null) continue;

            if (clearExistingButtonListeners)
            {
                button.onClick.RemoveAllListeners();
            }

            // Copying the loop variable gives each lambda its own index rather than one shared
            // variable.
            int index = i;
            // With more buttons than panels, an extra button's index is clamped in SelectTab: with
            // 3 buttons and 2 panels, the third button shows panel 1 and the second button gets
            // the active style.
            button.onClick.AddListener(() => SelectTab(index));
        }
    }

    public void SelectTab(int index)
    {
        if (!HasValidConfiguration()) return;

        int count = Mathf.Min(tabButtons.Count, tabPanels.Count);
        if (count == 0) return;

        int safeIndex = Mathf.Clamp(index, 0, count - 1);

        // Toggle panels
        for (int i = 0; i < tabPanels.Count; i++)
        {
            // Looping over every panel, not the shared count, also hides panels beyond the button
            // count, since their index never equals the clamped one.
            GameObject panel = tabPanels[i];
            if (panel == null) continue;
            panel.SetActive(i == safeIndex);
        }

        // Toggle button styling
        if (applyButtonStyling)
        {
            // Buttons beyond the panel count likewise always get the inactive style.
            for (int i = 0; i < tabButtons.Count; i++)
            {
                Button button = tabButtons[i];
                if (button == null) continue;

                var img = button.GetComponent<Image>();
                if (img != null) img.color = (i == safeIndex) ? activeButtonColor : inactiveButtonColor;

                var txt = button.GetComponentInChildren<TextMeshProUGUI>();
                if (txt != null)
                {
                    txt.color = (i == safeIndex) ? activeTextColor : inactiveTextColor;
                    txt.fontStyle = (i == safeIndex) ? activeFontStyle : inactiveFontStyle;
                }
            }
        }

        // Stores the clamped index, which may differ from the one requested.
        currentTabIndex = safeIndex;
    }

    public int GetCurrentTabIndex() => currentTabIndex;

    bool HasValidConfiguration()
    {
        if (tabButtons == null || tabPanels == null)
        {
            Debug.LogWarning("TabSelector - Configuration lists are not assigned.");
            return false;
        }

        if (tabButtons.Count == 0 || tabPanels.Count == 0)
        {
            Debug.LogWarning("TabSelector - Configure at least one button and one panel.");
            return false;
        }

        // A length mismatch only warns and still counts as valid; the warning repeats on every
        // selection.
        if (tabButtons.Count != tabPanels.Count)
        {
            Debug.LogWarning($"TabSelector - Button count ({tabButtons.Count}) differs from panel count ({tabPanels.Count}). Using the smallest count.");
        }

        return true;
    }
    #endregion
}
