using System.Collections;
using System.Collections.Generic;
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.AI;
using Random = System.Random;
using Unity.Netcode;
using System.Diagnostics;

namespace CreakStalker
{
    //start class
    public class CreakStalkerAI : EnemyAI
    {
        //Ensemble of states bc we need to turn creak into a proper game enemy
        private enum State
        {
            /// <summary>
            /// Values 0 to 5 are used directly as indexes into creakSpeed and creakAcceleration and
            /// are sent over the network as ints, so this order must match those arrays.
            /// </summary>
            Searching,
            Stalking,
            Backstab,
            Chasing,
            Attacking,
            Fleeing
        }

        /// <summary>
        /// Footstep clips; playFootstepsClientRpc picks one at random for each step and returns
        /// early when the array is null or empty.
        /// </summary>
        [SerializeField]
        private AudioClip[] footsteps = null;
        /// <summary>
        /// Growl clips, chosen at random by playGrowlClientRpc, which also returns early on a null
        /// or empty array.
        /// </summary>
        [SerializeField]
        private AudioClip[] growls = null;
        [SerializeField]
        private AudioClip screech = null;
        /// <summary>
        /// Swapped into enemyType.hitEnemyVoiceSFX by HitEnemy only once, on the hit that first
        /// brings health to half or less; creakDamaged is used for every other hit.
        /// </summary>
        [SerializeField]
        private AudioClip fleeScreech = null;
        [SerializeField]
        private AudioClip creakDamaged = null;
        /// <summary>
        /// Played once for each player damaged in CreakAttackPlayer.
        /// </summary>
        [SerializeField]
        private AudioClip creakAttack = null;
        /// <summary>
        /// Helper transform aimed at the target's camera each frame in Chasing and Attacking; only
        /// its yaw is copied to the body.
        /// </summary>
        public Transform turnCompass = null;
        /// <summary>
        /// Its position and localScale give the centre and half extents of the attack OverlapBox;
        /// when it is null, a box 1 unit ahead with half extents 2.5, 3, 2.5 is used.
        /// </summary>
        public Transform attackArea = null;
        /// <summary>
        /// Seeded in Start from the map seed plus this enemy's index, so each instance gets a
        /// repeatable sequence.
        /// </summary>
        Random enemyRandom = null;
        /// <summary>
        /// Gate read by playFootstepsClientRpc; DoAIInterval sets it true in Searching, Chasing and
        /// Fleeing and false in Stalking and Backstab.
        /// </summary>
        public bool playFootstepSFX = true;

        //misc helper variables
        float timeSinceHittingLocalPlayer;
        float timeSinceNewRandPos;
        Vector3 positionRandomness;
        /// <summary>
        /// Target position captured at the start of each swing.
        /// </summary>
        Vector3 StalkPos;
        /// <summary>
        /// Latches after the death sound has played, so Update plays it only once.
        /// </summary>
        bool isDeadAnimationDone;

        //states
        public bool beingSeen = false; //creak is being seen by player rn
        /// <summary>
        /// seenOnce and seenTwice count the sightings, and hits (see HitEnemy), that come before a
        /// chase; the third completed sighting switches to Chasing and sets seenReset, which clears
        /// both.
        /// </summary>
        public bool seenOnce = false;
        public bool seenTwice = false;
        public bool seenReset = false;
        public bool induceFear = false;
        /// <summary>
        /// Set by CreakHideFromPlayer when no hiding pause is running; StalkPlayerFromDistance
        /// consumes it to start the 5 s hiding pause and the run delay.
        /// </summary>
        public bool justSeen = false;
        /// <summary>
        /// While true and not in Backstab, Update counts backstab down; reaching zero switches to
        /// Backstab.
        /// </summary>
        public bool backstabbable = false;
        /// <summary>
        /// fled is set when fleeing starts; once true it blocks another switch to Fleeing and sends
        /// the next completed sighting straight to Chasing. fledDebounce lets the end of the flee
        /// switch back to Searching only once.
        /// </summary>
        public bool fled = false;
        public bool fledDebounce = false;
        /// <summary>
        /// Recomputed each frame in Update from agent velocity and remaining distance;
        /// UpdateAnimationStateServer watches it for changes.
        /// </summary>
        public bool isMoving = false;
        /// <summary>
        /// Set together with runningDelay when a hiding pause starts; when the delay runs out,
        /// Update clears it and may halt the agent.
        /// </summary>
        public bool ranAway = false;
        /// <summary>
        /// Mirrors the animator's isStunned bool; Update clears both once stunNormalizedTimer
        /// reaches zero.
        /// </summary>
        public bool creakStunned = false;

        

        //speeds
        float[] creakSpeed = new float[] { 2f, 3.2f, 3.5f, 7f, 7f, 12f }; //speed array, order listed below
        /// <summary>
        /// Both arrays are indexed by State as speed/acceleration: Searching 2/10, Stalking 3.2/5,
        /// Backstab 3.5/15, Chasing 7/30, Attacking 7/30, Fleeing 12/50. They must keep six entries
        /// in enum order.
        /// </summary>
        float[] creakAcceleration = new float[] { 10f, 5f, 15f, 30f, 30f, 50f }; //acceleration array, order listed below

        /// <summary>
        /// The named constants repeat the same values and are what DoAIInterval assigns on each
        /// tick; when a target exists, Update applies the array values every frame outside
        /// Stalking.
        /// </summary>
        const float searchingSpeed = 2f;
        const float searchingAcc = 10f;
        const float stalkingSpeed = 3.2f;
        const float stalkingAcc = 5f;
        const float backstabSpeed = 3.5f;
        const float backstabAcc = 15f;
        const float chasingSpeed = 7f;
        const float chasingAcc = 30f;
        const float fleeingSpeed = 12f;
        const float fleeingAcc = 50f;


        //misc helper params
        float seenDegPlr = 40f; //FOV of player, 40 degree
        /// <summary>
        /// Seconds of sighting, accumulated in seenCharge, that are needed before a sighting
        /// counts; StalkPlayerFromDistance overwrites it with seenCloseThresh (3) or seenFarThresh
        /// (2.5) depending on the distance band.
        /// </summary>
        float seenThreshold = 2.5f; //the player needs to actually see creak for X amount of seconds before assuming its being seen
        /// <summary>
        /// Grows by Time.deltaTime while beingSeen is true and the cooldown has run out. It is not
        /// cleared when beingSeen drops, only after a sighting counts or on reset.
        /// </summary>
        float seenCharge = 0f;
        float seenCooldown = 0f; //cooldown for above var, will only play sound/anim and add to jumpscare# every 10s
        const float cooldownAmt = 10f; //the above's cooldown amt
        /// <summary>
        /// Set to 2 s when a swing starts; chase and backstab only swing once it has reached zero
        /// or below.
        /// </summary>
        float attackCooldown = 0f;
        const float seenCloseThresh = 3f; //init value for how much time creak has to be seen for close distances
        const float seenFarThresh = 2.5f; //init value for how much time creak has to be seen for far distances
        const float hidingTimer = 5f; //how long creak sits and "hides" after being seen within close distances
        /// <summary>
        /// Set to hidingTimer when a sighting counts or a hiding pause starts; while it is
        /// positive, StalkPlayerFromDistance uses speed 4 and skips moving to a corner.
        /// </summary>
        float hiding = 0f; //how long creak actually ends up hiding
        const float backstabTimer = 10f; //how long creak has a chance to pass in backstab mode
        /// <summary>
        /// Counts down from backstabTimer while backstabbable is true; it is reset to 10 when the
        /// creak is watched, leaves sight range, flees, or starts a backstab.
        /// </summary>
        float backstab = 10f;
        const float fleeingTimer = 10f; //how long creak has to flee from player
        /// <summary>
        /// Set to fleeingTimer when fleeing begins; Update ends the flee when it drops to zero.
        /// </summary>
        float fleeing = 0f;
        float runningDelay = 0f; //short timer to stop creak from running after its done hiding
        const float runDelayMax = 5f; //amt of second creak has to wait after running with hiding
        /// <summary>
        /// Copied from enemyHP in Start; HitEnemy compares current health against half of it.
        /// </summary>
        float enemyMaxHealth;
        public float stunnedTimer = 0f; //float to properly add check for knockback animation

