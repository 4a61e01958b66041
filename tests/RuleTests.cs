/*
 * Checks the rules the jobs rest on by calling the parsers, file helpers, plugin injection, move
 * detection, change managers and transform text directly, without going through routes. The Target
 * and manager tests load a scene first, so real atoms and controllers exist. The other tests work
 * on JSON and folders alone. Plugins and Moved are helpers that set up one case and return what
 * the assertion compares.
 */
using System;
using System.Linq;
using MiraTra;
using SimpleJSON;
using UnityEngine;
using Xunit;

/// <summary>The rules, branches and error paths the jobs rest on.</summary>
public class RuleTests : HostTest
{
    [Fact]
    public void Chatter_atoms_take_the_username_and_control_goes_to_own_or_permitted_atoms()
    {
        // Atom uids are MC_, then the username, an underscore and the avatar uid. Atoms with isMe
        // or permission '1' can be controlled; those with no flag or with permission '2' cannot.
        var chatter = ChatterJN.genJN(JSON.Parse(J(Chatter("bob", "{'uid':'a'},{'uid':'b','isMe':true},{'uid':'c','permission':'1'},{'uid':'d','permission':'2'}"))).AsObject);
        Assert.Equal(new[] { "MC_bob_a", "MC_bob_b", "MC_bob_c", "MC_bob_d" }, chatter.atoms.Select(a => a.getUid()));
        Assert.Equal(new[] { false, true, true, false }, chatter.atoms.Select(a => a.canControl()));
        Assert.Equal("MC_bob", chatter.getUid());
    }

    [Fact]
    public void Chat_parsing_tolerates_missing_parts()
    {
        // Missing parts parse as null or empty rather than throwing. A chatter without a user
        // still gets the uid MC_, and one without info gets no atoms.
        Assert.Null(CreateChatJN.genJN(JSON.Parse("{}")).chat);
        var chat = ChatJN.genJN(JSON.Parse(J("{'chatters':[{'info':{'atoms':[{'uid':'a'}]}},{'user':{'username':'u'}}]}")).AsObject);
        Assert.Null(chat.id);
        Assert.Empty(chat.atoms);
        Assert.Equal("MC_", chat.chatters[0].getUid());
        Assert.Equal("a", chat.chatters[0].atoms.Single().getUid());
        Assert.Null(chat.chatters[0].atoms.Single().source);
        Assert.Null(chat.chatters[1].info);
        Assert.Empty(chat.chatters[1].atoms);
        // Chat-level atoms come from info.atoms, with their source path kept.
        var withAtoms = ChatJN.genJN(JSON.Parse(J("{'id':'c','chatters':[],'info':{'atoms':[{'uid':'box','source':{'path':'p','uid':'x'}}]}}")).AsObject);
        Assert.Equal(("c", "box", "p"), (withAtoms.id, withAtoms.atoms.Single().getUid(), withAtoms.atoms.Single().source.path));
    }

    [Fact]
    public void FM_versions_user_data_and_resolves_package_paths()
    {
        // Without the folder, the largest version is 0 and the data read is {}.
        Assert.Equal(0, FM.LargestVer());
        Assert.Equal("{}", FM.ReadUserData());
        Write("Saves/MiraTra/UserData/UserData000009.json", "{'v':'9'}");
        Write("Saves/MiraTra/UserData/UserData000010.json", "{'v':'10'}");
        Write("Saves/MiraTra/UserData/Other.json", "{}");
        // Files named UserData plus a number count, and other names are ignored. Numbers are
        // zero-padded to six digits, so 42 gives UserData000042.json.
        Assert.Equal(10, FM.LargestVer());
        Assert.Equal(J("{'v':'10'}"), FM.ReadUserData());
        Assert.Equal(@"Saves\MiraTra\UserData\UserData000042.json", FM.GenUserDataFilename(42));

        Directory("AddonPackages/A.B.3");
        Directory("AddonPackages/A.B.12");
        // The version is replaced by the largest installed one, compared as a number, so 12 wins
        // over 3; latest resolves the same way. Paths that are not package paths come back
        // unchanged.
        Assert.Equal("A.B.12:/meta.json", FM.GetLatestVARPath("A.B.1:/meta.json"));
        Assert.Equal("A.B.12:/x", FM.GetLatestVARPath("A.B.latest:/x"));
        Assert.Equal(@"Saves\scene\s.json", FM.GetLatestVARPath(@"Saves\scene\s.json"));
        Assert.Equal(@"C:\s.json", FM.GetLatestVARPath(@"C:\s.json"));

        const string packaged = @"AddonPackages\Creator.Package.4.var:\Saves\scene\x.json";
        // Only a path with .var: yields a package name; a plain package folder does not.
        // ReplaceSelf puts that name in place of SELF, or nothing when there is none.
        Assert.Equal("Creator.Package.4", FM.FindPackageName(packaged));
        Assert.Null(FM.FindPackageName(@"Saves\scene\x.json"));
        Assert.Null(FM.FindPackageName(@"AddonPackages\Creator.Package.4\x.json"));
        Assert.Equal("Creator.Package.4:/a", FM.ReplaceSelf(packaged, "SELF:/a"));
        Assert.Equal(":/a", FM.ReplaceSelf(@"Saves\scene\x.json", "SELF:/a"));
    }

