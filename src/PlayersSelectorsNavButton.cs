/*
 * Shows the exit button on the player selector and makes it quit the game through Navigation.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class PlayersSelectorsNavButton : MonoBehaviour
{
    public Button exitButton;
    private Navigation navigationManager;

    void Start()
    {
        navigationManager = FindObjectOfType<Navigation>();
        exitButton.gameObject.SetActive(true);
        exitButton.onClick.AddListener(OnExitButtonClicked);
    }
    
    /// <summary>
    /// Looks up Navigation in Start, so a click before Start has run has nothing to call.
    /// </summary>
    private void OnExitButtonClicked()
    {
        navigationManager.QuitGame();
    }
}
