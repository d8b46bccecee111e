/*
 * Fades a planet by applying one alpha to both its sprite renderer and its name text, using a
 * SetAlpha color helper.
 */
using TMPro;
using UnityEngine;

namespace GalaxyMerge.Visuals
{
    public class Planet : MonoBehaviour
    {
        public TextMeshPro NameText;
        public SpriteRenderer SpriteRenderer;

        public void SetAlpha(float a)
        {
            SpriteRenderer.color = SpriteRenderer.color.SetAlpha(a);
            NameText.color = NameText.color.SetAlpha(a);
        }
    }
}
