using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    // Each test starts from a fresh engine and an empty data folder, as a first start of the game.
    public abstract class EngineTest : IDisposable
    {
        protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        protected EngineTest()
        {
            Engine.LogWriter = Environment.GetEnvironmentVariable("TEST_LOG") == null ? TextWriter.Null : new StreamWriter(Environment.GetEnvironmentVariable("TEST_LOG"), true) { AutoFlush = true };
            Engine.Reset(DataPath);
        }

        public virtual void Dispose()
        {
            Engine.Reset(DataPath);
            Directory.Delete(DataPath, true);
        }
    }
}
