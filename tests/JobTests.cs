/*
 * each test starts a round through Round, places the local player, steps the engine a frame at a
 * time with Run or RunUntil, and then checks creak's behaviour state index, agent, animator bools
 * and played clips. The tests treat indices 0 to 5 as searching, stalking, backstab, chase, swing
 * and flee. Played matches clip names by prefix, so a count of "growl" covers every clip whose
 * name starts with that word. The tests share no state except what Host keeps between them.
 */
using System.Reflection;
using CreakStalker.Example;
using UnityEngine;
using Xunit;
using static CreakStalker.Tests.Round;

namespace CreakStalker.Tests
{
    //one test a job of JOBS.md, run from the host's start
    public class JobTests
    {
        [Fact]
        public void ModLoadLogsThroughTheLoadersSourceAndCreakSpawnsSearching()
        {
            // ConsoleOf swaps Console.Out for a StringWriter while the action runs, so log holds
            // only what the round printed in that span
            string log = ConsoleOf(() =>
            {
                // started through Host rather than Round.Start, so the player keeps wherever Host
                // puts it
                Host.StartRound();
                Run(0.1f);
            });

            Assert.Contains("[Info   :CreakStalker] Plugin CreakStalker is loaded!", log);
            // a round a tenth of a second old is expected to still be in state 0
            Assert.Equal(0, State);
        }

        [Fact]
        public void SpawnLogsAndSearchesTheNearestNode()
        {
            string log = ConsoleOf(() =>
            {
                // with the player 200 ahead, creak should not find anyone and stays searching
                Start(new Vector3(0f, 0f, 200f), 0f);
                Run(0.1f);
            });

            Assert.Contains("Creak is now stalking you... :)", log);
            Assert.Equal(0, State);
            Assert.NotNull(Creak.searchCoroutine);
            // the agent is expected to head for the node at z 10, not at the player
            Assert.Equal(new Vector3(0f, 0f, 10f), Creak.agent.destination);
        }

        [Fact]
        public void SearchingFindsASeenPlayerGrowlsAndStalks()
        {
            // 35 ahead of a creak facing +z is close enough to be seen within 0.3 s
            Start(new Vector3(0f, 0f, 35f), 0f);
            Run(0.3f);

            Assert.Equal(1, State);
            Assert.Null(Creak.searchCoroutine);
            // one growl marks the find, and the search coroutine is expected to be cleared
            Assert.Equal(1, Played(Creak.creatureVoice, "growl"));
        }

        [Fact]
        public void StalkingStopsWithinRangeHidesWhenSeenCloseAndLosesAFarPlayer()
        {
            Start(new Vector3(0f, 0f, 38f), 0f);
            // six seconds is long enough to close from 38 down into the stopping band
            Run(6f);

            Assert.Equal(1, State);
            // stalking stops somewhere from 17 to 27 away, with creak still and backstabbable
            Assert.InRange(Vector3.Distance(Creak.transform.position, Host.player.transform.position), 17f, 27f);
            Assert.False(Creak.isMoving);
            Assert.True(Creak.backstabbable);

            // the player is put 12 in front of creak and turned to face back at it, a close
            // sighting
            Host.player.transform.position = Creak.transform.position + new Vector3(0f, 0f, 12f);
            Face(180f);
            Run(0.3f);
            // being seen close sends creak to hide at z -30
            Assert.Equal(new Vector3(0f, 0f, -30f), Creak.agent.destination);

            // at 200 away the player is lost and creak drops back to searching
            Host.player.transform.position = new Vector3(0f, 0f, 200f);
            Run(0.3f);
            Assert.Equal(0, State);
        }

        [Fact]
        public void TwoSightingsGrowlAndScareTheThirdStartsAChase()
        {
            Start(new Vector3(0f, 0f, 22f), 0f);
            Run(1f);
            // after a second of stalking, turning to 180 makes the player look at creak for the
            // next 3 s
            Face(180f);
            Run(3f);

            // two counted sightings give two growls and raise fear to 0.3, while creak keeps
            // stalking
            Assert.Equal(2, Played(Creak.creatureVoice, "growl"));
            Assert.Equal(0.3f, Host.player.fearLevel);
            Assert.Equal(1, State);
            // within 13 s the third sighting growls again without leaving the stalk, and a chase
            // with one screech follows inside another 13 s
            Assert.True(RunUntil(() => Played(Creak.creatureVoice, "growl") == 3, 13f));
            Assert.Equal(1, State);
            Assert.True(RunUntil(() => State == 3, 13f));
            Assert.Equal(1, Played(Creak.creatureVoice, "screech"));
        }

