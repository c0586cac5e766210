// Stand-in for UnityEngine.Animator: no clips play; it records triggers, bools and states and logs what would show.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;

        public string LastTrigger { get; private set; }
        public string LastState { get; private set; }
        public Dictionary<string, bool> Bools { get; } = new Dictionary<string, bool>();

        // With no clips, every state is taken to last one second of scaled time from when it began.
        float fStateStartTime, fStateStartNormalized;

        public void SetTrigger(string strName)
        {
            LastTrigger = strName;
            BeginState(0f);
            Report("trigger " + strName);
        }

        // Only a change is logged: the scripts set the same bool every frame.
        public void SetBool(string strName, bool bValue)
        {
            if (GetBool(strName) == bValue)
            {
                Bools[strName] = bValue;
                return;
            }
            Bools[strName] = bValue;
            Report(strName + " = " + (bValue ? "true" : "false"));
        }

        public bool GetBool(string strName)
        {
            bool bValue;
            return Bools.TryGetValue(strName, out bValue) && bValue;
        }

        public void Play(string strStateName, int iLayer = -1, float fNormalizedTime = float.NegativeInfinity)
        {
            LastState = strStateName;
            BeginState(float.IsNegativeInfinity(fNormalizedTime) ? 0f : fNormalizedTime);
            Report("play " + strStateName);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int iLayerIndex)
        {
            return new AnimatorStateInfo(fStateStartNormalized + (Time.time - fStateStartTime));
        }

        void BeginState(float fNormalized)
        {
            fStateStartTime = Time.time;
            fStateStartNormalized = fNormalized;
        }

        // An animator out of sight shows nothing, so only active ones log.
        void Report(string strWhat)
        {
            if (isActiveAndEnabled)
                Host.Log("ANIM " + gameObject.name + ": " + strWhat);
        }
    }

    public struct AnimatorStateInfo
    {
        public AnimatorStateInfo(float fNormalizedTime) { normalizedTime = fNormalizedTime; }

        // Whole part: loops done; fraction: progress through the current loop.
        public float normalizedTime { get; }
    }
}
