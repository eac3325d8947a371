// Scene "Session Selector": the FTP field and next button, the menu (workouts, summit, free ride,
// built-in workouts), the four online workout tabs with the error and demo panels, the built-in
// list, and the session-card prefab. The summit panel's SummitSelector is built by SummitSelectorIn.
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneKit;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>Puts the SummitSelector and its cards into the summit panel (the summit scene's part).</summary>
        static partial void SummitSelectorIn(GameObject summitPanel);

        static void SessionSelectorScene()
        {
            Common();
            GameObject canvas = Obj("Canvas");
            // global:: names the SessionSelector type of the global namespace; like the nav
            // component, it is not woken until this builder returns, so every reference set below
            // is ready for its Awake.
            var selector = canvas.AddComponent<global::SessionSelector>();
            var nav = canvas.AddComponent<SessionSelectorNavButton>();

            selector.SETitle = Text("Title", canvas.transform);
            selector.myFTPTitle = Text("FTPTitle", canvas.transform);
            selector.FTPinput = Input("FTPInput", canvas.transform);
            selector.myFTPPlaceholder = Text("Placeholder", selector.FTPinput.transform);
            // The placeholder text is made as a child of the input and then set as its placeholder
            // graphic, so the input shows it while empty; the input then accepts integers only.
            selector.FTPinput.placeholder = selector.myFTPPlaceholder;
            selector.FTPinput.contentType = TMPro.TMP_InputField.ContentType.IntegerNumber;
            // One button serves both components: SessionSelector and the nav component hold the
            // same NextButton.
            selector.nextScene = nav.nextScene = Btn("NextButton", canvas.transform);
            nav.exitButton = Btn("ExitButton", canvas.transform);
            nav.toPlayerSelectorButton = Btn("PlayerSelectorButton", canvas.transform);
            nav.toBLEManagementButton = Btn("BLEButton", canvas.transform);
            nav.userAccount = Btn("AccountButton", canvas.transform);
            nav.admin = Btn("AdminButton", canvas.transform);

            // The menu and the three panels below (Workouts, Summit, Offline) are siblings under
            // the canvas, each panel with its own BackButton, and each is handed to
            // SessionSelector as a GameObject field.
            GameObject menu = selector.MenuGO = Obj("Menu", canvas.transform);
            selector.ftpWorkoutButton = Btn("WorkoutsButton", menu.transform, "Séances");
            selector.summitWorkoutButton = Btn("SummitButton", menu.transform, "Sommets");
            selector.freerideWorkoutButton = Btn("FreeRideButton", menu.transform, "Free ride");
            selector.offlineWorkoutButton = Btn("OfflineButton", menu.transform, "Séances hors ligne");

            GameObject workouts = selector.ftpWorkoutGO = Obj("Workouts", canvas.transform);
            selector.ftpWorkoutBackButton = Btn("BackButton", workouts.transform);
            // The first tab is named Anaerobie in the scene but goes into onlineTabButton, and its
            // panel into onlineTabSessions with contentTransform; the other three tabs use fields
            // named after them.
            selector.onlineTabButton = Btn("AnaerobieTab", workouts.transform, "Anaérobie");
            selector.powerTabButton = Btn("PuissanceTab", workouts.transform, "Puissance");
            selector.seuilTabButton = Btn("SeuilTab", workouts.transform, "Seuil");
            selector.enduranceTabButton = Btn("EnduranceTab", workouts.transform, "Endurance");
            // Every tab panel has its own child named Content, so the four Content transforms
            // share one name and are told apart only by their parent.
            selector.onlineTabSessions = Obj("AnaerobieSessions", workouts.transform);
            selector.contentTransform = Obj("Content", selector.onlineTabSessions.transform).transform;
            selector.powerTabSessions = Obj("PuissanceSessions", workouts.transform);
            selector.powerContentTransform = Obj("Content", selector.powerTabSessions.transform).transform;
            selector.seuilTabSessions = Obj("SeuilSessions", workouts.transform);
            selector.seuilContentTransform = Obj("Content", selector.seuilTabSessions.transform).transform;
            selector.enduranceTabSessions = Obj("EnduranceSessions", workouts.transform);
            selector.enduranceContentTransform = Obj("Content", selector.enduranceTabSessions.transform).transform;
            // The error and demo panels are siblings of the tab panels inside Workouts; each
            // carries a button named OfflineButton, as the menu does, so that name repeats under
            // different parents.
            GameObject error = selector.onlineTabError = Obj("Error", workouts.transform);
            selector.onlineTabErrorText = Text("Text", error.transform);
            selector.onlineTabErrorButton = Btn("OfflineButton", error.transform);
            GameObject demo = selector.demoText = Obj("Demo", workouts.transform);
            selector.demoText1 = Text("Text1", demo.transform);
            selector.demoText2 = Text("Text2", demo.transform);
            selector.createAccountButton = Btn("CreateAccountButton", demo.transform);
            selector.demoText3 = Text("Text3", demo.transform);
            selector.displayOfflineSessionsButton = Btn("OfflineButton", demo.transform);

            GameObject summit = selector.summitGO = Obj("Summit", canvas.transform);
            selector.summitWorkoutBackButton = Btn("BackButton", summit.transform);
            // As a partial void method, SummitSelectorIn does something only where a part of
            // Scenes gives it a body; it is called after the summit back button already exists.
            SummitSelectorIn(summit);

            GameObject offline = selector.offlineGO = Obj("Offline", canvas.transform);
            selector.offlineWorkoutBackButton = Btn("BackButton", offline.transform);
            // Offline cards have no tab panel: their Content sits directly under Offline.
            selector.offlineContentTransform = Obj("Content", offline.transform).transform;

            // The session-card template is built after all the panels and handed over as
            // buttonPrefab, the last field set before Wire.
            selector.buttonPrefab = SessionCard();
            Wire(canvas);
        }

        /// <summary>A workout card: texts name, sub-category, duration, description in that order,
        /// the premium badge, the type card and the chart.</summary>
        static GameObject SessionCard()
        {
            GameObject card = Prefab("SessionCard");
            card.AddComponent<Image>();
            GameObject top = Obj("Top", card.transform);
            Text("Name", top.transform);
            Obj("Premium", top.transform).AddComponent<Image>();
            // TypeCard sits inside a Second object made on the spot, and Duration is parented
            // through typeCard.transform.parent, so it becomes a sibling of TypeCard under Second
            // rather than its child.
            GameObject typeCard = Obj("TypeCard", Obj("Second", card.transform).transform);
            Obj("back", typeCard.transform).AddComponent<Image>();
            Text("Type", typeCard.transform);
            Text("Duration", typeCard.transform.parent);
            Text("Description", card.transform);
            Obj("Chart", card.transform);
            card.AddComponent<Button>();
            return card;
        }
    }
}
