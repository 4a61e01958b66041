/*
 * Builds a ChatJN from a chat object. Each entry of "chatters" becomes a ChatterJN, and each entry
 * of "info.atoms" becomes an AtomConfig with no namespace. CreateChatJN applies the same parsing
 * to a response whose chat sits under a "chat" key.
 */
using System.Collections.Generic;
using SimpleJSON;

namespace MiraTra
{
    public class ChatJN
    {
        /// <summary>
        /// The raw object is kept beside the parsed fields.
        /// </summary>
        public JSONClass json;
        public string id { get; set; }
        public List<AtomConfig> atoms = new List<AtomConfig>();
        public List<ChatterJN> chatters = new List<ChatterJN>();

        public static ChatJN genJN(JSONClass json)
        {
            ChatJN chat = new ChatJN();
            chat.json = json;
            var id = json["id"];
            if (id != null) chat.id = id.Value;
            var jchatters = json["chatters"].AsArray;
            // The loop casts every element to JSONClass, so an element that is not an object
            // throws InvalidCastException.
            foreach (JSONClass jchatter in jchatters)
            {
                chat.chatters.Add(ChatterJN.genJN(jchatter));
            }
            var info = json["info"].AsObject;
            if (info != null)
            {
                var jatoms = info["atoms"].AsArray;
                if (jatoms != null)
                {
                    foreach (JSONClass jatom in jatoms)
                    {
                        // A null namespace makes getUid return the atom's uid unchanged, unlike
                        // atoms listed under a chatter.
                        chat.atoms.Add(AtomConfig.genJN(null, jatom));
                    }
                }
            }

            return chat;
        }
    }

    public class CreateChatJN {
        public ChatJN chat { get; set; }

        public static CreateChatJN genJN(JSONNode json) {
            CreateChatJN c = new CreateChatJN();
            var chat = json["chat"].AsObject;
            // c.chat stays null when AsObject yields null.
            if (chat != null) c.chat = ChatJN.genJN(chat);

            return c;
        }
    }
}
