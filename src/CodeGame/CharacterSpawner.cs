/*
 * Holds the setup of each game's teams, with required and optional block and action player counts,
 * plus team colours and grid size, and answers count queries over it. GenerateBlockGridsServerRpc
 * replaces blockGrids with one empty gridWidth by gridHeight grid for each team with any block
 * player, over all games in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;

public class CharacterSpawner : NetworkBehaviour
{
    [Serializable]
    public class Team
    {
        public int requiredBlockPlayers;
        public int optionalBlockPlayers;
        public int requiredActionPlayers;
        public int optionalActionPlayers;
    }

    [Serializable]
    public class Game
    {
        public Team[] teams;
    }

    public Game[] games;
    public Color[] teamColors;
    public int gridWidth;
    public int gridHeight;
    public List<int[,]> blockGrids = new List<int[,]>();

    public int GetGameCount()
    {
        return games.Length;
    }

    public int GetTeamCount(int gameIndex)
    {
        return games[gameIndex].teams.Length;
    }

    public Color[] GetTeamColors()
    {
        return teamColors;
    }

    public int[] GetPlayerCountByTeams(int gameIndex, PlayerType playerType, bool required)
    {
        // For "1,1,1,2/1,0,1,1" with PlayerType.block and required false this gives [1, 0].
        return games[gameIndex].teams.Select(team => playerType == PlayerType.block
            ? (required ? team.requiredBlockPlayers : team.optionalBlockPlayers)
            : (required ? team.requiredActionPlayers : team.optionalActionPlayers)).ToArray();
    }

    public int[] GetPlayerIDs()
    {
        // The host's own id, 0, is left out.
        return NetworkManager.Singleton.ConnectedClientsIds.Where(id => id != NetworkManager.ServerClientId).Select(id => (int)id).ToArray();
    }

    [ServerRpc(RequireOwnership = false)]
    public void GenerateBlockGridsServerRpc()
    {
        // Teams without block players get no grid, so a grid's index need not equal its team's
        // index.
        blockGrids = games.SelectMany(game => game.teams)
            .Where(team => team.requiredBlockPlayers + team.optionalBlockPlayers > 0)
            .Select(_ => new int[gridWidth, gridHeight]).ToList();
        Debug.Log("Block grids generated: " + blockGrids.Count);
    }
}
