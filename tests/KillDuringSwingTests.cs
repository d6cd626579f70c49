using CreakStalker.Example;
using UnityEngine;
using Xunit;
using static CreakStalker.Tests.Round;

namespace CreakStalker.Tests
{
    public class KillDuringSwingTests
    {
        [Fact]
        public void CreakKilledDuringASwingDealsNoDamage()
        {
            Start(new Vector3(0f, 0f, 6f), 0f);
            Run(Host.frameTime);
            Host.creak.SwitchToBehaviourClientRpc(3);

            Assert.True(RunUntil(() => Host.creak.currentBehaviourStateIndex == 4, 2f));
            Host.creak.HitEnemy(Host.creak.enemyHP);
            Run(0.5f);

            Assert.True(Host.creak.isEnemyDead);
            Assert.Equal(100, Host.player.health);
        }
    }
}
