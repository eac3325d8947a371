/*
 * Drives the account screen. Start caches the current player from PlayersDataManager, fills the
 * name, email and FTP fields, writes every label from LocalizationManager and wires the buttons.
 * Remove and delete each open a confirmation popup. Confirming removes the player locally, delete
 * also asks the API, and then the screen goes to scene 0. The language popup switches
 * LocalizationManager's language and then rewrites the labels and the language button.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class UserAccount : MonoBehaviour
{
    /// <summary>
    /// PopulateUI fills these fields from the current player; the two buttons open the remove and
    /// delete popups.
    /// </summary>
    [Header("UI - User Infos")]
    public TextMeshProUGUI userNameText;
    public TextMeshProUGUI emailText;
    public TextMeshProUGUI ftpText;
    public Button playerRemoveButton;
    public Button playerDeletionButton;


    [Header("Remove Player Popup")]
    public GameObject removePopup;
    public TextMeshProUGUI removePlayerTitle;
    public TextMeshProUGUI removePopupText;
    public Button removePlayerPopUpCloseButton;
    public Button removePlayerConfirmation;
    public Button removePlayerCancellation;

    [Header("Delete Player Popup")]
    public GameObject deletePopup;
    public TextMeshProUGUI deletePlayerTitle;
    public TextMeshProUGUI deletePopupText;
    public Button deletePlayerPopUpCloseButton;
    public Button deletePlayerConfirmation;
    public Button deletePlayerCancellation;

    [Header("Language")]
    public Button languageButton;
    public GameObject languagesPopup;
    public Button frenchButton;
    public Button englishButton;
    public Button closeLanguagePopupButton;


    [Header("Trads")]
    public TextMeshProUGUI title;
    public TextMeshProUGUI userInfoTitle;
    public TextMeshProUGUI nameLabel;
    public TextMeshProUGUI emailLabel;
    public TextMeshProUGUI ftpLabel;
    public TextMeshProUGUI removePlayerLabel;
    public TextMeshProUGUI deletePlayerLabel;
    public TextMeshProUGUI appConnexionTitle;
    public TextMeshProUGUI devName;
    public TextMeshProUGUI logoutButtonText;

    private Navigation navigationManager;
    /// <summary>
    /// Read once in Start, so later changes to the current player are not shown until the scene
    /// starts again.
    /// </summary>
    private Player currentPlayer;


    // Start is called before the first frame update
    void Start()
    {
        navigationManager = FindObjectOfType<Navigation>();
        // Both popups start hidden, whatever their state in the scene.
        removePopup.SetActive(false);
        deletePopup.SetActive(false);

        // Utiliser le joueur actuel
        if (PlayersDataManager.Instance != null)
        {
            // When PlayersDataManager is missing, currentPlayer stays null; PopulateUI,
            // UpdateTextWithLocalized and both confirmations cope with that.
            currentPlayer = PlayersDataManager.Instance.GetCurrentPlayer();
        }

        // Both calls run after currentPlayer is set because both read it; the popup texts embed
        // its name.
        PopulateUI();
        UpdateTextWithLocalized();
        playerRemoveButton.onClick.AddListener(OnRemovePlayerClic);
        playerDeletionButton.onClick.AddListener(OnDeletePlayerClic);

        removePlayerPopUpCloseButton.onClick.AddListener(ClosePopups);
        removePlayerConfirmation.onClick.AddListener(RemovePlayerConfirmation);
        removePlayerCancellation.onClick.AddListener(ClosePopups);

        deletePlayerPopUpCloseButton.onClick.AddListener(ClosePopups);
        deletePlayerConfirmation.onClick.AddListener(DeletePlayerConfirmation);
        deletePlayerCancellation.onClick.AddListener(ClosePopups);

        UpdateLanguageButton();
        languageButton.onClick.AddListener(OnLanguageButtonClic);
        // These codes must match the cases in UpdateLanguageButton for the flag and label to
        // update.
        frenchButton.onClick.AddListener(() => OnSelectedLanguageButtonClic("fr"));
        englishButton.onClick.AddListener(() => OnSelectedLanguageButtonClic("en"));
        closeLanguagePopupButton.onClick.AddListener(CloseLanguagePopup);

    }


    private void PopulateUI()
    {
        // With no current player every field shows "-"; each text is null-checked on its own, so a
        // missing reference is skipped.
        if (currentPlayer == null)
        {
            if (userNameText != null)
            {
                userNameText.text = "-";
            }

            if (emailText != null)
            {
                emailText.text = "-";
            }

            if (ftpText != null)
            {
                ftpText.text = "-";
            }

            return;
        }

        if (userNameText != null)
        {
            userNameText.text = currentPlayer.Name;
        }

        if (emailText != null)
        {
            emailText.text = currentPlayer.Email;
        }

        if (ftpText != null)
        {
            // For example, an FTP of 250 shows as "250 W".
            ftpText.text = $"{currentPlayer.FTP} W";
        }

    }

    private void OnRemovePlayerClic()
    {
        removePopup.SetActive(true);
    }

    /// <summary>
    /// Removes only the local entry, matched by email, and leaves the server account alone; a null
    /// player passes a null email. Navigation follows right away.
    /// </summary>
    private void RemovePlayerConfirmation()
    {
        // Supprimer le joueur
        PlayersDataManager.Instance.RemovePlayer(currentPlayer?.Email);

        // Aller vers l'authentification
        navigationManager.GoToScene(0);
    }

    private void OnDeletePlayerClic()
    {
        deletePopup.SetActive(true);
    }

    /// <summary>
    /// Sends the API deletion with the player's token, removes the local entry, then goes to scene
    /// 0 without waiting for the API result.
    /// </summary>
    private void DeletePlayerConfirmation()
    {
        // Supprimer le joueur
        PlayersDataManager.Instance.DeletePlayer(currentPlayer?.Email, currentPlayer?.AuthToken);

        // Aller vers l'authentification
        navigationManager.GoToScene(0);
    }

    /// <summary>
    /// Expects a child named "Flag" holding an Image, and loads flags from Resources/Languages. A
    /// language other than "fr" or "en" leaves the text and flag unchanged.
    /// </summary>
    private void UpdateLanguageButton()
    {
        Image flag = languageButton.transform.Find("Flag").GetComponent<Image>();
        TextMeshProUGUI languageButtonText = languageButton.GetComponentInChildren<TextMeshProUGUI>();

        switch (LocalizationManager.Instance.GetCurrentLanguage())
        {
            case "fr":
                languageButtonText.text = LocalizationManager.Instance.GetLocalizedValue("language_fr");
                flag.sprite = Resources.Load<Sprite>("Languages/FR_Flag");
                break;

            case "en":
                languageButtonText.text = LocalizationManager.Instance.GetLocalizedValue("language_en");
                flag.sprite = Resources.Load<Sprite>("Languages/EN_Flag");
                break;
        }
    }

    private void OnLanguageButtonClic()
    {
        languagesPopup.SetActive(true);
    }

    private void CloseLanguagePopup()
    {
        languagesPopup.SetActive(false);
    }

    private void OnSelectedLanguageButtonClic(string language)
    {
        // The language is changed first so that the refresh below reads values in the new
        // language.
        LocalizationManager.Instance.ChangeLanguage(language);
        CloseLanguagePopup();
        UpdateTextWithLocalized();
        UpdateLanguageButton();
    }

    /// <summary>
    /// Shared by the close and cancel buttons of both popups, so it hides both at once.
    /// </summary>
    private void ClosePopups()
    {
        removePopup.SetActive(false);
        deletePopup.SetActive(false);
    }

    /// <summary>
    /// GetComponentInChildren also checks the object itself, so on a TextMeshProUGUI field it
    /// returns that same component, while on the buttons it finds the label child.
    /// </summary>
    private void UpdateTextWithLocalized()
    {
        title.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("as_title");
        userInfoTitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("as_user_info_title");
        nameLabel.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("name");
        emailLabel.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("email");
        ftpLabel.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("ftp");
        removePlayerLabel.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("as_remove_label");
        playerRemoveButton.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("as_remove_button");

        deletePlayerLabel.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("as_delete_label");
        playerDeletionButton.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("as_delete_button");

        appConnexionTitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("as_apps_title");
        devName.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("editor");
        logoutButtonText.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("logout_button");

        removePlayerTitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("as_remove_popup_title");
        // Built as text_1, a space, the player's name, a space and text_2; with no current player
        // the name is empty and two spaces remain between the parts.
        removePopupText.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("as_remove_popup_text_1") + " " + currentPlayer?.Name + " " + LocalizationManager.Instance.GetLocalizedValue("as_remove_popup_text_2");
        removePlayerCancellation.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("cancel_button");
        removePlayerConfirmation.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("as_remove_popup_confirm");

        deletePlayerTitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("as_delete_popup_title");
        deletePopupText.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("as_delete_popup_text_1") + " " + currentPlayer?.Name + " " + LocalizationManager.Instance.GetLocalizedValue("as_delete_popup_text_2");
        deletePlayerCancellation.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("cancel_button");
        deletePlayerConfirmation.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("as_delete_popup_confirm");
    }
}
