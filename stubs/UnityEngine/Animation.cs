// Stand-in for the Unity engine's legacy animation (Animation, AnimationState, AnimationClip,
// AnimationCurve), Animator and ParticleSystem. A clip holds linear curves on float fields or
// properties of a component, and sampling sets them; a particle system keeps only its time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum AnimationCullingType { AlwaysAnimate, BasedOnRenderers }

    /// <summary>While playing, the engine samples each clip every frame at Time.time, looping.</summary>
    public sealed class Animation : Behaviour, IEnumerable
    {
        private readonly List<AnimationState> states = new List<AnimationState>();

        public AnimationCullingType cullingType = AnimationCullingType.AlwaysAnimate;

        public bool isPlaying { get; private set; }

        public void AddClip(AnimationClip clip, string newName) => states.Add(new AnimationState { clip = clip, name = newName });

        public bool Play() => isPlaying = states.Count > 0;

        public IEnumerator GetEnumerator() => states.GetEnumerator();
    }

    public sealed class AnimationState
    {
        public AnimationClip clip;
        public string name;
    }

    public struct Keyframe
    {
        public float time, value;

        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    public sealed class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys.OrderBy(k => k.time).ToArray(); }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));

        /// <summary>Linear between keys, held flat before the first and after the last.</summary>
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (time <= keys[i].time)
                {
                    Keyframe a = keys[i - 1], b = keys[i];
                    return b.time > a.time ? a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time) : b.value;
                }
            return keys[keys.Length - 1].value;
        }
    }

    public sealed class AnimationClip : Object
    {
        private readonly List<(string path, Type type, string property, AnimationCurve curve)> curves = new List<(string, Type, string, AnimationCurve)>();

        public Bounds localBounds;

        public float length => curves.Select(c => c.curve.keys.Length > 0 ? c.curve.keys[c.curve.keys.Length - 1].time : 0f).DefaultIfEmpty(0f).Max();

        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve) =>
            curves.Add((relativePath, type, propertyName, curve));

        /// <summary>Sets every curve's field or property on go, or on its child named by the path.</summary>
        public void SampleAnimation(GameObject go, float time)
        {
            foreach (var (path, type, property, curve) in curves)
            {
                Transform target = string.IsNullOrEmpty(path) ? go.transform : go.transform.Find(path);
                Component c = target?.gameObject.components.FirstOrDefault(type.IsInstanceOfType);
                if (c == null) continue;
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                object value = curve.Evaluate(time);
                FieldInfo field = type.GetField(property, flags);
                if (field != null) field.SetValue(c, value);
                else type.GetProperty(property, flags)?.SetValue(c, value);
            }
        }
    }

    public sealed class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public void SetBool(string name, bool value) => bools[name] = value;

        public bool GetBool(string name) => bools.TryGetValue(name, out bool v) && v;
    }

    /// <summary>Plays from the start; Simulate sets the time that it has been simulated to.</summary>
    public sealed class ParticleSystem : Component
    {
        public bool loop = true;
        public float time;

        public bool IsAlive() => true;

        public void Simulate(float t) => time = t;
    }
}
