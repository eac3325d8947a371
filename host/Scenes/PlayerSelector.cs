// Scene "Player Selector": the saved players, the language popup and the skip-player popup.
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneKit;

namespace Host
{
    public static partial class Scenes
    {
        static void PlayerSelector()
        {
            Common();
            GameObject canvas = Obj("Canvas");
            var players = canvas.AddComponent<PlayersManager>();
            var nav = canvas.AddComponent<PlayersSelectorsNavButton>();

            // One player row is built once as a template with an Image, the Name and FTP texts and
            // a Button, and handed to PlayersManager as playerButtonPrefab; this builder itself
            // puts no rows under Players.
            GameObject item = Prefab("PlayerButton");
            item.AddComponent<Image>();
            Text("Name", item.transform);
            Text("FTP", item.transform);
            item.AddComponent<Button>();
            players.playerButtonPrefab = item;
            players.content = Obj("Players", canvas.transform).transform;
            players.errorText = Text("ErrorText", canvas.transform);
            // The error text is hidden from the start, so the scene opens with no error showing.
            players.errorText.gameObject.SetActive(false);

            players.languageButton = Btn("LanguageButton", canvas.transform);
            Obj("Flag", players.languageButton.transform).AddComponent<Image>();
            GameObject popup = Obj("LanguagesPopup", canvas.transform);
            players.languagesPopup = popup;
            // The language buttons carry fixed labels, each language written in its own spelling.
            players.frenchButton = Btn("French", popup.transform, "Français");
            players.englishButton = Btn("English", popup.transform, "English");
            players.closeLanguagePopupButton = Btn("Close", popup.transform);

            nav.exitButton = Btn("ExitButton", canvas.transform);
            // The exit button belongs to the nav component, but its label text goes to
            // PlayersManager, so the two components share that one button.
            players.exitGameButtonText = nav.exitButton.GetComponentInChildren<TMPro.TextMeshProUGUI>();
            players.addPlayerButton = Btn("AddPlayerButton", canvas.transform, "+");
            players.skipPlayerButton = Btn("SkipPlayerButton", canvas.transform);
            players.skipPlayerButtonText = players.skipPlayerButton.GetComponentInChildren<TMPro.TextMeshProUGUI>();

            // The skip-player popup hangs from the canvas like the language popup, and its Close,
            // Confirm and Cancel buttons all go to PlayersManager rather than to the nav
            // component.
            GameObject skip = Obj("SkipPlayerPopup", canvas.transform);
            players.skipPlayerPopup = skip;
            players.skipPlayerTitle = Text("Title", skip.transform);
            players.skipPlayerDescription = Text("Description", skip.transform);
            players.skipPlayerPopUpCloseButton = Btn("Close", skip.transform);
            players.skipPlayerConfirmation = Btn("Confirm", skip.transform);
            players.skipPlayerCancellation = Btn("Cancel", skip.transform);
            Wire(canvas);
        }
    }
}