        //distances
        float chasingRadius = 28f;
        /// <summary>
        /// Distances in world units: chasingRadius and backstabRadius decide when a chase or
        /// backstab is abandoned, stalkingRadius when stalking is, stalkDistance and stalkThreshold
        /// bound the close band (under 17) and the stopping band (under 27) in
        /// StalkPlayerFromDistance, and attackDistance (4) is swing reach.
        /// </summary>
        float stalkingRadius = 55f;
        float stalkDistance = 17f;
        float stalkThreshold = 10f;
        float attackDistance = 4f;
        float backstabRadius = 32f;

        //attack params
        const int backstabDmg = 80;
        /// <summary>
        /// currDmg is set to 34 before a chase swing or to 80 before a backstab swing, and
        /// CreakAttackPlayer reads it when damage is dealt.
        /// </summary>
        const int attackDmg = 34;
        int currDmg = attackDmg;

        //udpates
        float bufferRadius = 2f;

        //corners
        Vector3 cornerBisectorGlobal;
        /// <summary>
        /// Corner state filled by GetWallDirection: cornerBisectorGlobal is read by
        /// HasPlayerCrossedCreakCorner, closestCorner is the NavMesh point to wait at, and
        /// isCornerR/isCornerL pick the corner pose in SetAnimBools. The creak only heads for a
        /// corner while the watching player is more than closeCornerRad (8) away.
        /// </summary>
        float closeCornerRad = 8f;
        bool prevIsMoving;
        bool passed = false;
        bool isCornerR = false;
        bool isCornerL = false;
        bool isWallRight = false;
        /// <summary>
        /// Minimum dot product between the bisector and the corner-to-player direction for the
        /// player to count as having rounded the corner.
        /// </summary>
        float dotThreshold = 0.342f;
        /// <summary>
        /// Used both as the distance to the corner point that counts as being at the corner and as
        /// the sphere radius in AreWallsNear.
        /// </summary>
        float wallCheckRadius = 1.5f;
        Vector3? closestCorner = null;

        //footstep syncing
        bool f1played = false;
        /// <summary>
        /// f1played to f4played mark which footsteps of the current animation loop have already
        /// sounded; lastNormalizedTime detects the loop wrapping around.
        /// </summary>
        bool f2played = false;
        bool f3played = false;
        bool f4played = false;
        float lastNormalizedTime = 0f;

        NavMeshPath path = null;
        /// <summary>
        /// Limits the flee screech to a single hit.
        /// </summary>
        bool fledAudio = false;
        /// <summary>
        /// Handle of the running SwingAttack, so HitEnemy can stop it on death.
        /// </summary>
        Coroutine swingCoroutine = null;

        /// <summary>
        /// While false, single-argument PrintLog calls print nothing, even in DEBUG builds.
        /// </summary>
        bool debugLog = false;
        


        /// <summary>
        /// Because of [Conditional("DEBUG")], calls to both overloads, including evaluation of
        /// their string arguments, are removed when DEBUG is not defined. A call with one argument
        /// binds to this overload rather than to the one with an optional parameter, so it is gated
        /// by debugLog.
        /// </summary>
        [Conditional("DEBUG")]
        void PrintLog(string text)
        {
            if (!debugLog)
                return;
            Plugin.Logger.LogInfo(text);
        }

        /// <summary>
        /// Reached only by calls that pass a second argument; it prints only when that argument is
        /// true and ignores debugLog, as the corner code does when it passes true.
        /// </summary>
        [Conditional("DEBUG")]
        void PrintLog(string text, bool push = false)
        {
            if (!push)
                return;
            Plugin.Logger.LogInfo(text);
        }

        /// <summary>
        /// Initialises per-spawn state after EnemyAI.Start: the walking bool, the seeded random,
        /// the starting Searching state, the maximum-health reference used by HitEnemy, and a
        /// search around the spawn point.
        /// </summary>
        public override void Start()
        {
            base.Start();
            PrintLog("Creak Stalker Spawned");
            Plugin.Logger.LogInfo($"Creak is now stalking you... :)");
            timeSinceHittingLocalPlayer = 0;
            creatureAnimator.SetBool("isWalking", true);
            timeSinceNewRandPos = 0;
            positionRandomness = new Vector3(0, 0, 0);
            enemyRandom = new System.Random(StartOfRound.Instance.randomMapSeed + thisEnemyIndex);
            isDeadAnimationDone = false;

            this.currentBehaviourStateIndex = (int)State.Searching;
            this.enemyMaxHealth = enemyHP;

            base.StartSearch(base.transform.position, null);

            // Creates path for later calculations
            path = new NavMeshPath();
        }

