/*
 * Packs two integer arrays into one Netcode value; reading and writing both follow this field
 * order.
 */
using Unity.Collections;
using Unity.Netcode;

public struct OptionsCount : INetworkSerializable {

	public int[] blockCount;
	public int[] actionCount;

	public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter {
		serializer.SerializeValue(ref blockCount);
		serializer.SerializeValue(ref actionCount);
	}
}
