// The engine's part: builds the lobby's scene, sends Awake and Start, starts the host, then shows the lobby
// and takes a line at a time from standard input: a button's number clicks it, "join" has a client join,
// "leave N" has client N leave.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UIElements;

// With no arguments one game of two teams is used; in "1,1,1,2" the first team needs 1 block
// player, offers 1 optional block player, needs 1 action player and offers 2 optional ones.
Lobby lobby = new Lobby(args.Length > 0 ? args : new[] { "1,1,1,2/1,0,1,1" });
for (string line; (line = Console.ReadLine()) != null;)
{
    lobby.Type(line);
}

public class Lobby
{
    /// <summary>
    /// Its constructor sets the static NetworkManager.Singleton, which
    /// CharacterSpawner.GetPlayerIDs reads, so the newest Lobby's manager is the one every spawner
    /// sees.
    /// </summary>
    public readonly NetworkManager networkManager = new NetworkManager();
    public readonly CharacterSpawner characterSpawner = new CharacterSpawner();
    public readonly UIDocument document = new UIDocument();
    public readonly RoleDeclarer roleDeclarer = new RoleDeclarer();
    /// <summary>
    /// Refilled by each Print in printing order, so index n - 1 is the button shown as [n].
    /// </summary>
    public readonly List<Button> buttons = new List<Button>();

    // Each game is its teams, split by '/'; each team is its required and optional block players,
    // then its required and optional action players, split by ','.
    public Lobby(string[] games)
    {
        // Each team needs at least four comma-separated integers; fewer throw
        // IndexOutOfRangeException, and a non-number throws FormatException from int.Parse.
        characterSpawner.games = games.Select(game => new CharacterSpawner.Game
        {
            teams = game.Split('/').Select(team => team.Split(',').Select(int.Parse).ToArray()).Select(counts => new CharacterSpawner.Team
            {
                requiredBlockPlayers = counts[0],
                optionalBlockPlayers = counts[1],
                requiredActionPlayers = counts[2],
                optionalActionPlayers = counts[3]
            }).ToArray()
        }).ToArray();
        characterSpawner.teamColors = new[] { new Color(0.8f, 0.2f, 0.2f), new Color(0.2f, 0.4f, 0.8f), new Color(0.2f, 0.7f, 0.3f), new Color(0.9f, 0.8f, 0.2f) };
        characterSpawner.gridWidth = 10;
        characterSpawner.gridHeight = 10;
        // The tree is read from this file only when rootVisualElement is first used.
        document.visualTreeAsset = Path.Combine(AppContext.BaseDirectory, "RoleDeclarer.uxml");
        // The document goes into a non-public field by reflection; if no such field existed,
        // GetField would give null and SetValue would throw.
        typeof(RoleDeclarer).GetField("m_UIDocument", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(roleDeclarer, document);
        roleDeclarer.characterSpawner = characterSpawner;
        // Awake, then Start, as the engine orders them, and both before StartHost, so the host's
        // own connection as client 0 comes after them.
        roleDeclarer.SendMessage("Awake");
        roleDeclarer.SendMessage("Start");
        networkManager.StartHost();
        Print();
    }

    public void Type(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // The number is 1-based and checked against the buttons from the last Print, so it refers
        // to the tree as last shown.
        if (words.Length == 1 && int.TryParse(words[0], out int number) && number >= 1 && number <= buttons.Count)
        {
            buttons[number - 1].SendEvent(new ClickEvent());
        }
        else if (line.Trim() == "join")
        {
            // The first client after the host gets id 1.
            Console.WriteLine("Client " + networkManager.ConnectClient() + " joined");
        }
        else if (words.Length == 2 && words[0] == "leave" && ulong.TryParse(words[1], out ulong clientId))
        {
            networkManager.DisconnectClient(clientId);
        }
        else
        {
            Console.WriteLine("Type a button's number, join, or leave N");
        }
        // Every line, even an unknown one, reprints the tree and so renumbers the buttons.
        Print();
    }

    public void Print()
    {
        buttons.Clear();
        Print(document.rootVisualElement, "");
    }

    private void Print(VisualElement element, string indent)
    {
        string line = indent + element.GetType().Name;
        if (element is Button button)
        {
            buttons.Add(button);
            line = indent + "[" + buttons.Count + "] Button";
        }
        // A name, each class, a TextElement's text, a set background colour and a hidden mark are
        // added only when present.
        line += (element.name == null ? "" : " #" + element.name) + string.Concat(element.GetClasses().Select(name => " ." + name));
        line += element is TextElement { text: not null } textElement ? " \"" + textElement.text + "\"" : "";
        line += element.style.backgroundColor == null ? "" : " " + element.style.backgroundColor.value;
        line += element.style.display == DisplayStyle.None ? " (hidden)" : "";
        Console.WriteLine(line);
        foreach (VisualElement child in element.Children())
        {
            Print(child, indent + "  ");
        }
    }
}
