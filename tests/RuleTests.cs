/*
 * pins down single rules under the jobs: when a player is found, which looks count as sightings,
 * how the swing ends, how hits act on a dead creak, how corner poses and crossing are judged, and
 * when footsteps and growls stay silent. Most tests start a round, force or nudge one condition,
 * and assert the state index, health, pose or clip count that follows. StartSwing is shared by the
 * three swing tests and leaves creak in state 4, 6 behind the player.
 */
using CreakStalker.Example;
using UnityEngine;
using Xunit;
using static CreakStalker.Tests.Round;

namespace CreakStalker.Tests
{
    //the rules and branches the jobs rest on
    public class RuleTests
    {
        //finding a player: creak faces +z, so a negative z is behind it, out of sight
        [Theory]
        [InlineData(-17f, true, false, 1)]
        [InlineData(-17f, false, false, 0)]
        [InlineData(-3f, false, true, 1)]
        [InlineData(-5f, false, true, 0)]
        [InlineData(39f, false, true, 1)]
        public void FindingDependsOnSightAndHowThePlayerMoves(float z, bool sprinting, bool crouching, int state)
        {
            // behind at 17 only a sprinting player is found; a crouching player behind is found at
            // 3 but not at 5; in front, even crouching at 39 is found
            Start(new Vector3(0f, 0f, z), 0f);
            Host.player.isSprinting = sprinting;
            Host.player.isCrouching = crouching;
            Run(0.1f);

            Assert.Equal(state, State);
        }

        //sightings
        [Fact]
        public void AShortLookCountsNothingButRestartsTheBackstabTimer()
        {
            Start(new Vector3(0f, 0f, 20f), 0f);
            // an 8 s stalk followed by a 2 s look raises no fear and adds no growl beyond the
            // finding one
            Run(8f);
            Face(180f);
            Run(2f);
            Assert.Equal(0f, Host.player.fearLevel);
            Assert.Equal(1, Played(Creak.creatureVoice, "growl"));

            Face(0f);
            // facing away again, creak still stalks after 8 s and backstabs within 3 more, so the
            // look restarted the timer instead of letting the 11 s limit of a fresh stalk run out
            Run(8f);
            Assert.Equal(1, State);
            Assert.True(RunUntil(() => State == 2, 3f));
        }

        [Fact]
        public void AfterFleeingTheFirstCountedSightingStartsAChase()
        {
            Start(new Vector3(0f, 0f, 35f), 0f);
            Run(0.3f);
            // 2 damage takes enemyHP from 4 to half, which starts the flee
            Creak.HitEnemy(2);
            Run(0.3f);
            Assert.True(RunUntil(() => State == 0, 11f));

            //in front of creak, which faces the way it fled
            Host.player.transform.position = Creak.transform.position + Creak.transform.forward * 20f;
            // turning 180 from creak's yaw makes the player look straight at it
            Face(Creak.transform.eulerAngles.y + 180f);
            Assert.True(RunUntil(() => State == 3, 4f));
            Assert.Equal(1, Played(Creak.creatureVoice, "screech"));
            //the growls of the two findings, none for a sighting
            Assert.Equal(2, Played(Creak.creatureVoice, "growl"));
        }

        //the attack
        static void StartSwing()
        {
            // 6 ahead, one frame, then a forced chase; the swing, state 4, must start within 2 s
            Start(new Vector3(0f, 0f, 6f), 0f);
            Run(Host.frameTime);
            Creak.SwitchToBehaviourClientRpc(3);
            Assert.True(RunUntil(() => State == 4, 2f));
        }

        [Fact]
        public void APlayerWhoLeavesTheBoxDuringTheSwingTakesNothing()
        {
            StartSwing();
            // a further 10 along +z takes the player out of the swing's reach
            Host.player.transform.position += new Vector3(0f, 0f, 10f);
            Run(0.5f);

            Assert.Equal(100, Host.player.health);
        }

        [Fact]
        public void AFleeStartedDuringTheSwingKeepsFleeing()
        {
            StartSwing();
            // reaching half health mid-swing switches to fleeing, and the end of the swing does
            // not undo it
            Creak.HitEnemy(2);
            Run(0.5f);

            Assert.Equal(5, State);
        }

        [Fact]
        public void ACreakKilledDuringTheSwingDealsNoDamage()
        {
            StartSwing();
            // a hit for all remaining enemyHP kills creak before the swing lands
            Creak.HitEnemy(Creak.enemyHP);
            Run(0.5f);

            Assert.True(Creak.isEnemyDead);
            Assert.Equal(100, Host.player.health);
        }