        /// <summary>
        /// Per-frame logic. Unlike DoAIInterval it runs every frame and holds all countdowns, the
        /// sighting escalation, facing and footstep sounds.
        /// </summary>
        public override void Update()
        {
            base.Update();
            // Once dead, it stops the voice and plays the death sound a single time, then skips
            // everything else on every later frame.
            if (isEnemyDead)
            {
                // For some weird reason I can't get an RPC to get called from HitEnemy() (works from other methods), so we're just gonna
                // do this workaround. Why does it particularly not work from HitEnemy()?? Who knows.

                if (!isDeadAnimationDone)
                {
                    PrintLog("Stopping enemy voice with janky code.");
                    isDeadAnimationDone = true;
                    creatureVoice.Stop();
                    creatureVoice.PlayOneShot(dieSFX);
                }
                return;
            }

            // Counts as moving only when faster than 0.1 and not yet within stopping distance, so
            // sliding to a halt at the destination reads as stopped.
            isMoving = agent.velocity.magnitude > 0.1f && agent.remainingDistance > agent.stoppingDistance;

            // Only the server compares movement and state with the last broadcast and sends
            // animation changes.
            if (IsServer) {
                UpdateAnimationStateServer();
            }

            if (targetPlayer != null)
            {
                // Within bufferRadius (2) of the target while chasing or attacking, the agent
                // halts in place and does not push into the player; swing range is 4, so it can
                // still attack from there.
                float distanceToBufferCheck = Vector3.Distance(targetPlayer.transform.position, transform.position);
                bool currSeen = CanPlayerSeeMe(targetPlayer, distanceToBufferCheck);
                if ((distanceToBufferCheck <= bufferRadius) && (currentBehaviourStateIndex == (int)State.Attacking || currentBehaviourStateIndex == (int)State.Chasing))
                {
                    agent.speed = 0;
                    agent.acceleration = 0;
                    SetDestinationToPosition(transform.position);
                }
                else {
                    // While stalking and visible to the player, speed is raised to 5 with
                    // acceleration 20 every frame, which overrides whatever the last AI tick set,
                    // including a stop at speed 0.
                    if (currSeen && currentBehaviourStateIndex == (int)State.Stalking)
                    {
                        agent.speed = 5f;
                        agent.acceleration = 20f;
                    }
                    else if (currentBehaviourStateIndex != (int)State.Stalking) //stalking sets its own speeds
                    {
                        // Other states take their rates from the arrays by state index; for
                        // example Fleeing (index 5) gets 12 and 50.
                        agent.speed = creakSpeed[currentBehaviourStateIndex];
                        agent.acceleration = creakAcceleration[currentBehaviourStateIndex];
                     }
                }
            }

            //timers
            seenCooldown -= Time.deltaTime;
            // Every timer decreases without a floor, and checks treat zero or below as expired.
            attackCooldown -= Time.deltaTime;
            hiding -= Time.deltaTime;
            fleeing -= Time.deltaTime;
            runningDelay -= Time.deltaTime;

            // Clears the stun pose once the base stun timer has run out.
            if (creakStunned && stunNormalizedTimer <= 0f)
            {
                creakStunned = false;
                creatureAnimator.SetBool("isStunned", false);
            }

            // When the 5 s run delay after a hiding pause ends, the creak stops where it is if the
            // target is more than backstabAcc (15) units away; closer targets are left to the next
            // AI tick.
            if (runningDelay <= 0 && ranAway)
            {
                ranAway = false;
                if (targetPlayer != null && Vector3.Distance(transform.position, targetPlayer.transform.position) > backstabAcc)
                {
                    SetDestinationToPosition(transform.position);
                }
            }

            // Ends a flee once its 10 s timer expires. fledDebounce keeps this switch to Searching
            // from firing on later frames, and the animator goes back to normal speed from the
            // 1.25 used while fleeing.
            if (fled && fleeing <= 0 && !fledDebounce)
            {
                fledDebounce = true;
                creatureAnimator.speed = 1f;
                SwitchToBehaviourClientRpc((int)State.Searching);
            }

            //chance to backstab player if it passes
            if (backstabbable && currentBehaviourStateIndex != (int)State.Backstab)
            {
                // Example: backstabbable stays true for about 10 s without being reset, the timer
                // crosses zero, and the creak switches to Backstab, re-arming the timer and
                // clearing the flag.
                if (backstab <= 0)
                {
                    PrintLog("!!!!!!!!!!Backstabbing: " + ((targetPlayer != null) ? targetPlayer.playerUsername : "Player DNE"));
                    SwitchToBehaviourClientRpc((int)State.Backstab);
                    backstab = backstabTimer;
                    backstabbable = false;
                }
                else
                {
                    PrintLog($"Targetting: {((targetPlayer != null) ? targetPlayer.playerUsername : "Player DNE")} | Backstab timer at: {backstab}/{backstabTimer}");
                    backstab -= Time.deltaTime;
                }
            }

            //for simple way to make sure creak is for sure rendered when in line of sight...
            timeSinceHittingLocalPlayer += Time.deltaTime;
            //misc/other helper for gettibh near player
            timeSinceNewRandPos += Time.deltaTime;

            //easier way to check LOS and check if distances are correct

            if (beingSeen && seenCooldown <= 0f)
            {
                // Charge builds while beingSeen until it reaches seenThreshold (3 s close, 2.5 s
                // far). The first and second completed sightings growl, raise fear and send the
                // creak into hiding for 5 s; the third, or the first after a flee, screeches and
                // starts Chasing. Each completed sighting starts a 10 s cooldown during which no
                // charge builds.
                if (seenCharge >= seenThreshold)
                {
                    if (fled)
                    {
                        // After a flee, the first completed sighting goes straight to a chase;
                        // seenReset below clears the counters and restarts the cooldown.
                        seenReset = true;
                        beingSeen = false;
                        agent.updateRotation = true;
                        creatureVoice.PlayOneShot(screech);
                        SwitchToBehaviourClientRpc((int)State.Chasing);
                        PrintLog("Seen Third Time: CHASING!!!! ..do chasing() func here..");
                    }
                    else
                    {
                        if (!seenOnce)
                        {
                            seenOnce = true;
                            playGrowlClientRpc();
                            // The growl plays even with no target, but the fear jump and retreat
                            // need one because CreakHideFromPlayer reads targetPlayer.
                            if (targetPlayer != null)
                            {
                                targetPlayer.JumpToFearLevel(0.3f);
                                CreakHideFromPlayer();
                                hiding = hidingTimer;
                            }
                            else
                            {
                                PrintLog("Player DNE");
                            }
                            PrintLog("Seen Once");
                        }
                        else if (seenOnce && !seenTwice)
                        {
                            seenTwice = true;
                            playGrowlClientRpc();
                            if (targetPlayer != null)
                            {
                                targetPlayer.JumpToFearLevel(0.3f);
                                CreakHideFromPlayer();
                                hiding = hidingTimer;
                            }
                            else
                            {
                                PrintLog("Player DNE");
                            }
                            PrintLog("Seen Twice");
                        }
                        else
                        {
                            // Third sighting: clearing beingSeen stops the charge from building,
                            // and updateRotation hands facing back to the agent for the chase.
                            seenReset = true;
                            beingSeen = false;
                            agent.updateRotation = true;
                            creatureVoice.PlayOneShot(screech);
                            SwitchToBehaviourClientRpc((int)State.Chasing);
                            PrintLog("Seen Third Time: CHASING!!!! ..do chasing() func here..");
                        }
                        seenCooldown = cooldownAmt;
                        seenCharge = 0;
                    }
                }
                else
                {
                    seenCharge += Time.deltaTime; //adjust length to how long creak has been seen
                }
            }

            //reset can only happen when on cooldown i'm pretty sure, something about how this function works
            if (seenReset)
            {
                // Consumes seenReset in the same frame it was set, so the counters clear and a
                // later encounter starts again at the first sighting.
                seenReset = false;
                seenOnce = false;
                seenTwice = false;
                seenCharge = 0;
                seenCooldown = cooldownAmt;
            }

            int currState = currentBehaviourStateIndex;
            //turn creak towards the player when in aggressive (chasing/attacking) states
            if (targetPlayer != null && (currState == (int)State.Chasing || currState == (int)State.Attacking))
            {
                // Yaw-only lerp toward the target's camera with a factor of 4 per second, so the
                // body turns smoothly and does not tilt toward a player above or below it.
                turnCompass.LookAt(targetPlayer.gameplayCamera.transform.position);
                transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(new Vector3(0, turnCompass.eulerAngles.y, 0)), 4f * Time.deltaTime);
            }

            //stops all movement when stunned
            if (stunNormalizedTimer > 0)
            {
                // Placed after the speed assignments above, so a stun wins for this frame; the
                // next AI tick may set a speed again, which the next frame zeroes once more.
                agent.speed = 0;
            }

            //custom turning speed for creak
            float turnSpeed = 25f;
            // When the agent is not steering rotation (turned off while stalking, hiding or being
            // watched), the creak faces the target on the flat plane with a factor of 25 per
            // second. The small-length check avoids LookRotation with a zero vector when it stands
            // on the player.
            if (!agent.updateRotation)
            {
                if (targetPlayer != null)
                {
                    Vector3 dirToPlayer = targetPlayer.transform.position - transform.position;
                    dirToPlayer.y = 0f;

                    if (dirToPlayer.sqrMagnitude > 0.001f)
                    {
                        Quaternion targetRot = Quaternion.LookRotation(dirToPlayer);
                        transform.rotation = Quaternion.Slerp(transform.rotation, targetRot, Time.deltaTime * turnSpeed);
                    }
                }
            }

            //animation -> sound synching for footsteps
            AnimatorStateInfo stateInfo = creatureAnimator.GetCurrentAnimatorStateInfo(0);

            // The fractional part of normalizedTime gives the position in the current loop, a drop
            // below last frame's value means a new loop began, and each step plays once when its
            // point is passed. Example: normalizedTime 2.43 gives 0.43, which is past 0.4202, so
            // the first walk step plays if it has not played yet this loop.
            if (stateInfo.IsName("walkCycle"))
            {
                float normalizedTime = stateInfo.normalizedTime % 1f;

                if (normalizedTime < lastNormalizedTime)
                {
                    f1played = false;
                    f2played = false;
                }

                lastNormalizedTime = normalizedTime;

                if(normalizedTime >= 0.4202f && !f1played) 
                {
                    playFootstepsClientRpc();
                    f1played = true;
                }

                if(normalizedTime >= 0.9159f) 
                {
                    if(!f2played) 
                    {
                        playFootstepsClientRpc();
                        f2played = true;
                    }
                }
            }
            else if (stateInfo.IsName("chaseCycle"))
            {
                // The chase loop has four steps, at 0.22, 0.47, 0.72 and 0.97 of the cycle.
                float normalizedTime = stateInfo.normalizedTime % 1f;
                if (normalizedTime < lastNormalizedTime)
                {
                    f1played = false;
                    f2played = false;
                    f3played = false;
                    f4played = false;
                }

                lastNormalizedTime = normalizedTime;

                if(normalizedTime >= 0.220f && !f1played) 
                {
                    playFootstepsClientRpc();
                    f1played = true;
                }

                if(normalizedTime >= 0.470f) 
                {
                    if(!f2played) 
                    {
                        playFootstepsClientRpc();
                        f2played = true;
                    }
                }
                
                if(normalizedTime >= 0.720f)
                {
                    if(!f3played) 
                    {
                        playFootstepsClientRpc();
                        f3played = true;
                    }
                }
                
                if(normalizedTime >= 0.970f)
                {
                    if(!f4played) 
                    {
                        playFootstepsClientRpc();
                        f4played = true;
                    }
                }
            }
            else 
            {
                // In any other animation state the flags and the last time reset, so the first
                // step of the next walk or chase loop is not skipped.
                f1played = false;
                f2played = false;
                f3played = false;
                f4played = false;
                lastNormalizedTime = 0;
            }
        }


