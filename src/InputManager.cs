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
        // Empty text, a lone minus sign, or a value beyond the int range gives 0.
        int.TryParse(inputField.text, out int value);
        return value;
    }
}
