/*
 * Writes the localized string for descriptionID into the textbox whenever OnHoverChangeText is
 * called.
 */
using UnityEngine;
using Fidelity.Localization;

namespace Bowser.RCVehicle
{

    public sealed class RaceModeComponent : MonoBehaviour
    {
        public string descriptionID;
        public LocalizedText desctiptionTextbox;

        public void OnHoverChangeText()
        {
            desctiptionTextbox.ShowString(descriptionID);
        }

    }

}
