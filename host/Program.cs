/*
 * Main keeps one Scene and handles each non-blank input line in turn: it echoes the line after ">
 * ", Run acts on the first word and may advance frames through EngineLoop.RunFrame, and
 * PrintScreen writes the resulting state. The sound, music and ok commands only set a value and
 * advance no frame. Hold sets the Input axes and the fire button for its frames and zeroes them
 * afterwards, so nothing stays held into the next command.
 */
using System;
using System.Globalization;
using System.Text;
using TMPro;
using UnityEngine;

/// <summary>
/// The host's part of the engine: builds the scene, reads commands from standard input, runs
/// frames of 1/60 s and prints the screen as text after each command.
/// </summary>
public static class Program
{
    /// <summary>
    /// 60 frames make one game second; Hold turns seconds into frames with this step.
    /// </summary>
    const float FrameSeconds = 1f / 60f;

    public static void Main()
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Scene scene = Scene.Build();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim() == "")
                continue;
            Console.WriteLine("> " + line);
            Run(scene, line);
            PrintScreen(scene);
        }
    }

    public static void Run(Scene scene, string command)
    {
        // Main skips blank lines, so words[0] always exists when Run is called from there.
        string[] words = command.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        GameController gc = scene.gameController;
        switch (words[0])
        {
            case "type":
                // Substring(4) drops "type", then each character gets its own frame: "type abc"
                // runs three frames, typing a, b and c in turn.
                foreach (char c in command.Trim().Substring(4).TrimStart())
                {
                    Input.Type(c.ToString());
                    EngineLoop.RunFrame(FrameSeconds);
                }
                break;
            case "settings":
                scene.settingsButton.onClick.Invoke();
                EngineLoop.RunFrame(FrameSeconds);
                break;
            case "sound":
                gc.settingsController.soundSlider.value = float.Parse(words[1], CultureInfo.InvariantCulture);
                break;
            case "music":
                gc.settingsController.musicSlider.value = float.Parse(words[1], CultureInfo.InvariantCulture);
                break;
            case "ok":
                // The settings panel wins when both it and the high-score table are active; with
                // neither active, nothing happens.
                if (gc.settingsController.gameObject.activeInHierarchy)
                    gc.settingsController.okayButton.onClick.Invoke();
                else if (gc.highScoreDisplayGameObj.gameObject.activeInHierarchy)
                    gc.highScoreDisplayGameObj.okayButton.onClick.Invoke();
                break;
            case "screen":
                UnityEngine.Screen.SetResolution(int.Parse(words[1]), int.Parse(words[2]), false);
                EngineLoop.RunFrame(FrameSeconds);
                break;
            default:
                // Otherwise the first word is seconds followed by key names, e.g. "0.5 left fire";
                // a first word that is not a number makes float.Parse throw.
                Hold(float.Parse(words[0], CultureInfo.InvariantCulture), words);
                break;
        }
    }

    // Holds the named keys for that many seconds; a letter key is down on the first frame only.
    static void Hold(float seconds, string[] keys)
    {
        // At least one frame: 0.5 s gives 30 frames, 0.01 s (0.6 frames) rounds to 1, and 0 s
        // still runs 1.
        int frames = Math.Max(1, (int)Math.Round(seconds / FrameSeconds));
        float horizontal = 0, vertical = 0;
        bool fire = false;
        // Index 0 holds the seconds. Opposite keys cancel ("left right" gives 0), while repeats
        // add up ("left left" gives -2).
        for (int i = 1; i < keys.Length; i++)
        {
            switch (keys[i])
            {
                case "left": horizontal -= 1; break;
                case "right": horizontal += 1; break;
                case "up": vertical += 1; break;
                case "down": vertical -= 1; break;
                case "fire": fire = true; break;
            }
        }
        Input.SetAxis("Horizontal", horizontal);
        Input.SetAxis("Vertical", vertical);
        Input.SetButton("Fire1", fire);
        for (int frame = 0; frame < frames; frame++)
        {
            if (frame == 0)
                foreach (string key in keys)
                    if (key.Length == 1 && Enum.TryParse(key.ToUpperInvariant(), out KeyCode code))
                        Input.PressKey(code);
            EngineLoop.RunFrame(FrameSeconds);
        }
        Input.SetAxis("Horizontal", 0);
        Input.SetAxis("Vertical", 0);
        Input.SetButton("Fire1", false);
    }

    public static void PrintScreen(Scene scene)
    {
        GameController gc = scene.gameController;
        var text = new StringBuilder();
        text.AppendFormat("time {0:F2}  room {1}  player {2}  camera {3}\n", Time.time,
            gc.roomManager.currentRoomCoord, gc.player.transform.position, scene.mainCamera.rect);
        float master, music;
        // The bool result is ignored; GetFloat leaves the out value at 0 for a parameter that was
        // never set, which prints as 0.0 dB.
        gc.audioManager.audioMixer.GetFloat("MasterVolume", out master);
        gc.audioManager.audioMixer.GetFloat("MusicVolume", out music);
        text.AppendFormat("mixer MasterVolume {0:F1} dB  MusicVolume {1:F1} dB\n", master, music);
        text.Append("screens:");
        foreach (GameObject screen in scene.screens)
            if (screen.activeInHierarchy)
                text.Append(" [" + screen.name + "]");
        text.Append('\n');
        // Inner newlines become " | ", so the first ending prints as "The boss is beaten. | The
        // robots fall silent."
        foreach (TMP_Text label in UnityEngine.Object.FindObjectsOfType<TMP_Text>())
            if (label.text != "")
                text.AppendFormat("  {0}: {1}\n", label.name, label.text.TrimEnd('\n').Replace("\n", " | "));
        Console.Write(text.ToString());
        BaseEntity.OnGUI_DrawEntityCounts();
    }
}
