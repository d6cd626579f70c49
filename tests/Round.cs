using System;
using System.IO;
using System.Linq;
using CreakStalker.Example;
using UnityEngine;
using Xunit;

//the engine and the game stand-ins are static, so one test runs at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CreakStalker.Tests
{
    //a round started by the host, with the local player placed where a test needs it
    static class Round
    {
        public static CreakStalkerAI Creak => Host.creak;
        public static int State => Host.creak.currentBehaviourStateIndex;

        public static void Start(Vector3 playerPosition, float playerYaw)
        {
            Host.StartRound();
            Host.player.transform.position = playerPosition;
            Face(playerYaw);
        }

        public static void Face(float yaw)
        {
            Host.player.transform.rotation = Quaternion.Euler(new Vector3(0f, yaw, 0f));
        }

        public static void Run(float seconds)
        {
            RunUntil(() => false, seconds);
        }

        //frames until done holds, at most maxSeconds of them
        public static bool RunUntil(Func<bool> done, float maxSeconds)
        {
            for (int frame = 0; frame < Math.Round(maxSeconds / Host.frameTime); frame++)
            {
                if (done())
                {
                    return true;
                }
                Engine.Step(Host.frameTime);
            }
            return done();
        }

        public static int Played(AudioSource source, string clipName)
        {
            return source.played.Count(clip => clip != null && clip.name.StartsWith(clipName));
        }

        public static string ConsoleOf(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return log.ToString();
        }
    }
}
