// Console host: starts the scene, reads typed commands and prints what the screen shows after each one.
using System;
using System.Globalization;
using UnityEngine;

public static class Program
{
    public static void Main() {
        Scene scene = Scene.Build(Scene.Identifier);
        scene.Frame();
        Console.WriteLine(scene.Describe());
        string line;
        // The loop ends on Application.Quit, at end of input or on a line that is just quit once
        // trimmed, so a quit raised during a wait is seen before the next read.
        while (!Application.quitRequested && (line = Console.ReadLine()) != null && line.Trim() != "quit") {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            float value = 0;
            // Only two-word lines can carry a number, parsed with the invariant culture so a
            // decimal point works under any system locale.
            bool number = words.Length == 2 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out value);
            if (words.Length == 1 && words[0] == "tap") {
                scene.Tap();
            } else if (number && words[0] == "drag") {
                scene.Drag(value);
            } else if (number && words[0] == "wait") {
                scene.Wait(value);
            } else {
                Console.WriteLine("commands: tap | drag DX (pixels, negative is left) | wait SECONDS | quit");
                // Skips the screen print, so an unknown command shows only this help.
                continue;
            }
            Console.WriteLine(scene.Describe());
        }
    }
}
