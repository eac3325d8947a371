// The host's scene-building kit: plays the part of Unity's scene files. Builders create the
// objects and scripts of a scene and wire their inspector fields; Wire gives each field left
// unset a new child object of the field's type, named after the field.
using System;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    public static class SceneKit
    {
        /// <summary>
        /// SetParent with false keeps the new object's local defaults. An inactive object is
        /// deactivated right after creation, so components added later stay dormant until it is
        /// activated.
        /// </summary>
        public static GameObject Obj(string name, Transform parent = null, bool active = true)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            if (!active) go.SetActive(false);
            return go;
        }

        public static T Add<T>(string name, Transform parent = null, bool active = true) where T : Component =>
            Obj(name, parent, active).AddComponent<T>();

        public static GameObject Prefab(string name) => EngineLoop.MakePrefab(new GameObject(name));

        public static TextMeshProUGUI Text(string name, Transform parent, string text = "")
        {
            var t = Add<TextMeshProUGUI>(name, parent);
            t.text = text;
            return t;
        }

        /// <summary>
        /// The Image comes first, then a child named "Text" holding the label, then the Button
        /// itself. A label is therefore always found at the button's path plus "/Text".
        /// </summary>
        public static Button Btn(string name, Transform parent, string label = "", bool active = true)
        {
            GameObject go = Obj(name, parent, active);
            go.AddComponent<Image>();
            Text("Text", go.transform, label);
            return go.AddComponent<Button>();
        }

        public static TMP_InputField Input(string name, Transform parent)
        {
            GameObject go = Obj(name, parent);
            var field = go.AddComponent<TMP_InputField>();
            // The field's text component is its own "Text" child. Screen therefore hides that
            // child and prints the field's input line instead.
            field.textComponent = Text("Text", go.transform);
            return field;
        }

        public static TMP_Dropdown Dropdown(string name, Transform parent, params string[] options)
        {
            GameObject go = Obj(name, parent);
            var d = go.AddComponent<TMP_Dropdown>();
            d.captionText = Text("Label", go.transform);
            // Options keep the order they are passed in, so index 0 is the first string.
            d.AddOptions(options.ToList());
            return d;
        }

        public static Slider Slider(string name, Transform parent)
        {
            var s = Add<Slider>(name, parent);
            Obj("Background", s.transform).AddComponent<Image>();
            // Adding an Image gives the Fill object a RectTransform, which is what this cast
            // relies on.
            s.fillRect = (RectTransform)Obj("Fill", s.transform).AddComponent<Image>().transform;
            return s;
        }

        /// <summary>Navigation and PlayersDataManager stand in every scene, as Navigation asks.</summary>
        public static void Common()
        {
            Add<Navigation>("Navigation");
            Add<PlayersDataManager>("PlayersDataManager");
        }

        /// <summary>Each inspector field of a game script under root that is still unset gets a new
        /// child of the field's type, named after the field.</summary>
        public static void Wire(GameObject root)
        {
            // The list is copied first because Make adds children, some carrying MonoBehaviours,
            // while the loop runs. Inactive objects are included.
            foreach (MonoBehaviour b in root.GetComponentsInChildren<MonoBehaviour>(true).ToList())
            {
                // Only scripts from the same assembly as Navigation are wired. Engine and UI
                // components such as Button are left alone.
                if (b.GetType().Assembly != typeof(Navigation).Assembly) continue;
                // Walks from the script's own type up to, but not including, MonoBehaviour.
                // DeclaredOnly makes each base class's private fields be visited exactly once.
                for (Type t = b.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // Uses the same rule as Unity serialisation: public or marked
                        // [SerializeField], and not [NonSerialized].
                        if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsNotSerialized) continue;
                        // Only fields of a UnityEngine.Object type that still read as null are
                        // filled. The cast uses Unity's overloaded null check, so a destroyed
                        // object counts as unset too.
                        if (!typeof(Object).IsAssignableFrom(f.FieldType) || (Object)f.GetValue(b) != null) continue;
                        object made = Make(f.FieldType, f.Name, b.transform);
                        if (made != null) f.SetValue(b, made);
                    }
            }
        }

        static object Make(Type type, string name, Transform parent)
        {
            // Exact UI types are tested before the general Component case, so a Button field gets
            // a full labelled button and not a bare component.
            if (type == typeof(GameObject)) return Obj(name, parent);
            if (typeof(Transform).IsAssignableFrom(type)) return Obj(name, parent).transform;
            if (type == typeof(Button)) return Btn(name, parent);
            if (type == typeof(TMP_InputField)) return Input(name, parent);
            if (type == typeof(TMP_Dropdown)) return Dropdown(name, parent);
            if (type == typeof(Slider)) return Slider(name, parent);
            // TMP_Text is abstract, so a field of that type receives a TextMeshProUGUI made by
            // Text.
            if (type == typeof(TMP_Text)) return Text(name, parent);
            if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract) return Obj(name, parent).AddComponent(type);
            // null leaves the field unset, for types such as materials or abstract components.
            return null;
        }
    }
}
