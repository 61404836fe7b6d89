/*
 * Builds and syncs a lobby panel in which each team of each game shows its player slots, which can
 * be toggled, along with buttons that change how many optional action players a team allows. When
 * the local client connects and is the server, it reads the game, team and player counts from the
 * character spawner. It then sends those counts and one slot array per team to every client
 * through ClientRpcs, and each client rebuilds its panel from them. A slot array holds required
 * block slots, then optional block slots, then required action slots, then optional action slots.
 * The owner's begin button asks the spawner to build block grids and hides the panel on all
 * clients.
 */
using UnityEngine.UIElements;
using UnityEngine;
using Unity.Netcode;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System;

public partial class RoleDeclarer : NetworkBehaviour
{
    /// <summary>
    /// Selects which concrete element CreateStyledElement builds. Image and VisualElement both give
    /// a plain VisualElement.
    /// </summary>
    private enum VisualElementType
    {
        Button,
        Label,
        Image,
        VisualElement
    }

    public delegate void CustomEventHandler();
    /// <summary>
    /// Raised only by the owner's click on the begin button. ConfigureClientButtons attaches the
    /// block grid RPC and SpawnPlayersServerRpc to it.
    /// </summary>
    public virtual event CustomEventHandler OnBeginEvent;

    [SerializeField] private UIDocument m_UIDocument;
    public CharacterSpawner characterSpawner;

    private const string m_beginButtonName = "SpawnPlayers";
    private const string m_versusContainerName = "VersusContainer";
    private const string m_versusBox = "VersusSegment";

    private const string m_versusContainerStyle = "versus-container";
    private const string m_characterContainerStyle = "character-container";
    private const string m_profileLabelText = "profile-label-text";
    private const string m_characterContainerDividerStyle = "divider-versus-container";
    private const string m_versusProfileDividerStyle = "divider-versus-profile";
    private const string m_versusBlockProfileStyle = "block-versus-profile";
    private const string m_versusActionProfileStyle = "action-versus-profile";

    private const string m_profileRemovalButtonStyle = "remove-profile-button";
    private const string m_profileAdditionButtonStyle = "add-profile-button";

    private VisualElement m_root;
    private int gameCount;
    private Color[] teamColors;
    /// <summary>
    /// Slot data indexed as [game][team][slot]. Each team's length is the sum of its required and
    /// optional block and action counts.
    /// </summary>
    private PlayerVersusProfileData[][][] playerVersusProfileData;
    /// <summary>
    /// Number of optional action slots a team currently shows. It starts equal to
    /// optionalPlayerCounts but lives in separate arrays, so it can change without altering the
    /// totals.
    /// </summary>
    OptionsCount[] optionalPlayerCountsInc;
    private OptionsCount[] playerCounts;
    private OptionsCount[] optionalPlayerCounts;
    private int[] gameTeamCount;

    private List<int> lastKnownPlayerIDs = new List<int>();
    /// <summary>
    /// Player IDs not yet given to a slot. It stays null until PlayerIDSetUp first runs.
    /// </summary>
    private Queue<int> openPlayerIDs;
    
    private void OnClick(ClickEvent evt)
    {
        // Only the owner raises the event, even though the button exists on every client.
        if (IsOwner)
        {
            OnBeginEvent?.Invoke();
        }
    }

    private void Start()
    {
        // m_root must be set here, before ConfigureClientButtons queries the begin button from it.
        m_root = m_UIDocument.rootVisualElement;
        ConfigureClientButtons();
    }

    private void Awake()
    {
        NetworkManager.Singleton.OnClientConnectedCallback += OnClientConnected;
        // The ulong client id is cast to int so it matches the stored player IDs.
        NetworkManager.Singleton.OnClientDisconnectCallback += clientId => OnPlayerDisconnected((int)clientId);
    }

    private void OnClientConnected(ulong clientId)
    {
        // Set-up runs only for the local client's own connection, not for peers joining later.
        if (clientId == NetworkManager.Singleton.LocalClientId)
        {
            StartCoroutine(DelayedSetUp());
        }
    }

    private IEnumerator DelayedSetUp()
    {
        // Defers SetUp by one frame after the connection callback.
        yield return null;
        SetUp();
    }

