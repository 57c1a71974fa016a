/*
 * Runs the game's entry point inside the test process with Console input and output swapped for
 * strings, and returns what it printed. During each run, the runner's own new temporary folder is
 * the current directory, so saved files carry over between runs of one runner but never reach
 * another runner. Parallel tests are turned off because the console, the current directory and the
 * static game state are shared by the whole process.
 */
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
            // IsDemoVersion is static, so without this a purchase made in an earlier test would
            // carry over into this one.
            CPlatform.ResetPurchase();
        }

        public string Folder { get; private set; }

        // Runs a script: a string is a line of input (a leading number N: N frames), an Action runs at the start of
        // the frame that follows it.
        public string Play(params object[] steps)
        {
            System.Text.StringBuilder input = new System.Text.StringBuilder();
            System.Collections.Generic.Dictionary<int, Action> actions = new System.Collections.Generic.Dictionary<int, Action>();
            int frames = 0;
            foreach (object step in steps)
            {
                string line = step as string;
                if (line != null)
                {
                    input.Append(line).Append('\n');
                    string[] tokens = line.Split(' ');
                    int count;
                    // An empty line also counts as one frame, because Split gives an empty first
                    // token that fails to parse. For example, the steps "Space", an action, "12"
                    // key the action to frame 2 and leave the count at 13.
                    frames += int.TryParse(tokens[0], out count) ? count : 1;
                }
                else
                {
                    // Actions placed at the same point run in the order given. Combining with null
                    // yields the action itself.
                    actions[frames + 1] = (Action)Delegate.Combine(actions.ContainsKey(frames + 1) ? actions[frames + 1] : null, (Action)step);
                }
            }
            return Run(input.ToString(), frame => { if (actions.ContainsKey(frame)) actions[frame](); });
        }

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
                // Unsubscribed in finally so the handler never fires in a later run, even when the
                // game throws.
                if (onFrame != null) CActionGame.FrameStarted -= onFrame;
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
                Directory.SetCurrentDirectory(oldFolder);
            }
            return output.ToString();
        }
    }
}
