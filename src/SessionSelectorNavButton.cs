/*
 * Wires the session selector's navigation buttons to the scene's Navigation object: exit quits the
 * game, each other button loads a scene by index, and in demo mode the user-account button is
 * hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class SessionSelectorNavButton : MonoBehaviour
{
    public Button exitButton;
    public Button toPlayerSelectorButton;
    public Button toBLEManagementButton;
    public Button nextScene;
    public Button userAccount;
	public Button admin;
    private Navigation navigationManager;

    void Start()
    {
        navigationManager = FindObjectOfType<Navigation>();
        // Hiding only deactivates the button; its click listener is still added below.
        if (navigationManager.isDemo)
        {
            userAccount.gameObject.SetActive(false);
        }
        exitButton.onClick.AddListener(() => navigationManager.QuitGame());
        toPlayerSelectorButton.onClick.AddListener(() => navigationManager.GoToScene(0));
        toBLEManagementButton.onClick.AddListener(() => navigationManager.GoToScene(3));
        userAccount.onClick.AddListener(() => navigationManager.GoToScene(6));
        nextScene.onClick.AddListener(() => navigationManager.GoToScene(5));
		admin.onClick.AddListener(() => navigationManager.GoToScene(7));
    }
}