    private void SetUp()
    {
        if (NetworkManager.Singleton.IsServer)
        {
            GetProfileData();
        }
    }

    private void ConfigureClientButtons()
    {
        // Handlers and the click callback are attached only on the owning client, so other
        // clients' begin buttons do nothing.
        if (IsOwner || OwnerClientId == NetworkManager.Singleton.LocalClientId)
        {
            OnBeginEvent += characterSpawner.GenerateBlockGridsServerRpc;
            OnBeginEvent += SpawnPlayersServerRpc;
            m_root.Q<Button>(m_beginButtonName).RegisterCallback<ClickEvent>(OnClick);
        }
    }

    public void GetProfileData()
    {
        gameCount = characterSpawner.GetGameCount();
        teamColors = characterSpawner.GetTeamColors();
        playerCounts = new OptionsCount[gameCount];
        optionalPlayerCounts = new OptionsCount[gameCount];
        optionalPlayerCountsInc = new OptionsCount[gameCount];
        gameTeamCount = new int[gameCount];
        // The lambda fills playerCounts, the two optional arrays and gameTeamCount as a side
        // effect. The outer ToArray forces it to run for every game before
        // CreateVersusProfileForeachTeam sends those arrays.
        playerVersusProfileData = Enumerable.Range(0, gameCount).Select(i =>
        {
            // Results requested with true are stored as required counts, and those requested with
            // false as optional counts.
            int[] actionCount = characterSpawner.GetPlayerCountByTeams(i, PlayerType.action, true);
            int[] blockCount = characterSpawner.GetPlayerCountByTeams(i, PlayerType.block, true);
            int[] actionCountOptional = characterSpawner.GetPlayerCountByTeams(i, PlayerType.action, false);
            int[] blockCountOptional = characterSpawner.GetPlayerCountByTeams(i, PlayerType.block, false);
            gameTeamCount[i] = characterSpawner.GetTeamCount(i);
            
            playerCounts[i].actionCount = actionCount;
            playerCounts[i].blockCount = blockCount;
            // ToArray gives optionalPlayerCounts and optionalPlayerCountsInc their own copies, so
            // a change to the displayed allowance leaves the optional totals intact.
            optionalPlayerCounts[i].actionCount = actionCountOptional.ToArray();
            optionalPlayerCounts[i].blockCount = blockCountOptional.ToArray();
            optionalPlayerCountsInc[i].actionCount = actionCountOptional.ToArray();
            optionalPlayerCountsInc[i].blockCount = blockCountOptional.ToArray();

            return Enumerable.Range(0, characterSpawner.GetTeamCount(i)).Select(j =>
            {
                // For example, 1 required block, 1 optional block, 2 required action and 2
                // optional action give 6 slots. Block uses indices 0–1 and action uses 2–5. Each
                // slot starts included, as a CPU with no assigned player.
                int nPlayers = actionCount[j] + blockCount[j] + actionCountOptional[j] + blockCountOptional[j];
                return Enumerable.Range(0, nPlayers).Select(_ => new PlayerVersusProfileData(true, true, 0, 0)).ToArray();
            }).ToArray();
        }).ToArray();

        Debug.Log("server side versus profile");

        
        CreateVersusProfileForeachTeam();
    }

    private void CreateVersusProfileForeachTeam()
    {
        // Counts go out first, and the panel is cleared next. That way each client has the arrays
        // AddItemToContainer reads before any per-team build arrives, and a rebuild doesn't stack
        // on an old panel.
        AssignNewClientVersusProfileDataClientRpc(gameCount, teamColors, playerCounts, optionalPlayerCounts, optionalPlayerCountsInc, gameTeamCount);
        ClearUIClientRpc();
        
        for (int i = 0; i < gameCount; i++) 
        {
            for (int j = 0; j < gameTeamCount[i]; j++)
            {
                // One RPC is sent per team, carrying only that team's slot array.
                CreateVersusProfilesClientRpc(i, j, playerVersusProfileData[i][j], teamColors);
            }
        }
    }