        [Fact]
        public void BackstabSneaksUpAndSwingsFor80()
        {
            Start(new Vector3(0f, 0f, 20f), 0f);

            // facing away from creak, the backstab state is expected within 11 s
            Assert.True(RunUntil(() => State == 2, 11f));
            Run(0.5f);
            // half a second in, the sneaking speed is 3.5
            Assert.Equal(3.5f, Creak.agent.speed);
            Assert.True(RunUntil(() => Host.player.health < 100, 8f));
            // 100 down to 20 is a single swing of 80
            Assert.Equal(20, Host.player.health);
        }

        [Fact]
        public void ChaseSwingsFor34UntilThePlayerDiesThenSearches()
        {
            Start(new Vector3(0f, 0f, 10f), 0f);
            //a second player keeps the round going once the first dies
            Host.AddPlayer(new Vector3(0f, 0f, -200f), 0f);
            Run(Host.frameTime);
            // after one frame, state 3 is forced directly instead of earned through sightings
            Creak.SwitchToBehaviourClientRpc(3);
            Run(0.3f);
            // chasing runs at 7
            Assert.Equal(7f, Creak.agent.speed);

            Assert.True(RunUntil(() => Host.player.health < 100, 3f));
            // 100 down to 66 is a swing of 34, with a big shake, one attack clip and the attacking
            // bool set
            Assert.Equal(66, Host.player.health);
            Assert.Equal(ScreenShakeType.Big, HUDManager.Instance.cameraShake);
            Assert.Equal(1, Played(Creak.creatureVoice, "creakAttack"));
            Assert.True(Creak.creatureAnimator.GetBool("isAttacking"));
            Assert.Equal(3, State);
            Run(0.5f);
            Assert.InRange(Vector3.Distance(Creak.transform.position, Host.player.transform.position), 0f, 2f);
            // within 2 of the player creak holds with speed 0 while it swings
            Assert.Equal(0f, Creak.agent.speed);

            // at 34 a swing the player falls on the third hit (66, 32, then below 0), after which
            // creak searches again
            Assert.True(RunUntil(() => State == 0, 6f));
            Assert.True(Host.player.isPlayerDead);
            Assert.Equal(CauseOfDeath.Mauling, Host.player.causeOfDeath);
        }

        [Fact]
        public void HitsAngerCreakHalfHealthFleesOnceAndZeroKills()
        {
            Start(new Vector3(0f, 0f, 35f), 0f);
            Run(0.3f);
            // the voice source is kept so later counts read the same list
            AudioSource voice = Creak.creatureVoice;

            // one hit takes enemyHP from 4 to 3, plays the damaged clip and sets the damaged bool
            Creak.HitEnemy(1);
            Assert.Equal(3, Creak.enemyHP);
            Assert.Equal(1, Played(voice, "creakDamaged"));
            Assert.True(Creak.creatureAnimator.GetBool("isDamaged"));
            Assert.True(Creak.seenOnce);

            // the second hit brings enemyHP to 2, half of 4, which starts the flee with one flee
            // screech and fear at 0.4
            Creak.HitEnemy(1);
            Assert.Equal(1, Played(voice, "fleeScreech"));
            Assert.Equal(5, State);
            Assert.True(Creak.seenTwice);
            Assert.Equal(0.4f, Host.player.fearLevel);
            Run(0.3f);
            // fleeing runs at 12 with the animator at 1.25 speed, heading for z -30
            Assert.Equal(12f, Creak.agent.speed);
            Assert.Equal(1.25f, Creak.creatureAnimator.speed);
            Assert.Equal(new Vector3(0f, 0f, -30f), Creak.agent.destination);

            // the flee ends in searching within 10.5 s and the animator returns to speed 1
            Assert.True(RunUntil(() => State == 0, 10.5f));
            Assert.Equal(1f, Creak.creatureAnimator.speed);
            // the third hit, down to 1, plays the damaged clip but no second flee, so fleeing
            // happens once
            Creak.HitEnemy(1);
            Assert.Equal(0, State);
            Assert.Equal(2, Played(voice, "creakDamaged"));
            Assert.Equal(1, Played(voice, "fleeScreech"));

            // the fourth hit reaches 0, and within a second creak is dead with one death clip
            Creak.HitEnemy(1);
            Run(1f);
            Assert.True(Creak.isEnemyDead);
            Assert.Equal(1, Played(voice, "dieSFX"));
        }

