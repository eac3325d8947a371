// Scene "User Account": the current player's name, e-mail and FTP, the remove and delete popups,
// the language popup, back and logout (UserAccountNavButtons) and the Strava link.
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneKit;

namespace Host
{
    public static partial class Scenes
    {
        static void UserAccount()
        {
            Common();
            GameObject canvas = Obj("Canvas");
            var account = canvas.AddComponent<UserAccount>();
            var nav = canvas.AddComponent<UserAccountNavButtons>();
            // c is only a short name for the canvas transform, the parent of everything outside
            // the popups.
            Transform c = canvas.transform;

            // The labels and values that follow are flat siblings under the canvas, each label
            // made just before its value.
            account.title = Text("Title", c);
            // Back and Logout go to the nav component while their neighbours go to UserAccount;
            // the logout label is still handed to UserAccount.
            nav.backButton = Btn("Back", c);
            account.userInfoTitle = Text("UserInfoTitle", c);
            account.nameLabel = Text("NameLabel", c);
            account.userNameText = Text("Name", c);
            account.emailLabel = Text("EmailLabel", c);
            account.emailText = Text("Email", c);
            account.ftpLabel = Text("FtpLabel", c);
            account.ftpText = Text("FTP", c);
            account.removePlayerLabel = Text("RemoveLabel", c);
            account.playerRemoveButton = Btn("Remove", c);
            account.deletePlayerLabel = Text("DeleteLabel", c);
            account.playerDeletionButton = Btn("Delete", c);

            account.appConnexionTitle = Text("AppsTitle", c);
            // Strava is a third component on the same canvas, given only its own button and that
            // button's label.
            var strava = canvas.AddComponent<Strava>();
            strava.authButton = Btn("StravaButton", c);
            strava.authButtonText = strava.authButton.GetComponentInChildren<TextMeshProUGUI>();
            account.devName = Text("Editor", c);
            nav.logoutButton = Btn("Logout", c);
            account.logoutButtonText = nav.logoutButton.GetComponentInChildren<TextMeshProUGUI>();

            account.languageButton = Btn("LanguageButton", c);
            Obj("Flag", account.languageButton.transform).AddComponent<Image>();
            // Each popup is made by passing false to Obj and assigned to its UserAccount field
            // inside the parentheses, so its transform can then parent the popup's children.
            Transform lang = (account.languagesPopup = Obj("LanguagesPopup", c, false)).transform;
            account.frenchButton = Btn("French", lang, "Français");
            account.englishButton = Btn("English", lang, "English");
            account.closeLanguagePopupButton = Btn("Close", lang);

            // The remove and delete popups are built alike, each with a title, a text and Close,
            // Confirm and Cancel buttons, and differ only in the fields they fill.
            Transform remove = (account.removePopup = Obj("RemovePopup", c, false)).transform;
            account.removePlayerTitle = Text("Title", remove);
            account.removePopupText = Text("Text", remove);
            account.removePlayerPopUpCloseButton = Btn("Close", remove);
            account.removePlayerConfirmation = Btn("Confirm", remove);
            account.removePlayerCancellation = Btn("Cancel", remove);

            Transform delete = (account.deletePopup = Obj("DeletePopup", c, false)).transform;
            account.deletePlayerTitle = Text("Title", delete);
            account.deletePopupText = Text("Text", delete);
            account.deletePlayerPopUpCloseButton = Btn("Close", delete);
            account.deletePlayerConfirmation = Btn("Confirm", delete);
            account.deletePlayerCancellation = Btn("Cancel", delete);
            Wire(canvas);
        }
    }
}
