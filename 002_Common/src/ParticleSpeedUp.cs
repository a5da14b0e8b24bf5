using UnityEngine;
using Common.Ext;

public class ParticleSpeedUp : MonoBehaviour
{
    void Start()
    {
        ParticleSystem particleSystem = GetComponent<ParticleSystem>();
        ParticleSystem.MainModule main = particleSystem.main;
        // The MainModule copy still writes through to the particle system, so this speed change
        // takes effect.
        main.simulationSpeed = 2000;
        // The callback given with 0.5f sets the speed back to 1.
        StartCoroutine(Utils.SetTimeout(() =>
        {
            ParticleSystem.MainModule normalMain = particleSystem.main;
            normalMain.simulationSpeed = 1;
        }, 0.5f));
    }
}