        /// <summary>
        /// AI tick at the base class interval: it applies per-state speed and footstep gating, then
        /// checks each state's exit conditions before running that state's movement routine.
        /// </summary>
        public override void DoAIInterval()
        {
            base.DoAIInterval();

            if (isEnemyDead || StartOfRound.Instance.allPlayersDead)
            {
                return;
            }

            // True when the creak can see a player, with width 50 (fleeingAcc), range 56
            // (chasingRadius * 2) and proximity 18 (chasingRadius / 1.5, truncated). Backstab and
            // Chasing use it to allow larger give-up distances while the player is in sight.
            bool currSeen = CheckLineOfSightForPlayer(fleeingAcc, (int)(chasingRadius * 2), (int)(chasingRadius / 1.5f)) != null;
            
            // Conditions/Handling clientside ai for respective states
            //Searching, Stalking, Backstab, Chasing, Attacking, Fleeing
            switch (currentBehaviourStateIndex)
            {
                case (int)State.Searching:
                    agent.speed = searchingSpeed;
                    agent.acceleration = searchingAcc;
                    this.playFootstepSFX = true;
                    DoAnimationClientRpc("startWalk");
                    
                    //searching where player is idk
                    if (FoundClosestPlayerInRange(40f, 20f) && targetPlayer.isSprinting)
                    {
                        // Detection depends on movement: any player the creak can see is detected
                        // within 40 units; otherwise a sprinting player is detected within 20, a
                        // walking one within 14 and a crouching one within 4. Example: an unseen
                        // walking player at 18 units is missed, but the same player sprinting is
                        // found.
                        PrintLog("Creak Stalker has found you... (running) " + targetPlayer.playerUsername);
                        StopSearch(currentSearch, true);
                        playGrowlClientRpc();
                        SwitchToBehaviourClientRpc((int)State.Stalking);
                    }
                    //how close before creak knows the player is nearby when walking
                    else if (FoundClosestPlayerInRange(40f, 14f) && !targetPlayer.isCrouching && !targetPlayer.isSprinting)
                    {
                        PrintLog("Creak Stalker has found you... (walking) " + targetPlayer.playerUsername);
                        StopSearch(currentSearch, true);
                        playGrowlClientRpc();
                        SwitchToBehaviourClientRpc((int)State.Stalking);
                    }
                    //sneaking/crouching distance for creak to know player is nearby is the hardest
                    else if (FoundClosestPlayerInRange(40f, 4f) && targetPlayer.isCrouching)
                    {
                        PrintLog("Creak Stalker has found you... (crouching) " + targetPlayer.playerUsername);
                        StopSearch(currentSearch, true);
                        playGrowlClientRpc();
                        SwitchToBehaviourClientRpc((int)State.Stalking);
                    }
                    break;
                case (int)State.Stalking:
                    //stalking the player from a distance, distance depends on how far creak went when found
                    agent.speed = stalkingSpeed;
                    agent.acceleration = stalkingAcc;
                    this.playFootstepSFX = false;

                    // Operator precedence makes this '!found || (farther than 55 && no line of
                    // sight)', so a player in sight is kept at any distance and one out of sight
                    // only up to 55.
                    if (!TargetClosestPlayerInAnyCase() || Vector3.Distance(transform.position, targetPlayer.transform.position) > stalkingRadius && !CheckLineOfSightForPosition(targetPlayer.transform.position))
                    {
                        PrintLog("STALKING - Player lost, Creak Stalker is searching again...");
                        StartSearch(base.transform.position);
                        SwitchToBehaviourClientRpc((int)State.Searching);
                        break;
                    }

                    StalkPlayerFromDistance();
                    break;
                case (int)State.Backstab:
                    //attempt to get a jumpscare on the player after creak found them, a check to see if they're to close or else they'll know what's up
                    agent.speed = backstabSpeed;
                    agent.acceleration = backstabAcc;
                    this.playFootstepSFX = false;

                    // Backstab is abandoned beyond 32 units when the creak can see the player, or
                    // beyond about 21.3 (32 / 1.5) when it cannot.
                    if (!TargetClosestPlayerInAnyCase() || (currSeen && Vector3.Distance(transform.position, targetPlayer.transform.position) > backstabRadius)
                        || (!currSeen && Vector3.Distance(transform.position, targetPlayer.transform.position) > (backstabRadius / 1.5f)))
                    {
                        PrintLog("CHASING - Player lost, Creak Stalker is searchin again...");
                        StartSearch(base.transform.position);
                        SwitchToBehaviourClientRpc((int)State.Searching);
                        break;
                    }

                    CreakBackstabPlayer();
                    break;
                case (int)State.Chasing:
                    //edge case handling -> when was backstabbed but not close enough to attack player, goes into chasing immediately after
                    agent.speed = chasingSpeed;
                    agent.acceleration = chasingAcc;
                    this.playFootstepSFX = true;


                    DoAnimationClientRpc("startWalk");

                    // The chase gives up beyond 28 units with the player in sight, or beyond 16
                    // (28 / 1.75) when a crouching player is out of sight.
                    if (!TargetClosestPlayerInAnyCase() || (currSeen && Vector3.Distance(transform.position, targetPlayer.transform.position) > chasingRadius) 
                        || (targetPlayer.isCrouching && !currSeen && Vector3.Distance(transform.position, targetPlayer.transform.position) > (chasingRadius / 1.75f)))
                    {
                        PrintLog("CHASING - Player lost, Creak Stalker is searchin again...");
                        StartSearch(base.transform.position);
                        SwitchToBehaviourClientRpc((int)State.Searching);
                        break;
                    }

                    // Any player out of sight beyond 22.4 units (28 / 1.25) is dropped as well.
                    if (!currSeen && Vector3.Distance(transform.position, targetPlayer.transform.position) > (chasingRadius / 1.25f))
                    {
                        PrintLog("CHASING - Player lost, Creak Stalker is searchin again...");
                        StartSearch(base.transform.position);
                        SwitchToBehaviourClientRpc((int)State.Searching);
                        break;
                    }

                    CreakChasePlayer();
                    break;
                // Attacking does nothing here; SwingAttack holds that state and returns to Chasing
                // after the swing.
                case (int)State.Attacking:
                    break;
                case (int)State.Fleeing:
                    agent.speed = fleeingSpeed;
                    agent.acceleration = fleeingAcc;
                    this.playFootstepSFX = true;
                    CreakFleeFromPlayer();
                    break;
                default:
                    PrintLog("This Behavior State doesn't exist!");
                    break;
            }
        }

        /// <summary>
        /// First calls TargetClosestPlayer with its second argument true. If that leaves no target,
        /// which the code treats as no player seen, it calls again with false and narrows the
        /// allowed distance to senseRange. targetPlayer is left set as a side effect, and the
        /// Searching callers then read it.
        /// </summary>
        bool FoundClosestPlayerInRange(float range, float senseRange)
        {
            TargetClosestPlayer(1.5f, true);
            if (targetPlayer == null)
            {
                // Couldn't see a player, so we check if a player is in sensing distance instead
                TargetClosestPlayer(1.5f, false);
                range = senseRange;
            }
            return targetPlayer != null && Vector3.Distance(transform.position, targetPlayer.transform.position) < range;
        }


        /// <summary>
        /// Picks the nearest of connectedPlayersAmount + 1 entries in allPlayerScripts by
        /// straight-line distance, ignoring sight, walls and whether the player is dead. Only
        /// players under 2000 units can be chosen, and false means none was. It overwrites the base
        /// fields mostOptimalDistance and tempDist.
        /// </summary>
        bool TargetClosestPlayerInAnyCase() 
        {
            mostOptimalDistance = 2000f;
            targetPlayer = null;
            for (int i = 0; i < StartOfRound.Instance.connectedPlayersAmount + 1; i++)
            {
                tempDist = Vector3.Distance(transform.position, StartOfRound.Instance.allPlayerScripts[i].transform.position);
                if (tempDist < mostOptimalDistance)
                {
                    mostOptimalDistance = tempDist;
                    targetPlayer = StartOfRound.Instance.allPlayerScripts[i];
                }
            }

            if (targetPlayer == null) return false;
            return true;
        }

