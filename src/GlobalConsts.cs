using System.Collections.Generic;
using GameCommon;
using UnityEngine;

// The game's constants.
public static class GlobalConsts
{
    // TextMeshPro line height of the default font, and the locales that need another one.
    public const float DEFAULT_LINEHEIGHT = 1f;
    public static readonly StringFloatInspectorPair[] LINEHEIGHT = { };

    public static readonly Color LIGHT_HIGHLIGHT_COLOUR = new Color(1f, 0.9f, 0.5f, 1f);

    // Level ids, as the server names them, and the scenes that hold them.
    public static readonly BiDictionary<string, string> PERSONALITY_LEVEL_ID_TO_SCENE = new BiDictionary<string, string> {
        { "balloonburst", "BalloonBurst" },
        { "codebreaker", "CodeBreaker" },
        { "focusgroup", "FocusGroup" },
        { "navigation", "Navigation" },
        { "powersource", "PowerSource" },
        { "ticketmaster", "TicketMaster" },
        { "teamtablet", "TeamTablet" },
        { "promotional", "Promotional" },
        { "maintenancemanager", "MaintenanceManager" },
    };

    public static readonly BiDictionary<string, string> APTITUDE_LEVEL_ID_TO_SCENE = new BiDictionary<string, string> {
        { "stickynotes", "StickyNotes" },
        { "research", "Research" },
        { "coredata", "CoreData" },
        { "analysis", "Analysis" },
    };

    // Minutes a personality level takes, for the play time estimate.
    public static readonly Dictionary<string, float> PERSONALITY_LEVEL_ESTIMATED_MINS = new Dictionary<string, float> {
        { "balloonburst", 5f },
        { "codebreaker", 4f },
        { "focusgroup", 4f },
        { "navigation", 5f },
        { "powersource", 4f },
        { "ticketmaster", 5f },
        { "teamtablet", 5f },
        { "promotional", 5f },
        { "maintenancemanager", 5f },
    };

    // {0}: the boss's name.
    public const string WELCOME_MESSAGE_TEXT = "Welcome to Skyrise City! I'm {0}, and I'll be your boss today. Let's see what you can do.";

    public const string HONESTY_STATEMENT_TEXT = "I agree to complete this assessment on my own, without help, and to the best of my ability.";

    // {singular, plural}; {0}: the number of tasks, {1} and {2}: the least and most minutes they take.
    public static readonly string[] DESKTOP_INSTRUCTIONS_TEXT = {
        "You have {0} task to complete. It takes {1} to {2} minutes. Use the mouse and keyboard, and press Return to continue.",
        "You have {0} tasks to complete. They take {1} to {2} minutes. Use the mouse and keyboard, and press Return to continue.",
    };

    public static readonly string[] INSTRUCTIONS_TEXT = {
        "You have {0} task to complete. It takes {1} to {2} minutes. Tap OK to continue.",
        "You have {0} tasks to complete. They take {1} to {2} minutes. Tap OK to continue.",
    };

    // {0}: the boss's name.
    public const string ENDING_GAME_TEXT = "That's all the tasks done. Thank you for your hard work today! - {0}";
}
