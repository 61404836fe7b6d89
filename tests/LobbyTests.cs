/*
 * Runs the lobby headless through Lobby, pressing buttons by their printed numbers and reading the
 * labels inside them, and round-trips the network types through ByteBuffer. The tests cover team
 * colours and headers, the slot toggle cycle, removing and adding optional action slots, the last
 * button making block grids, and skipping a client who left.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine.UIElements;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each Lobby replaces the static NetworkManager.Singleton, which is why the assembly attribute
/// above turns off parallel test runs.
/// </summary>
public class LobbyTests
{
    /// <summary>
    /// Writes the value through NetworkSerialize, rewinds the buffer, then has a fresh T read the
    /// same fields in the same order.
    /// </summary>
    private static T WrittenAndReadBack<T>(T value) where T : INetworkSerializable, new()
    {
        ByteBuffer buffer = new ByteBuffer();
        value.NetworkSerialize(new BufferSerializer<ByteBuffer>(buffer));
        buffer.StartReading();
        T copy = new T();
        copy.NetworkSerialize(new BufferSerializer<ByteBuffer>(buffer));
        return copy;
    }

    private static IEnumerable<string> Labels(VisualElement element)
    {
        // Label texts below the element, parent before children, excluding the element itself.
        return element.Children().SelectMany(child => (child is Label label ? new[] { label.text } : new string[0]).Concat(Labels(child)));
    }

    private static List<string> Slots(Lobby lobby)
    {
        // What each button shows, in button-number order.
        return lobby.buttons.SelectMany(Labels).ToList();
    }

    [Fact]
    public void OptionsAndProfilesCrossTheNetworkUnchanged()
    {
        OptionsCount counts = WrittenAndReadBack(new OptionsCount { blockCount = new[] { 1, 2 }, actionCount = new[] { 3 } });
        Assert.Equal(new[] { 1, 2 }, counts.blockCount);
        Assert.Equal(new[] { 3 }, counts.actionCount);
        OptionalsEvent optionalsEvent = WrittenAndReadBack(new OptionalsEvent(1, 2, 3));
        Assert.Equal((1, 2, 3), (optionalsEvent.gameIndex, optionalsEvent.teamIndex, optionalsEvent.playerIndex));
        PlayerVersusProfileData profile = WrittenAndReadBack(new PlayerVersusProfileData(true, false, 4, 5));
        Assert.Equal(new PlayerVersusProfileData(true, false, 4, 5), profile);
    }

    [Fact]
    public void LobbyDrawsEachTeamInItsColourWithHeadersAboveTheirSlots()
    {
        Lobby lobby = new Lobby(new[] { "1,1,1,1/2,0,0,0", "0,1,0,0" });

        VisualElement[] teams = lobby.document.rootVisualElement.Q("VersusSegment").Children().ToArray();
        // Two games of two teams and one team give three team panels, coloured by the first three
        // teamColors.
        Assert.Equal(lobby.characterSpawner.teamColors.Take(3), teams.Select(team => team.style.backgroundColor.value));
        Assert.Equal(new[] { "Team: 1", "Required: 1, Optional: 1", "CPU", "CPU", "Required: 1, Optional: 1", "CPU", "CPU", "Remove", "Add" }, Labels(teams[0]));
        // The second team has no action players, so no action header, slots, Remove or Add appear.
        Assert.Equal(new[] { "Team: 2", "Required: 2, Optional: 0", "CPU", "CPU" }, Labels(teams[1]));
        Assert.Equal("Team: 3", Labels(teams[2]).First());
    }

    [Fact]
    public void BeginHidesTheLobbyAndMakesAGridForEachTeamWithBlockPlayers()
    {
        Lobby lobby = new Lobby(new[] { "1,0,1,0/0,0,1,0", "0,1,0,0" });

        lobby.Type(lobby.buttons.Count.ToString());

        Assert.Equal(DisplayStyle.None, lobby.document.rootVisualElement.Q("VersusContainer").style.display);
        // The first team has a required and the third an optional block player, so there are two
        // grids.
        Assert.Equal(2, lobby.characterSpawner.blockGrids.Count);
        Assert.All(lobby.characterSpawner.blockGrids, grid => Assert.Equal((10, 10), (grid.GetLength(0), grid.GetLength(1))));
    }

    [Fact]
    public void ToggleMovesASlotThroughCpuPlayerAndNone()
    {
        Lobby lobby = new Lobby(new[] { "1,1,0,0" });

        // With no client joined yet, toggling the required slot leaves it as CPU.
        lobby.Type("1");
        Assert.Equal(new[] { "CPU", "CPU" }, Slots(lobby));
        lobby.Type("join");
        lobby.Type("1");
        Assert.Equal(new[] { "Player 1", "CPU" }, Slots(lobby));
        lobby.Type("1");
        Assert.Equal(new[] { "CPU", "CPU" }, Slots(lobby));
        lobby.Type("2");
        // Player 1, freed from slot 1, is waiting again, so slot 2 takes that id.
        Assert.Equal(new[] { "CPU", "Player 1" }, Slots(lobby));
        lobby.Type("2");
        Assert.Equal(new[] { "CPU", "None" }, Slots(lobby));
        lobby.Type("2");
        Assert.Equal(new[] { "CPU", "CPU" }, Slots(lobby));
    }

    [Fact]
    public void RemoveAndAddChangeHowManyOptionalActionPlayersAreOffered()
    {
        Lobby lobby = new Lobby(new[] { "0,0,1,2" });
        lobby.Type("join");
        lobby.Type("3");

        // Both optional slots are already offered, so Add (button 5) changes nothing; button 3 had
        // given the third slot to Player 1.
        lobby.Type("5");
        Assert.Equal(new[] { "CPU", "CPU", "Player 1", "Remove", "Add" }, Slots(lobby));
        // Remove takes back slot index 2 and returns Player 1 to the queue, which slot 2 then
        // takes.
        lobby.Type("4");
        Assert.Equal(new[] { "CPU", "CPU", "Remove", "Add" }, Slots(lobby));
        lobby.Type("2");
        Assert.Equal(new[] { "CPU", "Player 1", "Remove", "Add" }, Slots(lobby));
        // Button 3 is now Remove, dropping slot index 1; button 2 then becomes Remove and, with
        // none offered, changes nothing.
        lobby.Type("3");
        lobby.Type("2");
        Assert.Equal(new[] { "CPU", "Remove", "Add" }, Slots(lobby));
        lobby.Type("3");
        Assert.Equal(new[] { "CPU", "CPU", "Remove", "Add" }, Slots(lobby));
    }

    [Fact]
    public void APlayerWhoLeftIsNotGivenASlot()
    {
        Lobby lobby = new Lobby(new[] { "2,0,0,0" });
        lobby.Type("join");
        lobby.Type("join");
        lobby.Type("1");

        lobby.Type("leave 2");
        lobby.Type("join");
        // Client 2's id goes stale when it leaves; the toggle skips it and assigns client 3.
        lobby.Type("2");

        Assert.Equal(new[] { "Player 1", "Player 3" }, Slots(lobby));
    }
}
