using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Back and logout buttons for the account screen; logout goes to scene 0.
/// </summary>
public class UserAccountNavButtons : MonoBehaviour
{
    public Button backButton;
    public Button logoutButton;

    // Référence à l'objet Navigation qui gère les transitions de scène
    private Navigation navigationManager;
    // Start is called before the first frame update
    void Start()
    {
        //Cibler l'objet Navigation dans la scène
        navigationManager = FindObjectOfType<Navigation>();

        // Bouton Back
        backButton.onClick.AddListener(OnBackButtonClicked);

        // Bouton logout
        logoutButton.onClick.AddListener(() => navigationManager.GoToScene(0));
    }

    //Méthode pour aller vers la scène précédente si le bouton back est appuyé
    void OnBackButtonClicked()
    {
        // Goes back to the scene that Navigation records as previous, not to a fixed index.
        navigationManager.GoToPreviousScene();
    }
}
