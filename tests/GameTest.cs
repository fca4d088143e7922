using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts on an empty world and a save file of its own; Boot starts the game as the player does.
/// </summary>
public abstract class GameTest : IDisposable
{
    const BindingFlags fieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    protected readonly string prefsPath = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".json");
    protected readonly StringWriter log = new StringWriter();
    readonly TextWriter console = Console.Out, errorConsole = Console.Error;

    protected GameTest()
    {
        Environment.SetEnvironmentVariable("PLAYERPREFS", prefsPath);
        Engine.Reset();
        Console.SetOut(log);
        Console.SetError(log);
    }

    /// <summary>
    /// A test fails on any exception or error that the game logged, as Unity's console would show it.
    /// </summary>
    public void Dispose()
    {
        int errors = Engine.ErrorCount;
        Engine.Reset();
        Console.SetOut(console);
        Console.SetError(errorConsole);
        File.Delete(prefsPath);
        Assert.True(errors == 0, errors + " errors logged:\n" + log);
    }

    protected static void Boot()
    {
        Engine.Boot(typeof(GameManager).Assembly);
        Engine.Run(1f);
    }

    /// <summary>Quits and starts again on the same save file.</summary>
    protected static void Restart()
    {
        Engine.Reset();
        Boot();
    }

    protected static T Get<T>(object _target, string _field)
    {
        return (T)_target.GetType().GetField(_field, fieldFlags).GetValue(_target);
    }

    protected static T Find<T>(string _name)
    {
        return GameObject.Find(_name).GetComponent<T>();
    }
}
