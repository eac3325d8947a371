/*
 * Sets which navigation buttons this scene shows, based on the scene the Navigation object says
 * came before, and wires them up. Start finds Navigation and picks which of the two buttons to
 * activate. Back returns to the previous scene, and the other button loads scene index 0.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class BLESelectorNavButtons : MonoBehaviour
{
    public Button backButton;
    public Button toPlayerSelectorButton;

    private Navigation navigationManager;

    void Start()
    {
        navigationManager = FindObjectOfType<Navigation>();

        // retour
        string previousScene = navigationManager.previousScene;
        // A null previous scene counts the same as "Player Selector". Any scene name not listed
        // here hides both buttons.
        switch (previousScene)
        {
            case null:
            case "Player Selector":
                backButton.gameObject.SetActive(false);
                toPlayerSelectorButton.gameObject.SetActive(true);
                break;
            case "Session Selector":
            case "Endless Session":
                backButton.gameObject.SetActive(true);
                toPlayerSelectorButton.gameObject.SetActive(false);
                break;
            default:
                backButton.gameObject.SetActive(false);
                toPlayerSelectorButton.gameObject.SetActive(false);
                break;
        }

        // The listeners are added even when a button is hidden, so they work if it is shown later.
        backButton.onClick.AddListener(() => navigationManager.GoToPreviousScene());
        toPlayerSelectorButton.onClick.AddListener(() => navigationManager.GoToScene(0));
    }
}
