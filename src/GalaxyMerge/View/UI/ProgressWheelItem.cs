/*
 * One wave label in the progress wheel: the number text, boss text, icons, and boss or regular
 * visuals. It stores the wave number it shows and the rest height the wheel scrolls it from.
 */
using System.Numerics;
using GalaxyMerge.Utils;
using TMPro;
using UnityEngine;

namespace GalaxyMerge.View.UI
{
    public class ProgressWheelItem : MonoBehaviour
    {
        [SerializeField]
        private TextMeshPro _waveNumberText;

        [SerializeField]
        private TextMeshPro _bossText;

        [SerializeField]
        private SpriteRenderer[] _icons;

        [SerializeField]
        private GameObject _boss;

        [SerializeField]
        private GameObject _regular;

        public float YPos { get; set; }

        /// <summary>
        /// Hides MonoBehaviour.transform with a cached copy. It stays null until Init runs.
        /// </summary>
        public Transform transform { get; private set; }

        public BigInteger Number { get; private set; }

        public TextMeshPro WaveNumberText => _waveNumberText;

        public void Init()
        {
            transform = base.transform;
        }

        public void SetAlpha(float alpha)
        {
            _waveNumberText.color = _waveNumberText.color.SetAlpha(alpha);
            _bossText.color = _bossText.color.SetAlpha(alpha);

            foreach (var icon in _icons)
            {
                icon.color = icon.color.SetAlpha(alpha);
            }
        }

        public void SetUp(BigInteger number)
        {
            Number = number;
            // Negative wave numbers are made fully transparent.
            if (number < 0)
            {
                SetAlpha(0);
            }

            // Numbers are zero-based, so wave 0 shows as "1".
            _waveNumberText.text = (number + 1).ToPrettyString();
        }

        public void SetAsBoss(bool boss)
        {
            _boss.SetActive(boss);
            _regular.SetActive(!boss);
        }
    }
}
