/*
 * Runs Program.Main with scripted console input and captured output, expecting the first reported
 * scene to be Intro and the last MainMenu; output is restored in finally so a failing run doesn't
 * leave the console redirected.
 */
using System;
using System.IO;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests : EngineTest
{
    [Fact]
    public void TheIntroVideoGivesWayToTheMainMenu()
    {
        var output = new StringWriter();
        Console.SetOut(output);
        Console.SetIn(new StringReader("x60\nx150\n"));
        try
        {
            Program.Main();
        }
        finally
        {
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
        }

        string[] lines = output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries);
        Assert.StartsWith("scene=Intro", lines[0]);
        Assert.StartsWith("scene=MainMenu", lines[^1]);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
    }
}
