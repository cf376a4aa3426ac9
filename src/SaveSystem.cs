/*
 * Writes and reads the Player's two saved fields as a binary-serialized PlayerData at one fixed
 * path, which Player.Start checks for first.
 */
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

public class SaveSystem
{
    public static void SavePlayer(Player player)
    {
        BinaryFormatter _BinaryFormatter = new BinaryFormatter();
        // FileMode.Create overwrites any earlier save, so each save replaces the whole file.
        FileStream _Stream = new FileStream("C:/Program Files/VelraRix/rzz/player.rzz", FileMode.Create);

        PlayerData _PlayerData = new PlayerData(player);

        _BinaryFormatter.Serialize(_Stream, _PlayerData);
        _Stream.Close();
    }

    public static PlayerData LoadPlayer()
    {
        string _Path = "C:/Program Files/VelraRix/rzz/player.rzz";
        if (File.Exists(_Path))
        {
            BinaryFormatter _BinaryFormatter = new BinaryFormatter();
            FileStream _Stream = new FileStream(_Path, FileMode.Open);

            // The as cast gives null if the file holds some other type.
            PlayerData data = _BinaryFormatter.Deserialize(_Stream) as PlayerData;
            _Stream.Close();
            return data;
        }
        else
        {
            return null;
        }
    }
}
