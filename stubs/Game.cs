// Stand-in for the game's own classes that CreakStalkerAI uses: the enemy base class, the
// player, the round and the HUD. Plain: no networking, no level, no round logic beyond these.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;

public enum CauseOfDeath
{
    Unknown,
    Mauling
}

public enum ScreenShakeType
{
    Big
}

public class EnemyType
{
    public AudioClip hitEnemyVoiceSFX;
}

//a search of the level's AI nodes
public class AISearchRoutine
{
}

public class StartOfRound
{
    public static StartOfRound Instance;
    public PlayerControllerB[] allPlayerScripts = new PlayerControllerB[0];
    public int connectedPlayersAmount;
    public int randomMapSeed;
    public int collidersAndRoomMask;
    public int playersMask;

    /// <summary>
    /// Worked out from every listed player here, so it is true as soon as all are dead, and true
    /// for an empty list; in the game it is a field the round logic sets.
    /// </summary>
    public bool allPlayersDead => allPlayerScripts.All(player => player.isPlayerDead);
}

public class GameNetworkManager
{
    public static GameNetworkManager Instance;
    public PlayerControllerB localPlayerController;
}

public class HUDManager
{
    public static HUDManager Instance;
    public ScreenShakeType? cameraShake;

    /// <summary>
    /// Only records the shake type; the game's HUD shakes the camera.
    /// </summary>
    public void ShakeCamera(ScreenShakeType shakeType)
    {
        cameraShake = shakeType;
    }
}

public class EnemyAI : NetworkBehaviour
{
    public EnemyType enemyType;
    public NavMeshAgent agent;
    public Animator creatureAnimator;
    public AudioSource creatureVoice;
    public AudioSource creatureSFX;
    public AudioClip dieSFX;
    public Transform eye;
    public int thisEnemyIndex;
    public int enemyHP = 3;
    public bool isEnemyDead;
    public int currentBehaviourStateIndex;
    public float stunNormalizedTimer;
    public PlayerControllerB targetPlayer;
    public float mostOptimalDistance;
    public float tempDist;
    public GameObject[] allAINodes = new GameObject[0];
    public AISearchRoutine currentSearch;
    public Coroutine searchCoroutine;
    float aiInterval;

    public virtual void Start()
    {
        allAINodes = GameObject.FindGameObjectsWithTag("AINode");
    }

    //counts the stun down and thinks every 0.2 s
    public virtual void Update()
    {
        stunNormalizedTimer -= Time.deltaTime;
        aiInterval -= Time.deltaTime;
        if (aiInterval <= 0f)
        {
            aiInterval = 0.2f;
            DoAIInterval();
        }
    }

    public virtual void DoAIInterval()
    {
    }

    [ClientRpc]
    public void SwitchToBehaviourClientRpc(int stateIndex)
    {
        currentBehaviourStateIndex = stateIndex;
    }

    public void SetDestinationToPosition(Vector3 position)
    {
        agent.SetDestination(position);
    }

    public void StartSearch(Vector3 startOfSearch, AISearchRoutine newSearch = null)
    {
        StopSearch(currentSearch);
        currentSearch = newSearch ?? new AISearchRoutine();
        searchCoroutine = StartCoroutine(Search());
    }

    public void StopSearch(AISearchRoutine search, bool clear = true)
    {
        if (searchCoroutine != null)
        {
            StopCoroutine(searchCoroutine);
            searchCoroutine = null;
        }
    }

    //walks to the nearest node not yet visited, round after round
    IEnumerator Search()
    {
        List<GameObject> unsearched = new List<GameObject>();
        while (allAINodes.Length > 0)
        {
            if (unsearched.Count == 0)
            {
                unsearched.AddRange(allAINodes);
            }
            GameObject node = unsearched.OrderBy(n => Vector3.Distance(transform.position, n.transform.position)).First();
            unsearched.Remove(node);
            SetDestinationToPosition(node.transform.position);
            while (Vector3.Distance(transform.position, node.transform.position) > 1f)
            {
                yield return null;
            }
        }
    }

