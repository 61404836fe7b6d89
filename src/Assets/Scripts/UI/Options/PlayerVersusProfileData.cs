/*
 * One lobby slot as sent over the network: whether it is in play, whether a CPU fills it, the
 * assigned player id and characterIndex.
 */
using Unity.Netcode;

public struct PlayerVersusProfileData : INetworkSerializable {
	public bool isIncluded;
	public bool isCPU;
	public int assignedPlayer;
	public int characterIndex;

	/// <summary>
	/// Reading depends on this same field order.
	/// </summary>
	public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter {
		serializer.SerializeValue(ref isIncluded);
		serializer.SerializeValue(ref isCPU);
		serializer.SerializeValue(ref assignedPlayer);
		serializer.SerializeValue(ref characterIndex);
	}

	public PlayerVersusProfileData(bool isIncluded, bool isCPU, int assignedPlayer, int characterIndex) {
		this.isIncluded = isIncluded;
		this.isCPU = isCPU;
		this.assignedPlayer = assignedPlayer;
		this.characterIndex = characterIndex;
	}
}
