/*
 * Keeps its GameObject alive across scene loads. When gameAnalyticsEnabled is set, it logs an
 * initialization message on Awake.
 */
using UnityEngine;

namespace App.Integration
{
    public class AnalyticsManager : MonoBehaviour
    {
        // GA
        [SerializeField]
        private bool gameAnalyticsEnabled = true;

        private void Awake()
        {
            if (gameAnalyticsEnabled)
            {
                Debug.Log("Initialize GameAnalytics");
            }
            
            DontDestroyOnLoad(base.gameObject);
        }
        
        public void NewEvent(string eventName)
        {
            if (gameAnalyticsEnabled)
            {
            }
        }
    }
}
