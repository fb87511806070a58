/*
 * Moves a time value from startTime toward targetTime in either direction and shows it in a child
 * TextMeshPro. CountDown or CountUp starts counting. Update steps the value by frame time. When
 * the value reaches or passes targetTime, Update clamps it there, stops counting and fires
 * onTimesUp once.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;

namespace Selmenex
{
    public class CountdownTimer : MonoBehaviour
    {
        public string format;

        public float startTime;
        public float targetTime;
        public UnityEvent onTimesUp;

        private float _time;
        private bool _counting;
        private bool _countDirection;

        private TextMeshPro _text;

        private void Start()
        {
            _text = GetComponentInChildren<TextMeshPro>();
            _time = startTime;
            UpdateText();
        }

        private void Update()
        {
            if (_counting)
            {
                _time += _countDirection ? Time.deltaTime : -Time.deltaTime;

                // The check depends on direction. If the target lies behind the start, the first
                // step already passes it: CountDown from 10 with a target of 30 stops at once and
                // jumps to 30.
                if ((_time <= targetTime && !_countDirection)
                    || (_time >= targetTime && _countDirection))
                {
                    _time = targetTime;
                    _counting = false;
                    onTimesUp?.Invoke();
                }

                UpdateText();
            }
        }

        public void CountDown()
        {
            _counting = true;
            _countDirection = false;
        }

        public void CountUp()
        {
            _counting = true;
            _countDirection = true;
        }

        private void UpdateText()
        {
            System.TimeSpan timeSpan = System.TimeSpan.FromSeconds(_time);

            // Under one minute the text shows seconds and hundredths, so 42.5 s appears as 42:50;
            // from one minute up the inspector format is used.
            if(timeSpan.Minutes < 1)
            {
                _text.text = timeSpan.ToString("ss\\:ff");
            }
            else
            {
                _text.text = timeSpan.ToString(format);
            }
        }
    }

}
