/*
 * Shows "MiraTra" in the help HUD while the pointer is over the object that carries this
 * component, and clears the HUD text with an empty string when the pointer leaves.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

using MVR.FileManagement;
using UnityEngine.EventSystems;
using SimpleJSON;

namespace MiraTra
{
    public class LaunchButtonPointerEnterExitHelp : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public void OnPointerEnter(PointerEventData eventData)
        {
            SuperController.singleton.SetHelpHUDText("MiraTra");
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            SuperController.singleton.SetHelpHUDText("");
        }
    }
}
