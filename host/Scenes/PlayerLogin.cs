// Scene "Player Login": PlayerAuthentification's sign-in form for a saved player without a token.
using UnityEngine;
using static Host.SceneKit;

namespace Host
{
    public static partial class Scenes
    {
        static void PlayerLogin()
        {
            Common();
            GameObject canvas = Obj("Canvas");
            // AddComponent does not wake PlayerAuthentification yet: while a registered scene
            // builds, EngineLoop holds back Awake and OnEnable until this builder returns, so
            // every field set below is in place when they run.
            var login = canvas.AddComponent<PlayerAuthentification>();
            login.playerEmailInput = Field("EmailInput", canvas.transform);
            login.playerPasswordInput = Field("PasswordInput", canvas.transform);
            // Only the password field gets the masked Password content type; the e-mail field
            // keeps what Field gives it.
            login.playerPasswordInput.contentType = TMPro.TMP_InputField.ContentType.Password;
            login.errorText = Text("ErrorText", canvas.transform);
            login.cancelButton = Btn("Cancel", canvas.transform);
            login.LoginButton = Btn("LogIn", canvas.transform);
            login.LoginButtonText = login.LoginButton.GetComponentInChildren<TMPro.TextMeshProUGUI>();
            Wire(canvas);
        }
    }
}