        //a target that dies within reach by other means is left, not swung at
        [Theory]
        [InlineData(2)]
        [InlineData(3)]
        public void ATargetThatDiesWithinReachIsLeftForSearching(int state)
        {
            Start(new Vector3(0f, 0f, 3f), 0f);
            //a second player keeps the round going once the first dies
            Host.AddPlayer(new Vector3(0f, 0f, -200f), 0f);
            Run(Host.frameTime);
            // state 2 or 3 is forced with the target already in reach, then the target is marked
            // dead
            Creak.SwitchToBehaviourClientRpc(state);
            Host.player.isPlayerDead = true;

            // the swing never starts within the second, and creak falls back to searching
            Assert.False(RunUntil(() => State == 4, 1f));
            Assert.Equal(0, State);
        }

        //hits
        [Fact]
        public void ADeadCreakStopsAndIgnoresHits()
        {
            Start(new Vector3(0f, 0f, 35f), 0f);
            Run(0.3f);
            Creak.HitEnemy(2);
            Run(0.5f);
            // the second 2 damage takes enemyHP to 0 and kills creak
            Creak.HitEnemy(2);
            Vector3 position = Creak.transform.position;
            int sounds = Creak.creatureVoice.played.Count;
            Run(0.5f);
            // a hit on a dead creak leaves enemyHP at 0, plays nothing more, and creak has not
            // moved
            Creak.HitEnemy(1);

            Assert.Equal(position, Creak.transform.position);
            Assert.Equal(0, Creak.enemyHP);
            Assert.Equal(sounds + 1, Creak.creatureVoice.played.Count);
            // one voice clip beyond the count taken after death, and only one death clip in all
            Assert.Equal(1, Played(Creak.creatureVoice, "dieSFX"));
        }

        //corners: a path from the origin to a bend at (0, 0, 10), then on to the side
        [Theory]
        [InlineData(10f, 10f, "isCorner")]
        [InlineData(-10f, 10f, "isCornerL")]
        [InlineData(10f, 5f, "isStalking")]
        public void GetWallDirectionSetsTheSideOfTheBendCreakStandsAt(float playerX, float creakZ, string pose)
        {
            Start(new Vector3(0f, 0f, 200f), 0f);
            Run(Host.frameTime);
            Creak.transform.position = new Vector3(0f, 0f, creakZ);
            Creak.SwitchToBehaviourClientRpc(1);
            // the path runs from the origin to the bend at z 10; a player to +x gives isCorner, to
            // -x gives isCornerL, and creak at z 5, short of the bend, stays in the stalking pose
            Creak.GetWallDirection(Vector3.zero, new Vector3(0f, 0f, 10f), new Vector3(playerX, 0f, 10f));
            // the pose only reaches the animator through SwitchAnimationClientRpc
            Creak.SwitchAnimationClientRpc(false, 1);

            Assert.True(Creak.creatureAnimator.GetBool(pose));
        }

        [Fact]
        public void ThePlayerHasCrossedTheCornerWithinAbout70DegreesOfTheBisector()
        {
            Start(new Vector3(0f, 0f, 200f), 0f);
            Run(Host.frameTime);
            Vector3 bend = new Vector3(0f, 0f, 10f);
            Creak.GetWallDirection(Vector3.zero, bend, new Vector3(10f, 0f, 10f));
            Creak.targetPlayer = Host.player;

            //the bisector of this right bend points at yaw -45
            Host.player.transform.position = bend + Quaternion.Euler(new Vector3(0f, 15f, 0f)) * Vector3.forward * 10f;
            // a player at yaw 15 from the bend is 60 degrees off the bisector at -45, so the
            // corner counts as crossed
            Assert.True(Creak.HasPlayerCrossedCreakCorner());
            Host.player.transform.position = bend + Quaternion.Euler(new Vector3(0f, 35f, 0f)) * Vector3.forward * 10f;
            // at yaw 35 the gap is 80 degrees, past about 70, so it is not crossed
            Assert.False(Creak.HasPlayerCrossedCreakCorner());
        }

        //footsteps
        [Fact]
        public void NothingPlaysWithTheFootstepFlagOffOrWithoutClips()
        {
            Start(new Vector3(0f, 0f, 200f), 0f);
            Run(Host.frameTime);
            Creak.playFootstepSFX = false;
            // with the flag off, a footstep call plays nothing
            Creak.playFootstepsClientRpc();
            Assert.Empty(Creak.creatureSFX.played);

            Creak.playFootstepSFX = true;
            // an empty footstep list and null growls both play nothing
            Host.Serialize(Creak, "footsteps", new AudioClip[0]);
            Host.Serialize(Creak, "growls", null);
            Creak.playFootstepsClientRpc();
            Creak.playGrowlClientRpc();
            Assert.Empty(Creak.creatureSFX.played);
            Assert.Empty(Creak.creatureVoice.played);
        }
    }
}
