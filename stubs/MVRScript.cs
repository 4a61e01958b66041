// Stand-in for the host game's plugin scripts, their parameters and UI controls (MVRScript,
// JSONStorableString, JSONStorableBool, UIDynamic*); the host program is not on these machines.
// Members the plugin calls only.
using UnityEngine;
using UnityEngine.UI;

public class MVRScript : JSONStorable
{
    public MVRPluginManager manager;

    public virtual void Init() { }

    // The host's saving of a plugin's parameters is not rebuilt: nothing here reads them back.
    public void RegisterString(JSONStorableString param) { }
    public void RegisterBool(JSONStorableBool param) { }

    public UIDynamicTextField CreateTextField(JSONStorableString param, bool rightSide = false)
    {
        // The host places the field in the plugin's UI column, on the side rightSide picks; this
        // stub leaves it a loose object and ignores rightSide.
        var field = new GameObject(param.name).AddComponent<UIDynamicTextField>();
        field.UItext = field.gameObject.AddComponent<Text>();
        field.UItext.text = param.val;
        return field;
    }

    public UIDynamicToggle CreateToggle(JSONStorableBool param, bool rightSide = false)
    {
        var toggle = new GameObject(param.name).AddComponent<UIDynamicToggle>();
        // Unlike the host's toggle, this one is not bound to param.
        toggle.toggle = toggle.gameObject.AddComponent<Toggle>();
        return toggle;
    }
}

public class JSONStorableString
{
    public string name;
    public string val;
    public InputField inputField;

    public JSONStorableString(string paramName, string startingValue)
    {
        name = paramName;
        val = startingValue;
    }
}

public class JSONStorableBool
{
    public delegate void SetBoolCallback(bool val);
    public string name;
    readonly SetBoolCallback callback;
    bool value;

    public JSONStorableBool(string paramName, bool startingValue, SetBoolCallback callback)
    {
        name = paramName;
        value = startingValue;
        this.callback = callback;
    }

    public bool val
    {
        get => value;
        set { this.value = value; callback?.Invoke(value); }
    }
}

public class UIDynamic : MonoBehaviour { }

public class UIDynamicTextField : UIDynamic
{
    public float height;
    public Text UItext;
}

public class UIDynamicToggle : UIDynamic
{
    public Toggle toggle;
}

public class UIDynamicButton : UIDynamic
{
    public Button button;
    public Text buttonText;
    public Color buttonColor;

    public string label
    {
        get => buttonText.text;
        set => buttonText.text = value;
    }

    public Color textColor
    {
        get => buttonText.color;
        set => buttonText.color = value;
    }
}