    [ClientRpc]
    private void AssignNewClientVersusProfileDataClientRpc(int gameCount, Color[] teamColors, OptionsCount[] playerCounts, OptionsCount[] optionalPlayerCounts, OptionsCount[] optionalPlayerCountsInc, int[] gameTeamCount)
    {
        this.gameCount = gameCount;
        this.teamColors = teamColors;
        this.gameTeamCount = gameTeamCount;
        this.playerCounts = playerCounts;
        this.optionalPlayerCounts = optionalPlayerCounts;
        this.optionalPlayerCountsInc = optionalPlayerCountsInc;
    }

    [ClientRpc]
    private void ClearUIClientRpc()
    {
        m_root.Q(m_versusBox).Clear();
    }

    [ClientRpc]
    private void CreateVersusProfilesClientRpc(int gameIndex, int teamIndex, PlayerVersusProfileData[] profileData, Color[] teamColors)
    {
        VisualElement parent = m_root.Q(m_versusBox);
        // Turns the per-game team index into a running team number across games. With
        // gameTeamCount {2, 3}, game 1 team 1 gives 2 + 1 = 3, so it uses colour teamColors[3 %
        // length] and the label "Team: 4".
        int teamNumber = gameTeamCount.Take(gameIndex).Sum() + teamIndex;
        Color teamColor = teamColors[teamNumber % teamColors.Length];
        VisualElement versusContainer = CreateStyledElement(m_versusContainerStyle, teamColor);
        VisualElement topDivider = CreateStyledElement(m_characterContainerDividerStyle);
        VisualElement bottomDivider = CreateStyledElement(m_characterContainerDividerStyle);
        VisualElement element = CreateStyledElement(m_characterContainerStyle);
        Label teamLabel = CreateStyledElement(m_profileLabelText, null, VisualElementType.Label) as Label;
        teamLabel.text = "Team: " + (teamNumber + 1);
        topDivider.Add(teamLabel);
        AddItemToContainer(element, gameIndex, teamIndex, profileData);
        AddElementsToParent(versusContainer, new VisualElement[3] { topDivider, element, bottomDivider }, parent);
    }

    private static VisualElement CreateStyledElement(string styleClass, Color? backgroundColor = null, VisualElementType visualElementType = VisualElementType.VisualElement)
    {
        VisualElement visualElement = new VisualElement();
        // Button and Label replace the default element. Every other type keeps the plain
        // VisualElement.
        switch (visualElementType)
        {
            case VisualElementType.Button:
                visualElement = new Button();
                break;
            case VisualElementType.Label:
                visualElement = new Label();
                break;
        }
        visualElement.AddToClassList(styleClass);
        if (backgroundColor.HasValue)
        {
            visualElement.style.backgroundColor = new StyleColor(backgroundColor.Value);
        }
        return visualElement;
    }

    private void AddItemToContainer(VisualElement container, int gameIndex, int teamIndex, PlayerVersusProfileData[] profileData)
    {
        for (int i = 0; i < profileData.Length; i++)
        {
            // Slots past the required block, optional block and required action counts, plus the
            // displayed optional action allowance, are marked excluded and not drawn. In the
            // 6-slot example with an allowance of 1, the limit is 1+1+2+1−1 = 4, so slot 5 is
            // excluded.
            if (i > (optionalPlayerCountsInc[gameIndex].actionCount[teamIndex] + playerCounts[gameIndex].actionCount[teamIndex] + playerCounts[gameIndex].blockCount[teamIndex] + optionalPlayerCounts[gameIndex].blockCount[teamIndex] - 1))
            {
                profileData[i].isIncluded = false;
            }
            else
            {
                // The action count header goes before the first action slot, which is the slot at
                // index block required + block optional, 2 in the example.
                if (i == playerCounts[gameIndex].blockCount[teamIndex] + optionalPlayerCounts[gameIndex].blockCount[teamIndex])
                {
                    AddPlayerCountLabel(ref container, gameIndex, teamIndex, PlayerType.action);
                }
                else if (i == 0 && playerCounts[gameIndex].blockCount[teamIndex] > 0)
                {
                    AddPlayerCountLabel(ref container, gameIndex, teamIndex, PlayerType.block);
                }
                VisualElement profileElement = CreateStyledElement(GetStyleClass(i, gameIndex, teamIndex), null, VisualElementType.VisualElement);
                // Each slot becomes a button whose label shows None, CPU or its player number.
                // Clicking it sends that slot's index to TogglePlayerStatusServerRpc.
                AddButtonItemToContainer(profileElement, m_profileRemovalButtonStyle, gameIndex, teamIndex, profileData, TogglePlayerStatusServerRpc, "", i);
                container.Add(profileElement);
            }
        }
        
        // The Remove and Add allowance buttons appear only for teams with at least one required
        // action player.
        if (playerCounts[gameIndex].actionCount[teamIndex] != 0)
        {
            AddButtonItemToContainer(container, m_profileAdditionButtonStyle, gameIndex, teamIndex, profileData, DecreaseOptionalActionPlayerAllowanceServerRpc, "Remove");
            AddButtonItemToContainer(container, m_profileAdditionButtonStyle, gameIndex, teamIndex, profileData, IncreaseOptionalActionPlayerAllowanceServerRpc, "Add");
        }
    }

