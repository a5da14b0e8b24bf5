/*
 * Animates a placeholder text. A random character from chars is redrawn every interval, and every
 * ten intervals that current character is appended to the accumulated text until the length
 * counter reaches 10. Update writes the text plus the flickering character to the TMP_Text only
 * when it differs.
 */
using Common;
using Common.Types;
using Common.Unity;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using Random = Unity.Mathematics.Random;
using Common.Unity.Attributes;

namespace App.View.Misc
{
    [RequireComponent(typeof(TMP_Text))]
    public class LoadingTextView : AbstractComponent
    {
        [SerializeField] private RangeValue length = new RangeValue
        {
            min = 2,
            max = 3,
        };

        [SerializeField] private string chars = "qwertyuiopasdfghjklzxcvbnm1234567890";

        [Autowired(Required = true)]
        private TMP_Text uiText;

        [SerializeField] private int intervalMs = 100;
        private string displayText;
        private string displayChar;
        private int displayLength;


        void Start()
        {
            displayLength = length.GetRandom();

            // The timers call these methods by name, so renaming Randomize or
            // IncreaseDisplayLength stops them; at 100 ms the flicker runs every 0.1 s and growth
            // every 1 s.
            InvokeRepeating("Randomize", intervalMs / 1000f, intervalMs / 1000f);
            InvokeRepeating("IncreaseDisplayLength", intervalMs * 10 / 1000f, intervalMs * 10 / 1000f);
        }

        void IncreaseDisplayLength()
        {
            // The counter starts from the random length, so a start of 2 allows 8 appends.
            if (displayLength < 10)
            {
                displayText += displayChar;

                displayLength += 1;
            }
        }

        void Randomize()
        {
            displayChar = global::Game.GameFaker.RandomString(1, chars,
                new Random((uint) GameRandom.Default.Range(1, int.MaxValue)));
        }

        void Update()
        {
            if (displayText + displayChar != uiText.text)
            {
                uiText.text = displayText + displayChar;
            }
        }
    }
}
