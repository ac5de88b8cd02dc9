/*
 * Plays sounds, a particle burst and a jump animation for other parts of the plugin. Named slots
 * such as "disc" or "crit" go through Play. On first use, Play loads every Play_ event name from
 * the soundbank info file, filters the names by the slot's required, preferred and avoided words,
 * and tries them and then the slot's fixed guesses in turn. It caches the first one whose
 * Util.PlaySound returns a nonzero id. Burst builds a short-lived world-space particle system at a
 * body's core. JumpAnimation runs a coroutine on the plugin instance that plays "Jump" forward or
 * reversed for 0.35 s, then restores the animator.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using RoR2;
using UnityEngine;

namespace RainCycler {
    // Each slot tries its known sound names until one lands in a loaded bank.
    internal static class Fx {
        /// <summary>
        /// Null until LoadEvents first runs. It stays set afterwards even when reading fails, so
        /// loading is attempted only once.
        /// </summary>
        private static HashSet<string> events;

        // Filled the first time each slot plays: the winner, or "" for silence.
        private static readonly Dictionary<string, string> working = new Dictionary<string, string>();
        private static string infoText;
        /// <summary>
        /// Keeps Crit's log line to a single occurrence.
        /// </summary>
        private static bool critLogged;

        private static Material particleMaterial;
        /// <summary>
        /// Set by the first exception in Burst; after that, Burst does nothing.
        /// </summary>
        private static bool particlesBroken;

        // the speed from before the first of overlapping jumps, so a later one doesn't keep the reversed one
        private static readonly Dictionary<Animator, float> jumpSpeeds = new Dictionary<Animator, float>();

        private static void LoadEvents() {
            if (events != null) {
                return;
            }
            events = new HashSet<string>();
            try {
                // The info file is looked up under
                // StreamingAssets/Audio/GeneratedSoundBanks/Windows. The XML file wins over the
                // JSON one when both exist, because the loop breaks after the first file found.
                string dir = Path.Combine(
                    Application.streamingAssetsPath,
                    Path.Combine("Audio", Path.Combine("GeneratedSoundBanks", "Windows")));
                foreach (string file in new[] { "SoundbanksInfo.xml", "SoundbanksInfo.json" }) {
                    string path = Path.Combine(dir, file);
                    if (!File.Exists(path)) {
                        continue;
                    }
                    infoText = File.ReadAllText(path);
                    // A plain regex scan works for either format, and the set drops repeats of the
                    // same name.
                    foreach (Match m in Regex.Matches(infoText, "Play_[A-Za-z0-9_]+")) {
                        events.Add(m.Value);
                    }
                    break;
                }
            } catch (System.Exception e) {
                RainCyclerPlugin.Log.LogWarning("Reading sound events failed: " + e.Message);
            }
        }

        /// <summary>
        /// Every token must occur in the lowercased name, so tokens only match when written in
        /// lowercase. An empty token list matches any name.
        /// </summary>
        private static bool Has(string name, params string[] tokens) {
            string lower = name.ToLowerInvariant();
            foreach (string t in tokens) {
                if (!lower.Contains(t)) {
                    return false;
                }
            }
            return true;
        }

        private static void Play(string key, GameObject go, string[] tokens, string[] prefer,
                                 string[] avoid, string[] guesses) {
            if (!go) {
                return;
            }
            try {
                string cached;
                if (working.TryGetValue(key, out cached)) {
                    // "" records a silent slot.
                    if (cached.Length > 0) {
                        Util.PlaySound(cached, go);
                    }
                    return;
                }
                LoadEvents();
                var firstTry = new List<string>();
                var rest = new List<string>();
                // HashSet order isn't defined, so both groups are sorted below to give a
                // repeatable choice.
                foreach (string name in events) {
                    if (!Has(name, tokens)) {
                        continue;
                    }
                    bool bad = false;
                    // Any avoided word removes the name. For "disc", a name containing "loop" is
                    // dropped even though it contains "laserturbine".
                    foreach (string a in avoid) {
                        if (Has(name, a)) {
                            bad = true;
                        }
                    }
                    if (bad) {
                        continue;
                    }
                    // With no preferred words, every surviving name goes into the first group.
                    bool good = prefer.Length == 0;
                    foreach (string p in prefer) {
                        if (Has(name, p)) {
                            good = true;
                        }
                    }
                    (good ? firstTry : rest).Add(name);
                }
                firstTry.Sort();
                rest.Sort();
                var candidates = new List<string>(firstTry);
                candidates.AddRange(rest);
                // The guesses are tried after all discovered names, which covers a missing info
                // file or a file with no match.
                candidates.AddRange(guesses);
                foreach (string name in candidates) {
                    // Trying a candidate plays it, so the successful attempt is this call's sound;
                    // failed attempts return 0 and the loop moves on.
                    if (Util.PlaySound(name, go) != 0u) {
                        working[key] = name;
                        return;
                    }
                }
                // When nothing plays, the slot is cached as silent, so later calls skip the
                // search.
                working[key] = "";
            } catch (System.Exception e) {
                // An exception leaves the slot uncached, so the next call searches again.
                RainCyclerPlugin.Log.LogWarning("Sound '" + key + "' failed: " + e.Message);
            }
        }

        public static void Disc(GameObject go) {
            Play("disc", go, new[] { "laserturbine" },
                new[] { "throw", "return", "launch", "fire" },
                new[] { "loop", "stop" },
                new[] {
                    "Play_item_use_laserTurbine_throw", "Play_item_use_laserturbine_throw",
                    "Play_item_use_laserTurbine_return", "Play_item_use_laserturbine_return",
                    "Play_item_use_laserTurbine_launch", "Play_item_use_laserturbine_launch",
                    "Play_item_use_laserTurbine", "Play_item_use_laserturbine"
                });
        }

        public static void Engi(GameObject go) {
            // The configured event is played as given, without checks or caching; a blank setting
            // falls back to the menu click.
            string chosen = RainCyclerPlugin.SwapSound.Value.Trim();
            Util.PlaySound(chosen.Length > 0 ? chosen : "Play_UI_menuClick", go);
        }

        public static void Crit(GameObject go) {
            Play("crit", go, new[] { "crit" },
                new[] { "hit", "impact", "enemy", "damage", "player" },
                new[] {
                    "loop", "stop", "glasses", "lens", "attackspeed", "chance", "heal",
                    "explo", "void", "chain", "buff"
                },
                new[] {
                    "Play_player_crit", "Play_hitenemy_crit", "Play_UI_crit",
                    "Play_item_proc_crit", "Play_UI_menuClick"
                });
            string winner;
            // Logs after the first call that cached the slot. If Play threw, nothing is cached and
            // logging waits for a later call.
            if (!critLogged && working.TryGetValue("crit", out winner)) {
                critLogged = true;
                RainCyclerPlugin.Log.LogInfo("Passive change sound: " + (winner.Length > 0 ? winner : "none found"));
            }
        }

        public static void Laugh(GameObject go) {
            Play("laugh", go, new[] { "laugh" },
                new[] { "haunt", "ghost", "spectral", "circlet", "equip" },
                new[] { "loop", "stop" },
                new[] {
                    "Play_item_use_haunted_laugh", "Play_item_proc_haunted_laugh",
                    "Play_ghost_laugh"
                });
        }

        public static void Infestor(GameObject go) {
            Play("infestor", go, new[] { "infestor", "spawn" }, new string[0],
                new[] { "stop" },
                new[] {
                    "Play_voidinfestor_spawn", "Play_voidInfestor_spawn", "Play_void_infestor_spawn",
                    "Play_infestor_spawn", "Play_UI_menuCancel"
                });
        }

        public static void MenuOpen(GameObject go) {
            // All three words must appear together in a name for it to qualify.
            Play("menuopen", go, new[] { "ui", "menu", "hover" }, new string[0], new[] { "stop" },
                new[] { "Play_UI_menuHover", "Play_UI_menuClick" });
        }

        public static void MenuClose(GameObject go) {
            Play("menuclose", go, new[] { "ui", "menu", "cancel" }, new string[0], new[] { "stop" },
                new[] { "Play_UI_menuCancel", "Play_UI_menuBack", "Play_UI_menuClick" });
        }

        // Spawns one in world space and destroys it once the cloud has died.
        public static void Burst(CharacterBody body) {
            try {
                if (!body || particlesBroken) {
                    return;
                }
                var go = new GameObject("RainCyclerBurst");
                // Destruction is scheduled before any setup, so the object goes away after 2 s
                // even if a later step throws. The 0.5 s duration plus 0.8 s lifetime fits inside
                // that.
                Object.Destroy(go, 2f);
                go.transform.position = body.corePosition;
                var ps = go.AddComponent<ParticleSystem>();
                // A newly added system may already be playing, and its duration can only be
                // changed while stopped, so it is stopped and cleared first.
                ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                var main = ps.main;
                main.duration = 0.5f;
                main.loop = false;
                main.playOnAwake = false;
                main.startLifetime = 0.8f;
                main.startSpeed = 2.2f;
                main.startSize = 0.16f;
                main.startColor = new Color(0.8f, 0.7f, 1.0f, 1f);
                main.simulationSpace = ParticleSystemSimulationSpace.World;
                // The negative gravity modifier makes the particles drift upward.
                main.gravityModifier = -0.15f;
                var emission = ps.emission;
                emission.rateOverTime = 0f;
                // With no continuous emission, the only particles are a single burst of 26 at time
                // 0.
                emission.SetBursts(new[] { new ParticleSystem.Burst(0f, (short)26) });
                var shape = ps.shape;
                shape.shapeType = ParticleSystemShapeType.Sphere;
                // A body radius of 1.0 gives 0.8, while 0.3 gives 0.24 and is raised to 0.4.
                shape.radius = Mathf.Max(0.4f, body.radius * 0.8f);
                var fade = new Gradient();
                // Colour stays white while alpha falls from 1 to 0 over each particle's lifetime,
                // multiplied with the start colour.
                fade.SetKeys(new[] {
                    new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f)
                }, new[] {
                    new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f)
                });
                var col = ps.colorOverLifetime;
                col.enabled = true;
                col.color = new ParticleSystem.MinMaxGradient(fade);
                var r = go.GetComponent<ParticleSystemRenderer>();
                // One material is shared by all bursts. If the shader isn't found, the renderer
                // keeps its default and creation is retried on the next burst.
                if (!particleMaterial) {
                    Shader shader = Shader.Find("Sprites/Default");
                    if (shader) {
                        particleMaterial = new Material(shader) { mainTexture = RoundSprites.Disc.texture };
                    }
                }
                if (particleMaterial) {
                    r.material = particleMaterial;
                }
                ps.Play();
            } catch (System.Exception) {
                // Any failure here turns bursts off from then on, and the exception is not logged.
                particlesBroken = true;
            }
        }

        public static void JumpAnimation(CharacterBody body) {
            try {
                Transform model = body && body.modelLocator ? body.modelLocator.modelTransform : null;
                Animator animator = model ? model.GetComponentInChildren<Animator>() : null;
                if (animator) {
                    // The coroutine needs a MonoBehaviour host, so it runs on the plugin instance.
                    RainCyclerPlugin.Instance.StartCoroutine(JumpRoutine(animator));
                }
            } catch (System.Exception e) {
                RainCyclerPlugin.Log.LogWarning("Jump animation failed: " + e.Message);
            }
        }

        private static IEnumerator JumpRoutine(Animator animator) {
            // The setting is read once per jump, so a change takes effect on the next one.
            bool reverse = RainCyclerPlugin.ReverseJump.Value;
            // Uses the "Body" layer when the animator has one, and layer 0 otherwise.
            int layer = animator.GetLayerIndex("Body");
            if (layer < 0) {
                layer = 0;
            }
            float oldSpeed;
            // Only the first of overlapping jumps records the speed. With speed 1 and reversing
            // on, a second jump 0.2 s after the first reads the stored 1 instead of the current
            // -1, and both routines restore 1.
            if (!jumpSpeeds.TryGetValue(animator, out oldSpeed)) {
                jumpSpeeds[animator] = oldSpeed = animator.speed;
            }
            try {
                animator.speed = reverse ? -1f : 1f;
                // Reversed play starts at normalized time 0.9 and runs backwards at speed -1.
                // Failures here are ignored, and the speed is still restored after the wait.
                animator.Play("Jump", layer, reverse ? 0.9f : 0f);
            } catch (System.Exception) {
            }
            yield return new WaitForSeconds(0.35f);
            // The entry is removed before the animator check, so it doesn't outlive a destroyed
            // animator.
            jumpSpeeds.Remove(animator);
            if (!animator) {
                yield break;
            }
            animator.speed = oldSpeed;
            // Crossfades to Idle over a fixed 0.1 s on the same layer.
            animator.CrossFadeInFixedTime("Idle", 0.1f, layer);
        }
    }
}
