// Plays the user's part: one command a line, as typed on standard input.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Lines may be added from another thread than the one calling Step, so the queue is used under its
/// lock.
/// </summary>
public class Commands {
    const float TARGET_WAIT_SECONDS = 10f;

    readonly Queue<string> pending = new Queue<string>();
    float waitUntil;
    readonly System.Diagnostics.Stopwatch targetWait = new System.Diagnostics.Stopwatch();

    public bool quit { get; private set; }
    public bool idle => pending.Count == 0 && Time.time >= waitUntil;

    public void Add(string line) {
        lock (pending) pending.Enqueue(line.Trim());
    }

    // Runs the next command, if its time has come; called once a frame.
    public void Step() {
        string line;
        lock (pending) {
            if (Time.time < waitUntil || pending.Count == 0) return;
            // Peeked, not taken: the line stays queued, and idle stays false, until Run reports it
            // done.
            line = pending.Peek();
        }
        bool done;
        try {
            done = Run(line);
        } catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException) {
            Console.Error.WriteLine("bad command: " + line);
            done = true;
        }
        if (done) {
            // So the next command's target gets a full wait of its own.
            targetWait.Reset();
            lock (pending) pending.Dequeue();
        }
    }

    // True when the command is done; false to try again next frame (its target is not on screen yet).
    bool Run(string line) {
        // At most three words: the third keeps its spaces, so "type Name some text" sets "some
        // text".
        string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#")) return true;
        switch (words[0]) {
        case "quit":
            quit = true;
            return true;
        case "wait":
            // Game seconds, read with the invariant culture so "0.5" parses in any locale.
            waitUntil = Time.time + float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture);
            return true;
        case "key":
            // Split again with no limit, so any number of keys can be given; key names ignore
            // case.
            foreach (KeyCode key in Array.ConvertAll(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)[1..], k => Enum.Parse<KeyCode>(k, true)))
                Headless.PressKey(key); // pressed together
            waitUntil = Time.time + 2 * Time.deltaTime; // down for a frame, then up
            return true;
        case "click":
            var button = Find<Button>(string.Join(" ", words, 1, words.Length - 1));
            if (button == null || !button.interactable) return Missing(line);
            button.onClick.Invoke();
            return true;
        case "type":
            var field = Find<TMP_InputField>(words[1]);
            if (field == null || !field.interactable) return Missing(line);
            // "type Name" with no text empties the field.
            field.text = words.Length > 2 ? words[2] : string.Empty;
            return true;
        default:
            Console.Error.WriteLine("unknown command: " + line);
            return true;
        }
    }

    // The active one of that name (a button's label may bear its name too).
    static T Find<T>(string name) where T : Component {
        foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects())
            foreach (var component in root.GetComponentsInChildren<T>())
                if (component.gameObject.name == name) return component;
        return null;
    }

    // A target that is not there yet is looked for again each frame, for a while (real time: replies take it).
    bool Missing(string line) {
        // Start leaves a running watch alone, so the time counts from the first miss.
        targetWait.Start();
        if (targetWait.Elapsed.TotalSeconds < TARGET_WAIT_SECONDS) return false;
        Console.Error.WriteLine("not on screen: " + line);
        return true;
    }
}