        /// <summary>
        /// Asks the player side whether the creak's eye, or a point 1.5 above its feet, is inside
        /// the player's view cone. A vision of 0 means the default 40 degrees, and the range is
        /// twice the given distance truncated to an int: 10.7 gives 21, and anything under 0.5
        /// gives 0.
        /// </summary>
        public bool CanPlayerSeeMe(PlayerControllerB player, float distance, float vision = 0f)
        {
            if (player == null)
            {
                return false;
            }

            if (vision == 0) 
            {
                vision = seenDegPlr;
            }

            Vector3 eyePos = eye != null ? eye.position : transform.position + Vector3.up * 1.5f;
            
            return player.HasLineOfSightToPosition(eyePos, vision, (int)(distance * 2f));
        }

        /// <summary>
        /// Builds a hiding point at a path bend. dir1 points from the bend back toward the creak
        /// and dir2 on toward the player; their negated sum is the bisector, stored for
        /// HasPlayerCrossedCreakCorner. A ray finds the wall, the point is pushed 0.2 off it
        /// (mirrored across the bisector when the hit falls on the side isWallRight rules out),
        /// snapped to the NavMesh, and the corner flags are set only when the creak is within 1.5.
        /// </summary>
        public Vector3 GetWallDirection(Vector3 creakCorner, Vector3 middleCorner, Vector3 playerCorner)
        {
            Vector3 creakToMiddle = -(middleCorner - creakCorner);
            Vector3 middleToPlayer = playerCorner - middleCorner;

            creakToMiddle.y = 0;
            middleToPlayer.y = 0;

            Vector3 dir1 = creakToMiddle.normalized;
            Vector3 dir2 = middleToPlayer.normalized;

            Vector3 bisector = -(dir1 + dir2).normalized;
            // On a straight path dir1 and dir2 are opposite and their sum is zero, so the bisector
            // falls back to the horizontal perpendicular of dir1.
            if (bisector == Vector3.zero)
            {
                bisector = Vector3.Cross(dir1, Vector3.up);
            }

            cornerBisectorGlobal = bisector.normalized;

            // which side the wall is on, relative to creak's approach
            Vector3 turn = Vector3.Cross(dir1, bisector);
            // The sign of the cross product's y tells which side of the approach the bisector lies
            // on; SetAnimBools uses the result for the right or left corner pose.
            isWallRight = turn.y > 0f;

            Vector3 projectedCorner;
            float wallOffset = 0.2f;

            // Fire ray from middle corner of wall corner to see where intersection is.
            if (Physics.Raycast(middleCorner + Vector3.up * 0.5f, -bisector, out RaycastHit hit, 3f, StartOfRound.Instance.collidersAndRoomMask))
            {
                // Keep the hit point when it's on the wall's side, otherwise mirror it across the bisector
                if (isWallRight)
                {
                    // mirrorNormal is perpendicular to the bisector in the ground plane, so
                    // Reflect with it mirrors a point or a normal across the bisector line through
                    // middleCorner.
                    Vector3 mirrorNormal = Vector3.Cross(bisector, Vector3.up).normalized;
                    if (Vector3.Cross(bisector, hit.point - middleCorner).y > 0f)
                    {
                        projectedCorner = hit.point + hit.normal * wallOffset;
                    }
                    else
                    {
                        projectedCorner = middleCorner + Vector3.Reflect(hit.point - middleCorner, mirrorNormal) + Vector3.Reflect(hit.normal, mirrorNormal).normalized * wallOffset;
                    }
                }
                else
                {
                    Vector3 mirrorNormal = Vector3.Cross(bisector, Vector3.up).normalized;
                    if (Vector3.Cross(bisector, hit.point - middleCorner).y > 0f)
                    {
                        projectedCorner = middleCorner + Vector3.Reflect(hit.point - middleCorner, mirrorNormal) + Vector3.Reflect(hit.normal, mirrorNormal).normalized * wallOffset;
                    }
                    else
                    {
                        projectedCorner = hit.point + hit.normal * wallOffset;
                    }
                }
                PrintLog($"Found wall anchor point: {projectedCorner}", true);
            }
            // In case ray doesn't hit a point just anchor it anywho just to check.
            else
            {
                // With nothing hit within 3 units, the point sits 0.2 from the bend along the
                // bisector.
                projectedCorner = middleCorner + (bisector * wallOffset);
                PrintLog($"Not found wall anchor point, defaulting: {projectedCorner}", true);
            }

            NavMeshHit navHit;
            // If no NavMesh lies within 1.5 of the point, the raw bend position is used instead,
            // so a value is always stored and returned.
            if (NavMesh.SamplePosition(projectedCorner, out navHit, 1.5f, NavMesh.AllAreas))
            {
                PrintLog("found corner pos", true);
                closestCorner = navHit.position;
            }
            else
            {
                closestCorner = middleCorner;
            }

            bool nearCorner = Vector3.Distance(transform.position, closestCorner.Value) < wallCheckRadius;
            if (nearCorner)
            {
                if (isWallRight)
                {
                    PrintLog("Right", true);
                    isCornerR = true;
                    isCornerL = false;
                }
                else
                {
                    PrintLog("Left", true);
                    isCornerR = false;
                    isCornerL = true;
                }
            }
            else
            {
                PrintLog("Not near corner yet", true);
                isCornerR = false;
                isCornerL = false;
            }

            return closestCorner.Value;
        }

        // Obstacle detection stuff.
        public Vector3? FindCornerPoints()
        {
            //sample 3 corners minimum
            NavMeshPath cornerPath = new NavMeshPath();
            // Needs a non-null targetPlayer. It computes a fresh NavMesh path to the player; fewer
            // than three corners means there is no bend between them.
            if (!NavMesh.CalculatePath(transform.position, targetPlayer.transform.position, NavMesh.AllAreas, cornerPath))
            {
                return null;
            }

            //sample and sort corners
            Vector3[] corners = cornerPath.corners;
            if (corners.Length < 3) return null;

            // Walks the bends from the player's end back toward the creak and takes the first one
            // the player's eye has a clear line to, 0.5 above the ground, passing its neighbours
            // to GetWallDirection. Example: corners [creak, A, B, player] test B, then A.
            // Endpoints are never tested, and null means the player can see no bend.
            for (int i = corners.Length - 2; i >= 1; i--)
            {
                Vector3 point = corners[i];
                Vector3 raisedPoint = point + Vector3.up * 0.5f;
                bool blocked = Physics.Linecast(targetPlayer.playerEye.position, raisedPoint, StartOfRound.Instance.collidersAndRoomMask);

                if (!blocked)
                {
                    PrintLog($"nothing blocked and its pos: {corners[i]} and player {targetPlayer.transform.position}", true);
                    Vector3 creakCorner = corners[i - 1];
                    Vector3 middleCorner = corners[i];
                    Vector3 playerCorner = corners[i + 1];

                    return GetWallDirection(creakCorner, middleCorner, playerCorner);
                }
            }
            return null;
        }

        /// <summary>
        /// The flat direction from corner to player is compared with the bisector, and a dot above
        /// 0.342 counts as crossed. A player straight along the bisector gives 1, one at right
        /// angles gives 0, and one exactly on the corner gives a zero vector and so 0. A crossing
        /// also clears the corner pose flags.
        /// </summary>
        public bool HasPlayerCrossedCreakCorner()
        {
            if (targetPlayer == null || closestCorner == null)
            {
                return false;
            }

            Vector3 toPlayer = targetPlayer.transform.position - closestCorner.Value;
            toPlayer.y = 0f;
            toPlayer.Normalize();

            float dot = Vector3.Dot(cornerBisectorGlobal, toPlayer);
            bool crossed = dot > this.dotThreshold;

            if (crossed)
            {
                PrintLog($"{crossed} crossed? AND {dot}", true);
                isCornerR = false;
                isCornerL = false;
            }

            return crossed;
        }

        /// <summary>
        /// True when any collider on the room mask lies within 1.5 units of a point 1 unit above
        /// the creak's feet; StalkPlayerFromDistance drops its corner when this is false.
        /// </summary>
        public bool AreWallsNear()
        {
            Vector3 center = transform.position + Vector3.up * 1f;
            return Physics.CheckSphere(center, wallCheckRadius, StartOfRound.Instance.collidersAndRoomMask);
        }

        //MOVEMENT/STATE FUNCTIONS
        void CreakHideFromPlayer()
        {

            // justSeen is only raised when no hiding pause is running, so a retreat during a pause
            // does not queue another pause.
            if (!justSeen && hiding <= 0)
            {
                justSeen = true;
            }


            // Retreats to the node farthest from the player through the base helper, or stays put
            // when no node is found; targetPlayer must be set.
            Transform retreatNode = ChooseFarthestNodeFromPosition(targetPlayer.transform.position, true, 0, false, 50);
            if (retreatNode != null)
            {
                SetDestinationToPosition(retreatNode.position);
            }
            else
            {
                PrintLog("Oops! No retreat node found.. :(");
                SetDestinationToPosition(transform.position);
            }
        }