    static void Directory(string path) => System.IO.Directory.CreateDirectory(path);

    /// <summary>
    /// Builds an atom with one storable holding the given plugins and runs AddPlugins on it.
    /// Returns the plugin object text, followed by the ids of the storables added after the first.
    /// </summary>
    static string Plugins(string plugins, bool isMe, string storable = "PluginManager")
    {
        var atom = JSON.Parse(J("{'storables':[{'id':'" + storable + "','plugins':{" + plugins + "}}]}")).AsObject;
        EmbodyUtils.AddPlugins(atom, null, new AtomConfig { isMe = isMe });
        var added = atom["storables"].AsArray.Skip(1).Select(s => s["id"].Value);
        return atom["storables"].AsArray.First()["plugins"].ToString() + " " + string.Join(" ", added);
    }

    /// <summary>
    /// Embody is added for the own avatar only and Glance for every avatar, numbered upward from
    /// plugin#1000. An Embody already present in another version counts as installed, but EmbodyX
    /// does not. An atom without a PluginManager storable gets nothing.
    /// </summary>
    [Fact]
    public void Embody_goes_to_the_own_avatar_only_and_no_installed_plugin_is_added_again()
    {
        const string embody = "'plugin#1000':'AcidBubbles.Embody.58:/Custom/Scripts/AcidBubbles/Embody/Embody.cslist'";
        const string glance = "'plugin#1001':'AcidBubbles.Glance.20:/Custom/Scripts/AcidBubbles/Glance/Glance.cs'";
        Assert.Equal(J("{" + embody + "," + glance + "} plugin#1000_Embody plugin#1001_Glance"), Plugins("", true));
        Assert.Equal(J("{" + glance.Replace("1001", "1000") + "} plugin#1000_Glance"), Plugins("", false));
        Assert.Equal(J("{'plugin#0':'AcidBubbles.Embody.42:/E.cslist'," + glance.Replace("1001", "1000") + "} plugin#1000_Glance"),
            Plugins("'plugin#0':'AcidBubbles.Embody.42:/E.cslist'", true));
        Assert.StartsWith(J("{'plugin#0':'AcidBubbles.EmbodyX.1:/E.cs'," + embody), Plugins("'plugin#0':'AcidBubbles.EmbodyX.1:/E.cs'", true));
        Assert.Equal("{} ", Plugins("", true, "geometry"));
    }

    /// <summary>
    /// Calls Cut, then moves the controller along x by the given distance and turns it about y.
    /// Returns whether Over now reports the move.
    /// </summary>
    static bool Moved(Target target, float by, float degrees)
    {
        target.Cut();
        var t = target.fc.transform;
        t.position = t.position + new Vector3(by, 0, 0);
        t.rotation = Quaternion.Euler(0, degrees, 0) * t.rotation;
        return target.Over();
    }