    //the nearest live player, in view of creak's eye or not
    public bool TargetClosestPlayer(float bufferDistance = 1.5f, bool requireLineOfSight = false, float viewWidth = 70f)
    {
        targetPlayer = ClosestPlayer(player => !requireLineOfSight || CheckLineOfSightForPosition(player.transform.position, viewWidth));
        return targetPlayer != null;
    }

    public PlayerControllerB CheckLineOfSightForPlayer(float width = 45f, int range = 60, int proximityAwareness = -1)
    {
        return ClosestPlayer(player => CheckLineOfSightForPosition(player.transform.position, width, range, proximityAwareness));
    }

    //in range, and inside the view angle or closer than proximityAwareness
    public bool CheckLineOfSightForPosition(Vector3 position, float width = 45f, int range = 60, float proximityAwareness = -1f)
    {
        Transform from = eye != null ? eye : transform;
        float distance = Vector3.Distance(from.position, position);
        return distance < range && (Vector3.Angle(from.forward, position - from.position) < width || distance < proximityAwareness);
    }

    PlayerControllerB ClosestPlayer(Func<PlayerControllerB, bool> seen)
    {
        return StartOfRound.Instance.allPlayerScripts.Where(player => !player.isPlayerDead && seen(player))
            .OrderBy(player => Vector3.Distance(transform.position, player.transform.position)).FirstOrDefault();
    }

    /// <summary>
    /// avoidLineOfSight, log and maxIterations are ignored: the node is the offset-th farthest, so
    /// offset 0 gives the farthest and, with four nodes, offset 4 gives null; the game's version
    /// also skips nodes by line of sight and path.
    /// </summary>
    public Transform ChooseFarthestNodeFromPosition(Vector3 pos, bool avoidLineOfSight, int offset, bool log, int maxIterations)
    {
        return allAINodes.OrderByDescending(node => Vector3.Distance(pos, node.transform.position)).Skip(offset).FirstOrDefault()?.transform;
    }

    //the live player a collider belongs to
    public PlayerControllerB MeetsStandardPlayerCollisionConditions(Collider other)
    {
        PlayerControllerB player = other.gameObject.GetComponent<PlayerControllerB>();
        return player != null && !player.isPlayerDead ? player : null;
    }

    public virtual void OnCollideWithPlayer(Collider other)
    {
    }

    //plays the hit sound; the enemy's own code lowers enemyHP
    public virtual void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = true, int hitID = -1)
    {
        if (playHitSFX)
        {
            creatureVoice.PlayOneShot(enemyType.hitEnemyVoiceSFX);
        }
    }

    public virtual void SetEnemyStunned(bool setToStunned, float setToStunTime = 1f, PlayerControllerB setStunnedByPlayer = null)
    {
        stunNormalizedTimer = setToStunned ? setToStunTime : 0f;
    }

    //a dead enemy's agent no longer moves it
    public void KillEnemyOnOwnerClient()
    {
        isEnemyDead = true;
        agent.enabled = false;
    }
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : NetworkBehaviour
    {
        public string playerUsername = "Player";
        public Camera gameplayCamera;
        public Transform playerEye;
        public int health = 100;
        public bool isPlayerDead;
        public bool isPlayerControlled = true;
        public bool isSprinting;
        public bool isCrouching;
        public float fearLevel;
        public CauseOfDeath causeOfDeath;

        public void JumpToFearLevel(float targetFearLevel)
        {
            fearLevel = targetFearLevel;
        }

        //in range and inside the view angle of the player's camera
        public bool HasLineOfSightToPosition(Vector3 pos, float width = 45f, int range = 60)
        {
            Transform view = gameplayCamera.transform;
            return Vector3.Distance(view.position, pos) < range && Vector3.Angle(view.forward, pos - view.position) < width;
        }

        //kills at 0, keeping the cause
        public void DamagePlayer(int damageNumber, bool hasDamageSFX, bool callRPC, CauseOfDeath causeOfDeath, int deathAnimation)
        {
            health = Math.Max(0, health - damageNumber);
            if (health == 0)
            {
                isPlayerDead = true;
                this.causeOfDeath = causeOfDeath;
            }
        }
    }
}