        /// <summary>
        /// Per-tick stalking, split by whether the creak sees the player and how far away they are.
        /// Under 17 units it retreats, hides or waits at a corner depending on whether it is
        /// watched; from 17 to 27 it stands still; otherwise it closes in, preferring a bend the
        /// player can see. Being watched sets beingSeen for Update's sighting counter, and going
        /// unwatched while in sight sets backstabbable for the backstab timer.
        /// </summary>
        void StalkPlayerFromDistance()
        {
            if (targetPlayer == null)
                return;
            float distToPlayer = Vector3.Distance(transform.position, targetPlayer.transform.position);
            // Under 2 units the player-sight check uses 5 instead, so its range (twice the
            // distance) does not shrink toward zero: 1.2 units would give range 2, while 5 gives
            // 10.
            float minimumDist = (distToPlayer < 2f) ? 5f : distToPlayer;

            // currSeen is the creak seeing the player within twice the distance; playerSeeing
            // below is the reverse, with a 40 degree cone.
            bool currSeen = CheckLineOfSightForPlayer(-1, (int)(distToPlayer * 2), (int)(distToPlayer * 2)) != null;


            bool playerSeeing = CanPlayerSeeMe(targetPlayer, minimumDist, 40f);


            // The corner is dropped once the player has rounded it or no wall is within 1.5 units,
            // so the branches below only use a corner that is still valid this tick.
            passed = closestCorner != null && HasPlayerCrossedCreakCorner();
            if (passed || !AreWallsNear())
            {
                closestCorner = null;
                isCornerR = false;
                isCornerL = false;
            }

            // During a hiding pause it moves at 4 with acceleration 12 (the value of
            // fleeingSpeed); otherwise it uses the stalking rates.
            if (hiding > 0)
            {
                agent.speed = 4f;
                agent.acceleration = fleeingSpeed;
            }
            else
            {
                agent.speed = creakSpeed[(int)State.Stalking];
                agent.acceleration = creakAcceleration[(int)State.Stalking];
            }
            //close to creak's distance from player handling
            if (currSeen && distToPlayer < stalkDistance)
            {
                //player is close to creak and player seeing creak
                if (playerSeeing == true)
                {
                    // Watched from under 17 units: rotation is taken from the agent so Update can
                    // keep facing the player, a new sighting starts with the 3 s threshold, and
                    // any backstab countdown is cancelled.
                    PrintLog(targetPlayer.playerUsername + " is close to creak on corner! | BEING SEEN! INCREASING CHARGE");

                    if (agent.updateRotation)
                    {
                        agent.updateRotation = false;
                    }

                    // * SEEN HANDLING *
                    if (beingSeen == false)
                    {
                        seenThreshold = seenCloseThresh;
                        beingSeen = true;
                        backstabbable = false;
                        backstab = backstabTimer;
                    }

                    //get on corner if its available for better evasion
                    if (closestCorner != null && distToPlayer > closeCornerRad && hiding <= 0)
                    {
                        // A valid corner, a player more than 8 units away and no active pause send
                        // the creak to the corner; otherwise it retreats.
                        PrintLog("sitting in corner", true);
                        SetDestinationToPosition(closestCorner.Value);
                    }
                    else
                    {
                        //quick fix for creak sometimes standing still while is staring
                        if (justSeen)
                        {
                            // Starts the 5 s hiding pause and the run delay as the retreat begins,
                            // consuming a justSeen left by an earlier retreat.
                            justSeen = false;
                            hiding = hidingTimer;
                            runningDelay = runDelayMax;
                            ranAway = true;
                        }
                        //this is the only function right now that needs it i think
                        isCornerR = false;
                        isCornerL = false;
                        PrintLog("hiding?", true);
                        closestCorner = null;
                        CreakHideFromPlayer();
                    }
                }
                else if (distToPlayer < bufferRadius * 1.5f)
                {
                    // Unwatched but within 3 units (bufferRadius * 1.5): it retreats at its state
                    // speed and becomes a backstab candidate.
                    PrintLog($"Not being seen but too close | Current Distance {distToPlayer}");
                    
                    agent.speed = creakSpeed[currentBehaviourStateIndex];
                    agent.acceleration = creakAcceleration[currentBehaviourStateIndex];

                    if (agent.updateRotation)
                    {
                        agent.updateRotation = false;
                    }

                    //helpers to not have hiding ff
                    isCornerR = false;
                    isCornerL = false;
                    closestCorner = null;
                    beingSeen = false;
                    backstabbable = true;

                    CreakHideFromPlayer();
                }
                else //player not seeing creak
                {
                    // Unwatched between 3 and 17 units: it stops at speed 0, points its
                    // destination at a corner not yet passed or at itself, and becomes a backstab
                    // candidate.
                    PrintLog($"Stopped in CLOSE THRESHOLD | Current Distance: {distToPlayer}");

                    //stop creak from moving so it doesn't constantly scatter/freak out since player is close AND player can't see creak
                    agent.speed = 0;
                    agent.acceleration = creakAcceleration[currentBehaviourStateIndex];
                
                    if (agent.updateRotation)
                    {
                        agent.updateRotation = false;
                    }

                    if (closestCorner != null && !passed)
                    {
                        SetDestinationToPosition(closestCorner.Value);
                    }
                    else
                    {
                        SetDestinationToPosition(transform.position);
                        isCornerL = false;
                        isCornerR = false;
                    }

                    // * SEEN HANDLING *
                    beingSeen = false;
                    backstabbable = true;
                }
            }
            else if (currSeen && distToPlayer < stalkDistance + stalkThreshold)
            {
                // From 17 to 27 units with the player in its sight, the creak stops and faces
                // them; being watched here starts a sighting with the shorter 2.5 s threshold,
                // otherwise it becomes a backstab candidate.
                PrintLog($"Stopped in Default Threshold | Current Distance: {distToPlayer}");

                //stop creak from moving after あ while, defualt stopping
                agent.speed = 0;
                agent.acceleration = creakAcceleration[currentBehaviourStateIndex];

                if (agent.updateRotation)
                {
                    agent.updateRotation = false;
                }

                SetDestinationToPosition(transform.position);

                if (playerSeeing == true)
                {
                    if (beingSeen == false)
                    {
                        seenThreshold = seenFarThresh;
                        beingSeen = true;
                        backstabbable = false;
                        backstab = backstabTimer;
                    }
                    PrintLog("Creak is being seen, increasing hostility...");
                }
                else
                {
                    beingSeen = false;
                    backstabbable = true;
                }
            }
            else
            {
                //backstabbable set edge case explained - if an entity faster than creak (like player sprinting) is close to creak but creak gets close again hes not backstabbable YET
                //needs beingSeen and LOS true to queue for the next round
                beingSeen = false;
                // Out of its sight or beyond 27 units: the backstab is cancelled and its timer
                // reset, and any hiding pause is waited out.
                backstabbable = false;
                backstab = backstabTimer;

                //hiding should only be set if they're being seen -- funnily enough doesn't really check for that
                if (hiding > 0)
                {
                    PrintLog($"Creak is currently hiding... Timer at: {hiding}");
                }
                else
                {
                    //little function for if creak just hid from player, will stay still for ~5 second
                    if (justSeen)
                    {
                        // The first tick out of sight after a retreat turns into a 5 s pause, with
                        // facing held by Update, plus a 5 s run delay.
                        justSeen = false;
                        PrintLog("Creak was just seen, setting hiding timer and staying put temporarily...");
                        hiding = hidingTimer;
                        if (agent.updateRotation)
                        {
                            agent.updateRotation = false;
                        }
                        runningDelay = runDelayMax;
                        ranAway = true;

                    }
                    else
                    {
                        agent.speed = creakSpeed[currentBehaviourStateIndex];
                        agent.acceleration = creakAcceleration[currentBehaviourStateIndex];

                        //creak close but moving
                        if (distToPlayer < stalkDistance)
                        {
                            PrintLog($"Creak is close BUT STILL MOVING ---- Distance: {distToPlayer} ---- stalkDistance: {stalkDistance} ---- LineOfSight?: {currSeen}");
                        }
                        else
                        {
                            PrintLog($"Creak is not close... Moving closer ---- Distance: {distToPlayer}");
                        }


                        // Approaching: the agent steers rotation again and heads for the player,
                        // then swaps that destination for a bend the player can see, if
                        // FindCornerPoints finds one and the corner was not passed this tick.
                        if (!agent.updateRotation)
                        {
                            agent.updateRotation = true;
                        }

                        SetDestinationToPosition(targetPlayer.transform.position);
                        closestCorner = FindCornerPoints();
                        if (closestCorner != null && !passed)
                        {
                            SetDestinationToPosition(closestCorner.Value);
                        }
                        else
                        {
                            closestCorner = null;
                            SetDestinationToPosition(targetPlayer.transform.position);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The first call after the timer has expired starts a flee: the backstab is cancelled, a
        /// 10 s flee begins, fled is set so HitEnemy starts no further flee, and animation runs at
        /// 1.25 speed. Every call then heads for the node farthest from the player, or stays put
        /// when there is none.
        /// </summary>
        void CreakFleeFromPlayer()
        {

            if (fleeing <= 0)
            {
                backstabbable = false;
                backstab = backstabTimer;
                fleeing = fleeingTimer;
                fled = true;
                creatureAnimator.speed = 1.25f;
                if (!agent.updateRotation)
                {
                    agent.updateRotation = true;
                }
            }

            Transform retreatNode = ChooseFarthestNodeFromPosition(targetPlayer.transform.position, true, 0, false, 50);
            if (retreatNode != null)
            {
                SetDestinationToPosition(retreatNode.position);
            }
            else
            {
                PrintLog("Oops! No retreat node found.. :(");
                SetDestinationToPosition(transform.position);
            }
        }

        /// <summary>
        /// Needs a non-null targetPlayer, which TargetClosestPlayerInAnyCase set earlier in the
        /// same tick. It sets fear to full each tick, follows the player until within 4 units, then
        /// arms chase damage and starts a swing when the 2 s cooldown allows.
        /// </summary>
        void CreakChasePlayer()
        {
            float distToPlayer = Vector3.Distance(transform.position, targetPlayer.transform.position);
            targetPlayer.JumpToFearLevel(1f);

            // A dead target sends creak back to Searching without a swing at the body.
            if (targetPlayer.health <= 0 || targetPlayer.isPlayerDead)
            {
                PrintLog(targetPlayer.playerUsername + " is DEAD... back to searching :)");
                SwitchToBehaviourClientRpc((int)State.Searching);
                StartSearch(base.transform.position);
                return;
            }

            if (distToPlayer >= attackDistance)
            {
                PrintLog($"Farther than attack, moving closer ----- DISTANCE: {distToPlayer} ---- ATTACK DISTANCE: {attackDistance}");
                SetDestinationToPosition(targetPlayer.transform.position);
            }
            else
            {
                currDmg = attackDmg;
                if (attackCooldown <= 0)
                {
                    PrintLog("Swinging for attack");
                    SwitchToBehaviourClientRpc((int)State.Attacking);
                    attackCooldown = 2f;
                    swingCoroutine = StartCoroutine(SwingAttack());
                }
            }
        }
        
        /// <summary>
        /// Raises fear to 0.4 each tick. If the player sees the creak inside a 45 degree cone, the
        /// backstab turns into a screech and a chase; otherwise the creak closes to 4 units and
        /// swings for 80 damage when the cooldown allows.
        /// </summary>
        void CreakBackstabPlayer()
        {
            float distToPlayer = Vector3.Distance(transform.position, targetPlayer.transform.position);
            bool currSeenPlayer = CanPlayerSeeMe(targetPlayer, distToPlayer, 45f);

            targetPlayer.JumpToFearLevel(0.4f);

            if (currSeenPlayer)
            {
                PrintLog("CAUGHT SNEAKING, engaging in attack immediately!");
                creatureVoice.PlayOneShot(screech);
                SwitchToBehaviourClientRpc((int)State.Chasing);
            }
            else {
                if (targetPlayer.health <= 0 || targetPlayer.isPlayerDead)
                {
                    PrintLog(targetPlayer.playerUsername + " is DEAD... back to searching :)");
                    SwitchToBehaviourClientRpc((int)State.Searching);
                    StartSearch(base.transform.position);
                    return;
                }

                if (distToPlayer >= attackDistance)
                {
                    PrintLog($"Farther than attack, sneaking closer ----- DISTANCE: {distToPlayer} ---- ATTACK DISTANCE: {attackDistance}");
                    SetDestinationToPosition(targetPlayer.transform.position);
                }
                else
                {
                    currDmg = backstabDmg;
                    if (attackCooldown > 0)
                    {
                        PrintLog("OnCooldown" + attackCooldown.ToString());
                    }
                    else
                    {
                        PrintLog("Swinging for attack");
                        SwitchToBehaviourClientRpc((int)State.Attacking);
                        attackCooldown = 2f;
                        swingCoroutine = StartCoroutine(SwingAttack());
                    }
                }
            }
        }

        /// <summary>
        /// Finds players in an oriented box in front of the creak and counts each player once, even
        /// when several of their colliders overlap. Any client running it shakes its own camera if
        /// its live local player, matched by username, is among them. Only the server deals currDmg
        /// as Mauling damage and plays the attack trigger and sound, once for each player hit.
        /// </summary>
        void CreakAttackPlayer()
        {
            var localPlayer = GameNetworkManager.Instance.localPlayerController;
            Vector3 center = attackArea != null ? attackArea.position : transform.position + transform.forward;
            Vector3 size = attackArea != null ? attackArea.localScale : new Vector3(2.5f, 3, 2.5f);
            int mask = StartOfRound.Instance.playersMask;

            // OverlapBox takes half extents, so the fallback box measures 5 by 6 by 5 units.
            Collider[] hits = Physics.OverlapBox(center, size, transform.rotation, mask);
            HashSet<PlayerControllerB> damagedPlayers = new HashSet<PlayerControllerB>();

            foreach (Collider hit in hits)
            {
                PlayerControllerB player = MeetsStandardPlayerCollisionConditions(hit);
                if (player != null && !damagedPlayers.Contains(player))
                {
                    damagedPlayers.Add(player);

                    if (localPlayer != null && !localPlayer.isPlayerDead && localPlayer.isPlayerControlled)
                    {
                        if (player.playerUsername == localPlayer.playerUsername)
                        {
                            HUDManager.Instance.ShakeCamera(ScreenShakeType.Big);
                        }
                    }
                }
            }

            
        
            if (!IsServer) return;
        
            foreach (PlayerControllerB player in damagedPlayers)
            {
                player.DamagePlayer(currDmg, true, true, CauseOfDeath.Mauling, 0);
                if(IsServer) creatureAnimator.SetTrigger("isAttacking");
                creatureVoice.PlayOneShot(creakAttack);
                PrintLog($"Creak has attacked a player: {player.playerUsername}'s health: {player.health}");
            }
        }

        /// <summary>
        /// Enters Attacking, records the target's position and moves there, waits 0.15 s, then
        /// applies the hit. It returns to Chasing only if it is still Attacking, so a state change
        /// during the wait, such as Fleeing from HitEnemy, is kept. targetPlayer must be non-null
        /// when it starts.
        /// </summary>
        IEnumerator SwingAttack()
        {
            SwitchToBehaviourClientRpc((int)State.Attacking);

            StalkPos = targetPlayer.transform.position;
            SetDestinationToPosition(StalkPos);

            if (isEnemyDead)
            {
                yield break;
            }
            yield return new WaitForSeconds(0.15f);
            CreakAttackPlayer();

            if (currentBehaviourStateIndex != (int)State.Attacking)
            {
                yield break;
            }
            SwitchToBehaviourClientRpc((int)State.Chasing);
        }

        // Called when the enemy's NavMeshAgent collides with something. We're just using this for some basic collision detection.
        public override void OnCollideWithPlayer(Collider other)
        {
            // Reacts at most once per second; it only records the touch and deals no damage, which
            // comes from CreakAttackPlayer.
            if (timeSinceHittingLocalPlayer < 1f)
            {
                return;
            }
            PlayerControllerB player = MeetsStandardPlayerCollisionConditions(other);
            if (player != null)
            {
                PrintLog("Creak Stalker Collision with Player!");
                timeSinceHittingLocalPlayer = 0f;
            }
        }
        
        
        
        /// <summary>
        /// Chooses the hurt sound before the base call, then applies damage, advances the same
        /// sighting counters Update uses, starts a flee at half health, and on the owner kills the
        /// enemy at zero health.
        /// </summary>
        public override void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = true, int hitID = -1)
        {
            if (isEnemyDead)
            {
                return;
            }
            // Example: max health 10, current 6, force 1 gives 5, which is not above 5, so the
            // flee screech is chosen; it can happen once, and every other hit uses creakDamaged.
            if (enemyHP - force <= enemyMaxHealth/2 && !fledAudio)
            {
                fledAudio = true;
                enemyType.hitEnemyVoiceSFX = fleeScreech;
            }
            else {
                enemyType.hitEnemyVoiceSFX = creakDamaged;
            }

            base.HitEnemy(force, playerWhoHit, playHitSFX, hitID);

            //play anim here on all clients
            creatureAnimator.SetTrigger("isDamaged");

            // Health is reduced here, after the base call; the checks below read the new value.
            enemyHP -= force;

            // Hits count as sightings: the first sets seenOnce, the second sets seenTwice with a
            // fear jump, so the next completed sighting goes straight to a chase.
            if (!seenOnce)
            {
                PrintLog("Enemy angered once");
                seenOnce = true;
            }
            else if (!seenTwice){
                PrintLog("Enemy angered twice");
                seenTwice = true;

                if (targetPlayer != null)
                {
                    targetPlayer.JumpToFearLevel(0.4f);
                }
            }

            // enemyHP is converted to float for the division, so 5 of 10 gives 0.5 and starts a
            // flee; fled, set once fleeing begins, prevents repeats.
            if (enemyHP / this.enemyMaxHealth <= 0.5 && !fled)
            {
                SwitchToBehaviourClientRpc((int)State.Fleeing);
            }

            PrintLog($"{enemyHP}/{this.enemyMaxHealth}");
            // Only the owning client performs the kill and stops the coroutines.
            if (base.IsOwner)
            {
                if (enemyHP <= 0 && !isEnemyDead)
                {
                    PrintLog("dead!?????");
                    KillEnemyOnOwnerClient();
                    // Stops a swing already running, so a dead creak deals no damage.
                    if (swingCoroutine != null)
                    {
                        StopCoroutine(swingCoroutine);
                    }
                    if (searchCoroutine != null)
                    {
                        StopCoroutine(searchCoroutine);
                    }
                }
            }
        }

        //helper to add anim for stunned
        public override void SetEnemyStunned(bool setToStunned, float setToStunTime = 1f, PlayerControllerB setStunnedByPlayer = null)
        {
            // Ignored once dead; otherwise it fires the stun trigger and holds the isStunned pose
            // until Update sees the base stun timer run out.
            if (isEnemyDead)
            {
                return;
            }
            base.SetEnemyStunned(setToStunned, setToStunTime, setStunnedByPlayer);
            creatureAnimator.SetTrigger("stunned");
            creatureAnimator.SetBool("isStunned", true);
            creakStunned = true;
        }
        
        
        /// <summary>
        /// Starts at -1, which matches no State, so the first server check always broadcasts.
        /// </summary>
        private int prevBehaviourState = -1;
        /// <summary>
        /// Broadcasts only when moving/stopped or the state index has changed since the last
        /// broadcast, which avoids an RPC every frame.
        /// </summary>
        public void UpdateAnimationStateServer()
        {
            if (!IsServer) return;

            if (isMoving != prevIsMoving || currentBehaviourStateIndex != prevBehaviourState)
            {
                prevIsMoving = isMoving;
                prevBehaviourState = currentBehaviourStateIndex;
                SwitchAnimationClientRpc(isMoving, currentBehaviourStateIndex);
            }
        }

        /// <summary>
        /// Keeps the four pose bools mutually exclusive. Stopped in Stalking picks the right
        /// corner, left corner or plain stalking pose from this instance's isCornerR/isCornerL;
        /// stopped in any other state gives isStill; moving clears all four. The four movement
        /// bools are then written as passed.
        /// </summary>
        void SetAnimBools(bool isWalking, bool isStopped, bool isChasing, bool isBackstabbing)
        {
            if (isStopped)
            {
                if (this.currentBehaviourStateIndex == (int)State.Stalking)
                {
                    if (isCornerR)
                    {
                        creatureAnimator.SetBool("isStill", false);
                        creatureAnimator.SetBool("isCorner", true);
                        creatureAnimator.SetBool("isCornerL", false);
                        creatureAnimator.SetBool("isStalking", false);
                    }
                    else if (isCornerL)
                    {
                        creatureAnimator.SetBool("isStill", false);
                        creatureAnimator.SetBool("isCorner", false);
                        creatureAnimator.SetBool("isCornerL", true);
                        creatureAnimator.SetBool("isStalking", false);
                    }
                    else
                    {
                        creatureAnimator.SetBool("isStill", false);
                        creatureAnimator.SetBool("isCorner", false);
                        creatureAnimator.SetBool("isCornerL", false);
                        creatureAnimator.SetBool("isStalking", true);
                    }
                }
                else
                {
                    creatureAnimator.SetBool("isStill", true);
                    creatureAnimator.SetBool("isCorner", false);
                    creatureAnimator.SetBool("isCornerL", false);
                    creatureAnimator.SetBool("isStalking", false);
                }
            }
            else
            {
                creatureAnimator.SetBool("isStill", false);
                creatureAnimator.SetBool("isCorner", false);
                creatureAnimator.SetBool("isCornerL", false);
                creatureAnimator.SetBool("isStalking", false);
            }

            creatureAnimator.SetBool("isWalking", isWalking);
            creatureAnimator.SetBool("isStopped", isStopped);
            creatureAnimator.SetBool("isChasing", isChasing);
            creatureAnimator.SetBool("isBackstabbing", isBackstabbing);
        }

        /// <summary>
        /// Moving in Backstab uses the backstab gait, in Chasing or Fleeing the chase gait, and in
        /// Searching, Stalking or Attacking the walk; any stop uses the stopped pose.
        /// </summary>
        [ClientRpc]
        public void SwitchAnimationClientRpc(bool moving, int stateIndex)
        {
            if (creatureAnimator == null) return;

            if (moving)
            {
                if (stateIndex == (int)State.Backstab) 
                {
                    SetAnimBools(false, false, false, true);
                }
                else if (stateIndex == (int)State.Chasing || stateIndex == (int)State.Fleeing)
                {
                    SetAnimBools(false, false, true, false);
                }
                else
                {
                    SetAnimBools(true, false, false, false);
                }
            }
            else
            {
                SetAnimBools(false, true, false, false);
            }
        }
        
        /// <summary>
        /// Fires the named trigger on every client; DoAIInterval sends 'startWalk' on each tick in
        /// Searching and Chasing.
        /// </summary>
        [ClientRpc]
        public void DoAnimationClientRpc(string animationName)
        {
            creatureAnimator.SetTrigger(animationName);
        }

        /// <summary>
        /// Uses Play on creatureSFX, so a new step replaces one still sounding rather than layering
        /// over it; Random.Range with ints excludes the upper bound, so every index it returns is
        /// valid.
        /// </summary>
        [ClientRpc]
        public void playFootstepsClientRpc()
        {
            if(!playFootstepSFX)
            {
                return;
            }

            
            if(footsteps == null || footsteps.Length == 0) 
            {
                PrintLog("Footsteps array is empty or null.");
                return;
            }
        
            int clipIndex = UnityEngine.Random.Range(0, footsteps.Length);
            AudioClip footstepAudio = footsteps[clipIndex];
            creatureSFX.volume = 0.7f;
            creatureSFX.clip = footstepAudio;
            creatureSFX.Play();
        }

        /// <summary>
        /// PlayOneShot lets a growl overlap other sounds on the voice source.
        /// </summary>
        [ClientRpc]
        public void playGrowlClientRpc()
        {
            if(growls == null || growls.Length == 0)
            {
                PrintLog("Growls array is empty or null.");
                return;
            }

            int clipIndex = UnityEngine.Random.Range(0, growls.Length);
            AudioClip growlAudio = growls[clipIndex];
            creatureVoice.PlayOneShot(growlAudio);
        }
    }
}
