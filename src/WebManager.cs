/*
 * Reports the URL shown by an atom's BrowserGUI browser when it differs from the last one sent, or
 * every time in Station.ModeDiff.
 */
using UnityEngine;
 
namespace MiraTra {
    public class WebManager {
       private Atom atom;
       public VRWebBrowser webBrowser;
       private string url;
 
       public WebManager(Atom atom) {
           this.atom = atom;
           if (atom.GetStorableByID("BrowserGUI") != null) {
               webBrowser = atom.GetStorableByID("BrowserGUI") as VRWebBrowser;
               url = webBrowser.navigatedURLText.text;
           }
       }
 
       public SimpleJSON.JSONNode JSON(int mode) {
           SimpleJSON.JSONClass j = new SimpleJSON.JSONClass();
           if (mode.Equals(Station.ModeDiff) || url != webBrowser.navigatedURLText.text) {
               // Storing the sent URL makes it the baseline for the next comparison.
               url = webBrowser.navigatedURLText.text;
               j.Add("url", url);
           }
           if (j.Count == 0) return null;
           return j;
       }
    }
}
