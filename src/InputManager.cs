using TMPro;
using UnityEngine;

public class InputManager : MonoBehaviour
{
    [SerializeField] private TMP_InputField inputField;

    public void Start()
    {
        inputField.contentType = TMP_InputField.ContentType.IntegerNumber;
    }

    public int GetInputValue()
    {
        // Throws on empty text, a lone minus sign, or values beyond the int range.
        return int.Parse(inputField.text);
    }
}
