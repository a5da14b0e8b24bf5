/*
 * Plays configured sound effects when the pointer enters, exits or clicks a UI object. The shared
 * sound plays on all three events, alongside the event-specific clip when one is set. Click clips
 * are played with a single hidden GameObject that is kept across scene loads and shared by every
 * instance through a static field; whichever instance wakes first creates it.
 */
using Common.Audio;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Common.UX {
public class HoverEffect : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler {
    [SerializeField] private SFX sound;
    [Space, SerializeField] private SFX enterSound;
    [SerializeField] private SFX exitSound;
    [Space, SerializeField] private SFX clickSound;

    private static GameObject clickContext;

    public SFX Sound {
        get => sound;
        set => sound = value;
    }

    public SFX EnterSound {
        get => enterSound;
        set => enterSound = value;
    }

    public SFX ExitSound {
        get => exitSound;
        set => exitSound = value;
    }

    /// <summary>
    /// Clears the static context when the play session starts, so a session with domain reload
    /// disabled creates a new context instead of holding a reference to a destroyed object.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ReloadDomain() {
        clickContext = null;
    }

    private void Awake() {
        if (clickContext == null) {
            clickContext = new GameObject("[ClickSound Context]");
            DontDestroyOnLoad(clickContext);
        }
    }

    public void OnPointerEnter(PointerEventData eventData) {
        if (sound) {
            sound.PlayOnce();
        }

        if (enterSound) {
            enterSound.PlayOnce();
        }
    }

    public void OnPointerExit(PointerEventData eventData) {
        if (sound) {
            sound.PlayOnce();
        }

        if (exitSound) {
            exitSound.PlayOnce();
        }
    }

    public void OnPointerClick(PointerEventData eventData) {
        if (sound) {
            sound.PlayOnce();
        }

        if (clickSound) {
            clickSound.PlayOnce(clickContext);
        }
    }
}
}
