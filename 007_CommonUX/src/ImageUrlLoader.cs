/*
 * Downloads an image from a URL into an Image component, then shows or hides that image depending
 * on whether a sprite resulted. The first load runs in Start. Later URL changes reach LoadImage
 * either directly through the URL setter or through a watcher polled in Update. Each load stops
 * the previous download coroutine, and the texture and sprite made for the last successful
 * download are destroyed when they are replaced or when the component is destroyed.
 */
using System.Collections;
using Common.Unity.Ext;
using Common.Unity.Views;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Utils = Common.Ext.Utils;

namespace Common.UX {
[RequireComponent(typeof(Image))]
public class ImageUrlLoader : MonoBehaviour {
    [SerializeField] private string url;

    [SerializeField] private bool nativeSized;

    [SerializeField] private Sprite noImage;

    [Header("Components")]
    [SerializeField] private Image imageComponent;

    [SerializeField] private RectTransform imageContainer;

    public string URL {
        get => url;
        set {
            if (value == url) {
                return;
            }

            var old = url;
            url = value;
            // Before Start, or while this object is inactive, the change is applied at once;
            // otherwise the call is left to the watcher, which reads url each Update and was given
            // OnUrlChanged as its callback.
            if (!gameObject.activeSelf || !started) {
                OnUrlChanged(old, url);
            }
        }
    }

    private StringValueWatcher urlWatcher;

    private void Awake() {
        if (!imageComponent) {
            imageComponent = GetComponent<Image>();
        }

        urlWatcher = StringValueWatcher.Create(() => url, OnUrlChanged);
    }

    private void Start() {
        started = true;
        LoadImage(url);
    }

    private void Update() {
        urlWatcher.Update();
    }

    private void OnUrlChanged(string oldvalue, string newvalue) {
        LoadImage(newvalue);
    }

    private Coroutine coroutine;
    private bool started;
    private Sprite loadedSprite;

    private void ReleaseLoadedSprite() {
        if (loadedSprite) {
            Destroy(loadedSprite.texture);
            Destroy(loadedSprite);
            loadedSprite = null;
        }
    }

    private void OnDestroy() {
        ReleaseLoadedSprite();
    }

    private void LoadImage(string _url) {
        // Unity cannot start coroutines on an inactive object, so the load is skipped here.
        if (!gameObject.activeInHierarchy) {
            return;
        }

        if (coroutine != null) {
            StopCoroutine(coroutine);
        }

        coroutine = StartCoroutine(LoadImageCoroutine(_url));
    }

    private IEnumerator LoadImageCoroutine(string _url) {
        try {
            using (var request = UnityWebRequestTexture.GetTexture(_url)) {
                yield return request.SendWebRequest();
                // The previous sprite is released only after the new response arrives, so the old
                // image stays visible during the download.
                ReleaseLoadedSprite();

                if (request.result is UnityWebRequest.Result.ConnectionError or UnityWebRequest.Result.ProtocolError) {
                    Debug.LogWarning(request.error);

                    imageComponent.sprite = noImage;
                    if (nativeSized) {
                        imageComponent.SetNativeSize();
                    }
                } else {
                    var texture = ((DownloadHandlerTexture)request.downloadHandler).texture;

                    if (texture != null) {
                        // The sprite covers the whole texture with a centered pivot. This
                        // component owns both and frees them in ReleaseLoadedSprite, while noImage
                        // is never destroyed.
                        loadedSprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                        imageComponent.sprite = loadedSprite;
                        if (nativeSized) {
                            imageComponent.SetNativeSize();
                        }
                    } else {
                        imageComponent.sprite = noImage;
                        if (nativeSized) {
                            imageComponent.SetNativeSize();
                        }
                    }
                }
            }

            // A missing sprite, for example after a failed request with no noImage set, hides the
            // image. If the Image sits on this object, only the component is disabled, which keeps
            // this object and its coroutine running; otherwise the Image's own GameObject is
            // deactivated.
            if (imageComponent.gameObject == gameObject) {
                imageComponent.enabled = imageComponent.sprite;
            } else {
                imageComponent.gameObject.SetActive(imageComponent.sprite);
            }
            if (imageContainer) {
                imageContainer.gameObject.SetActive(imageComponent.sprite);
            }
        } finally {
            coroutine = null;
        }
    }
}
}
