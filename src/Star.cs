/*
 * Holds a star's index, its image, and its empty and full sprites.
 */
using UnityEngine;
using UnityEngine.UI;

public class Star : MonoBehaviour
{
    public int Index;
    public Image StarImage;
    public Sprite EmptyStar;
    public Sprite FullStar;
}
