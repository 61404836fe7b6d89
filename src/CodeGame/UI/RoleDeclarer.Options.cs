/*
 * Server handlers that toggle one slot, or offer one more or one fewer optional action slot in a
 * team. Each edits the slot's PlayerVersusProfileData through a ref, so the stored struct changes
 * and not a copy, then calls CreateVersusProfileForeachTeam even when nothing changed.
 */
using Unity.Netcode;

public partial class RoleDeclarer
{
    [ServerRpc(RequireOwnership = false)]
    private void TogglePlayerStatusServerRpc(OptionalsEvent eventData)
    {
        PlayerIDSetUp();
        ref PlayerVersusProfileData playerData = ref playerVersusProfileData[eventData.gameIndex][eventData.teamIndex][eventData.playerIndex];
        // Only the head is checked: ids no longer in lastKnownPlayerIDs are dropped from the
        // front, so the id dequeued below is a known one, while a stale id further back waits
        // until it reaches the front.
        while (openPlayerIDs.Count > 0 && !lastKnownPlayerIDs.Contains(openPlayerIDs.Peek()))
        {
            openPlayerIDs.Dequeue();
        }

        // A slot goes from out to CPU, then to a waiting player if there is one, then back to CPU,
        // staying included only if CheckRequired holds.
        if (!playerData.isIncluded)
        {
            playerData.isIncluded = true;
            playerData.isCPU = true;
        }
        else if (playerData.isCPU && openPlayerIDs.Count > 0)
        {
            playerData.isCPU = false;
            playerData.assignedPlayer = openPlayerIDs.Dequeue();
        }
        else
        {
            QueuePlayerIfFree(ref playerData);
            playerData.isCPU = true;
            playerData.isIncluded = CheckRequired(eventData.playerIndex, eventData.gameIndex, eventData.teamIndex);
        }
        CreateVersusProfileForeachTeam();
    }

    [ServerRpc(RequireOwnership = false)]
    private void IncreaseOptionalActionPlayerAllowanceServerRpc(OptionalsEvent eventData)
    {
        int gameIndex = eventData.gameIndex;
        int teamIndex = eventData.teamIndex;
        // No more slots are offered than the team's optional action count.
        if (optionalPlayerCountsInc[gameIndex].actionCount[teamIndex] < optionalPlayerCounts[gameIndex].actionCount[teamIndex])
        {
            ref PlayerVersusProfileData playerData = ref playerVersusProfileData[gameIndex][teamIndex][GetNextPlayerIndex(eventData, PlayerType.action)];
            playerData.isIncluded = true;
            playerData.isCPU = true;
            optionalPlayerCountsInc[gameIndex].actionCount[teamIndex]++;
        }
        CreateVersusProfileForeachTeam();
    }

    [ServerRpc(RequireOwnership = false)]
    private void DecreaseOptionalActionPlayerAllowanceServerRpc(OptionalsEvent eventData)
    {
        int gameIndex = eventData.gameIndex;
        int teamIndex = eventData.teamIndex;
        if (optionalPlayerCountsInc[gameIndex].actionCount[teamIndex] > 0)
        {
            // Block slots come before action slots, so for "0,0,1,2" with both optional slots
            // offered this is 0 + 0 + 1 + 2 - 1 = 2, the third slot.
            int lastOffered = playerCounts[gameIndex].blockCount[teamIndex] + optionalPlayerCounts[gameIndex].blockCount[teamIndex] + playerCounts[gameIndex].actionCount[teamIndex] + optionalPlayerCountsInc[gameIndex].actionCount[teamIndex] - 1;
            QueuePlayerIfFree(ref playerVersusProfileData[gameIndex][teamIndex][lastOffered]);
            playerVersusProfileData[gameIndex][teamIndex][lastOffered].isIncluded = false;
            optionalPlayerCountsInc[gameIndex].actionCount[teamIndex]--;
        }
        CreateVersusProfileForeachTeam();
    }
}
