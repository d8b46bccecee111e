/*
 * Makes a sprite flicker like fire. At random intervals of 0.05 to 0.2 seconds, it picks a new
 * target alpha between 0.5 and 1 and a target scale between 0.8 and 1. Every frame, it eases alpha
 * and uniform scale toward those targets.
 */
using UnityEngine;

public class FireFlickering : MonoBehaviour
{
    private float _alpha = 1;
    private float _targetAlpha = 1;

    private SpriteRenderer _sprite;
    private Transform _transform;
    private float _alphaChangeTime;
    private float _alphaChangeInterval;

    private float _targetScale;

    private void Start()
    {
        _sprite = GetComponent<SpriteRenderer>();
        _transform = transform;
    }

    private void Update()
    {
        if (Time.time - _alphaChangeTime >= _alphaChangeInterval)
        {
            _alphaChangeInterval = Random.Range(0.05f, 0.2f);
            _targetAlpha = 0.75f + Random.Range(-0.25f, 0.25f);
            _alphaChangeTime = Time.time;
            _targetScale = Random.Range(0.8f, 1);
        }

        _alpha = Mathf.Lerp(_alpha, _targetAlpha, Time.deltaTime * 5f);
        _sprite.color = _sprite.color.SetAlpha(_alpha);
        // Scale eases at rate 35 while alpha eases at rate 5, so size snaps almost at once while
        // brightness fades gradually.
        _transform.localScale = Vector3.Lerp(_transform.localScale, _targetScale * Vector3.one, Time.deltaTime * 35f);
    }
}
