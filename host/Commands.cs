// The host's typed commands: screen, click, type, choose, wait, open, quit (see README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    public static class Commands
    {
        public const float FrameSeconds = 0.05f;

        /// <summary>Runs frames for that much game time; while a web request is in flight, game time
        /// does not run ahead of real time.</summary>
        public static void Wait(float seconds)
        {
            // The 1e-4 slack stops float drift in t from adding an extra step. For example,
            // Wait(1) sums 0.05 twenty times to about 1.0, which fails t < 0.9999, so it ends
            // after 20 steps. A zero or negative time runs no frame at all.
            for (float t = 0; t < seconds - 1e-4f && !Application.isQuitting; t += FrameSeconds)
            {
                // While any request is pending, each step first sleeps one frame's worth of real
                // time (50 ms). That is how game time is kept from getting ahead of the request.
                if (UnityWebRequest.InFlight > 0) Thread.Sleep((int)(FrameSeconds * 1000));
                EngineLoop.Step(FrameSeconds);
            }
        }

        /// <summary>Runs frames until no web request is in flight (or the time is up), and one more frame
        /// after the last one ends so that whatever waits for it (a coroutine) has run.</summary>
        public static void Settle(float maxSeconds = 10f)
        {
            // This first step always runs, so the command just issued gets at least one frame even
            // when nothing is ever in flight.
            EngineLoop.Step(FrameSeconds);
            // busy holds what the previous pass saw, so the loop goes round once more after
            // InFlight drops to zero. That extra pass gives the frame in which code waiting on the
            // finished request runs.
            bool busy = false;
            // Keeps stepping while under maxSeconds of game time and any of these holds: a request
            // was in flight last pass, one is in flight now, or less than about 0.2 s has passed.
            // An idle settle therefore still runs a handful of frames.
            for (float t = 0; t < maxSeconds && (busy || UnityWebRequest.InFlight > 0 || t < 0.2f); t += FrameSeconds)
            {
                busy = UnityWebRequest.InFlight > 0;
                if (busy) Thread.Sleep((int)(FrameSeconds * 1000));
                EngineLoop.Step(FrameSeconds);
            }
        }

        /// <summary>The hierarchy path of an object, with #N after a name that an earlier sibling shares.</summary>
        public static string PathOf(Transform t)
        {
            // Names are gathered from the object up to its root, each inserted at the front, so
            // the result reads root first, e.g. "Canvas/Step1/Cancel".
            var parts = new List<string>();
            for (; t != null; t = t.parent)
            {
                // A root has no parent to enumerate, so its siblings are all parentless
                // transforms, inactive ones included.
                IEnumerable<Transform> siblings = t.parent == null
                    ? Object.FindObjectsOfType<Transform>(true).Where(x => x.parent == null)
                    : t.parent.Cast<Transform>();
                // Counts the earlier siblings that have the same name. For children Text, Label,
                // Text, the second Text has same = 1 and becomes "Text#2"; the first stays plain
                // "Text".
                int same = siblings.TakeWhile(s => s != t).Count(s => s.name == t.name);
                parts.Insert(0, same == 0 ? t.name : t.name + "#" + (same + 1));
            }
            return string.Join("/", parts);
        }

        /// <summary>
        /// Returns the first component of type T whose computed path equals path exactly, or null.
        /// FindObjectsOfType without true skips inactive objects, so anything on a hidden panel is
        /// never found.
        /// </summary>
        public static T Find<T>(string path) where T : Component =>
            Object.FindObjectsOfType<T>().FirstOrDefault(c => PathOf(c.transform) == path);

        public static List<string> Screen()
        {
            var lines = new List<string> { "scene: " + SceneManager.GetActiveScene().name };
            foreach (Component c in Object.FindObjectsOfType<Component>())
            {
                // Disabled behaviours are left out. Plain components such as Transform pass this
                // check but match no case below.
                if (c is Behaviour b && !b.enabled) continue;
                string path = PathOf(c.transform);
                switch (c)
                {
                    // Texts with no content are skipped. Labels that sit inside an input field or
                    // a dropdown are also skipped, because those controls print their own line
                    // with the value.
                    case TMP_Text t when t.text != "" && t.GetComponentInParent<TMP_InputField>() == null && t.GetComponentInParent<TMP_Dropdown>() == null:
                        lines.Add($"text {path}: {t.text}"); break;
                    case TMP_InputField f: lines.Add($"input {path}: {f.text}"); break;
                    // Prints the selected index, then every option joined by " | ". For example,
                    // the sex choice at index 1 prints "dropdown Canvas/Step2/SexInput: 1 ( |
                    // Homme | Femme)".
                    case TMP_Dropdown d: lines.Add($"dropdown {path}: {d.value} ({string.Join(" | ", d.options.Select(o => o.text))})"); break;
                    case Button btn: lines.Add($"button {path}{(btn.interactable ? "" : " (not interactable)")}"); break;
                }
            }
            return lines;
        }

        /// <summary>Runs one command line; returns what it prints, or null for quit.</summary>
        public static List<string> Run(string line)
        {
            // Splits into at most two parts: the command word and everything after it. Paths and
            // typed text may therefore contain spaces. A blank line yields an empty list.
            string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return new List<string>();
            string rest = words.Length > 1 ? words[1] : "";
            switch (words[0])
            {
                case "screen": return Screen();
                // null is the signal to stop; every other command returns a list, possibly empty.
                case "quit": return null;
                case "wait":
                    // Parsed with the invariant culture so "0.5" reads the same under any locale.
                    // Text that is not a number makes float.Parse throw out of Run.
                    Wait(float.Parse(rest, System.Globalization.CultureInfo.InvariantCulture));
                    return new List<string>();
                case "open":
                    Application.DeliverDeepLink(rest);
                    Settle();
                    return new List<string>();
                case "click":
                    {
                        Button b = Find<Button>(rest);
                        // Hidden buttons are reported here too, because Find never sees inactive
                        // objects.
                        if (b == null || !b.interactable) return new List<string> { "no active, interactable button at " + rest };
                        // A listener's exception is added to EngineLoop.Exceptions and logged
                        // instead of escaping, so the command still settles and returns normally.
                        try { b.onClick.Invoke(); } catch (Exception e) { EngineLoop.Exceptions.Add(e); Debug.LogException(e); }
                        Settle();
                        return new List<string>();
                    }
                case "type":
                case "choose":
                    {
                        // For choose, the last space separates path from index, e.g. "choose
                        // Canvas/Step2/LevelInput 3" gives that path and "3".
                        int cut = rest.LastIndexOf(' ');
                        // For type, the path ends at the first space, and the value is everything
                        // after it, spaces included. "type X" alone sets an empty text.
                        string path = words[0] == "type" ? rest.Split(' ', 2)[0] : (cut < 0 ? rest : rest.Substring(0, cut));
                        string value = words[0] == "type" ? (rest.Contains(' ') ? rest.Split(' ', 2)[1] : "") : rest.Substring(cut + 1);
                        try
                        {
                            if (words[0] == "type")
                            {
                                TMP_InputField f = Find<TMP_InputField>(path);
                                if (f == null) return new List<string> { "no input field at " + path };
                                f.text = value;
                            }
                            else
                            {
                                TMP_Dropdown d = Find<TMP_Dropdown>(path);
                                if (d == null) return new List<string> { "no dropdown at " + path };
                                // The value is an index into the options. A non-numeric value
                                // throws inside the try and is only recorded.
                                d.value = int.Parse(value);
                            }
                        }
                        catch (Exception e) { EngineLoop.Exceptions.Add(e); Debug.LogException(e); }
                        // Settling happens after a caught exception as well, but not when the
                        // target was missing, since those cases return earlier.
                        Settle();
                        return new List<string>();
                    }
                default: return new List<string> { "unknown command: " + words[0] };
            }
        }
    }
}
