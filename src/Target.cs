 
/*
 * Wraps one controller of an atom and decides when its pose has moved enough to send. Cut records
 * the current pose as the baseline and Over compares against it. Overwrite is called after a
 * received pose is applied: it resets the baseline and makes the next two Over calls return false,
 * so the pose is not echoed back.
 */
using UnityEngine;
 
 
namespace MiraTra {
   public class Target {
       public string name;
       public FreeControllerV3 fc;
       public Atom atom;
       public Quaternion rotationPrev = Quaternion.identity;
       public Vector3 positionPrev = Vector3.zero;
       private int cooling = 0;
 
       public Target(string name, FreeControllerV3 fc, Atom atom) {
           this.name = name;
           this.fc = fc;
           this.atom = atom;
       }
 
       public SimpleJSON.JSONClass genData() {
           var j = new SimpleJSON.JSONClass();
           j["n"] = name;
           j["t"] = TransformUtils.TransformJSON(fc.transform);
           return j;
       }
 
       public void Overwrite() {
           cooling = 2;
           Cut();
       }
 
       public bool Over() {
           if (cooling > 0) {
               cooling--;
               return false;
           }
           // The squared distance is compared with 0.001, so the controller must move about 0.032
           // units. Rotation must exceed 3 degrees for Person atoms and 7 degrees otherwise.
           var diffPosition = (fc.transform.position - positionPrev).sqrMagnitude;
           var diffRotation = Quaternion.Angle(fc.transform.rotation, rotationPrev);
           const double posCondPerson = 0.001;
           var posCompare = atom.type.Equals("Person") ? posCondPerson : 0.001;
           const int angCondPerson = 3;
           var angCompare = atom.type.Equals("Person") ? angCondPerson : 7;
 
           return diffPosition > posCompare || diffRotation > angCompare;
       }
 
       public void Cut() {
           positionPrev = fc.transform.position;
           rotationPrev = fc.transform.rotation;
       }
   }
 
}