    private void AddPlayerCountLabel(ref VisualElement container, int gameIndex, int teamIndex, PlayerType playerType)
    {
        VisualElement divider = CreateStyledElement(m_versusProfileDividerStyle);
        Label countLabel = CreateStyledElement(m_profileLabelText, null, VisualElementType.Label) as Label;
        if (playerType == PlayerType.block)
        {
            countLabel.text = "Required: " + playerCounts[gameIndex].blockCount[teamIndex].ToString() + ", Optional: " + optionalPlayerCounts[gameIndex].blockCount[teamIndex].ToString();
        }
        else
        {
            countLabel.text = "Required: " + playerCounts[gameIndex].actionCount[teamIndex].ToString() + ", Optional: " + optionalPlayerCounts[gameIndex].actionCount[teamIndex].ToString();
        }
        divider.Add(countLabel);
        container.Add(divider);
    }

    private string GetStyleClass(int i, int gameIndex, int teamIndex)
    {
        // Index ranges follow the slot order. Indices at or past block required + block optional
        // are action slots.
        if (i > (playerCounts[gameIndex].blockCount[teamIndex] + optionalPlayerCounts[gameIndex].blockCount[teamIndex] - 1))
        {
            return m_versusActionProfileStyle;
        }
        return m_versusBlockProfileStyle;
    }

    private bool CheckRequired(int i, int gameIndex, int teamIndex)
    {
        // Returns true only for required slots. With 1 required block, 1 optional block and 2
        // required action, index 0 and indices 2–3 give true, while index 1 and index 4 onward
        // give false.
        if (i <= (playerCounts[gameIndex].actionCount[teamIndex] + playerCounts[gameIndex].blockCount[teamIndex] + optionalPlayerCounts[gameIndex].blockCount[teamIndex] - 1))
        {
            if (i <= (playerCounts[gameIndex].blockCount[teamIndex] - 1) || i > (playerCounts[gameIndex].blockCount[teamIndex] + optionalPlayerCounts[gameIndex].blockCount[teamIndex] - 1))
            {
                return true;
            }
        }
        return false;
    }

    private void AddButtonItemToContainer(VisualElement container, string styleClass, int gameIndex, int teamIndex, PlayerVersusProfileData[] profileData, Action<OptionalsEvent> callback, string labelText = "", int playerIndex = -1)
    {
        Button button = CreateStyledElement(styleClass, null, VisualElementType.Button) as Button;
        // The game, team and slot indices are captured when the button is built. Allowance buttons
        // send slot index −1.
        button.RegisterCallback<ClickEvent>(delegate
        {
            callback.Invoke(new OptionalsEvent(gameIndex, teamIndex, playerIndex));
        });
        // An empty label marks a slot button, which reads profileData[playerIndex]. Any other text
        // makes a plain text button.
        if (labelText == "")
        {
            AddPlayerStatusLabel(button, m_profileLabelText, profileData, playerIndex);
        }
        else
        {
            AddTextLabel(button, m_characterContainerStyle, labelText);
        }

        container.Add(button);
    }

