/*
 * Bundles three integer indices into one value that Netcode can send.
 */
using Unity.Netcode;

public struct OptionalsEvent : INetworkSerializable {
	public int gameIndex;
	public int teamIndex;
	public int playerIndex;

	public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter {
		// Reading and writing run through this same sequence, so the three fields must keep this
		// order on both ends.
		serializer.SerializeValue(ref gameIndex);
		serializer.SerializeValue(ref teamIndex);
		serializer.SerializeValue(ref playerIndex);
	}

	public OptionalsEvent(int gameIndex, int teamIndex, int playerIndex) {
		this.gameIndex = gameIndex;
		this.teamIndex = teamIndex;
		this.playerIndex = playerIndex;
	}
}
