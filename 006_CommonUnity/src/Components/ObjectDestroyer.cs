/*
 * Adds up frame time and, once the total reaches the delay, raises onDestroy once and then
 * destroys the GameObject.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Common.Unity.Components
{
  public class ObjectDestroyer : MonoBehaviour
  {
    [SerializeField] private UnityEvent onDestroy = new UnityEvent();
    [SerializeField] private float delay;
    private float timeLeft;
    private bool destroyed;

    public UnityEvent OnDestroy { get { return onDestroy; } }
    /// <summary>
    /// Setting Delay restarts the countdown, and a delay of zero or less fires on the first Update.
    /// </summary>
    public float Delay { get { return delay; } set { delay = value; timeLeft = 0; } }

    void Update()
    {
      if (destroyed)
      {
        return;
      }
      timeLeft += Time.deltaTime;
      if (timeLeft >= delay)
      {
        destroyed = true;
        var d = onDestroy;
        if (d != null)
        {
          d.Invoke();
        }
        Destroy(gameObject);
      }
    }
  }
}
