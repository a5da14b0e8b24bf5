/*
 * Opens the serialized URL when the required Button is clicked, routing it through CustomOpenUrl
 * when a handler is set and through Application.OpenURL otherwise.
 */
using System;
using Common.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Common.View
{
    [RequireComponent(typeof(Button))]
    public class UrlButton : MonoBehaviour
    {
        [SerializeField] private string url;

        private Button button;

        public string URL
        {
            get => url;
            set => url = value;
        }

        public Action<string> CustomOpenUrl { get; set; }

        protected virtual void Awake()
        {
            button = GetComponent<Button>();
            // The click listener is attached once in Awake, which subclasses must keep calling
            // when they override it.
            button.onClick.AddListener(OpenUrl);
        }

        private void OpenUrl()
        {
            if (string.IsNullOrEmpty(url))
            {
                Debug.LogError("Url is empty, failed to open link");
                return;
            }

            // If the custom handler throws, the error is logged and the default opener is used
            // instead. If the handler returns normally, the default opener is skipped.
            if (CustomOpenUrl != null)
            {
                try
                {
                    CustomOpenUrl?.Invoke(url);
                }
                catch (Exception e)
                {
                    Debug.LogError($"Failed to open url {url} with custom handler: {e.Message}");
                    Application.OpenURL(url);
                }
                return;
            }

            Application.OpenURL(url);
        }
    }
}
