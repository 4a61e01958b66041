/*
 * Builds JSON descriptions of the scene for the page. GenPlayers lists each atom returned by
 * AtomUtils.GetAtoms that PuppetUtils does not exclude, giving its uid and type, and its gender
 * for Person atoms. GenLobby reports the current lobby index.
 */
using SimpleJSON;

namespace MiraTra
{
    public class Scene 
    {
        public static JSONClass GenPlayers()
        {
            var atoms = AtomUtils.GetAtoms(false, false, false, true, true);
            var j = new JSONClass();
            var arr = new JSONArray();
            foreach (var a in atoms) {
                if (PuppetUtils.ShouldExclude(a)) continue;
                var b = new JSONClass();
                b["uid"] = a.uid;
                b["type"] = a.type;
                if (a.type == "Person") {
                    var sel = a.GetComponentInChildren<DAZCharacterSelector>();
                    b["gender"] = sel.gender.ToString();
                }
                arr.Add(b);
            }
            j["atoms"] = arr;
            return j;
        }

        public static JSONClass GenLobby()
        {
            var j = new JSONClass();
            j["type"] = "lobby";
            j["lobbyIdx"] = Const.LobbyIdx.ToString();
            return j;
        }
    }
}
