/*
 * Runs CreakStalkerAI without the game. StartRound empties the engine's scene, loads the plugin,
 * fills the round, HUD and network singletons, lays four tagged AI nodes, adds the player and
 * builds creak, whose private sound fields are set by reflection. Main steps 40 s at 60 frames a
 * second, moving the player before each Engine.Step and printing creak's state or the player's
 * health whenever either changes.
 */
using System;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.AI;

namespace CreakStalker.Example
{
    //the host's part: the loader loads the plugin, the game sets up a round and spawns creak, the
    //engine runs frames
    public static class Host
    {
        public const float frameTime = 1f / 60f;
        public static PlayerControllerB player;
        public static CreakStalkerAI creak;

        //a round: creak at the middle facing +z, AI nodes about it, the local player 45 ahead facing creak
        public static void StartRound()
        {
            // Each new GameObject registers itself with the engine, so the old scene is emptied
            // before this round builds anything.
            Engine.Clear();
            // Runs Plugin.Awake, setting Plugin.Logger before creak is built.
            Chainloader.LoadPlugins(typeof(Plugin).Assembly);
            StartOfRound.Instance = new StartOfRound { randomMapSeed = 1 };
            HUDManager.Instance = new HUDManager();
            foreach (Vector3 position in new[] { new Vector3(0f, 0f, 10f), new Vector3(15f, 0f, -15f), new Vector3(-15f, 0f, -15f), new Vector3(0f, 0f, -30f) })
            {
                new GameObject { tag = "AINode" }.transform.position = position;
            }
            // AddPlayer appends to StartOfRound.Instance, so the round has to be set first.
            player = AddPlayer(new Vector3(0f, 0f, 45f), 180f);
            GameNetworkManager.Instance = new GameNetworkManager { localPlayerController = player };
            creak = SpawnCreak();
        }

        public static PlayerControllerB AddPlayer(Vector3 position, float yaw)
        {
            GameObject body = new GameObject();
            body.transform.position = position;
            body.transform.rotation = Quaternion.Euler(new Vector3(0f, yaw, 0f));
            // The collider lets Physics.OverlapBox find this player by its body position.
            body.AddComponent<Collider>();
            PlayerControllerB newPlayer = body.AddComponent<PlayerControllerB>();
            newPlayer.gameplayCamera = Child(body, new Vector3(0f, 1.6f, 0f)).gameObject.AddComponent<Camera>();
            newPlayer.playerEye = newPlayer.gameplayCamera.transform;
            StartOfRound round = StartOfRound.Instance;
            round.allPlayerScripts = round.allPlayerScripts.Append(newPlayer).ToArray();
            // Counts the players besides the first: 0 after one call, 1 after two.
            round.connectedPlayersAmount = round.allPlayerScripts.Length - 1;
            return newPlayer;
        }

        //creak as its prefab holds it
        static CreakStalkerAI SpawnCreak()
        {
            // Left at the origin with yaw 0, so creak starts facing +z toward the player.
            GameObject body = new GameObject();
            CreakStalkerAI ai = body.AddComponent<CreakStalkerAI>();
            ai.agent = body.AddComponent<NavMeshAgent>();
            ai.creatureAnimator = body.AddComponent<Animator>();
            ai.creatureAnimator.Play("walkCycle");
            ai.creatureVoice = body.AddComponent<AudioSource>();
            ai.creatureSFX = body.AddComponent<AudioSource>();
            ai.turnCompass = Child(body, Vector3.zero);
            ai.attackArea = Child(body, new Vector3(0f, 1f, 2f));
            ai.attackArea.localScale = new Vector3(1.5f, 1.5f, 2f);
            ai.eye = Child(body, new Vector3(0f, 2f, 0.2f));
            ai.enemyType = new EnemyType();
            ai.enemyHP = 4;
            ai.dieSFX = Clip("dieSFX");
            Serialize(ai, "footsteps", new[] { Clip("footstep1"), Clip("footstep2") });
            Serialize(ai, "growls", new[] { Clip("growl1"), Clip("growl2") });
            foreach (string name in new[] { "screech", "fleeScreech", "creakDamaged", "creakAttack" })
            {
                Serialize(ai, name, Clip(name));
            }
            return ai;
        }

        //fills a serialized field, as the engine does from the prefab
        public static void Serialize(CreakStalkerAI ai, string field, object value)
        {
            // The name must be a private instance field of CreakStalkerAI: a wrong name makes
            // GetField give null and SetValue throw NullReferenceException.
            typeof(CreakStalkerAI).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(ai, value);
        }

        //a blank placeholder: the sounds are art
        static AudioClip Clip(string name)
        {
            return new AudioClip { name = name };
        }

        static Transform Child(GameObject owner, Vector3 localPosition)
        {
            Transform child = new GameObject().transform;
            child.parent = owner.transform;
            child.localPosition = localPosition;
            return child;
        }

        static void Main()
        {
            string[] states = { "Searching", "Stalking", "Backstab", "Chasing", "Attacking", "Fleeing" };
            StartRound();
            // -1 is no state index, so the first frame always prints.
            int state = -1;
            int health = player.health;
            for (int frame = 1; frame <= 40 * 60; frame++)
            {
                //the player walks toward creak, then stands with its back to it
                if (player.transform.position.z > 24f)
                {
                    // 1.5 units a second: from z 45 to 24 takes 21 / 1.5 = 14 s, about 840 frames.
                    player.transform.position += new Vector3(0f, 0f, -1.5f * frameTime);
                }
                else
                {
                    // Yaw 0 faces +z, away from the origin where creak started.
                    player.transform.rotation = Quaternion.Euler(Vector3.zero);
                }
                // Moving before the step lets creak's Update see this frame's position.
                Engine.Step(frameTime);
                if (creak.currentBehaviourStateIndex != state)
                {
                    state = creak.currentBehaviourStateIndex;
                    // states is indexed by currentBehaviourStateIndex, so its order has to match
                    // creak's state indices; frame 840 prints as " 14.0s".
                    Console.WriteLine($"{frame * frameTime,5:0.0}s  creak: {states[state]}");
                }
                if (player.health != health)
                {
                    health = player.health;
                    Console.WriteLine($"{frame * frameTime,5:0.0}s  player health: {health}");
                }
            }
        }
    }
}
