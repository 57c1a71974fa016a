/*
 * Starts the action game from its two parameter sets. With a debugger attached any exception
 * propagates unhandled; otherwise it is caught and shown on an exception-handler screen that uses
 * the debug font.
 */
namespace TaskForce
{
    using System;
    using System.Diagnostics;

    using Engine;
    using Engine.Games;
    using Engine.Games.Action;
    using Engine.Physics;

    /// <summary>
    /// Main entry point.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            CReflectionHelper.AddCurrentAssembly();
            if (Debugger.IsAttached)
            {
                using (var game = new CActionGame("GameParams", "ActionGameParams"))
                {
                    game.Run();
                }
            }
            else
            {
                try
                {
                    using (var game = new CActionGame("GameParams", "ActionGameParams"))
                    {
                        game.Run();
                    }
                }
                catch (Exception e)
                {
                    // The physics simulator is reset before the handler screen runs its own loop.
                    Engine.Physics.API.Simulator.Reset();
                    using (var g = new CExceptionHandler(e, "fonts\\Debug"))
                    {
                        g.Run();
                    }
                }
            }
        }
    }
}
