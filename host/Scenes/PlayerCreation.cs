// Scene "Player Creation 2": PlayerCreation's five step panels (e-mail, account, fitness, FTP,
// Strava) and the existing-user log-in panel; a Strava component on the step-4 panel.
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Host.SceneKit;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>An input field with the Image whose colour the scripts turn red on an error.</summary>
        static TMP_InputField Field(string name, Transform parent)
        {
            TMP_InputField field = Input(name, parent);
            // The Image sits on the field's own object, next to the TMP_InputField.
            field.gameObject.AddComponent<Image>();
            return field;
        }

        /// <summary>A dropdown with an Image, a blank first option and a placeholder label over it.</summary>
        static TMP_Dropdown Choice(string name, Transform parent, out TextMeshProUGUI placeholder, params string[] options)
        {
            TMP_Dropdown d = Dropdown(name, parent, options);
            d.gameObject.AddComponent<Image>();
            // The Placeholder text comes after the dropdown's Label child.
            placeholder = Text("Placeholder", d.transform);
            return d;
        }

        static void PlayerCreation()
        {
            Common();
            GameObject canvas = Obj("Canvas");
            var pc = canvas.AddComponent<PlayerCreation>();

            // Each parenthesised assignment stores the step GameObject in the script and keeps its
            // transform for building. Step0 is the only panel active at start.
            Transform s0 = (pc.step00 = Obj("Step0", canvas.transform)).transform;
            pc.step00Title = Text("Title", s0);
            pc.step00Subtitle = Text("Subtitle", s0);
            pc.step00Description = Text("Description", s0);
            pc.emailInputTitle = Text("EmailTitle", s0);
            pc.playerEmailInput = Field("EmailInput", s0);
            pc.step00ErrorText = Text("ErrorText", s0);
            pc.step00CancelButton = Btn("Cancel", s0);
            // Panels reuse names such as Title, Cancel and Continue. Each sits under a different
            // step, so paths stay unique without #N.
            pc.step00ContinueButton = Btn("Continue", s0);

            Transform s1 = (pc.step01 = Obj("Step1", canvas.transform, false)).transform;
            pc.step01Title = Text("Title", s1);
            pc.step01Subtitle = Text("Subtitle", s1);
            pc.step01Description = Text("Description", s1);
            pc.nameInputTitle = Text("NameTitle", s1);
            pc.playerNameInput = Field("NameInput", s1);
            pc.passwordInputTitle = Text("PasswordTitle", s1);
            pc.playerPasswordInput = Field("PasswordInput", s1);
            // Both password inputs of this step use the password content type.
            pc.playerPasswordInput.contentType = TMP_InputField.ContentType.Password;
            pc.confirmedPasswordInputTitle = Text("ConfirmationTitle", s1);
            pc.playerPasswordConfirmationInput = Field("ConfirmationInput", s1);
            pc.playerPasswordConfirmationInput.contentType = TMP_InputField.ContentType.Password;
            pc.step01ErrorText = Text("ErrorText", s1);
            pc.step01CancelButton = Btn("Cancel", s1);
            pc.step01BackButton = Btn("Back", s1);
            pc.step01ContinueButton = Btn("Continue", s1);

            Transform s2 = (pc.step02 = Obj("Step2", canvas.transform, false)).transform;
            pc.step02Title = Text("Title", s2);
            pc.step02Subtitle = Text("Subtitle", s2);
            pc.step02Description = Text("Description", s2);
            pc.sexeInputTitle = Text("SexTitle", s2);
            // GoToStep03 accepts exactly these two texts.
            pc.playerSexeInput = Choice("SexInput", s2, out pc.sexeInputPlaceholder, "", "Homme", "Femme");
            pc.birthdayInputTitle = Text("BirthDateTitle", s2);
            pc.playerBirthDateInput = Field("BirthDateInput", s2);
            pc.weightInputTitle = Text("WeightTitle", s2);
            pc.playerWeightInput = Field("WeightInput", s2);
            pc.playerWeightInput.contentType = TMP_InputField.ContentType.IntegerNumber;
            pc.fitnessInputTitle = Text("LevelTitle", s2);
            // GoToStep03 compares the choice with the five localised level names, in the language of
            // the moment: the options are read once the scene is awake (LocalizationManager too).
            TMP_Dropdown level = pc.playerLevelInput = Choice("LevelInput", s2, out pc.fitnessInputPlaceholder, "");
            void Levels(Scene scene, LoadSceneMode mode)
            {
                // The handler removes itself first, so it runs once, on the next sceneLoaded of
                // any scene.
                SceneManager.sceneLoaded -= Levels;
                // Adds five options for keys "fitness_level_value_A" to "fitness_level_value_E" in
                // that order, so indexes 1 to 5 map A to E. LocalizationManager.Instance must
                // exist by then.
                level.AddOptions(new List<string>("ABCDE".Select(c => LocalizationManager.Instance.GetLocalizedValue("fitness_level_value_" + c))));
            }
            SceneManager.sceneLoaded += Levels;
            pc.step02ErrorText = Text("ErrorText", s2);
            pc.step02CancelButton = Btn("Cancel", s2);
            pc.step02BackButton = Btn("Back", s2);
            pc.step02ContinueButton = Btn("Continue", s2);

            Transform s3 = (pc.step03 = Obj("Step3", canvas.transform, false)).transform;
            pc.step03Title = Text("Title", s3);
            pc.step03Subtitle = Text("Subtitle", s3);
            pc.step03Description = Text("Description", s3);
            pc.ftpInputTitle = Text("FtpTitle", s3);
            pc.ftpInputTitleBis = Text("FtpHint", s3);
            pc.playerFTPInput = Field("FtpInput", s3);
            pc.playerFTPInput.contentType = TMP_InputField.ContentType.IntegerNumber;
            pc.step03ErrorText = Text("ErrorText", s3);
            pc.step03CancelButton = Btn("Cancel", s3);
            pc.step03BackButton = Btn("Back", s3);
            // The last form step's forward button is named "Create", not "Continue".
            pc.step03ContinueButton = Btn("Create", s3);

            Transform s4 = (pc.step04 = Obj("Step4", canvas.transform, false)).transform;
            pc.step04Title = Text("Title", s4);
            pc.step04Subtitle = Text("Subtitle", s4);
            pc.step04Description = Text("Description", s4);
            // The Strava component sits on the Step4 panel object itself. Its auth button is a
            // separate child from Continue and Ignore.
            var strava = s4.gameObject.AddComponent<Strava>();
            strava.authButton = Btn("StravaButton", s4);
            strava.authButtonText = strava.authButton.GetComponentInChildren<TextMeshProUGUI>();
            pc.stravaConnectedButton = Btn("Continue", s4);
            pc.step04IgnoreButton = Btn("Ignore", s4);

            // The log-in panel starts hidden. It mirrors Step0's names, e.g.
            // "Canvas/ExistingUser/EmailInput" against "Canvas/Step0/EmailInput".
            Transform ex = (pc.step00ExistingUser = Obj("ExistingUser", canvas.transform, false)).transform;
            pc.step00ExistingUserTitle = Text("Title", ex);
            pc.step00ExistingUserSubtitle = Text("Subtitle", ex);
            pc.step00ExistingUserDescription = Text("Description", ex);
            pc.step00ExistingUserEmailInputTitle = Text("EmailTitle", ex);
            pc.playerEmailExistingUserInput = Field("EmailInput", ex);
            pc.step00ExistingUserPasswordInputTitle = Text("PasswordTitle", ex);
            pc.playerPasswordExistingUserInput = Field("PasswordInput", ex);
            pc.playerPasswordExistingUserInput.contentType = TMP_InputField.ContentType.Password;
            pc.step00ExistingUserErrorText = Text("ErrorText", ex);
            pc.step00ExistingUserCancelButton = Btn("Cancel", ex);
            pc.step00ExistingUserBackButton = Btn("Back", ex);
            pc.step00ExistingUserLogInButton = Btn("LogIn", ex);
            // Wire fills whatever fields of PlayerCreation and Strava are still unset.
            Wire(canvas);
        }
    }
}
