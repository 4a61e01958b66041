// Stand-in for the host game's atoms and their storables (the host program is not on these
// machines): each storable is a component on its own child object of the atom, and restoring an
// atom applies a saved atom's JSON to them. Members the plugin calls only.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Browser = ZenFulcrum.EmbeddedBrowser.Browser;

public class Atom : MonoBehaviour
{
    public string uid;
    public string type;
    public string category;
    public bool collisionEnabled = true;
    public bool on { get; private set; } = true;
    readonly List<JSONStorable> storables = new List<JSONStorable>();

    public void SetOn(bool value) => on = value;
    public JSONStorable GetStorableByID(string id) => storables.FirstOrDefault(s => s.storeId == id);
    public List<string> GetStorableIDs() => storables.Select(s => s.storeId).ToList();

    internal T AddStorable<T>(string id) where T : JSONStorable
    {
        var go = new GameObject(id);
        go.transform.SetParent(transform, false);
        var storable = go.AddComponent<T>();
        storable.storeId = id;
        storable.containingAtom = this;
        storables.Add(storable);
        return storable;
    }

    /// <summary>Applies a saved atom: on, collisionEnabled, then each storable by its id.</summary>
    public void Restore(JSONClass json, bool restorePhysical, bool restoreAppearance, bool restoreControl, JSONArray presetAtoms,
        bool isClear, bool isSubSceneRestore, bool setMissingToDefault, bool isTheSubSceneAtom)
    {
        if (json["on"] != null) on = json["on"].AsBool;
        if (json["collisionEnabled"] != null) collisionEnabled = json["collisionEnabled"].AsBool;
        foreach (JSONClass saved in json["storables"].AsArray ?? new JSONArray())
            GetStorableByID(saved["id"])?.RestoreFromJSON(saved);
    }

    // Restore has applied all that this stand-in keeps; nothing is left for the later passes.
    public void LateRestore(JSONClass json, bool restorePhysical, bool restoreAppearance, bool restoreControl,
        bool isSubSceneRestore, bool setMissingToDefault, bool isTheSubSceneAtom) { }
    public void PostRestore() { }

    public void SetParentAtom(Atom parent) => transform.SetParent(parent.GetStorableByID("control").transform);
    public void Remove() => SuperController.singleton.RemoveAtom(this);
}

public class JSONStorable : MonoBehaviour
{
    public string storeId;
    public Atom containingAtom;

    internal virtual void RestoreFromJSON(JSONClass json) { }
}

public class FreeControllerV3 : JSONStorable
{
    static float Number(JSONNode v) => float.Parse(v, CultureInfo.InvariantCulture);
    static Vector3 Read(JSONNode v) => new Vector3(Number(v["x"]), Number(v["y"]), Number(v["z"]));

    internal override void RestoreFromJSON(JSONClass json)
    {
        if (json["position"] != null) transform.position = Read(json["position"]);
        if (json["rotation"] == null) return;
        var r = Read(json["rotation"]);
        transform.rotation = Quaternion.Euler(r.x, r.y, r.z);
    }
}

public class DAZClothingItem
{
    public string uid;
    public bool active;
}

public class DAZHairGroup
{
    public string uid;
    public bool active;
}

public class DAZMorph
{
    public string uid;
    public float morphValue;
    public float startValue;
    public bool active => morphValue != startValue;
    public void SetValue(float value) => morphValue = value;
}

public class DAZMorphBank
{
    public List<DAZMorph> morphs = new List<DAZMorph>();
    public DAZMorph GetMorphByUid(string uid) => morphs.FirstOrDefault(m => m.uid == uid);
}

/// <summary>A person's look. The host has every item and morph a saved scene names.</summary>
public class DAZCharacterSelector : JSONStorable
{
    public enum Gender { Male, Female }
    public Gender gender = Gender.Female;
    public DAZClothingItem[] clothingItems = new DAZClothingItem[0];
    public DAZHairGroup[] hairItems = new DAZHairGroup[0];
    public DAZMorphBank morphBank1 = new DAZMorphBank();
    public DAZMorphBank morphBank2;
    public DAZMorphBank morphBank3;

    public void SetActiveClothingItem(string uid, bool active, bool fromRestore = false)
    {
        var item = clothingItems.FirstOrDefault(c => c.uid == uid);
        if (item == null) clothingItems = clothingItems.Append(item = new DAZClothingItem { uid = uid }).ToArray();
        item.active = active;
    }

    public void SetActiveHairItem(string uid, bool active, bool fromRestore = false)
    {
        var item = hairItems.FirstOrDefault(h => h.uid == uid);
        if (item == null) hairItems = hairItems.Append(item = new DAZHairGroup { uid = uid }).ToArray();
        item.active = active;
    }

    internal override void RestoreFromJSON(JSONClass json)
    {
        if (json["character"] != null) gender = json["character"].Value.StartsWith("Male") ? Gender.Male : Gender.Female;
        foreach (JSONNode c in json["clothing"].AsArray ?? new JSONArray()) SetActiveClothingItem(c["id"], c["enabled"].AsBool);
        foreach (JSONNode h in json["hair"].AsArray ?? new JSONArray()) SetActiveHairItem(h["id"], h["enabled"].AsBool);
        foreach (JSONNode m in json["morphs"].AsArray ?? new JSONArray())
        {
            var morph = morphBank1.GetMorphByUid(m["uid"]);
            if (morph == null) morphBank1.morphs.Add(morph = new DAZMorph { uid = m["uid"] });
            morph.SetValue(float.Parse(m["value"], CultureInfo.InvariantCulture));
        }
    }
}

/// <summary>Loads each plugin a saved atom names as the storable &lt;key&gt;_&lt;file name without extension&gt;.</summary>
public class MVRPluginManager : JSONStorable
{
    public Transform configurableButtonPrefab => SuperController.singleton.buttonPrefab;

    internal override void RestoreFromJSON(JSONClass json)
    {
        var plugins = json["plugins"].AsObject;
        if (plugins == null) return;
        foreach (var key in plugins.Keys)
        {
            var id = key + "_" + Path.GetFileNameWithoutExtension(plugins[key]);
            if (containingAtom.GetStorableByID(id) == null) containingAtom.AddStorable<ScriptPlugin>(id);
        }
    }
}

/// <summary>Stands in for a plugin the host loads from a file (its code is not here): it shows the one message the plugin sends such a plugin.</summary>
public class ScriptPlugin : MVRScript
{
    void SelectAndOpenUI() => SuperController.Show(containingAtom.uid + " " + storeId + ": SelectAndOpenUI");
}

/// <summary>A web panel's browser; setting url navigates the embedded Browser beside it.</summary>
public class VRWebBrowser : JSONStorable
{
    public Text navigatedURLText;

    void Awake()
    {
        gameObject.AddComponent<Browser>();
        navigatedURLText = gameObject.AddComponent<Text>();
    }

    public string url
    {
        set
        {
            GetComponent<Browser>().Url = value;
            navigatedURLText.text = value;
        }
    }
}

public class SetTransformScale : JSONStorable
{
    public void SetFloatParamValue(string paramName, float value)
    {
        if (paramName == "scale") transform.localScale = new Vector3(value, value, value);
    }
}
