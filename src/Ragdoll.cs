/*
 * Switches a character's model between animation and physics by saving, and later restoring, each
 * rigidbody's physics flags, layer, colliders and bone pose. Begin stores one Active record per
 * body in a static dictionary, and End restores that record and removes it. Pin, called each
 * frame, holds a puppet's topmost rigidbody to the model and drops records whose body is
 * destroyed. FakeDeath starts a coroutine that locks the state machines, drops the body as a
 * non-puppet ragdoll, spawns the Tentabauble effect, waits, then ends the ragdoll and unlocks the
 * body.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using RoR2;
using BepInEx;
using BepInEx.Configuration;
using EntityStates;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace RainCycler
{
    // A character turned ragdoll and back with its own rigidbodies: a puppet pinned to its model, or a short fake death
    internal static class Ragdoll
    {
        /// <summary>
        /// A body is a key here exactly while its ragdoll is on. Begin refuses a body that is
        /// already here, so the saved values are never overwritten with ragdoll values.
        /// </summary>
        private static readonly Dictionary<CharacterBody, Active> active = new Dictionary<CharacterBody, Active>();
        /// <summary>
        /// Bodies inside the fake-death coroutine, so a second fake death cannot start on top of
        /// one that is running.
        /// </summary>
        private static readonly HashSet<CharacterBody> fallen = new HashSet<CharacterBody>();
        private static GameObject tentabauble;
        /// <summary>
        /// Set after the first search even when nothing is found, so the costly scan over all
        /// objects runs at most once.
        /// </summary>
        private static bool tentabaubleSearched;

        /// <summary>
        /// The state of one rigidbody as Begin found it, before any change.
        /// </summary>
        private sealed class Saved
        {
            public Rigidbody Body;
            public bool Kinematic;
            public bool DetectCollisions;
            public int Layer;
            public Collider[] Colliders;
            public bool[] ColliderOn;
            // a bone's own place, put back when the ragdoll ends
            public Transform Transform;
            public Vector3 LocalPosition;
            public Quaternion LocalRotation;
        }

        /// <summary>
        /// Everything Begin changed on one body, plus the pin data for a puppet.
        /// </summary>
        private sealed class Active
        {
            public List<Saved> Parts = new List<Saved>();
            public Animator Animator;
            public bool AnimatorWasOn;
            public Transform Model;
            public Rigidbody Pin;
            /// <summary>
            /// Pin pose in the model's own space, so it follows the model as the model moves and
            /// turns.
            /// </summary>
            public Vector3 PinLocalPosition;
            public Quaternion PinLocalRotation;
        }

        public static bool IsActive(CharacterBody body)
        {
            return body && active.ContainsKey(body);
        }

        public static bool IsFallen(CharacterBody body)
        {
            return body && fallen.Contains(body);
        }

        // frees the model's rigidbodies and stops its animator; a puppet keeps its top-most rigidbody pinned to the model
        public static bool Begin(CharacterBody body, bool puppet)
        {
            try
            {
                if (!body || active.ContainsKey(body)) return false;
                Transform model = body.modelLocator ? body.modelLocator.modelTransform : null;
                if (!model) return false;
                Rigidbody[] rigidbodies = model.GetComponentsInChildren<Rigidbody>(true);
                // A model with no rigidbody or a single one is not ragdolled: Begin returns false
                // and changes nothing.
                if (rigidbodies.Length < 2) return false;
                Active state = new Active { Model = model, Animator = model.GetComponentInChildren<Animator>() };
                // NameToLayer gives -1 when no layer has that name; the layers are then left as
                // they are.
                int layer = LayerMask.NameToLayer("Ragdoll");
                Rigidbody top = null;
                int topDepth = int.MaxValue;
                foreach (Rigidbody rigidbody in rigidbodies)
                {
                    Collider[] colliders = rigidbody.GetComponents<Collider>();
                    Transform transform = rigidbody.transform;
                    Saved saved = new Saved
                    {
                        Body = rigidbody,
                        Kinematic = rigidbody.isKinematic,
                        DetectCollisions = rigidbody.detectCollisions,
                        Layer = rigidbody.gameObject.layer,
                        Colliders = colliders,
                        ColliderOn = new bool[colliders.Length],
                        Transform = transform,
                        LocalPosition = transform.localPosition,
                        LocalRotation = transform.localRotation
                    };
                    for (int i = 0; i < colliders.Length; i++) saved.ColliderOn[i] = colliders[i].enabled;
                    state.Parts.Add(saved);
                    int depth = 0;
                    // Depth counts the steps from the bone up to the model: a bone directly under
                    // the model has depth 1. The shallowest rigidbody becomes the top, and on a
                    // tie the first one found wins.
                    for (Transform up = transform; up && up != model; up = up.parent) depth++;
                    if (depth < topDepth) { topDepth = depth; top = rigidbody; }
                }
                if (state.Animator)
                {
                    state.AnimatorWasOn = state.Animator.enabled;
                    state.Animator.enabled = false;
                }
                // a falling body keeps the speed it had
                Vector3 velocity = Vector3.zero;
                Component motor = body.GetComponent("CharacterMotor");
                // Only a fake death copies the motor's velocity; a puppet leaves its rigidbody
                // velocities as they are.
                if (motor != null && !puppet) velocity = Swapper.ReadVelocity(motor);
                foreach (Saved saved in state.Parts)
                {
                    saved.Body.isKinematic = false;
                    saved.Body.detectCollisions = true;
                    // Every part gets the same velocity, so the whole body falls together.
                    if (!puppet) saved.Body.velocity = velocity;
                    if (layer >= 0) saved.Body.gameObject.layer = layer;
                    foreach (Collider collider in saved.Colliders)
                    {
                        if (collider) collider.enabled = true;
                    }
                }
                if (puppet && top)
                {
                    state.Pin = top;
                    // Example: a top at the model's origin plus (0,1,0), with the model unrotated,
                    // is stored as (0,1,0). If the model then moves 5 along x, Pin puts the top at
                    // the new origin plus (0,1,0).
                    state.PinLocalPosition = model.InverseTransformPoint(top.position);
                    state.PinLocalRotation = Quaternion.Inverse(model.rotation) * top.rotation;
                    // Made kinematic so the physics engine does not move it; Pin sets its pose
                    // instead.
                    top.isKinematic = true;
                }
                active[body] = state;
                return true;
            }
            catch (Exception e)
            {
                RainCyclerPlugin.Log.LogWarning("Ragdoll failed: " + e.Message);
                return false;
            }
        }

        // puts every rigidbody, collider and bone back as it was and restarts the animator
        public static void End(CharacterBody body)
        {
            if (!body || !active.TryGetValue(body, out Active state)) return;
            // The record is removed before restoring, so a failure partway through does not leave
            // the body marked active, and Begin can run on it again.
            active.Remove(body);
            try
            {
                foreach (Saved saved in state.Parts)
                {
                    if (!saved.Body) continue;
                    // Each part stays kinematic while its collisions, layer and colliders are
                    // restored, and gets its saved kinematic flag afterwards.
                    saved.Body.isKinematic = true;
                    saved.Body.detectCollisions = saved.DetectCollisions;
                    saved.Body.gameObject.layer = saved.Layer;
                    for (int i = 0; i < saved.Colliders.Length; i++)
                    {
                        if (saved.Colliders[i]) saved.Colliders[i].enabled = saved.ColliderOn[i];
                    }
                    saved.Body.isKinematic = saved.Kinematic;
                    if (saved.Transform)
                    {
                        // The bone's saved local pose is put back, so the restarted animator
                        // starts from the pose the body had before the ragdoll.
                        saved.Transform.localPosition = saved.LocalPosition;
                        saved.Transform.localRotation = saved.LocalRotation;
                    }
                }
                // The animator is switched back on only if it was on at Begin.
                if (state.Animator && state.AnimatorWasOn) state.Animator.enabled = true;
            }
            catch (Exception e) { RainCyclerPlugin.Log.LogWarning("Ending ragdoll failed: " + e.Message); }
        }

        // holds each puppet's pinned rigidbody at its place on the model, and forgets bodies that are gone
        public static void Pin()
        {
            if (active.Count == 0) return;
            List<CharacterBody> gone = null;
            foreach (KeyValuePair<CharacterBody, Active> pair in active)
            {
                // A destroyed body tests false but stays a key. Such bodies are collected and
                // removed after the loop, because removing entries while enumerating the
                // dictionary would throw.
                if (!pair.Key)
                {
                    if (gone == null) gone = new List<CharacterBody>();
                    gone.Add(pair.Key);
                    continue;
                }
                Active state = pair.Value;
                if (state.Pin && state.Model)
                {
                    state.Pin.position = state.Model.TransformPoint(state.PinLocalPosition);
                    state.Pin.rotation = state.Model.rotation * state.PinLocalRotation;
                }
            }
            if (gone != null)
            {
                foreach (CharacterBody body in gone) active.Remove(body);
            }
        }

        // the body drops as a ragdoll for a moment and gets back up
        public static void FakeDeath(CharacterBody body, float seconds = 1.5f)
        {
            // Does nothing if a fake death is already running on this body or if the body is
            // already ragdolled, for example as a puppet.
            if (!body || fallen.Contains(body) || active.ContainsKey(body)) return;
            // Runs on the plugin instance, so Instance must already be set by Awake.
            RainCyclerPlugin.Instance.StartCoroutine(FakeDeathRoutine(body, seconds));
        }

        private static IEnumerator FakeDeathRoutine(CharacterBody body, float seconds)
        {
            // Added before the try, so the finally always removes it.
            fallen.Add(body);
            try
            {
                Lock(body, true);
                // The result is ignored: if the ragdoll fails, the lock, the effect and the wait
                // still happen, and End then returns at once.
                Begin(body, false);
                Tentabauble(body);
                // Time.time is scaled, so a pause lengthens the fall. The wait also ends early if
                // the body is destroyed.
                float end = Time.time + seconds;
                while (Time.time < end && body) yield return null;
            }
            finally
            {
                // End does nothing for a destroyed body; the unlock and the two Swapper effects
                // run only if the body still exists.
                End(body);
                if (body)
                {
                    Lock(body, false);
                    Swapper.PlayEffect(body, false);
                    Swapper.NanoFlash(body, true, false);
                }
                fallen.Remove(body);
            }
        }

        // the Tentabauble effect at the body, its prefab searched for once
        private static void Tentabauble(CharacterBody body)
        {
            try
            {
                if (!tentabaubleSearched)
                {
                    tentabaubleSearched = true;
                    foreach (GameObject prefab in Resources.FindObjectsOfTypeAll<GameObject>())
                    {
                        // Takes the first loaded GameObject, assets included, whose name contains
                        // "tentabauble" in any case and that carries an EffectComponent.
                        if (prefab && prefab.name.ToLowerInvariant().Contains("tentabauble") && prefab.GetComponent<EffectComponent>())
                        {
                            tentabauble = prefab;
                            break;
                        }
                    }
                    if (!tentabauble) RainCyclerPlugin.Log.LogInfo("No Tentabauble effect prefab found.");
                }
                if (!tentabauble || !body) return;
                // The effect is placed at the body's core and sized by its radius. It is sent over
                // the network only when this side is the server.
                EffectManager.SpawnEffect(tentabauble, new EffectData { origin = body.corePosition, scale = body.radius }, NetworkServer.active);
            }
            catch (Exception e) { RainCyclerPlugin.Log.LogWarning("Tentabauble failed: " + e.Message); }
        }

        // locked: the Body machine idles and the others return to their main state; unlocked: the Body machine returns to its main state
        private static void Lock(CharacterBody body, bool locked)
        {
            try
            {
                // Unlocking touches only the machine named Body; the other machines keep whatever
                // state they reached.
                foreach (EntityStateMachine machine in body.GetComponents<EntityStateMachine>())
                {
                    if (!machine) continue;
                    if (machine.customName == "Body")
                    {
                        if (locked) machine.SetNextState(new EntityStates.Idle());
                        else machine.SetNextStateToMain();
                    }
                    else if (locked) machine.SetNextStateToMain();
                }
            }
            catch (Exception e) { RainCyclerPlugin.Log.LogWarning("Locking the body failed: " + e.Message); }
        }
    }
}
