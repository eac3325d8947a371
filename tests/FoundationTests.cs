// Issue 2: the start on Player Selector, the language switch, exit and the generic UI scripts.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.TestKit;

namespace Tests
{
    public class FoundationTests
    {
        [Fact]
        public void WithNoPlayersTheGameGoesToPlayerCreation()
        {
            // With no saved players, loading Player Selector must move straight to Player Creation
            // 2 and still leave a players.json in the data directory.
            Fresh();
            Load("Player Selector");
            Assert.Equal("Player Creation 2", Scene);
            Assert.True(File.Exists(Path.Combine(DataDir, "players.json")));
        }

        [Fact]
        public void SavedPlayersAreListedWithTheirFtp()
        {
            Fresh();
            // Two riders are saved, so the list should build one PlayerButton clone per rider.
            SavePlayers(Rider("Alice", "alice@example.org"), Rider("Bob", "bob@example.org"));
            Load("Player Selector");
            List<string> screen = Screen();
            Assert.Equal("Player Selector", Scene);
            // Screen() names the second instance of an element with the same name by adding "#2",
            // so the two clones can be told apart by path.
            Assert.Contains("text Canvas/Players/PlayerButton(Clone)/Name: Alice", screen);
            Assert.Contains("text Canvas/Players/PlayerButton(Clone)#2/Name: Bob", screen);
            // A screen line is the element path followed by ": " and its text, so the text itself
            // reads "FTP: 250 W"; a count of 2 means both riders show it.
            Assert.Equal(2, screen.Count(l => l.EndsWith("/FTP: FTP: 250 W")));
            Assert.Contains("button Canvas/Players/PlayerButton(Clone)#2", screen);
        }

        [Fact]
        public void LanguagePopupSwitchesLabelsAndFlag()
        {
            Fresh();
            SavePlayers(Rider("Alice", "alice@example.org"));
            Load("Player Selector");
            // The title is captured in the starting language, and the final switch back to French
            // must reproduce it exactly.
            string french = Text("Canvas/psTitle");
            Assert.Equal("v " + Application.version, Text("Canvas/version"));
            Run("click Canvas/LanguageButton");
            // The popup only exists on screen once the language button has been clicked.
            Assert.Contains("button Canvas/LanguagesPopup/English", Screen());
            Run("click Canvas/LanguagesPopup/English");
            // Picking a language also closes the popup.
            Assert.DoesNotContain("button Canvas/LanguagesPopup/English", Screen());
            Assert.NotEqual(french, Text("Canvas/psTitle"));
            Assert.Equal("EN_Flag", Commands.Find<Image>("Canvas/LanguageButton/Flag").sprite.name);
            Run("click Canvas/LanguageButton");
            Run("click Canvas/LanguagesPopup/French");
            Assert.Equal(french, Text("Canvas/psTitle"));
            // A missing key returns a fallback text naming the key rather than an empty value.
            Assert.Equal("Localized text not found (no_such_key)", LocalizationManager.Instance.GetLocalizedValue("no_such_key"));
        }

        [Fact]
        public void ExitButtonEndsTheProgram()
        {
            Fresh();
            SavePlayers(Rider("Alice", "alice@example.org"));
            Load("Player Selector");
            bool quit = false;
            // The handler only records the call, so the test can observe the exit without ending
            // the test run.
            Application.quitHandler = () => quit = true;
            Run("click Canvas/ExitButton");
            Assert.True(quit);
        }

        [Fact]
        public void LosingFocusPausesGameTimeAndRegainingItResumes()
        {
            Fresh();
            SavePlayers(Rider("Alice", "alice@example.org"));
            Load("Player Selector");
            // While focus is lost, a one-second wait must leave Time.time unchanged.
            EngineLoop.ApplicationFocus(false);
            float before = Time.time;
            Commands.Wait(1f);
            Assert.Equal(before, Time.time);
            EngineLoop.ApplicationFocus(true);
            Commands.Wait(1f);
            // After focus returns, the same wait advances game time by nearly the full second; 0.9
            // leaves room for frame stepping.
            Assert.True(Time.time > before + 0.9f);
        }

        [Fact]
        public void TabSelectorShowsOnePanelAndStylesItsButton()
        {
            Fresh();
            var go = new GameObject("Tabs");
            // The object stays inactive while the lists are filled, so the tab setup that runs on
            // activation sees all three buttons and panels.
            go.SetActive(false);
            var tabs = go.AddComponent<TabSelector>();
            for (int i = 0; i < 3; i++)
            {
                tabs.tabButtons.Add(SceneKit.Btn("Tab" + i, go.transform));
                tabs.tabPanels.Add(SceneKit.Obj("Panel" + i, go.transform));
            }
            // The default index is out of range on purpose: with 3 tabs, 5 is expected to come
            // back as 2, the last valid index.
            tabs.defaultTabIndex = 5;
            go.SetActive(true);
            Assert.Equal(2, tabs.GetCurrentTabIndex());
            tabs.tabButtons[0].onClick.Invoke();
            Assert.True(tabs.tabPanels[0].activeSelf);
            Assert.False(tabs.tabPanels[2].activeSelf);
            // The selected tab's label turns bold, and the other buttons take inactiveButtonColor.
            Assert.Equal(FontStyles.Bold, tabs.tabButtons[0].GetComponentInChildren<TextMeshProUGUI>().fontStyle);
            Assert.Equal(tabs.inactiveButtonColor, tabs.tabButtons[1].GetComponent<Image>().color);
        }

        [Fact]
        public void SafeAreaAndFixedWidthFollowTheScreenAndParent()
        {
            Fresh();
            // The safe area starts as the full 1920x1080 screen while the components are added.
            UnityEngine.Screen.safeArea = new Rect(0, 0, 1920, 1080);
            var parent = new GameObject("Parent").GetComponent<RectTransform>();
            parent.sizeDelta = new Vector2(1500, 800);
            var area = SceneKit.Add<SafeAreaAdjuster>("Area", parent);
            var fixedWidth = SceneKit.Add<FixedWidthRightAlign>("Fixed", parent);
            // The safe area is then narrowed by 96 px on each side (96 + 1728 + 96 = 1920), and
            // one step lets both components react.
            UnityEngine.Screen.safeArea = new Rect(96, 0, 1728, 1080);
            EngineLoop.Step(0.05f);
            // The left anchor becomes 96 / 1920 = 0.05.
            Assert.Equal(0.05f, ((RectTransform)area.transform).anchorMin.x, 3);
            Assert.Equal(1360f, ((RectTransform)fixedWidth.transform).rect.width);
            // Screen.safeArea is shared static state, so it is restored for the tests that follow.
            UnityEngine.Screen.safeArea = new Rect(0, 0, 1920, 1080);
        }

        [Fact]
        public void InputManagerMakesAnIntegerField()
        {
            Fresh();
            var go = new GameObject("Input");
            // The object is kept inactive until Wire has filled in its references, so activation
            // finds them in place.
            go.SetActive(false);
            var manager = go.AddComponent<InputManager>();
            SceneKit.Wire(go);
            go.SetActive(true);
            // One step lets the manager set up its input field.
            EngineLoop.Step(0.05f);
            var field = go.GetComponentInChildren<TMP_InputField>();
            Assert.Equal(TMP_InputField.ContentType.IntegerNumber, field.contentType);
            field.text = "42";
            // The field's text is read as an integer, and an empty field yields 0.
            Assert.Equal(42, manager.GetInputValue());
            field.text = "";
            Assert.Equal(0, manager.GetInputValue());
        }
    }
}
