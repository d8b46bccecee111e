/*
 * Animates the space background: it resizes its layers whenever the camera scale changes, and it
 * plays the zone-switch sequence. SwitchZone stores a completion callback and starts a coroutine.
 * The coroutine advances and saves the profile's zone index, then fades in a warp overlay and
 * swaps the zone backgrounds behind it. Next it scrolls the planet strip and its background
 * texture along an animation curve, while separate coroutines fade the planets in and out. Finally
 * it fades the warp away and invokes the callback. IsSwitchingZone is true from the start of the
 * sequence until just before the callback runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GalaxyMerge.Profile;
using GalaxyMerge.Utils;
using UnityEngine;
using WaveNode = GalaxyMerge.Profile.ProfileNode<GalaxyMerge.Profile.WaveData.WaveDataContainer, GalaxyMerge.Profile.WaveData>;

namespace GalaxyMerge.Visuals
{
    public class Parallax : CameraScalerListener
    {
        /// <summary>
        /// OnScale multiplies the visible width by this to get the root's height, so the layer art
        /// keeps its proportions on any screen.
        /// </summary>
        [SerializeField] private float _parallaxAspectRatio = 3.0787761f;
        [SerializeField] private float _warpFadeTime = 0.5f;
        [SerializeField] private float _planetScrollTime = 2.5f;
        /// <summary>
        /// Background texture offset per zone. With 0.1 and a new zone index of 2, the scroll
        /// starts at 0.1 and ends at 0.2.
        /// </summary>
        [SerializeField] private float _planetBgScrollStep = 0.1f;
        [SerializeField] private float _planetFadeDelay = 0.5f;
        [SerializeField] private float _planetFadeTime = 0.5f;
        /// <summary>
        /// Fraction of scroll progress t at which the planets start fading out. With a 2.5 s scroll
        /// and 0.8, that is about 2 s in.
        /// </summary>
        [SerializeField] private float _planetFadeOutThreshold = 0.8f;

        [SerializeField] private Planet _planetCurrent;
        [SerializeField] private Planet _planetTarget;        
        [SerializeField] private GameObject[] _zonesBGs;
        [SerializeField] private AnimationCurve _curve;
        [SerializeField] private Vector2 _aspect;
        [SerializeField] private ParallaxLayer[] _layers;
        [SerializeField] private Transform _root;
        [SerializeField] private Transform _shadowOverlay;
        [SerializeField] private Transform _planetsBG;
        [SerializeField] private GameObject _warpObj;
        [SerializeField] private Material _planetsBgMat;
        [SerializeField] private PlanetData[] _planets;
        [SerializeField] private Material _warpMat;
        [SerializeField] private Transform _planetsRoot;

        /// <summary>
        /// Found with FindObjectOfType on first access and cached after that.
        /// </summary>
        private static Parallax _instance;
        public static Parallax Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<Parallax>();
                }

                return _instance;
            }
        }

        private int _opacityId;
        private int _offsetXId;
        private int _mainTexId;

        /// <summary>
        /// Overwritten on every SwitchZone call, even one ignored because a switch is running, so
        /// the latest callback is the one invoked at the end.
        /// </summary>
        private Action _callback;

        public event Action OnPlanetsAppear;
        public event Action OnPlanetsDisappear;

        public bool IsSwitchingZone { get; private set; }

        private void Awake()
        {
            _opacityId = Shader.PropertyToID("_Opacity");
            _offsetXId = Shader.PropertyToID("_OffsetX");
            _mainTexId = Shader.PropertyToID("_MainTex");

            foreach (var layer in _layers)
            {
                // Reading Renderer.material gives each layer its own material instance, so
                // changing one layer's properties leaves shared assets untouched.
                layer.InstancedMat = layer.Renderer.material;
            }

            _warpObj.SetActive(false);
            _planetsBG.gameObject.SetActive(false);
            // The planets background draws on the Overlay sorting layer at order 10, above the
            // zone backgrounds.
            _planetsBG.GetComponent<MeshRenderer>().sortingLayerID = SortingLayer.NameToID("Overlay");
            _planetsBG.GetComponent<MeshRenderer>().sortingOrder = 10;

            _planetsRoot.gameObject.SetActive(false);
            _planetCurrent.transform.localPosition = Vector3.zero;
            // Parks the target planet one screen width to the right. For example, an orthographic
            // size of 5 and an aspect of 0.5 give 5 units.
            _planetTarget.transform.localPosition = new Vector3(Cam.Main.orthographicSize * Cam.Main.aspect * 2, 0, 0);

            SetCurrentZone();
        }

        /// <summary>
        /// Activates only the background whose index equals the saved zone index and hides all the
        /// others.
        /// </summary>
        private void SetCurrentZone()
        {
            for (int i = 0; i < _zonesBGs.Length; i++)
            {
                _zonesBGs[i].SetActive(WaveNode.Data.ZoneIndex == i);
            }
        }

        public void SwitchZone(Action callback)
        {
            _callback = callback;

            // The callback was already replaced above, so a call made during a running switch
            // still changes what runs at the end.
            if (IsSwitchingZone)
                return;

            StartCoroutine(ZoneSwitchAnim());
        }

        private IEnumerator ZoneSwitchAnim()
        {
            // The target is placed again on each run because the camera size may have changed
            // since Awake.
            _planetTarget.transform.localPosition = new Vector3(Cam.Main.orthographicSize * Cam.Main.aspect * 2, 0, 0);

            IsSwitchingZone = true;

            // The current planet is read before the index is incremented.
            var currentzone = _planets[WaveNode.Data.ZoneIndex];
            WaveNode.Data.ZoneIndex++;
            // Wraps to the first planet after the last one. With 4 planets, index 3 becomes 4 and
            // then 0.
            if (WaveNode.Data.ZoneIndex >= _planets.Length)
            {
                WaveNode.Data.ZoneIndex = 0;
                WaveNode.Save();
            }
            var targetZone = _planets[WaveNode.Data.ZoneIndex];

            _planetCurrent.SpriteRenderer.sprite = currentzone.Icon;
            _planetTarget.SpriteRenderer.sprite = targetZone.Icon;
            _planetCurrent.NameText.text = Local.Translate(currentzone.Name);
            _planetTarget.NameText.text = Local.Translate(targetZone.Name);

            WaveNode.Save();

            float alpha = 0f;
            _warpObj.SetActive(true);

            // The warp fades in over _warpFadeTime seconds. The last frame can push the opacity
            // slightly above 1.
            while (alpha < 1)
            {
                alpha += Time.deltaTime / _warpFadeTime;
                _warpMat.SetFloat(_opacityId, alpha);

                yield return null;
            }

            // Swapping the zone backgrounds while the warp is fully opaque keeps the swap out of
            // view.
            SetCurrentZone();

            yield return new WaitForSeconds(1);

            _planetsBgMat.SetFloat(_opacityId, 1);

            _planetsRoot.gameObject.SetActive(true);
            _planetsBG.gameObject.SetActive(true);

            float bgStart = _planetBgScrollStep * (WaveNode.Data.ZoneIndex - 1);

            _planetsRoot.localPosition = new Vector3(0, 0, 0);
            _planetsBgMat.SetFloat(_offsetXId, bgStart);

            alpha = 0;

            // The fade-in runs alongside the scroll loop below; it does not hold the loop back.
            StartCoroutine(FadePlanetsIn());

            float camWidth = Cam.Main.orthographicSize * Cam.Main.aspect * 2;
            float t = 0;
            bool fadingOut = false;

            while (t < 1)
            {
                t += Time.deltaTime / _planetScrollTime;

                _planetsBgMat.SetFloat(_offsetXId, bgStart + _curve.Evaluate(t) * _planetBgScrollStep);
                // The curve drives both the texture offset and the strip. At curve value 1, the
                // strip has moved one screen width left, bringing the target planet to where the
                // current one started.
                _planetsRoot.localPosition = new Vector3(_curve.Evaluate(t) * -camWidth, 0, 0);

                // The flag makes sure only one fade-out coroutine starts.
                if (fadingOut == false && t >= _planetFadeOutThreshold)
                {
                    StartCoroutine(FadePlanetsOut());
                    fadingOut = true;
                }

                yield return null;
            }

            yield return new WaitForSeconds(_planetFadeDelay);

            alpha = 1;

            while (alpha > 0)
            {
                alpha -= Time.deltaTime / _warpFadeTime;
                _warpMat.SetFloat(_opacityId, alpha);

                yield return null;
            }
            _warpObj.SetActive(false);

            _planetsRoot.gameObject.SetActive(false);
            _planetsBG.gameObject.SetActive(false);

            IsSwitchingZone = false;
            _callback?.Invoke();
        }

        private IEnumerator FadePlanetsIn()
        {
            float a = 0;

            while (a < 1)
            {
                a += Time.deltaTime / _planetFadeTime;
                SetPlanetLayerAlpha(a);
                yield return null;
            }

            Debug.Log("Planets fadeIn");
            // Raised only once the fade-in has reached full opacity.
            OnPlanetsAppear?.Invoke();
        }

        private IEnumerator FadePlanetsOut()
        {
            float a = 1f;
            // Raised at the start of the fade-out, before any alpha change.
            OnPlanetsDisappear?.Invoke();
            while (a > 0)
            {
                a -= Time.deltaTime / _planetFadeTime;
                SetPlanetLayerAlpha(a);
                yield return null;
            }
        }

        /// <summary>
        /// A single alpha drives the background material and both planets, so they always fade
        /// together.
        /// </summary>
        private void SetPlanetLayerAlpha(float a)
        {
            _planetsBgMat.SetFloat(_opacityId, a);
            _planetCurrent.SetAlpha(a);
            _planetTarget.SetAlpha(a);
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.P) && !IsSwitchingZone)
            {                
                StartCoroutine(ZoneSwitchAnim());
            }            
        }
       
        public override void OnScale(float oldSize, float newSize)
        {
            // oldSize and newSize are not used; every size is recomputed from the camera's current
            // orthographic size and aspect.
            float width = Cam.Main.orthographicSize * Cam.Main.aspect * 2;
            _root.localScale = new Vector3(width, width * _parallaxAspectRatio, 1);
            // Each layer is enlarged by 10% so it extends past the camera's visible width and
            // height.
            _root.localScale *= 1.1f;
            _shadowOverlay.localScale = new Vector3(width, Cam.Main.orthographicSize * 2f, 1f);
            _shadowOverlay.localScale *= 1.1f;
            // The planets background is sized from the screen height alone: its width is the
            // height times a fixed ratio.
            _planetsBG.localScale = new Vector3(Cam.Main.orthographicSize * 2 * 2.7638326f, Cam.Main.orthographicSize * 2);
			_planetsBG.localScale *= 1.1f;
        }

        [Serializable]
        public class PlanetData
        {
            public Sprite Icon;
            public string Name;
        }

        [Serializable]
        public class ParallaxLayer
        {
            public MeshRenderer Renderer;
            public Vector2 CurrentPos;
            public float Speed = 1;
            public Material InstancedMat { get; set; }
        }
    }
}
