/*
 * Credits window that, on every show, displays the app version and the main global config's
 * Version joined by a dot; for example, "1.2" and 5 give "1.2.5".
 */
using System;
using GalaxyMerge.Configs;
using GalaxyMerge.Controllers;
using GalaxyMerge.Profile;
using TMPro;
using UnityEngine;

namespace GalaxyMerge.View.UI
{
    public class CreditsWindow : Window
    {

        [SerializeField] TMP_Text _versionText;


        protected override Type GetWindowType()
        {
            return typeof(CreditsWindow);
        }

        protected override void OnShow()
        {
            base.OnShow();
            _versionText.text = Application.version + "." + Managers.GlobalConfigManager.Main.Version;
        }

    }
}
