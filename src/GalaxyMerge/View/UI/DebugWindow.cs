/*
 * A window that only reports its own type to the base Window class.
 */
using System;
using UnityEngine;

namespace GalaxyMerge.View.UI
{
    public class DebugWindow : Window
    {
        protected override Type GetWindowType()
        {
            return typeof(DebugWindow);
        }
    }
}
