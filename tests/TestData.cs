/*
 * Supplies tests a unique data folder path under the temp directory, not created here, and fails a
 * test when errors or exceptions were logged, listing their messages.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Data folders and log checks shared by the tests.</summary>
public static class TestData
{
    public static string NewFolder() => Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

    public static void AssertNoErrors()
    {
        var errors = Debug.entries.Where(e => e.type == LogType.Error || e.type == LogType.Exception).Select(e => e.message).ToList();
        Assert.True(errors.Count == 0, string.Join("\n", errors));
    }
}
