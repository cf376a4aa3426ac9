using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

public class SaveSystem
{
    public static void SavePlayer(Player player)
    {
        BinaryFormatter _BinaryFormatter = new BinaryFormatter();
        FileStream _Path = new FileStream("C:/Program Files/VelraRix/rzz/player.rzz", FileMode.Create);

        PlayerData _PlayerData = new PlayerData(player);

        _BinaryFormatter.Serialize(_Path, _PlayerData);
        _Path.Close();
    }

    public static PlayerData LoadPlayer()
    {
        string _PlayerData = "C:/Program Files/VelraRix/rzz/player.rzz";
        if (File.Exists(_PlayerData))
        {
            BinaryFormatter _BinaryFormatter = new BinaryFormatter();
            FileStream _Path = new FileStream(_PlayerData, FileMode.Open);

            PlayerData data = _BinaryFormatter.Deserialize(_Path) as PlayerData;
            _Path.Close();
            return data;
        }
        else
        {
            return null;
        }
    }
}