    private VisualElement AddTextLabel(VisualElement container, string styleClass, string text)
    {
        Label label = CreateStyledElement(styleClass, null, VisualElementType.Label) as Label;
        label.text = text;
        container.Add(label);
        return container;
    }

    private VisualElement AddPlayerStatusLabel(VisualElement container, string styleClass, PlayerVersusProfileData[] profileData, int playerIndex) 
    {
        Label label = CreateStyledElement(styleClass, null, VisualElementType.Label) as Label;
        if (!profileData[playerIndex].isIncluded)
        {
            label.text = "None";
        }
        else if (profileData[playerIndex].isCPU)
        {
            label.text = "CPU";
        }
        else
        {
            label.text = "Player " + profileData[playerIndex].assignedPlayer;
        }
        container.Add(label);
        return container;
    }

    private void QueuePlayerIfFree(ref PlayerVersusProfileData playerData)
    {
        // Zero means no player is assigned. Any other ID goes back to the open queue and the slot
        // is cleared.
        if (playerData.assignedPlayer != 0)
        {
            openPlayerIDs.Enqueue(playerData.assignedPlayer);
            playerData.assignedPlayer = 0;
        }
    }

    private void PlayerIDSetUp()
    {
        int[] allPlayerIDs = characterSpawner.GetPlayerIDs();
        // The first call seeds the queue with every player ID from the spawner and records each
        // one as known.
        if (openPlayerIDs == null)
        {
            openPlayerIDs = new(allPlayerIDs);
            foreach (var playerID in allPlayerIDs)
            {
                lastKnownPlayerIDs.Add(playerID);
            }
            return;
        }

        // Later calls add only IDs not yet known, and only when the known count differs from the
        // spawner's count. A disconnect removes an ID from the known list, so the count differs
        // and that ID is queued again if it returns.
        if (lastKnownPlayerIDs.Count != allPlayerIDs.Length)
        {
            foreach (var playerID in allPlayerIDs)
            {
                if (!lastKnownPlayerIDs.Contains(playerID))
                {
                    openPlayerIDs.Enqueue(playerID);
                    lastKnownPlayerIDs.Add(playerID);
                }
            }
        }
    }

    private void OnPlayerDisconnected(int playerID)
    {
        lastKnownPlayerIDs.Remove(playerID);
        // Rebuilds every client's panel from the current server-side slot data.
        CreateVersusProfileForeachTeam();
    }

    private int GetNextPlayerIndex(OptionalsEvent eventData, PlayerType playerType)
    {
        int gameIndex = eventData.gameIndex;
        int teamIndex = eventData.teamIndex;
        // Searches only optional slots. Block covers [block required, + block optional) and action
        // covers [that end + action required, + action optional). With the 6-slot example, action
        // covers indices 4–5.
        int start = playerCounts[gameIndex].blockCount[teamIndex];
        int end = start + optionalPlayerCounts[gameIndex].blockCount[teamIndex];
        if (playerType == PlayerType.action)
        {
            start = end + playerCounts[gameIndex].actionCount[teamIndex];
            end = start + optionalPlayerCounts[gameIndex].actionCount[teamIndex];
        }
        for (int i = start; i < end; i++)
        {
            if (!playerVersusProfileData[eventData.gameIndex][eventData.teamIndex][i].isIncluded)
            {
                return i;
            }
        }

        // −1 means every optional slot of that type is already included.
        return -1; 
    }

    private static void AddElementsToParent(VisualElement parent, VisualElement[] elements, VisualElement destination)
    {
        foreach (var element in elements)
        {
            parent.Add(element);
        }
        destination.Add(parent);
    }

    [ServerRpc(RequireOwnership = false)]
    private void SpawnPlayersServerRpc()
    {
        // Runs on the server for whichever client raised it, because ownership isn't required. It
        // hides the panel on all clients.
        HideVersusContainerClientRpc();
    }

    [ClientRpc]
    private void HideVersusContainerClientRpc()
    {
        VisualElement versusContainer = m_root.Q(m_versusContainerName);
        // Setting display to None removes the panel from layout, and SendToBack also puts it
        // behind its siblings.
        versusContainer.style.display = DisplayStyle.None;
        versusContainer.SendToBack();
    }
}
