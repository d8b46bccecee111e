using GalaxyMerge.Configs;
using TMPro;
using UnityEngine;

namespace GalaxyMerge.View.UI
{
    /// <summary>
    /// The base stats of a newly unlocked aircraft (AircraftUnlockWindow).
    /// </summary>
    public class AircraftStatsPanel : MonoBehaviour
    {
        [SerializeField] private TMP_Text _nameText;
        [SerializeField] private TMP_Text _levelText;
        [SerializeField] private TMP_Text _dpsText;
        [SerializeField] private TMP_Text _fireRateText;
        [SerializeField] private TMP_Text _critChanceText;
        [SerializeField] private TMP_Text _critAmountText;

        public void SetUp(AircraftConfig config)
        {
            _nameText.text = Local.Translate(config.AircraftName);
            _levelText.text = $"{Local.Translate("LVL")} {config.Level}";
            _dpsText.text = config.DPS.GetValue().ToPrettyString();
            _fireRateText.text = config.FireRate.ToString("0.##") + "s";
            _critChanceText.text = Mathf.RoundToInt(config.CritChance * 100) + "%";
            _critAmountText.text = "x" + config.CritAmount.ToString("0.##");
        }
    }
}
