// Stand-in for the inspector attributes (InspectorToolkit): attributes only; there is no editor here.
using System;

namespace InspectorToolkit
{
    public enum PlayModeVisibility
    {
        Always,
        OnlyPlayMode
    }

    public enum ButtonMethodDrawOrder
    {
        AfterInspector
    }

    public class ShowInInspectorAttribute : Attribute
    {
        public ShowInInspectorAttribute(PlayModeVisibility visibility = PlayModeVisibility.Always, bool editable = true)
        {
        }
    }

    public class ReadOnlyAttribute : Attribute
    {
    }

    public class ConditionalFieldAttribute : Attribute
    {
        public ConditionalFieldAttribute(string fieldName)
        {
        }
    }

    public class ButtonMethodAttribute : Attribute
    {
        public ButtonMethodAttribute(PlayModeVisibility visibility, ButtonMethodDrawOrder drawOrder)
        {
        }
    }
}