        [Fact]
        public void StunnedCreakHoldsStillUntilTheTimerEnds()
        {
            Start(new Vector3(0f, 0f, 200f), 0f);
            Run(0.5f);
            // the stun sets the "stunned" bool at once, and "isStunned" is read while the 1 s
            // timer runs
            Creak.SetEnemyStunned(true, 1f);
            Vector3 position = Creak.transform.position;

            Assert.True(Creak.creatureAnimator.GetBool("stunned"));
            // at 0.9 s creak has not moved at all
            Run(0.9f);
            Assert.Equal(position, Creak.transform.position);
            Assert.True(Creak.creatureAnimator.GetBool("isStunned"));
            // past the 1 s mark the stun clears and creak moves again
            Run(0.3f);
            Assert.False(Creak.creatureAnimator.GetBool("isStunned"));
            Assert.NotEqual(position, Creak.transform.position);
        }

        [Fact]
        public void AnimationBoolsFollowMovingAndState()
        {
            Start(new Vector3(0f, 0f, 200f), 0f);
            Run(0.5f);
            Animator animator = Creak.creatureAnimator;
            Assert.True(animator.GetBool("isWalking"));
            Assert.False(animator.GetBool("isStill"));

            // each pair of isMoving and forced state is pushed to the animator by calling
            // UpdateAnimationStateServer directly
            Creak.isMoving = true;
            Creak.SwitchToBehaviourClientRpc(2);
            // moving in state 2 shows backstabbing instead of walking
            Creak.UpdateAnimationStateServer();
            Assert.True(animator.GetBool("isBackstabbing"));
            Assert.False(animator.GetBool("isWalking"));

            Creak.SwitchToBehaviourClientRpc(5);
            Creak.UpdateAnimationStateServer();
            // moving in state 5 shows the chase pose
            Assert.True(animator.GetBool("isChasing"));

            Creak.isMoving = false;
            Creak.SwitchToBehaviourClientRpc(1);
            Creak.UpdateAnimationStateServer();
            // standing still in state 1 shows both stalking and stopped, and clears the chase bool
            Assert.True(animator.GetBool("isStalking"));
            Assert.True(animator.GetBool("isStopped"));
            Assert.False(animator.GetBool("isChasing"));

            Creak.SwitchToBehaviourClientRpc(4);
            Creak.UpdateAnimationStateServer();
            // state 4 shows isStill in place of the stalking pose
            Assert.True(animator.GetBool("isStill"));
            Assert.False(animator.GetBool("isStalking"));
        }

        [Fact]
        public void FootstepsFollowTheWalkAndChaseCyclesAndGrowlsPlayAClip()
        {
            Start(new Vector3(0f, 0f, 200f), 0f);
            AudioSource sfx = Creak.creatureSFX;
            Run(2f);
            // the walk cycle gives 4 footsteps in 2 s, two a second
            Assert.Equal(4, Played(sfx, "footstep"));

            Creak.creatureAnimator.Play("chaseCycle");
            Run(1f);
            // the chase cycle adds 4 more in 1 s, four a second
            Assert.Equal(8, Played(sfx, "footstep"));

            Creak.playGrowlClientRpc();
            Assert.Equal(1, Played(Creak.creatureVoice, "growl"));
        }

        [Fact]
        public void TouchingALivePlayerCountsAtMostOnceASecond()
        {
            Start(new Vector3(0f, 0f, 200f), 0f);
            Collider body = Host.player.gameObject.GetComponent<Collider>();
            // timeSinceHittingLocalPlayer is private, so it is read by reflection
            FieldInfo sinceTouch = typeof(CreakStalkerAI).GetField("timeSinceHittingLocalPlayer", BindingFlags.Instance | BindingFlags.NonPublic);
            Run(1.5f);

            Creak.OnCollideWithPlayer(body);
            // a first touch after 1.5 s resets the timer to 0
            Assert.Equal(0f, (float)sinceTouch.GetValue(Creak));
            Run(0.5f);
            Creak.OnCollideWithPlayer(body);
            // a touch 0.5 s later does not reset it, so the timer reads about 0.5
            Assert.InRange((float)sinceTouch.GetValue(Creak), 0.4f, 0.6f);
            Run(0.6f);
            Host.player.isPlayerDead = true;
            Creak.OnCollideWithPlayer(body);
            // a dead player does not reset it either, leaving it above the 1.1 s since the last
            // counted touch
            Assert.True((float)sinceTouch.GetValue(Creak) > 1f);
        }
    }
}