    /// <summary>
    /// A new Target reports on its first Over. For the Person head, a move of 0.03 is not reported
    /// and 0.04 is; a turn of 2 degrees is not and 4 is. The Cube needs a larger turn: 6 degrees is
    /// not reported, 8 is. After Overwrite, a large jump is held back for two Over calls and
    /// reported on the third.
    /// </summary>
    [Fact]
    public void Target_reports_moves_past_its_thresholds_and_cools_after_a_peer_overwrite()
    {
        Load("{'id':'p','type':'Person'},{'id':'box','type':'Cube'}");
        var person = new Target("headControl", (FreeControllerV3)Atom("p").GetStorableByID("headControl"), Atom("p"));
        var box = new Target("control", (FreeControllerV3)Atom("box").GetStorableByID("control"), Atom("box"));
        Assert.True(person.Over());
        Assert.Equal(new[] { false, true, false, true }, new[] { Moved(person, 0.03f, 0), Moved(person, 0.04f, 0), Moved(person, 0, 2), Moved(person, 0, 4) });
        Assert.Equal(new[] { false, true }, new[] { Moved(box, 0, 6), Moved(box, 0, 8) });
        person.Overwrite();
        person.fc.transform.position = new Vector3(5, 5, 5);
        Assert.Equal(new[] { false, false, true }, new[] { person.Over(), person.Over(), person.Over() });
    }

    /// <summary>
    /// Each manager answers null when nothing changed since its last answer, and reports each
    /// change once. ModeDiff answers every changed value, even one already reported. A Smile change
    /// to 0.54 is held back while 0.58 is sent, and setting it back to 0 is sent too.
    /// </summary>
    [Fact]
    public void Managers_send_each_change_once_per_tick_and_all_changes_in_diff_mode()
    {
        Write("Saves/scene/avatar.json", AvatarFile);
        host.LoadScene(@"Saves\scene\avatar.json");
        var atom = Atom("Person");
        var geometry = Geometry("Person");
        var top = new TopManager(atom);
        var morphs = new MorphManager(atom);
        Assert.Null(top.BoolJSON(0));
        Assert.Null(morphs.MorphJSON(0));
        atom.collisionEnabled = false;
        Assert.Equal(J("{'collisionEnabled':'0'}"), top.BoolJSON(0).ToString());
        Assert.Null(top.BoolJSON(0));
        Assert.Equal(J("{'collisionEnabled':'0'}"), top.BoolJSON(Station.ModeDiff).ToString());

        var smile = geometry.morphBank1.GetMorphByUid("Smile");
        smile.SetValue(0.54f);
        Assert.Null(morphs.MorphJSON(0));
        smile.SetValue(0.58f);
        Assert.Equal(J("{'Smile':'0.58'}"), morphs.MorphJSON(0).ToString());
        smile.SetValue(0);
        Assert.Equal(J("{'Smile':'0'}"), morphs.MorphJSON(0).ToString());
        geometry.SetActiveClothingItem("Shirt", false);
        geometry.SetActiveHairItem("Long", true);
        Assert.Equal(J("{'Shirt':'0'}"), morphs.ClothingJSON(0).ToString());
        Assert.Equal(J("{'Long':'1'}"), morphs.HairJSON(0).ToString());
        Assert.Null(morphs.ClothingJSON(0));
        Assert.Equal(J("{'Smile':'0'} {'Shirt':'0'} {'Long':'1'}"),
            $"{morphs.MorphJSON(Station.ModeDiff)} {morphs.ClothingJSON(Station.ModeDiff)} {morphs.HairJSON(Station.ModeDiff)}");
    }

    /// <summary>
    /// Positions are floored to a thousandth, so 1.2349 becomes 1.234 and -1.2341 becomes -1.235. A
    /// 90 degree turn about y gives components near 0.7071, written as 0.707. A vector text with
    /// only two parts throws IndexOutOfRangeException.
    /// </summary>
    [Fact]
    public void Transform_text_round_trips_floored_to_a_thousandth()
    {
        var from = new GameObject("a").transform;
        from.position = new Vector3(1.2349f, -1.2341f, 0);
        from.rotation = Quaternion.Euler(0, 90, 0);
        var text = TransformUtils.TransformJSON(from);
        Assert.Equal(J("{'p':'1.234,-1.235,0','r':'0,0.707,0,0.707'}"), text.ToString());
        var to = new GameObject("b").transform;
        TransformUtils.JSONTransform(to, text);
        AssertNear(new Vector3(1.234f, -1.235f, 0), to.position);
        Assert.Equal((0f, 0.707f, 0f, 0.707f), (to.rotation.x, to.rotation.y, to.rotation.z, to.rotation.w));
        Assert.Throws<IndexOutOfRangeException>(() => TransformUtils.JSONVector3("1,2"));
    }
}
