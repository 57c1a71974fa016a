using System;
using System.IO;
using Engine;
using Engine.Games.Action;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TaskForce.Tests
{
    // Runs the game from its entry point with scripted input in a folder of its own, and returns what it printed.
    public class CGameRunner
    {
        public CGameRunner()
        {
            Folder = Path.Combine(Path.GetTempPath(), "AssaultOpsTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            CPlatform.ResetPurchase();
        }

        public string Folder { get; private set; }

        public string Run(string input, Action<int> onFrame = null)
        {
            TextReader oldIn = Console.In;
            TextWriter oldOut = Console.Out;
            string oldFolder = Directory.GetCurrentDirectory();
            StringWriter output = new StringWriter();
            try
            {
                Directory.SetCurrentDirectory(Folder);
                Console.SetIn(new StringReader(input));
                Console.SetOut(output);
                if (onFrame != null) CActionGame.FrameStarted += onFrame;
                typeof(CProfileData).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
            }
            finally
            {
                if (onFrame != null) CActionGame.FrameStarted -= onFrame;
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
                Directory.SetCurrentDirectory(oldFolder);
            }
            return output.ToString();
        }
    }
}
