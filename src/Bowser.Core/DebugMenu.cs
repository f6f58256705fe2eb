using System;
using System.Collections.Generic;

namespace Bowser.Core
{
    /// <summary>
    /// The buttons of the in-game debug UI, which shows them by menu and category and runs the
    /// action of the one pressed.
    /// </summary>
    public class DebugMenu
    {
        public readonly List<(string menu, string label, Action action, string category)> buttons = new List<(string, string, Action, string)>();

        public void AddButton(string menu, string label, Action action, string category)
        {
            buttons.Add((menu, label, action, category));
        }
    }
}
