/*
 * Smoothly changes FMOD Studio event parameters over time. Each TrackSwitchData entry names an
 * event that is looked up through AudioManagerActor, a parameter, a target value and a duration. A
 * transition starts when the player enters the trigger, one frame after the object is enabled, or
 * when TrackTransition is called directly. Every entry runs in its own coroutine at the same time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using FMOD.Studio;
using System.Runtime.CompilerServices;

namespace Ageless
{
    [System.Serializable]
    public class TrackSwitchData
    {
        public string audioName;
        public string parameterName;
        public float fromValue;
        public float toValue;
        /// <summary>
        /// Values of 0 or less are treated as 0.01 seconds, so the change happens almost at once.
        /// </summary>
        public float transitionTimeSecond;
    };

    public class AlterFMODParameter : MonoBehaviour
    {
        [SerializeField]
        private bool debug;

        [SerializeField]
        AudioManagerActor audioManagerActor;

        [SerializeField]
        TrackSwitchData[] trackSwitchData;
        
        [SerializeField]
        bool isTriggeredFromPlayer;
        [SerializeField]
        bool isTriggeredFromGameObjectEnable;

        void Start()
        {

        }


        void Update()
        {

        }

        private void OnEnable()
        {
            if(isTriggeredFromGameObjectEnable)
            {
                // Waits one frame before starting, so other components enabled at the same time
                // can set up first.
                StartCoroutine(DelayStartCoroutine());
            }
        }

        void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.tag == "Player" && isTriggeredFromPlayer)
            {
                TrackTransition();
            }
        }

        public void TrackTransition()
        {
            foreach (var tsd in trackSwitchData)
            {
                StartCoroutine(TrackTransitionCoroutine(tsd));
            }
        }

        /// <summary>
        /// Looks the parameter up by name on the event each call, then sets it.
        /// </summary>
        void SetParameter(EventInstance e, string name, float value)
        {
            ParameterInstance parameterInstance;
            e.getParameter(name, out parameterInstance);
            parameterInstance.setValue(value);
        }

        IEnumerator DelayStartCoroutine()
        {
            yield return null;
            TrackTransition();
        }

        /// <summary>
        /// Starts from the parameter's current value when the coroutine begins. It moves linearly
        /// to toValue, adding deltaTime divided by the duration each frame. Lerp clamps progress
        /// above 1, so the last frame lands exactly on toValue. For a 2 second duration at 60
        /// frames per second, that takes about 120 frames.
        /// </summary>
        IEnumerator TrackTransitionCoroutine(TrackSwitchData tsd)
        {
            float timeDuration = tsd.transitionTimeSecond;
            if (timeDuration <= 0)
                timeDuration = 0.01f;

            EventInstance eventInstance = audioManagerActor.FindEventInstance(tsd.audioName);

            ParameterInstance parameterInstance;
            eventInstance.getParameter(tsd.parameterName, out parameterInstance);

            float temp;
            parameterInstance.getValue(out temp);

            float progress = 0;
            while (progress < 1)
            {
                progress += Time.deltaTime / timeDuration;

                SetParameter(eventInstance, tsd.parameterName, Mathf.Lerp(temp, tsd.toValue, progress));

                float temp2;
                parameterInstance.getValue(out temp2);

                yield return null;
            }

        }
    }

}
