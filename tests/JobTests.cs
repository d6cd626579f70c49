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
            string log = ConsoleOf(() =>
            {
                Host.StartRound();
                Run(0.1f);
            });

            Assert.Contains("[Info   :CreakStalker] Plugin CreakStalker is loaded!", log);
            Assert.Equal(0, Host.creak.currentBehaviourStateIndex);
        }
    }
}
