/*
 * A clickable button that starts a download and shows its state with loading, success and error
 * icons plus a status text. A click starts the download with OnDownloaded as the callback. While
 * the loading icon is active, Update spins it. Three seconds after a result arrives, Update calls
 * Start again to return the button to its idle state.
 */
using SwiftGoogleSheetParser;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace GalaxyMerge.View.UI
{
    public class DownloadButton : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField]
        private Transform _loadingImg;
        
        [SerializeField]
        private Transform _successImg;
        
        [SerializeField]
        private Transform _errorImg;
        
        [SerializeField]
        private DownloadableObject _downloadable;

        [SerializeField]
        private TextMeshProUGUI _infoText;

        private float _loadedTime;
        private bool _loaded;

        private void Start()
        {
            _successImg.gameObject.SetActive(false);
            _errorImg.gameObject.SetActive(false);
            _loadingImg.gameObject.SetActive(false);
            _infoText.text = "";
            _loaded = false;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            _successImg.gameObject.SetActive(false);
            _errorImg.gameObject.SetActive(false);
            _loadingImg.gameObject.SetActive(true);
            // Clearing _loaded stops an earlier result's timer from resetting the button while
            // this download is still running.
            _loaded = false;
            _downloadable.StartDownloading(OnDownloaded);
            _infoText.text = "downloading...";
        }

        private void OnDownloaded(bool success)
        {
            _successImg.gameObject.SetActive(success);
            _errorImg.gameObject.SetActive(!success);
            _loadingImg.gameObject.SetActive(false);
            _loadedTime = Time.time;
            _loaded = true;
            _infoText.text = success ? "success!" : "error..";
        }
        
        private void Update() 
        {
            if(_loadingImg.gameObject.activeSelf) 
            {
                // Spins the icon at 180 degrees per second of scaled time.
                _loadingImg.Rotate(Vector3.forward * Time.deltaTime * 180);
            }

            // Start sets _loaded back to false, so the reset runs once per result.
            if (_loaded && Time.time - _loadedTime >= 3) 
            {
                Start();
            }
        }
    }
}
