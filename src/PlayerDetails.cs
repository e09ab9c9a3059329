/*
 * A UNet message carrying a player's name, car and colour. Serialize writes the three strings in a
 * fixed order and Deserialize reads them back in that same order.
 */
using UnityEngine;
using UnityEngine.Networking;
// Custom NetworkMessage for sending PlayerDetails from the client to the host
public class PlayerDetails : MessageBase
{
    public string playerName;
    public string carName;
    public string carColor;
    

    /// <summary>
    /// The write order must match the read order in Deserialize. Otherwise each string lands in the
    /// wrong field.
    /// </summary>
    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(playerName);
        writer.Write(carName);
        writer.Write(carColor);
    }

    public override void Deserialize(NetworkReader reader)
    {
        playerName = reader.ReadString();
        carName = reader.ReadString();
        carColor = reader.ReadString();
    }
}
